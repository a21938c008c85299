using System;
using System.Text;
using Mono.Security;

namespace MailClient.Security
{
	/// <summary>
	/// The S/MIME encryption key preference of a signer (signed attribute
	/// 1.2.840.113549.1.9.16.2.11, RFC 8551): the certificate the signer wants messages to it
	/// encrypted with, named by its issuer and serial number.
	/// </summary>
	internal class ASN1EncryptionKeyPreference
	{
		private byte[] issuer;
		private string serialNumber;

		/// <summary>
		/// Reads the DER value of the attribute. Of its choices only issuerAndSerialNumber [1]
		/// names a certificate; with the others SerialNumber stays null.
		/// </summary>
		public ASN1EncryptionKeyPreference(byte[] rawData)
		{
			ASN1 preference = new ASN1(rawData);
			if (preference.Tag != 0xA1 || preference.Count < 2)
				return;
			this.issuer = preference[0].GetBytes();
			byte[] serial = preference[1].Value;
			StringBuilder b = new StringBuilder(serial.Length * 2);
			foreach (byte value in serial)
				b.Append(value.ToString("X2"));
			this.serialNumber = b.ToString();
		}

		/// <summary>
		/// The serial number of the preferred certificate, in hexadecimal as
		/// X509Certificate2.SerialNumber gives it, or null.
		/// </summary>
		public string SerialNumber
		{
			get { return serialNumber; }
		}

		/// <summary>
		/// Whether the certificate is the preferred one: same serial number and same issuer.
		/// </summary>
		public bool Matches(ICertificate certificate)
		{
			if (serialNumber == null || certificate == null || certificate.Certificate == null)
				return false;
			if (!String.Equals(certificate.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase))
				return false;
			byte[] certificateIssuer = certificate.Certificate.IssuerName.RawData;
			if (certificateIssuer.Length != issuer.Length)
				return false;
			for (int i = 0; i < issuer.Length; i++)
			{
				if (certificateIssuer[i] != issuer[i])
					return false;
			}
			return true;
		}
	}
}
