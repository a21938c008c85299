/*
 * Shows the details of one communication history item in a sidebar panel, choosing the layout by
 * the item's type. Setting Value switches the child controls and the height. E-mails show the
 * message preview with open, save and zoom buttons. IMs show a copy button and a height fitted to
 * the text. Calls show neither. OnPaint then draws IM and call content directly on the form: the
 * type icon, a direction arrow, the date in bold, and either the message text or a call summary.
 * The preview zoom is read from and written to the "EmailPreviewZoomFactor" setting, so the level
 * carries over between uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Properties;
using MailClient.Resources.UI.Controls;
using MailClient.Storage;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Settings;
using MailClient.UI.Controls;
using MailClient.UI.Forms;
using MailClient.UI.History;
using MailClient.UI.Mail;
using SKYPE4COMLib;

namespace MailClient.UI.Forms.SidebarForms
{
    public partial class FormSidebarCommunicationHistoryDetails : FormSidebarDetails
    {
        CommunicationHistoryItem historyItem;

        public FormSidebarCommunicationHistoryDetails()
        {
            InitializeComponent();
            // Uses 70 when no zoom level has been stored yet.
            controlMessageDetail.Zoom = Settings.Settings.Instance.GetIntValue("EmailPreviewZoomFactor", 70);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The zoom buttons are hidden when the preview control cannot zoom.
            toolStripLookButtonZoomIn.Visible = toolStripLookButtonZoomOut.Visible = controlMessageDetail.CanZoom;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // E-mails are drawn by the preview control, so painting here covers only IM and call
            // items.
            if (historyItem == null)
            {
                return;
            }

            if (historyItem.Type == CommunicationHistoryItemType.IM)
            {
                drawIcons(e);

                // The date line starts 3 pixels right of the type icon and is 1.4 font heights
                // tall.
                Rectangle rectSubject = new Rectangle(new Point(Padding.Left + historyItem.Icon.Width + 3, Padding.Top), new Size(Width - Padding.Right - Padding.Right, (int)(1.4 * Font.Height)));
                int top = rectSubject.Bottom + 7;
                // Rounds the message area down to whole text lines so no line is cut through. For
                // example, a copy button top of 200, a top of 40 and a font height of 13 give 160
                // - 160 % 13 = 156, exactly 12 lines.
                int messageHeight = toolStripLookButtonCopy.Top - top - (toolStripLookButtonCopy.Top - top) % Font.Height;
                Rectangle rectMessage = new Rectangle(new Point(Padding.Left, top), new Size(Width - Padding.Right - Padding.Right, messageHeight));

                TextRenderer.DrawText(e.Graphics, historyItem.Date.ToString(), boldFont, rectSubject, ForeColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);

                TextRenderer.DrawText(e.Graphics, historyItem.Message, Font, rectMessage, ForeColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);

                return;
            }

            if (historyItem.Type == CommunicationHistoryItemType.Call)
            {
                drawIcons(e);

                Rectangle rectSubject = new Rectangle(new Point(Padding.Left + historyItem.Icon.Width + 3, Padding.Top), new Size(Width - Padding.Right - Padding.Right, (int)(1.4 * Font.Height)));
                int top = rectSubject.Bottom + 7;
                Rectangle rectText = new Rectangle(new Point(Padding.Left, top), new Size(Width - Padding.Right - Padding.Right, Font.Height));

                TextRenderer.DrawText(e.Graphics, historyItem.Date.ToString(), boldFont, rectSubject, ForeColor,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);

                Call call = historyItem.underlyingObject as Call;
                if (call != null)
                {
                    // Duration is treated as seconds. For 3725 the result is 1 h, 2 min, 5 s,
                    // shown as "01:02:05"; for 125 the hours are dropped, giving "02:05".
                    int hours = call.Duration / 3600;
                    int minutes = (call.Duration % 3600) / 60;
                    int seconds = call.Duration % 60;
                    string s = (hours > 0) ? String.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds) : String.Format("{0:00}:{1:00}", minutes, seconds);

                    TextRenderer.DrawText(e.Graphics, String.Format((historyItem.Direction == HistoryItemDirection.Outgoing ? ControlSidebar_base.CallTo : ControlSidebar_base.CallFrom), call.PartnerDisplayName, s), Font, rectText, ForeColor,
                        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
                }
            }
        }

        public override object Value
        {
            set
            {
                historyItem = value as CommunicationHistoryItem;
                if (historyItem != null)
                {
                    if (historyItem.Type == CommunicationHistoryItemType.Email)
                    {
                        // The layout is switched only when coming from another type, so moving
                        // between e-mails just refreshes the preview.
                        if (!controlMessageDetail.Visible)
                        {
                            SuspendLayout();
                            controlMessageDetail.Visible = true;
                            toolStripLookButtonCopy.Visible = false;
                            flowLayoutPanelMailButtons.Visible = true;
                            this.Height = 318;
                            ResumeLayout();
                        }
                        controlMessageDetail.Refresh((MailItem)historyItem.Object);
                    }
                    else if (historyItem.Type == CommunicationHistoryItemType.IM)
                    {
                        if (!toolStripLookButtonCopy.Visible)
                        {
                            SuspendLayout();
                            controlMessageDetail.Visible = false;
                            toolStripLookButtonCopy.Visible = true;
                            flowLayoutPanelMailButtons.Visible = false;
                            ResumeLayout();
                        }

                        // Measures the message wrapped to the inner width with unlimited height,
                        // so the form can grow to fit the text.
                        Size messageSize = TextRenderer.MeasureText(historyItem.Message, Font, new Size(Width - Padding.Left - Padding.Right, int.MaxValue),
                            TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);

                        // Adds the top padding, two bold lines with a 3-pixel gap, the wrapped
                        // text, the strip from the copy button's top to the form's bottom, and 10
                        // pixels more. The result is capped at 400, beyond which OnPaint's end
                        // ellipsis cuts the text short.
                        int neededHeight = Padding.Top + boldFont.Height + 3 + boldFont.Height + messageSize.Height + (Height - toolStripLookButtonCopy.Top) + 10; // padding
                        this.Height = Math.Min(400, neededHeight);
                    }
                    else if (historyItem.Type == CommunicationHistoryItemType.Call)
                    {
                        // Call items always reset the layout, since nothing but painted text is
                        // shown.
                        SuspendLayout();
                        controlMessageDetail.Visible = false;
                        toolStripLookButtonCopy.Visible = false;
                        flowLayoutPanelMailButtons.Visible = false;
                        this.Height = 100;
                        ResumeLayout();
                    }
                }
                // A null or other-typed value leaves the child controls as they were, and OnPaint
                // then draws nothing extra.
                this.PerformLayout();
                this.Invalidate();
            }
            get
            {
                return historyItem;
            }
        }

        private void drawIcons(PaintEventArgs e)
        {
            // The type icon goes at the top-left at its own size; the incoming or outgoing arrow
            // is right-aligned at the same top.
            Image arrow = historyItem.Direction == HistoryItemDirection.Incoming ? MailClient.Properties.Resources.arrow_incoming : MailClient.Properties.Resources.arrow_outgoing;

            e.Graphics.DrawImage(historyItem.Icon, new Rectangle(Padding.Left, Padding.Top, historyItem.Icon.Width, historyItem.Icon.Height),
                new Rectangle(0, 0, historyItem.Icon.Width, historyItem.Icon.Height), GraphicsUnit.Pixel);

            e.Graphics.DrawImage(arrow, new Rectangle(Width - Padding.Right - arrow.Width, Padding.Top, arrow.Width, arrow.Height),
                new Rectangle(0, 0, MailClient.Properties.Resources.arrow_incoming.Width, arrow.Height), GraphicsUnit.Pixel);
        }

        private void toolStripLookButtonOpen_ButtonClicked(object sender, EventArgs e)
        {
            if (historyItem != null)
            {
                // Drafts open in the compose form so they can still be edited; other mail opens in
                // the read-only mail window. The cast assumes an e-mail item, whose layout is the
                // only one that shows this button.
                if (((MailItem)historyItem.Object).Type == MailType.Draft)
                {
                    formSendMail draft = formSendMail.CreateDraft((MailItem)historyItem.Object);
                    draft.Show();
                    return;
                }

                formMail.ShowMailForm((MailItem)historyItem.Object);
            }
        }

        private void toolStripLookButtonSave_ButtonClicked(object sender, EventArgs e)
        {
            if (historyItem != null)
            {
                CommonOperations.SaveAs((MailItem)historyItem.Object);
            }
        }

        private void toolStripLookButtonCopy_ButtonClicked(object sender, EventArgs e)
        {
            copyToClipboard();
        }

        private void copyToClipboard()
        {
            if (historyItem != null)
            {
                // Passing true asks the clipboard to keep the text after the application exits.
                Clipboard.SetDataObject(historyItem.Message, true);
            }
        }

        private void toolStripLookButtonZoomIn_ButtonClicked(object sender, EventArgs e)
        {
            // Steps the zoom by 5 and stores the resulting level at once, so the next details form
            // starts with it.
            controlMessageDetail.Zoom = controlMessageDetail.Zoom + 5;
            Settings.Settings.Instance.SetIntValue("EmailPreviewZoomFactor", controlMessageDetail.Zoom);
        }

        private void toolStripLookButtonZoomOut_ButtonClicked(object sender, EventArgs e)
        {
            controlMessageDetail.Zoom = controlMessageDetail.Zoom - 5;
            Settings.Settings.Instance.SetIntValue("EmailPreviewZoomFactor", controlMessageDetail.Zoom);
        }
    }
}
