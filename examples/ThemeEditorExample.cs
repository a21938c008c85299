using System;
using MailClient.Interop;

namespace Examples
{
    /// <summary>
    /// The theme editor's side of its channel to the running program: finds the program of a
    /// profile folder (the first argument), pings it, and marks a change as the editor's
    /// monitoring handler does.
    /// </summary>
    internal static class ThemeEditorExample
    {
        public static void Run(string[] args)
        {
            string profile = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
            Console.WriteLine("program of " + profile + " runs: " + InterProcessThemeClient.PreviousInstanceExists(profile));
            IThemeEditorApplication application = InterProcessThemeClient.ConnectToPreviousInstance(profile);
            Console.WriteLine("ping: " + application.Ping() + ", process " + application.ProcessId() + ", instance hash '" + application.GetInstanceHash() + "'");

            MonitoringHandler handler = new MonitoringHandler();
            DateTime made = handler.LastChange;
            System.Threading.Thread.Sleep(10);
            handler.UpdateLastChange();
            Console.WriteLine("last change " + made.ToString("HH:mm:ss.fff") + ", after an update " + handler.LastChange.ToString("HH:mm:ss.fff"));
        }
    }
}
