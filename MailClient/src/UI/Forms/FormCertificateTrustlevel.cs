/*
 * Dialog that shows a certificate's subject, issuer and validity dates, with three radio buttons
 * for its trust level. The buttons start from the certificate's IsTrusted and IsRevocated flags.
 * OK writes the chosen button back to those two flags before the dialog closes; Cancel closes
 * without touching the certificate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MailClient.Security;

namespace MailClient.UI.Forms
{
    /// <summary>
    /// Shows whom a certificate was issued to and by, and lets the user set how far it is trusted:
    /// trusted, not trusted or revoked. OK writes the choice to the certificate's flags (which the
    /// certificate stores) and closes with DialogResult.OK.
    /// </summary>
    public class FormCertificateTrustlevel : ThemeForm
    {
        private readonly ICertificate certificate;
        private RadioButton radioTrusted;
        private RadioButton radioNotTrusted;
        private RadioButton radioRevocated;

        public FormCertificateTrustlevel(ICertificate certificate)
        {
            this.certificate = certificate;

            Label label = new Label();
            label.Text = "Issued to: " + certificate.FriendlyIdentification + Environment.NewLine +
                "Issued by: " + certificate.Issuer + Environment.NewLine +
                "Valid: " + certificate.NotBefore.ToShortDateString() + " - " + certificate.NotAfter.ToShortDateString();
            label.SetBounds(12, 12, 376, 60);

            // Revoked wins over trusted: a certificate flagged both trusted and revoked starts on
            // Revoked. In every flag combination exactly one of these three starts checked.
            radioTrusted = new RadioButton { Text = "Trusted", Checked = certificate.IsTrusted && !certificate.IsRevocated };
            radioTrusted.SetBounds(12, 80, 376, 22);
            radioNotTrusted = new RadioButton { Text = "Not trusted", Checked = !certificate.IsTrusted && !certificate.IsRevocated };
            radioNotTrusted.SetBounds(12, 104, 376, 22);
            radioRevocated = new RadioButton { Text = "Revoked", Checked = certificate.IsRevocated };
            radioRevocated.SetBounds(12, 128, 376, 22);

            // The Click handler runs first, and then the button's DialogResult closes the dialog
            // with OK.
            Button buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttonOK.SetBounds(232, 164, 75, 23);
            buttonOK.Click += buttonOK_Click;
            Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttonCancel.SetBounds(313, 164, 75, 23);

            Controls.AddRange(new Control[] { label, radioTrusted, radioNotTrusted, radioRevocated, buttonOK, buttonCancel });
            // Enter acts as OK and Escape as Cancel.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(400, 199);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Trust level";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Both flags come from the buttons: Revoked gives revoked and not trusted, Not trusted
            // clears both, and Trusted gives trusted and not revoked.
            certificate.IsRevocated = radioRevocated.Checked;
            certificate.IsTrusted = radioTrusted.Checked;
        }
    }
}
