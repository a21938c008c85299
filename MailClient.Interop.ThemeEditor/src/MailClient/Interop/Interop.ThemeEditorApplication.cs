/*
 * Members exposed by a handle to a previous instance, implemented by AppleEventClient.
 */
namespace MailClient.Interop;

public interface IThemeEditorApplication {
    int ProcessId();
    string GetInstanceHash();
    void Activate();
    string Ping();
}
