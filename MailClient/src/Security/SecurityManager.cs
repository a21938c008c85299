/*
 * Keeps one process-wide instance in front of two stores: certificates in a CertificateItemStore
 * and security profiles in a SecurityProfileCollection. The static constructor fills Instance
 * before first use, so there is no lazy creation or locking here. Most members pass straight
 * through to the stores. The two lookup methods add selection rules on top. For an email they
 * prefer a certificate inside its validity window that also passes validation. For a parent they
 * prefer one whose signature matches and that is not expired. Each falls back to a weaker
 * candidate when no better one is found.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using MailClient.Storage.Application.Certificate;
using MailClient.Storage.Application.Security;

namespace MailClient.Security
{
	internal class SecurityManager
	{
		//--- Singleton
		private static SecurityManager instance;

		//+++ Properties

		public static SecurityManager Instance
		{
			get { return instance; }
		}
		//--- Properties

		static SecurityManager()
		{
			instance = new SecurityManager();
		}

		private SecurityManager()
		{
			this.certificateItemStore = new CertificateItemStore();
			this.securityProfileCollection = new SecurityProfileCollection();
		}

		//+++ Certificate related functions

		public ICertificate AddCertificate( X509Certificate2 certificate )
		{
			// A null certificate is not stored, and the caller gets null back instead of an
			// exception.
			if ( certificate == null )
			{
				return null;
			}
			// The raw certificate is wrapped in a CertificateItem before storing, and that wrapper
			// is what the caller gets back.
			CertificateItem cert = new CertificateItem( certificate );
			this.certificateItemStore.StoreCertificate( cert );
			return cert;
		}

		public bool RemoveCertificate( ICertificate certificate )
		{
			return this.certificateItemStore.Remove( certificate );
		}

		public IEnumerable<ICertificate> AllCertificates
		{
			get
			{
				// Iterates the store lazily, so the store is read only as the caller walks the
				// sequence.
				foreach ( ICertificate cert in this.certificateItemStore )
				{
					yield return cert;
				}
			}
		}

		public IEnumerable<ICertificate> PersonalCertificates
		{
			get
			{
				return this.certificateItemStore.Find(
					CertificateItemStore.QueryPersonalCertificates );
			}
		}

		public IEnumerable<ICertificate> OtherCertificates
		{
			get
			{
				return this.certificateItemStore.Find(
					CertificateItemStore.QueryOtherCertificates );
			}
		}

		public ICertificate FindCertificateByIssuerSerial( X509IssuerSerial issuerSerial )
		{
			return this.certificateItemStore
				.FindCertificatesByIssuerSerial( issuerSerial );
		}

		public IEnumerable<ICertificate> FindCertificatesBySerialNumber(
			String serialNumber )
		{
			return this.certificateItemStore
				.FindCertificatesBySerialNumber( serialNumber );
		}

		public IEnumerable<ICertificate> FindCertificatesByEmail( String email )
		{
			return this.certificateItemStore.FindCertificatesByEmail(
				email );
		}

		public ICertificate FindCertificateByEmail( String email )
		{
			ICertificate foundCertificate = null;
			// Candidates outside their NotBefore/NotAfter window are skipped, and the bounds
			// themselves count as outside. Among the rest, the first one Validate(true) returns
			// null for is returned at once. Otherwise the first in-window candidate is returned,
			// or null if there were none.
			foreach ( ICertificate cert in this.FindCertificatesByEmail( email ) )
			{
				DateTime now = DateTime.Now;
				if ( now > cert.NotBefore && now < cert.NotAfter )
				{
					if ( foundCertificate == null )
					{
						// store the first found certificate
						foundCertificate = cert;
					}

					// A null result from Validate is taken as success here.
					if ( cert.Validate( true ) == null )
					{
						return cert;
					}
				}
			}
			return foundCertificate;
		}

		public ICertificate FindCertificateParent( ICertificate certificate )
		{
			if ( certificate == null )
			{
				return null;
			}
			ICertificate firstFoundParent = null;
			// Candidate parents are the certificates whose subject equals this certificate's
			// issuer, and only those that verify its signature count. An unexpired one is returned
			// at once. Otherwise each expired match overwrites firstFoundParent, so the last one
			// seen is returned.
			foreach ( ICertificate potentialParent in this.certificateItemStore
				.FindCertificatesBySubject( certificate.Issuer ) )
			{
				if ( certificate.ValidateSignature( potentialParent ) )
				{
					if ( potentialParent.ValidateExpiration() )
					{
						return potentialParent;
					}
					else
					{
						firstFoundParent = potentialParent;
					}
				}
			}
			return firstFoundParent;
		}

		//--- Certificate related functions

		//+++ Security profile related functions

		public IEnumerable<ISecurityProfile> AllSecurityProfiles
		{
			get
			{
				foreach ( ISecurityProfile cert in this.securityProfileCollection )
				{
					yield return cert;
				}
			}
		}

		public ISecurityProfile DefaultSecurityProfile
		{
			get { return this.securityProfileCollection.GetDefaultProfile(); }
			set { this.securityProfileCollection.SetDefaultProfile( value ); }
		}

		public ISecurityProfile GetSecurityProfileByOid( UInt64 oid, Boolean defaultIfNotFound )
		{
			// When no profile has this oid, defaultIfNotFound decides between returning the
			// default profile and returning null.
			ISecurityProfile result = this.securityProfileCollection.FindSecurityProfileByOid( oid );
			if ( result == null )
			{
				if ( defaultIfNotFound )
				{
					return this.securityProfileCollection.GetDefaultProfile();
				}
			}
			return result;
		}

		public Boolean AddSecurityProfile( ISecurityProfile securityProfile )
		{
			this.securityProfileCollection.Add( securityProfile );
			// Returns true whatever Add did.
			return true;
		}
		public Boolean RemoveSecurityProfile( ISecurityProfile securityProfile )
		{
			return this.securityProfileCollection.Remove( securityProfile );
		}

		//--- Security profile related functions

		//+++ Fields
		private CertificateItemStore certificateItemStore;
		private SecurityProfileCollection securityProfileCollection;
		//--- Fields
	}
}
