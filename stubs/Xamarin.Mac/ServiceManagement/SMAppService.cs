// Stand-in for the macOS host (Xamarin.Mac, ServiceManagement): the program's login item. There is
// no login-item service here; registration is kept for the life of the process.
using Foundation;

namespace ServiceManagement
{
	public enum SMAppServiceStatus : long
	{
		NotRegistered = 0,
		Enabled = 1,
		RequiresApproval = 2,
		NotFound = 3,
	}

	public class SMAppService : NSObject
	{
		public static SMAppService MainApp { get; } = new SMAppService();

		public SMAppServiceStatus Status { get; private set; }

		public bool Register(out NSError error)
		{
			error = null;
			Status = SMAppServiceStatus.Enabled;
			return true;
		}

		public bool Unregister(out NSError error)
		{
			error = null;
			if (Status == SMAppServiceStatus.NotRegistered)
			{
				error = new NSError(new NSString("SMAppServiceErrorDomain"), 3, new NSDictionary(new NSString("NSLocalizedDescription"), new NSString("The login item is not registered.")));
				return false;
			}
			Status = SMAppServiceStatus.NotRegistered;
			return true;
		}

		/// <summary>There are no system settings to open here.</summary>
		public static void OpenSystemSettingsLoginItems()
		{
		}
	}
}
