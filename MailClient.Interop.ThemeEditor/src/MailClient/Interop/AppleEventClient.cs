/*
 * Serves IThemeEditorApplication with fixed answers: ProcessId gives 0, Ping gives "pong",
 * GetInstanceHash gives an empty string, and Activate only calls an empty helper. RenrilioAppName
 * looks up a running app by bundle identifier and caches its localized name.
 */
using Foundation;
using ObjCRuntime;
using System.Runtime.CompilerServices;

namespace MailClient.Interop;

public class AppleEventClient : IThemeEditorApplication {
    private const string defaultBundleId = "com.example.mailapp.desktop";
    private const string defaultRenrilioBundleName = "Mailbox App";

    private string renrilioAppName;

    public int ProcessId() {
        return 0;
    }

    /// <summary>
    /// Falls back to the constant when there is no main bundle or it has no identifier.
    /// </summary>
    protected string RenrilioBundleIdentifier => NSBundle.MainBundle?.BundleIdentifier ?? defaultBundleId;

    protected string RenrilioAppName {
        get {
            // The name is cached once found, and so is the fallback name, so an app launched later
            // is not seen.
            if (renrilioAppName == null) {
                var runningApplications = AppKit.NSRunningApplication.GetRunningApplications(RenrilioBundleIdentifier);
                if (runningApplications.Length > 0) {
                    // When several instances share the identifier, the first one in the array
                    // gives the name.
                    renrilioAppName = runningApplications[0].LocalizedName;
                }
                else {
                    renrilioAppName = defaultRenrilioBundleName;
                }
            }
            return renrilioAppName;
        }
    }

    public void Activate() {
        NotImplemented();
    }

    public string GetInstanceHash() {
        NotImplemented();
        return string.Empty;
    }

    public string Ping() {
        return "pong";
    }

    static void NotImplemented([CallerMemberName] string name = "")
    {

    }
}
