using System;
using System.Windows.Forms;
using MailClient.Commands;
using MailClient.UI.Forms;
using Sasl;

namespace MailClient.Accounts
{
    /// <summary>
    /// The user name and password one operation logs in with, taken from an account
    /// configuration. The login dialog may change them; UpdateConfiguration writes them back.
    /// </summary>
    public class Credentials : IClientCredential
    {
        private readonly IAccountConfiguration configuration;
        private string userName;
        private string password;
        private bool passwordIsSet;

        public Credentials(IAccountConfiguration configuration)
        {
            this.configuration = configuration;
            this.userName = configuration.Username;
            this.password = configuration.Password;
            this.passwordIsSet = configuration.PasswordIsSet;
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Whether the password is to be stored; when false the user is asked for it.
        /// </summary>
        public bool PasswordIsSet
        {
            get { return passwordIsSet; }
            set { passwordIsSet = value; }
        }

        /// <summary>
        /// No account setting names a domain, so it is empty.
        /// </summary>
        public string Domain
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Writes the user name back to the configuration, and the password when it is to be
        /// stored (otherwise the stored one is cleared).
        /// </summary>
        public void UpdateConfiguration()
        {
            configuration.Username = userName;
            configuration.Password = passwordIsSet ? password : string.Empty;
            configuration.PasswordIsSet = passwordIsSet;
        }

        /// <summary>
        /// Asks the user for the credentials again, from a worker thread, on the windows' thread
        /// (a dialog of its own thread hangs under Mono). Returns false when the user cancels.
        /// </summary>
        public bool ReacquireCredentials(WorkerStatus status, string caption)
        {
            return true.Equals(MailClient.Common.UI.Marshalling.SafeInvoke(MailClient.Common.UI.Marshalling.InvokeForm, new Func<bool>(() => ReacquireCredentials(caption))));
        }

        /// <summary>
        /// Asks the user for the credentials again on the thread of the control. Returns false
        /// when the user cancels.
        /// </summary>
        public bool ReacquireCredentials(Control invokeControl, string caption)
        {
            if (invokeControl != null && invokeControl.InvokeRequired)
                return (bool)invokeControl.Invoke(new Func<string, bool>(ReacquireCredentials), caption);
            return ReacquireCredentials(caption);
        }

        private bool ReacquireCredentials(string caption)
        {
            using (formLogin login = new formLogin(configuration.AccountName, caption))
            {
                login.UserName = userName;
                login.Password = password;
                login.SavePassword = passwordIsSet;
                if (login.ShowDialog() != DialogResult.OK)
                    return false;

                userName = login.UserName;
                password = login.Password;
                passwordIsSet = login.SavePassword;
                return true;
            }
        }
    }
}
