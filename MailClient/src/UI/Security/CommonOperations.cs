using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MailClient.Resources.UI;
using MailClient.Security;

namespace MailClient.UI.Security
{
    /// <summary>
    /// What the certificate windows do alike: import a certificate from a file.
    /// </summary>
    public static class CommonOperations
    {
        /// <summary>
        /// Which certificates an import takes: personal ones (with their private key, from a
        /// .pfx/.p12 file), other people's (without), or either.
        /// </summary>
        public enum CertificateFilter
        {
            all,
            personal,
            others
        }

        /// <summary>
        /// Asks for a certificate file (and the password of a protected one), adds the
        /// certificate to the program's certificates and returns it; null when cancelled or
        /// when the file holds no certificate of the wanted kind.
        /// </summary>
        public static ICertificate ImportCertificateFromFile(CertificateFilter filter)
        {
            string personalFiles = "*.pfx;*.p12";
            string otherFiles = "*.cer;*.crt;*.der;*.pem";
            string patterns = filter == CertificateFilter.personal ? personalFiles
                : filter == CertificateFilter.others ? otherFiles
                : personalFiles + ";" + otherFiles;

            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = Controls_base.CertificateFileFilter + " (" + patterns + ")|" + patterns;
                if (dialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
                {
                    return null;
                }

                try
                {
                    X509Certificate2 certificate;
                    try
                    {
                        certificate = new X509Certificate2(dialog.FileName, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                    }
                    catch (CryptographicException)
                    {
                        // A protected file: the password is asked for once.
                        string password = askPassword();
                        if (password == null)
                        {
                            return null;
                        }
                        certificate = new X509Certificate2(dialog.FileName, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                    }

                    if ((filter == CertificateFilter.personal && !certificate.HasPrivateKey) || (filter == CertificateFilter.others && certificate.HasPrivateKey))
                    {
                        MessageBox.Show(Controls_base.CertificateImportFailed, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }

                    ICertificate result = SecurityManager.Instance.AddCertificate(certificate);
                    MessageBox.Show(Controls_base.CertificateImported, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return result;
                }
                catch (CryptographicException e)
                {
                    MessageBox.Show(Controls_base.CertificateImportFailed + ": " + e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }
        }

        /// <summary>
        /// A small dialog with a password box; null when cancelled.
        /// </summary>
        private static string askPassword()
        {
            using (Form form = new Form())
            using (TextBox password = new TextBox())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                form.Text = Controls_base.EnterCertificatePassword;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(300, 70);

                password.UseSystemPasswordChar = true;
                password.SetBounds(10, 10, 280, 20);
                ok.Text = Controls_base.Open;
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(130, 40, 75, 23);
                cancel.Text = Controls_base.Cancel;
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(215, 40, 75, 23);
                form.Controls.AddRange(new Control[] { password, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                return form.ShowDialog(Form.ActiveForm) == DialogResult.OK ? password.Text : null;
            }
        }
    }
}
