using System;
using System.IO;

namespace MailClient.Tests.Storage
{
    /// <summary>
    /// Runs test steps against a profile in a temporary folder, each step in its own application
    /// domain: the storage layer keeps its open database and folder tree in static state, so a
    /// fresh domain is a fresh start of the program on the same files.
    /// </summary>
    internal static class ProfileDomain
    {
        /// <summary>
        /// A new empty profile folder, ending with a path separator.
        /// </summary>
        public static string NewProfile()
        {
            string location = Path.Combine(Path.GetTempPath(), "mc-storage-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(location);
            return location;
        }

        /// <summary>
        /// The profile folder of the domain a step runs in.
        /// </summary>
        public static string Current
        {
            get { return (string)AppDomain.CurrentDomain.GetData("profile"); }
        }

        /// <summary>
        /// Opens the profile in a new domain and runs the step there. The domain is kept: under Mono,
        /// unloading domains that made windows and threads breaks the runtime's locks and the X error
        /// handler, and the test host aborts later.
        /// </summary>
        public static void Run(string profile, CrossAppDomainDelegate step)
        {
            // Mono creates domains safely one at a time only.
            lock (typeof(ProfileDomain))
                RunLocked(profile, step);
        }

        private static void RunLocked(string profile, CrossAppDomainDelegate step)
        {
            AppDomain domain = AppDomain.CreateDomain("storage-test", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("profile", profile);
            domain.SetData("step", step);
            domain.DoCallBack(Open);
            domain.DoCallBack(RunStep);
            string error = (string)domain.GetData("error");
            if (error != null)
                throw new Xunit.Sdk.XunitException(error);
        }

        /// <summary>
        /// Runs the step; a failure is passed back as text, which crosses domains whatever the
        /// exception type.
        /// </summary>
        private static void RunStep()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("step"))();
            }
            catch (Exception e)
            {
                AppDomain.CurrentDomain.SetData("error", e.ToString());
            }
        }

        /// <summary>
        /// Points the settings at the profile, as the start does.
        /// </summary>
        private static void Open()
        {
            MailClient.Settings.Settings.Instance = new MailClient.Settings.Settings(new MailClient.Storage.Data.DataStore(Current + "settings.dat"));
        }
    }
}
