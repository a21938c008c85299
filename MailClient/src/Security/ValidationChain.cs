/*
 * Checks a certificate chain that starts at a leaf and grows upward as issuers are found.
 * Revalidate walks the list in order and checks each certificate for revocation, dates and trust.
 * When it runs off the end, it appends a parent from SecurityManager. It records the first failure
 * as a ValidationError. The list and error persist between calls, so later calls reuse parents
 * added earlier.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Security
{
	/// <summary>
	/// A chain of certificates
	/// </summary>
	public class ValidationChain
	{
		/// <summary>
		/// Leaf first; each later entry was appended as the issuer of the one before it.
		/// </summary>
		private List<ICertificate> chain;
		private ValidationError error;
		private DateTime validated;

		/// <summary>
		/// ValidationChain
		/// </summary>
		/// <param name="leaf"></param>
		public ValidationChain(ICertificate leaf)
		{
			chain = new List<ICertificate>(
				new ICertificate[] { leaf });
		}

		/// <summary>
		/// Revalidates the whole chain.
		/// </summary>
		public bool Revalidate(bool silent)
		{
			// Every certificate's NotBefore and NotAfter are compared with this one timestamp, and
			// clearing error stops an earlier failure from carrying over.
			validated = DateTime.Now;
			error = null;

			int topIndex = 0;

			while (topIndex < chain.Count)
			{
				ICertificate leaf = chain[topIndex++];

				if (leaf.IsRevocated)
				{
					error = new ValidationError(leaf, ValidationErrorType.Revocated);
					break;
				}

				if (leaf.NotBefore > validated)
				{
					error = new ValidationError(leaf, ValidationErrorType.DateNotValidYet);
					break;
				}

				if (leaf.NotAfter < validated)
				{
					error = new ValidationError(leaf, ValidationErrorType.DateExpired);
					break;
				}

				if (leaf.IsTrusted)
					break;

				if (leaf.Subject == leaf.Issuer)
				{
					if (leaf.IsSelfSigned)
					{
						if (leaf.Certificate.Verify())
						{
							if (leaf.IsCertificationAuthority)
							{
								leaf.IsTrusted = true;
							}
							break;
						}

						error = new ValidationError(leaf, ValidationErrorType.Untrusted);
						break;
					}
					else
					{
						error = new ValidationError(leaf, ValidationErrorType.InvalidCertificate);
						break;
					}
				}
				else
				if (topIndex == chain.Count)
				{
					// The current certificate is last in the list, so its issuer is looked up;
					// adding it raises Count and the loop goes on to check it next.
					ICertificate childOf = SecurityManager.Instance.FindCertificateParent(leaf);

					if (childOf != null)
					{
						chain.Add(childOf);

						if (!childOf.IsCertificationAuthority)
						{
							error = new ValidationError(childOf, ValidationErrorType.KeySigningCredentials);
							break;
						}
					}
					else
					if (leaf.Certificate.Verify())
						break;
					else
						error = new ValidationError(leaf, ValidationErrorType.Untrusted);
				}
				else
				{
					// The issuer is already in the list, so here it only has to be a certification
					// authority.
					ICertificate next = chain[topIndex];

					if (!next.IsCertificationAuthority)
					{
						error = new ValidationError(next, ValidationErrorType.KeySigningCredentials);
						break;
					}
				}
			}

			return Error == null;
		}

		/// <summary>
		/// Chain collection
		/// </summary>
		public IList<ICertificate> Chain
		{
			get { return chain.AsReadOnly(); }
		}

		/// <summary>
		/// Validation error
		/// </summary>
		public ValidationError Error
		{
			get { return error; }
		}
	}
}
