/*
 * Previews the mail attachment strip with two sample attachments from AttachmentsProvider, with
 * interaction turned off. Each attachment is created with a null MIME part and a null string, and
 * the control is sized only after both are added.
 */
using MailClient.Attachments;
using MailClient.Mail;
using MailClient.ThemeEditor.UI.Controls;
using MailClient.ThemeEditor.UI.DataProviders;
using MailClient.UI.Controls;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class AttachmentsVisualizer : GenericControlVisualizer<ControlAttachmentsMail>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			parent.DrawBorder = true;
			base.Visualize(parent);
			this.control.NoInteraction = true;
			this.control.AddAttachment(Mail.Attachment.Create(AttachmentsProvider.GetAttachment1(), (IMimePart) null, (string) null));
			this.control.AddAttachment(Mail.Attachment.Create(AttachmentsProvider.GetAttachment2(), (IMimePart) null, (string) null));
			// An unbounded proposed size lets the control report the size that fits both
			// attachments; measuring before AddAttachment would size it empty.
			this.control.Size = this.control.GetPreferredSize(new System.Drawing.Size(int.MaxValue, int.MaxValue));
		}

		protected override ControlAttachmentsMail CreateControl()
		{
			return new ControlAttachmentsMail();
		}
	}
}
