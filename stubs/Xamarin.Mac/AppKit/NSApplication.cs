// Stand-in for the macOS host (Xamarin.Mac, AppKit): the application object of this process, the
// running programs and system sounds, done with .NET means.
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Foundation;

namespace AppKit
{
	public class NSApplication : NSObject
	{
		public static NSApplication SharedApplication { get; } = new NSApplication();

		/// <summary>Runs the action on the thread of the program's windows (at once when there are none).</summary>
		public void BeginInvokeOnMainThread(Action action)
		{
			var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
			if (form != null)
				form.BeginInvoke(action);
			else
				action();
		}

		public void InvokeOnMainThread(Action action)
		{
			var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
			if (form != null && form.InvokeRequired)
				form.Invoke(action);
			else
				action();
		}
	}

	[Flags]
	public enum NSApplicationActivationOptions : ulong
	{
		Default = 0,
		ActivateAllWindows = 1,
		ActivateIgnoringOtherWindows = 2,
	}

	public class NSRunningApplication : NSObject
	{
		readonly Process process;

		NSRunningApplication(Process process, string bundleIdentifier)
		{
			this.process = process;
			BundleIdentifier = bundleIdentifier;
		}

		public string BundleIdentifier { get; }

		public string LocalizedName => process.ProcessName;

		public int ProcessIdentifier => process.Id;

		public bool Terminated => process.HasExited;

		public static NSRunningApplication CurrentApplication =>
			new NSRunningApplication(Process.GetCurrentProcess(), NSBundle.MainBundle.BundleIdentifier);

		/// <summary>
		/// The running programs with the bundle identifier. A process here has a bundle identifier
		/// only when it is this program, so only this program can be found.
		/// </summary>
		public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
		{
			var current = CurrentApplication;
			return bundleIdentifier != null && current.BundleIdentifier == bundleIdentifier ? new[] { current } : new NSRunningApplication[0];
		}

		public bool Activate(NSApplicationActivationOptions options)
		{
			if (process.Id != Process.GetCurrentProcess().Id)
				return false;
			var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
			form?.Activate();
			return form != null;
		}
	}
}
