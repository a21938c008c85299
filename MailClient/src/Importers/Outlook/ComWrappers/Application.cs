/*
 * Starts a new Outlook application through its COM class and holds it in the auto-release base.
 * Each member forwards to that COM object. GetNamespace wraps the returned namespace in a
 * NameSpace wrapper.
 */
using Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
    class Application : AutoReleaseComObject<_Application>
    {
        public Application() : base(new Microsoft.Office.Interop.Outlook.ApplicationClass()) { }

        public string Version { get { return ComObject.Version; } }

        public NameSpace GetNamespace(string type)
        {
            return new NameSpace(ComObject.GetNamespace(type));
        }

        public void GetNewNickNames(ref object pvar)
        {
            ComObject.GetNewNickNames(ref pvar);
        }

        public bool IsSearchSynchronous(string lookInFolders)
        {
            return ComObject.IsSearchSynchronous(lookInFolders);
        }

        public void Quit()
        {
            ComObject.Quit();
        }
    }
}
