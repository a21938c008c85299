/*
 * Pairs a certificate with the kind of check it failed and turns that pair into localized text
 * from the Security_base resources. GetDescription also gives resource text for a null error,
 * which is how a chain that passed is reported.
 */
using MailClient.Resources;

namespace MailClient.Security
{
	/// <summary>
	/// Describes the nature of validation errors.
	/// </summary>
	public class ValidationError
	{
		private ICertificate certificate;
		private ValidationErrorType error;

		/// <summary>
		/// ValidationError
		/// </summary>
		/// <param name="certificate"></param>
		/// <param name="error"></param>
		public ValidationError(ICertificate certificate, ValidationErrorType error)
		{
			this.certificate = certificate;
			this.error = error;
		}

		/// <summary>
		/// Certificate
		/// </summary>
		public ICertificate Certificate
		{
			get { return certificate; }
		}

		/// <summary>
		/// Error
		/// </summary>
		public ValidationErrorType Error
		{
			get { return error; }
		}

		/// <summary>
		/// Description
		/// </summary>
		public string Description
		{
			get
			{
				// The resource format receives the error text first and the certificate's
				// identification second; a null Certificate would throw here.
				return string.Format(
					Security_base.ValidationErrorHumanReadable,
					ErrorDescription,
					Certificate.FriendlyIdentification);
			}
		}

		/// <summary>
		/// ErrorDescription
		/// </summary>
		public string ErrorDescription
		{
			get
			{
				switch (Error)
				{
					case ValidationErrorType.DateExpired:
						return Security_base.ValidationErrorDateExpired;
					case ValidationErrorType.DateNotValidYet:
						return Security_base.ValidationErrorDateNotValidYet;
					case ValidationErrorType.InvalidCertificate:
						return Security_base.ValidationErrorInvalidCertificate;
					case ValidationErrorType.KeySigningCredentials:
						return Security_base.ValidationErrorKeySigningCredentials;
					case ValidationErrorType.Revocated:
						return Security_base.ValidationErrorRevocated;
					case ValidationErrorType.Untrusted:
						return Security_base.ValidationErrorUntrusted;
					// Any enum value without its own case falls back to the generic unknown text.
					default:
						return Security_base.ValidationErrorUnknown;
				}
			}
		}

		/// <summary> 
		/// Reads error
		/// </summary>
		public static string GetDescription(ValidationError error)
		{
			// A null argument means no error, so the valid text is returned instead of
			// dereferencing it.
			return error == null ? Security_base.ValidationErrorValid : error.Description;
		}
	}
}
