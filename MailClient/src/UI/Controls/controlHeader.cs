/*
 * Builds a message header from labels: a bold subject line, a two-column table with one row per
 * present field, and a hidden warning panel, all docked to the top of an auto-sizing control.
 * LoadMail clears the table through clearFields and adds a row with addField for each envelope
 * value that is set and for the view's attachments, then optionally hides the warning. SetWarning
 * shows or hides the warning panel and its link on its own, and a click on the link raises
 * WarningClick through OnWarningClick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MailClient.Mail;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The header above a shown message: sender, recipients, subject, date and attachments, and
    /// below them a warning line (remote content blocked, message not downloaded) with a link
    /// that raises WarningClick.
    /// </summary>
    public class controlHeader : UserControl
    {
        private readonly TableLayoutPanel table;
        private readonly Label labelSubject;
        private readonly Panel panelWarning;
        private readonly Label labelWarning;
        private readonly LinkLabel linkWarning;
        /// <summary>
        /// Owned by the header and disposed in Dispose; the subject label only uses it.
        /// </summary>
        private readonly Font boldFont;

        public event EventHandler WarningClick;

        public controlHeader()
        {
            this.SuspendLayout();
            // Taken from the control's font at construction, so a later Font change does not reach
            // the subject.
            boldFont = new Font(this.Font, FontStyle.Bold);

            labelSubject = new Label();
            labelSubject.AutoSize = true;
            labelSubject.Dock = DockStyle.Top;
            labelSubject.Font = boldFont;
            labelSubject.Padding = new Padding(4, 4, 4, 2);
            labelSubject.UseMnemonic = false;

            table = new TableLayoutPanel();
            table.AutoSize = true;
            table.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            table.ColumnCount = 2;
            // The first column sizes to the widest field name and the second takes the remaining
            // width.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            table.Dock = DockStyle.Top;
            table.Padding = new Padding(2, 0, 2, 4);

            labelWarning = new Label();
            labelWarning.AutoSize = true;
            labelWarning.UseMnemonic = false;
            linkWarning = new LinkLabel();
            linkWarning.AutoSize = true;
            linkWarning.LinkClicked += delegate { OnWarningClick(EventArgs.Empty); };

            FlowLayoutPanel warningLine = new FlowLayoutPanel();
            warningLine.AutoSize = true;
            warningLine.Dock = DockStyle.Top;
            warningLine.WrapContents = true;
            warningLine.Controls.Add(labelWarning);
            warningLine.Controls.Add(linkWarning);

            panelWarning = new Panel();
            panelWarning.AutoSize = true;
            panelWarning.BackColor = SystemColors.Info;
            panelWarning.ForeColor = SystemColors.InfoText;
            panelWarning.Dock = DockStyle.Top;
            // Stays hidden until SetWarning is called with a non-null text.
            panelWarning.Visible = false;
            panelWarning.Controls.Add(warningLine);

            // Docked controls stack from the last added: subject, fields, then the warning.
            this.Controls.Add(panelWarning);
            this.Controls.Add(table);
            this.Controls.Add(labelSubject);
            // Grow and shrink let the header's height follow the rows and the warning line as they
            // appear and go.
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Dock = DockStyle.Top;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Empties the header.
        /// </summary>
        public void Clear()
        {
            labelSubject.Text = String.Empty;
            clearFields();
        }

        /// <summary>
        /// Shows the header of the mail and the attachments of its view. clearWarning hides the
        /// warning line.
        /// </summary>
        public void LoadMail(IMail mail, MailView view, bool clearWarning)
        {
            // Layout is held while the rows are rebuilt and done once by ResumeLayout(true) at the
            // end.
            this.SuspendLayout();
            clearFields();

            IMailEnvelope envelope = mail.Envelope;
            labelSubject.Text = envelope.Subject ?? String.Empty;
            if (envelope.From != null)
            {
                addField(Resources.UI.Controls_base.From, envelope.From.ToString());
            }
            if (envelope.To != null && envelope.To.Count > 0)
            {
                addField(Resources.UI.Controls_base.To, join(envelope.To));
            }
            if (envelope.CC != null && envelope.CC.Count > 0)
            {
                addField(Resources.UI.Controls_base.Cc, join(envelope.CC));
            }
            // DateTime.MinValue stands for no date, and then the Date row is left out.
            if (envelope.OriginationDate != DateTime.MinValue)
            {
                // ToLocalTime treats an Unspecified kind as UTC; "f" gives the long date with the
                // short time in the current culture.
                addField(Resources.UI.Controls_base.Date, envelope.OriginationDate.ToLocalTime().ToString("f", CultureInfo.CurrentCulture));
            }
            if (view != null && view.Attachments.Count > 0)
            {
                List<string> names = new List<string>();
                foreach (Attachment attachment in view.Attachments)
                {
                    names.Add(attachment.DisplayName);
                }
                addField(Resources.UI.Controls_base.Attachment, String.Join(", ", names.ToArray()));
            }

            // With false, whatever warning SetWarning last set stays shown over the new mail.
            if (clearWarning)
            {
                SetWarning(null, null);
            }
            this.ResumeLayout(true);
        }

        /// <summary>
        /// Shows the warning text with the link after it; a null text hides the line, a null link
        /// shows the text alone.
        /// </summary>
        public void SetWarning(string text, string link)
        {
            labelWarning.Text = text ?? String.Empty;
            linkWarning.Text = link ?? String.Empty;
            linkWarning.Visible = link != null;
            // The text alone decides the panel: SetWarning(null, link) still hides the whole line,
            // link included.
            panelWarning.Visible = text != null;
        }

        protected virtual void OnWarningClick(EventArgs e)
        {
            if (WarningClick != null)
            {
                WarningClick(this, e);
            }
        }

        private void clearFields()
        {
            table.SuspendLayout();
            while (table.Controls.Count > 0)
            {
                // Disposing a control removes it from the table's Controls, so the loop keeps
                // taking index 0 until the table is empty.
                table.Controls[0].Dispose();
            }
            table.RowStyles.Clear();
            // Setting RowCount back to 0 makes addField's first new row row 0.
            table.RowCount = 0;
            table.ResumeLayout();
        }

        private void addField(string name, string value)
        {
            Label nameLabel = new Label();
            nameLabel.AutoSize = true;
            nameLabel.ForeColor = SystemColors.GrayText;
            nameLabel.Text = name + ":";
            // With UseMnemonic off, an ampersand in a name or address shows as itself instead of
            // underlining the next letter.
            nameLabel.UseMnemonic = false;

            Label valueLabel = new Label();
            valueLabel.AutoSize = true;
            valueLabel.Text = value;
            valueLabel.UseMnemonic = false;

            // Rows grow one at a time: after From and To, RowCount is 2, so a Date field goes into
            // row index 2, with its name in column 0 and its value in column 1.
            table.RowCount++;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.Controls.Add(nameLabel, 0, table.RowCount - 1);
            table.Controls.Add(valueLabel, 1, table.RowCount - 1);
        }

        private static string join(IEnumerable<MailAddress> addresses)
        {
            List<string> parts = new List<string>();
            foreach (MailAddress address in addresses)
            {
                // Each address appears in its ToString form, separated by commas.
                parts.Add(address.ToString());
            }
            return String.Join(", ", parts.ToArray());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                boldFont.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
