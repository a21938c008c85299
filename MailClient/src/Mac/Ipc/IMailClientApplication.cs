using System;
using System.Threading.Tasks;

namespace MailClient.Interop.MailClientApplication
{
    /// <summary>
    /// Calls that other processes (the share extension, notifications, Spotlight, scripts) make on
    /// the running main application of a profile.
    /// </summary>
    public interface IMailClientApplication : IDisposable
    {
        void Activate();
        void MapiSendMail(string filename);
        void NewMessage(string mailto);
        void NewEvent();
        void NewTask();
        void NewContact();
        void NewNote();
        void NewChatMessage();
        void NewFormMain(UIElement uiElement);
        void OpenFile(string filename);
        void OpenFiles(string[] filenames);
        void OpenMessage(string filename);
        void OpenUrl(string url);
        void OpenItem(string id);
        void Subscribe(string url);
        void StartBackup();
        void OpenCustomUrl(string url);
        string Ping();
        void ProcessToastNotification(string args);
        void ApplyTheme(string themeFile);
        Task<string> PickThemeGroup();
    }

    /// <summary>
    /// The part of the user interface a new main window opens with.
    /// </summary>
    public enum UIElement
    {
        Main,
    }
}
