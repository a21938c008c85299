using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
namespace MailClient.Resources
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
	internal class UI_base
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (UI_base.resourceMan == null)
				{
					ResourceManager resourceManager = new ResourceManager("MailClient.Resources.UI_base", typeof(UI_base).Assembly);
					UI_base.resourceMan = resourceManager;
				}
				return UI_base.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return UI_base.resourceCulture;
			}
			set
			{
				UI_base.resourceCulture = value;
			}
		}

		internal static string Account
		{
			get
			{
				return UI_base.ResourceManager.GetString("Account", UI_base.resourceCulture);
			}
		}

		internal static string AnAttemptToConnectTo0
		{
			get
			{
				return UI_base.ResourceManager.GetString("AnAttemptToConnectTo0", UI_base.resourceCulture);
			}
		}

		internal static string Anniversary
		{
			get
			{
				return UI_base.ResourceManager.GetString("Anniversary", UI_base.resourceCulture);
			}
		}

		internal static string AskRemoveContact
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskRemoveContact", UI_base.resourceCulture);
			}
		}

		internal static string AskRemoveContacts
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskRemoveContacts", UI_base.resourceCulture);
			}
		}

		internal static string AskRemoveEvent
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskRemoveEvent", UI_base.resourceCulture);
			}
		}

		internal static string AskRemoveEvents
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskRemoveEvents", UI_base.resourceCulture);
			}
		}

		internal static string AskRemoveMail
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskRemoveMail", UI_base.resourceCulture);
			}
		}

		internal static string AskRemoveMails
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskRemoveMails", UI_base.resourceCulture);
			}
		}

		internal static string AskRemoveTask
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskRemoveTask", UI_base.resourceCulture);
			}
		}

		internal static string AskremoveTasks
		{
			get
			{
				return UI_base.ResourceManager.GetString("AskremoveTasks", UI_base.resourceCulture);
			}
		}

		internal static string AssistantsName
		{
			get
			{
				return UI_base.ResourceManager.GetString("AssistantsName", UI_base.resourceCulture);
			}
		}

		internal static string AssistantsPhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("AssistantsPhone", UI_base.resourceCulture);
			}
		}

		internal static string Attachment
		{
			get
			{
				return UI_base.ResourceManager.GetString("Attachment", UI_base.resourceCulture);
			}
		}

		internal static string BankAccount
		{
			get
			{
				return UI_base.ResourceManager.GetString("BankAccount", UI_base.resourceCulture);
			}
		}

		internal static string Birthday
		{
			get
			{
				return UI_base.ResourceManager.GetString("Birthday", UI_base.resourceCulture);
			}
		}

		internal static string CalendarRequestURI
		{
			get
			{
				return UI_base.ResourceManager.GetString("CalendarRequestURI", UI_base.resourceCulture);
			}
		}

		internal static string CalendarURI
		{
			get
			{
				return UI_base.ResourceManager.GetString("CalendarURI", UI_base.resourceCulture);
			}
		}

		internal static string CarPhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("CarPhone", UI_base.resourceCulture);
			}
		}

		internal static string Category
		{
			get
			{
				return UI_base.ResourceManager.GetString("Category", UI_base.resourceCulture);
			}
		}

		internal static string Children
		{
			get
			{
				return UI_base.ResourceManager.GetString("Children", UI_base.resourceCulture);
			}
		}

		internal static string Comment
		{
			get
			{
				return UI_base.ResourceManager.GetString("Comment", UI_base.resourceCulture);
			}
		}

		internal static string Company
		{
			get
			{
				return UI_base.ResourceManager.GetString("Company", UI_base.resourceCulture);
			}
		}

		internal static string CompanyPhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("CompanyPhone", UI_base.resourceCulture);
			}
		}

		internal static string Completed
		{
			get
			{
				return UI_base.ResourceManager.GetString("Completed", UI_base.resourceCulture);
			}
		}

		internal static string ConnectingTo0Failed
		{
			get
			{
				return UI_base.ResourceManager.GetString("ConnectingTo0Failed", UI_base.resourceCulture);
			}
		}

		internal static string ContactIcon
		{
			get
			{
				return UI_base.ResourceManager.GetString("ContactIcon", UI_base.resourceCulture);
			}
		}

		internal static string CouldNotSendErrorReport
		{
			get
			{
				return UI_base.ResourceManager.GetString("CouldNotSendErrorReport", UI_base.resourceCulture);
			}
		}

		internal static string Created
		{
			get
			{
				return UI_base.ResourceManager.GetString("Created", UI_base.resourceCulture);
			}
		}

		internal static string DeleteConfirmation
		{
			get
			{
				return UI_base.ResourceManager.GetString("DeleteConfirmation", UI_base.resourceCulture);
			}
		}

		internal static string DeleteRecurring0
		{
			get
			{
				return UI_base.ResourceManager.GetString("DeleteRecurring0", UI_base.resourceCulture);
			}
		}

		internal static string DeleteTheSeries
		{
			get
			{
				return UI_base.ResourceManager.GetString("DeleteTheSeries", UI_base.resourceCulture);
			}
		}

		internal static string DeleteThisOccurence
		{
			get
			{
				return UI_base.ResourceManager.GetString("DeleteThisOccurence", UI_base.resourceCulture);
			}
		}

		internal static string Department
		{
			get
			{
				return UI_base.ResourceManager.GetString("Department", UI_base.resourceCulture);
			}
		}

		internal static string Description
		{
			get
			{
				return UI_base.ResourceManager.GetString("Description", UI_base.resourceCulture);
			}
		}

		internal static string DontAskMeAgain
		{
			get
			{
				return UI_base.ResourceManager.GetString("DontAskMeAgain", UI_base.resourceCulture);
			}
		}

		internal static string Due
		{
			get
			{
				return UI_base.ResourceManager.GetString("Due", UI_base.resourceCulture);
			}
		}

		internal static string Email
		{
			get
			{
				return UI_base.ResourceManager.GetString("Email", UI_base.resourceCulture);
			}
		}

		internal static string Email2
		{
			get
			{
				return UI_base.ResourceManager.GetString("Email2", UI_base.resourceCulture);
			}
		}

		internal static string Email2DisplayAs
		{
			get
			{
				return UI_base.ResourceManager.GetString("Email2DisplayAs", UI_base.resourceCulture);
			}
		}

		internal static string Email3
		{
			get
			{
				return UI_base.ResourceManager.GetString("Email3", UI_base.resourceCulture);
			}
		}

		internal static string Email3DisplayAs
		{
			get
			{
				return UI_base.ResourceManager.GetString("Email3DisplayAs", UI_base.resourceCulture);
			}
		}

		internal static string EmailDisplayAs
		{
			get
			{
				return UI_base.ResourceManager.GetString("EmailDisplayAs", UI_base.resourceCulture);
			}
		}

		internal static string End
		{
			get
			{
				return UI_base.ResourceManager.GetString("End", UI_base.resourceCulture);
			}
		}

		internal static string FailedCreatingFile
		{
			get
			{
				return UI_base.ResourceManager.GetString("FailedCreatingFile", UI_base.resourceCulture);
			}
		}

		internal static string Fax
		{
			get
			{
				return UI_base.ResourceManager.GetString("Fax", UI_base.resourceCulture);
			}
		}

		internal static string FileAs
		{
			get
			{
				return UI_base.ResourceManager.GetString("FileAs", UI_base.resourceCulture);
			}
		}

		internal static string FileDoesNotExist
		{
			get
			{
				return UI_base.ResourceManager.GetString("FileDoesNotExist", UI_base.resourceCulture);
			}
		}

		internal static string Flag
		{
			get
			{
				return UI_base.ResourceManager.GetString("Flag", UI_base.resourceCulture);
			}
		}

		internal static string Folder
		{
			get
			{
				return UI_base.ResourceManager.GetString("Folder", UI_base.resourceCulture);
			}
		}

		internal static string FreebusyURL
		{
			get
			{
				return UI_base.ResourceManager.GetString("FreebusyURL", UI_base.resourceCulture);
			}
		}

		internal static string From
		{
			get
			{
				return UI_base.ResourceManager.GetString("From", UI_base.resourceCulture);
			}
		}

		internal static string FullName
		{
			get
			{
				return UI_base.ResourceManager.GetString("FullName", UI_base.resourceCulture);
			}
		}

		internal static string Gender
		{
			get
			{
				return UI_base.ResourceManager.GetString("Gender", UI_base.resourceCulture);
			}
		}

		internal static string GivenName
		{
			get
			{
				return UI_base.ResourceManager.GetString("GivenName", UI_base.resourceCulture);
			}
		}

		internal static string Hobbies
		{
			get
			{
				return UI_base.ResourceManager.GetString("Hobbies", UI_base.resourceCulture);
			}
		}

		internal static string HomeAddressCity
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomeAddressCity", UI_base.resourceCulture);
			}
		}

		internal static string HomeAddressCountry
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomeAddressCountry", UI_base.resourceCulture);
			}
		}

		internal static string HomeAddressCounty
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomeAddressCounty", UI_base.resourceCulture);
			}
		}

		internal static string HomeAddressMailingName
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomeAddressMailingName", UI_base.resourceCulture);
			}
		}

		internal static string HomeAddressStreet
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomeAddressStreet", UI_base.resourceCulture);
			}
		}

		internal static string HomeAddressZip
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomeAddressZip", UI_base.resourceCulture);
			}
		}

		internal static string HomeFax
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomeFax", UI_base.resourceCulture);
			}
		}

		internal static string HomePhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomePhone", UI_base.resourceCulture);
			}
		}

		internal static string HomePhone2
		{
			get
			{
				return UI_base.ResourceManager.GetString("HomePhone2", UI_base.resourceCulture);
			}
		}

		internal static string Icon
		{
			get
			{
				return UI_base.ResourceManager.GetString("Icon", UI_base.resourceCulture);
			}
		}

		internal static string Ignore
		{
			get
			{
				return UI_base.ResourceManager.GetString("Ignore", UI_base.resourceCulture);
			}
		}

		internal static string IsARecurring1DoYouWant
		{
			get
			{
				return UI_base.ResourceManager.GetString("IsARecurring1DoYouWant", UI_base.resourceCulture);
			}
		}

		internal static string JobTitle
		{
			get
			{
				return UI_base.ResourceManager.GetString("JobTitle", UI_base.resourceCulture);
			}
		}

		internal static string Languages
		{
			get
			{
				return UI_base.ResourceManager.GetString("Languages", UI_base.resourceCulture);
			}
		}

		internal static string Location
		{
			get
			{
				return UI_base.ResourceManager.GetString("Location", UI_base.resourceCulture);
			}
		}

		internal static string ManagersName
		{
			get
			{
				return UI_base.ResourceManager.GetString("ManagersName", UI_base.resourceCulture);
			}
		}

		internal static string ManagersPhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("ManagersPhone", UI_base.resourceCulture);
			}
		}

		internal static string MiddleName
		{
			get
			{
				return UI_base.ResourceManager.GetString("MiddleName", UI_base.resourceCulture);
			}
		}

		internal static string MobilePhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("MobilePhone", UI_base.resourceCulture);
			}
		}

		internal static string Nickname
		{
			get
			{
				return UI_base.ResourceManager.GetString("Nickname", UI_base.resourceCulture);
			}
		}

		internal static string Office
		{
			get
			{
				return UI_base.ResourceManager.GetString("Office", UI_base.resourceCulture);
			}
		}

		internal static string OpenAccountSettings
		{
			get
			{
				return UI_base.ResourceManager.GetString("OpenAccountSettings", UI_base.resourceCulture);
			}
		}

		internal static string OpeningRecurring0
		{
			get
			{
				return UI_base.ResourceManager.GetString("OpeningRecurring0", UI_base.resourceCulture);
			}
		}

		internal static string OpenTheSeries
		{
			get
			{
				return UI_base.ResourceManager.GetString("OpenTheSeries", UI_base.resourceCulture);
			}
		}

		internal static string OpenThisOccurence
		{
			get
			{
				return UI_base.ResourceManager.GetString("OpenThisOccurence", UI_base.resourceCulture);
			}
		}

		internal static string OtherAddressCity
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherAddressCity", UI_base.resourceCulture);
			}
		}

		internal static string OtherAddressCountry
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherAddressCountry", UI_base.resourceCulture);
			}
		}

		internal static string OtherAddressCounty
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherAddressCounty", UI_base.resourceCulture);
			}
		}

		internal static string OtherAddressMailingName
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherAddressMailingName", UI_base.resourceCulture);
			}
		}

		internal static string OtherAddressStreet
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherAddressStreet", UI_base.resourceCulture);
			}
		}

		internal static string OtherAddressZip
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherAddressZip", UI_base.resourceCulture);
			}
		}

		internal static string OtherIM
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherIM", UI_base.resourceCulture);
			}
		}

		internal static string OtherPhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("OtherPhone", UI_base.resourceCulture);
			}
		}

		internal static string Percent
		{
			get
			{
				return UI_base.ResourceManager.GetString("Percent", UI_base.resourceCulture);
			}
		}

		internal static string Prefix
		{
			get
			{
				return UI_base.ResourceManager.GetString("Prefix", UI_base.resourceCulture);
			}
		}

		internal static string Priority
		{
			get
			{
				return UI_base.ResourceManager.GetString("Priority", UI_base.resourceCulture);
			}
		}

		internal static string Profession
		{
			get
			{
				return UI_base.ResourceManager.GetString("Profession", UI_base.resourceCulture);
			}
		}

		internal static string Received
		{
			get
			{
				return UI_base.ResourceManager.GetString("Received", UI_base.resourceCulture);
			}
		}

		internal static string Recurring
		{
			get
			{
				return UI_base.ResourceManager.GetString("Recurring", UI_base.resourceCulture);
			}
		}

		internal static string ReferredBy
		{
			get
			{
				return UI_base.ResourceManager.GetString("ReferredBy", UI_base.resourceCulture);
			}
		}

		internal static string Reminder
		{
			get
			{
				return UI_base.ResourceManager.GetString("Reminder", UI_base.resourceCulture);
			}
		}

		internal static string Salutation
		{
			get
			{
				return UI_base.ResourceManager.GetString("Salutation", UI_base.resourceCulture);
			}
		}

		internal static string Sent
		{
			get
			{
				return UI_base.ResourceManager.GetString("Sent", UI_base.resourceCulture);
			}
		}

		internal static string Size
		{
			get
			{
				return UI_base.ResourceManager.GetString("Size", UI_base.resourceCulture);
			}
		}

		internal static string Spouse
		{
			get
			{
				return UI_base.ResourceManager.GetString("Spouse", UI_base.resourceCulture);
			}
		}

		internal static string Start
		{
			get
			{
				return UI_base.ResourceManager.GetString("Start", UI_base.resourceCulture);
			}
		}

		internal static string Status
		{
			get
			{
				return UI_base.ResourceManager.GetString("Status", UI_base.resourceCulture);
			}
		}

		internal static string Subject
		{
			get
			{
				return UI_base.ResourceManager.GetString("Subject", UI_base.resourceCulture);
			}
		}

		internal static string Suffix
		{
			get
			{
				return UI_base.ResourceManager.GetString("Suffix", UI_base.resourceCulture);
			}
		}

		internal static string Summary
		{
			get
			{
				return UI_base.ResourceManager.GetString("Summary", UI_base.resourceCulture);
			}
		}

		internal static string Surname
		{
			get
			{
				return UI_base.ResourceManager.GetString("Surname", UI_base.resourceCulture);
			}
		}

		internal static string To
		{
			get
			{
				return UI_base.ResourceManager.GetString("To", UI_base.resourceCulture);
			}
		}

		internal static string Unknown
		{
			get
			{
				return UI_base.ResourceManager.GetString("Unknown", UI_base.resourceCulture);
			}
		}

		internal static string Updated
		{
			get
			{
				return UI_base.ResourceManager.GetString("Updated", UI_base.resourceCulture);
			}
		}

		internal static string WebPage
		{
			get
			{
				return UI_base.ResourceManager.GetString("WebPage", UI_base.resourceCulture);
			}
		}

		internal static string WebPage2
		{
			get
			{
				return UI_base.ResourceManager.GetString("WebPage2", UI_base.resourceCulture);
			}
		}

		internal static string WebPage3
		{
			get
			{
				return UI_base.ResourceManager.GetString("WebPage3", UI_base.resourceCulture);
			}
		}

		internal static string WorkAddressCity
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkAddressCity", UI_base.resourceCulture);
			}
		}

		internal static string WorkAddressCountry
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkAddressCountry", UI_base.resourceCulture);
			}
		}

		internal static string WorkAddressCounty
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkAddressCounty", UI_base.resourceCulture);
			}
		}

		internal static string WorkAddressMailingName
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkAddressMailingName", UI_base.resourceCulture);
			}
		}

		internal static string WorkAddressStreet
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkAddressStreet", UI_base.resourceCulture);
			}
		}

		internal static string WorkAddressZip
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkAddressZip", UI_base.resourceCulture);
			}
		}

		internal static string WorkPhone
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkPhone", UI_base.resourceCulture);
			}
		}

		internal static string WorkPhone2
		{
			get
			{
				return UI_base.ResourceManager.GetString("WorkPhone2", UI_base.resourceCulture);
			}
		}

		internal UI_base()
		{
		}

		internal static string Attending
		{
			get
			{
				return UI_base.ResourceManager.GetString("Attending", UI_base.resourceCulture);
			}
		}

		internal static string MaybeAttending
		{
			get
			{
				return UI_base.ResourceManager.GetString("MaybeAttending", UI_base.resourceCulture);
			}
		}

		internal static string MenuHelpDumpHeap
		{
			get
			{
				return UI_base.ResourceManager.GetString("MenuHelpDumpHeap", UI_base.resourceCulture);
			}
		}

		internal static string NotAttending
		{
			get
			{
				return UI_base.ResourceManager.GetString("NotAttending", UI_base.resourceCulture);
			}
		}
	}
}
