/*
 * Exposes an Outlook contact's name parts, work details, e-mail addresses, telephone numbers,
 * postal addresses and web and IM addresses as read-only properties over the interop object held
 * in ComObject, with no way to change the contact through this wrapper.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
	/// <summary>
	/// Wraps an Outlook contact; every property reads straight through to the COM object. Dates that
	/// Outlook has no value for come back as 1 January 4501.
	/// </summary>
	internal class ContactItem : AutoReleaseComObject<Microsoft.Office.Interop.Outlook.ContactItem>
	{
		/// <summary>
		/// The wrapper stores no values of its own, so each property shows the contact as Outlook
		/// holds it at the moment of the read.
		/// </summary>
		public ContactItem(Microsoft.Office.Interop.Outlook.ContactItem contactItem) : base(contactItem) { }

		public OlSensitivity Sensitivity
		{
			// Every getter here calls into the COM object on each read, so a caller that needs the
			// same value several times can keep it in a local.
			get { return ComObject.Sensitivity; }
		}

		public DateTime Birthday
		{
			get { return ComObject.Birthday; }
		}

		public DateTime Anniversary
		{
			get { return ComObject.Anniversary; }
		}

		public string Title
		{
			get { return ComObject.Title; }
		}

		public string FirstName
		{
			get { return ComObject.FirstName; }
		}

		public string MiddleName
		{
			get { return ComObject.MiddleName; }
		}

		public string LastName
		{
			get { return ComObject.LastName; }
		}

		public string Suffix
		{
			get { return ComObject.Suffix; }
		}

		public string NickName
		{
			get { return ComObject.NickName; }
		}

		public string Initials
		{
			get { return ComObject.Initials; }
		}

		public string FileAs
		{
			get { return ComObject.FileAs; }
		}

		public string Body
		{
			get { return ComObject.Body; }
		}

		public string CompanyName
		{
			get { return ComObject.CompanyName; }
		}

		public string JobTitle
		{
			get { return ComObject.JobTitle; }
		}

		public string Department
		{
			get { return ComObject.Department; }
		}

		public string Profession
		{
			get { return ComObject.Profession; }
		}

		public string OfficeLocation
		{
			get { return ComObject.OfficeLocation; }
		}

		public string Account
		{
			get { return ComObject.Account; }
		}

		public string AssistantName
		{
			get { return ComObject.AssistantName; }
		}

		public string AssistantTelephoneNumber
		{
			get { return ComObject.AssistantTelephoneNumber; }
		}

		public string ManagerName
		{
			get { return ComObject.ManagerName; }
		}

		public string ReferredBy
		{
			get { return ComObject.ReferredBy; }
		}

		public string Spouse
		{
			get { return ComObject.Spouse; }
		}

		public string Children
		{
			get { return ComObject.Children; }
		}

		public string Hobby
		{
			get { return ComObject.Hobby; }
		}

		public string Email1Address
		{
			get { return ComObject.Email1Address; }
		}

		public string Email2Address
		{
			get { return ComObject.Email2Address; }
		}

		public string Email3Address
		{
			get { return ComObject.Email3Address; }
		}

		public string PrimaryTelephoneNumber
		{
			get { return ComObject.PrimaryTelephoneNumber; }
		}

		public string MobileTelephoneNumber
		{
			get { return ComObject.MobileTelephoneNumber; }
		}

		public string HomeTelephoneNumber
		{
			get { return ComObject.HomeTelephoneNumber; }
		}

		public string Home2TelephoneNumber
		{
			get { return ComObject.Home2TelephoneNumber; }
		}

		public string BusinessTelephoneNumber
		{
			get { return ComObject.BusinessTelephoneNumber; }
		}

		public string Business2TelephoneNumber
		{
			get { return ComObject.Business2TelephoneNumber; }
		}

		public string BusinessFaxNumber
		{
			get { return ComObject.BusinessFaxNumber; }
		}

		public string MailingAddressStreet
		{
			get { return ComObject.MailingAddressStreet; }
		}

		public string MailingAddressCity
		{
			get { return ComObject.MailingAddressCity; }
		}

		public string MailingAddressCountry
		{
			get { return ComObject.MailingAddressCountry; }
		}

		public string MailingAddressPostalCode
		{
			get { return ComObject.MailingAddressPostalCode; }
		}

		public string BusinessAddressStreet
		{
			get { return ComObject.BusinessAddressStreet; }
		}

		public string BusinessAddressCity
		{
			get { return ComObject.BusinessAddressCity; }
		}

		public string BusinessAddressCountry
		{
			get { return ComObject.BusinessAddressCountry; }
		}

		public string BusinessAddressPostalCode
		{
			get { return ComObject.BusinessAddressPostalCode; }
		}

		public string WebPage
		{
			get { return ComObject.WebPage; }
		}

		public string IMAddress
		{
			get { return ComObject.IMAddress; }
		}
	}
}
