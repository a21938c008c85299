/*
 * Shows a sidebar popup describing one mail attachment: its name, a thumbnail preview and its
 * size, with Open and Save buttons. Setting Value clears the old preview and text, then starts a
 * BackgroundWorker that copies the attachment content into a uniquely named temp file. On
 * completion, the thumbnail and the size line are built from that file on the UI thread, the file
 * is deleted and the form repaints. OnLayout sets the rectangles that OnPaint uses to draw the
 * scaled image and the text lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CG.Core;
using MailClient.Mail;
using MailClient.Resources.UI;
using MailClient.UI.Controls;
using MailClient.UI.Forms.SidebarForms;
using MailClient.UI.Mail;
using MailClient.Utils;

namespace MailClient.UI.Forms.SidebarForms
{
	public class FormSidebarAttachmentDetails : FormSidebarDetails
	{
		/// <summary>
		/// Upper bound passed to ThumbnailUtility.Create; OnLayout uses its Width for both sides of
		/// imageRect.
		/// </summary>
		private Size maxPreviewSize = new Size(165, 165);

		private Rectangle imageRect;

		private Rectangle textRect;

		/// <summary>
		/// Lines drawn top to bottom: the first is the display name, drawn bold; the second, when
		/// it is added, is the size.
		/// </summary>
		private List<string> textToDraw = new List<string>();

		private Attachment attachment;

		private Bitmap bitmapPreview;

		/// <summary>
		/// Written by DoWork, then read and deleted by the completion handler; each Value set
		/// replaces it with a fresh GUID-based path.
		/// </summary>
		private string savedAttachmentFilename = string.Empty;

		private System.ComponentModel.IContainer components;

		private ContextMenuStrip menuIM;

		private ToolStripLookButton toolStripLookButtonOpen;

		private FlowLayoutPanel flowLayoutPanel1;

		private ToolStripLookButton toolStripLookButtonSave;

		private System.ComponentModel.BackgroundWorker backgroundWorker;

		private object downloadImageLocker;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSidebarAttachmentDetails));
			menuIM = new ContextMenuStrip(components);
			flowLayoutPanel1 = new FlowLayoutPanel();
			toolStripLookButtonOpen = new ToolStripLookButton();
			toolStripLookButtonSave = new ToolStripLookButton();
			flowLayoutPanel1.SuspendLayout();
			SuspendLayout();

			menuIM.Name = "contextMenuStripIM";
			resources.ApplyResources(menuIM, "menuIM");

			resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
			flowLayoutPanel1.BackColor = Color.Transparent;
			flowLayoutPanel1.Controls.Add(toolStripLookButtonOpen);
			flowLayoutPanel1.Controls.Add(toolStripLookButtonSave);
			flowLayoutPanel1.Name = "flowLayoutPanel1";

			resources.ApplyResources(toolStripLookButtonOpen, "toolStripLookButtonOpen");
			toolStripLookButtonOpen.AutoSizing = true;
			toolStripLookButtonOpen.BackColor = Color.Transparent;
			toolStripLookButtonOpen.BorderColor = Color.FromArgb(197, 231, 246);
			toolStripLookButtonOpen.CheckedBackColor = Color.Empty;
			toolStripLookButtonOpen.DropDownContextMenu = null;
			toolStripLookButtonOpen.Image = global::MailClient.Properties.Resources.open;
			toolStripLookButtonOpen.ImageAlignment = ToolStripLookButton.Alignment.ImageBeforeText;
			toolStripLookButtonOpen.ImageSize = new Size(16, 16);
			toolStripLookButtonOpen.Name = "toolStripLookButtonOpen";
			toolStripLookButtonOpen.PressedBackColor = Color.FromArgb(238, 248, 252);
			toolStripLookButtonOpen.SelectedBackColor = Color.FromArgb(238, 248, 252);
			toolStripLookButtonOpen.Style = ToolStripLookButton.DisplayStyle.ImageAndText;
			toolStripLookButtonOpen.ToolTipText = null;
			toolStripLookButtonOpen.UseSystemColors = false;
			toolStripLookButtonOpen.ButtonClicked += new EventHandler(toolStripLookButtonOpen_ButtonClicked);

			resources.ApplyResources(toolStripLookButtonSave, "toolStripLookButtonSave");
			toolStripLookButtonSave.AutoSizing = true;
			toolStripLookButtonSave.BackColor = Color.Transparent;
			toolStripLookButtonSave.BorderColor = Color.FromArgb(197, 231, 246);
			toolStripLookButtonSave.CheckedBackColor = Color.Empty;
			toolStripLookButtonSave.DropDownContextMenu = null;
			toolStripLookButtonSave.Image = (System.Drawing.Image)resources.GetObject("toolStripLookButtonSave.Image");
			toolStripLookButtonSave.ImageAlignment = ToolStripLookButton.Alignment.ImageBeforeText;
			toolStripLookButtonSave.ImageSize = new Size(16, 16);
			toolStripLookButtonSave.Name = "toolStripLookButtonSave";
			toolStripLookButtonSave.PressedBackColor = Color.FromArgb(238, 248, 252);
			toolStripLookButtonSave.SelectedBackColor = Color.FromArgb(238, 248, 252);
			toolStripLookButtonSave.Style = ToolStripLookButton.DisplayStyle.ImageAndText;
			toolStripLookButtonSave.ToolTipText = null;
			toolStripLookButtonSave.UseSystemColors = false;
			toolStripLookButtonSave.ButtonClicked += new EventHandler(toolStripLookButtonSave_ButtonClicked);

			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(flowLayoutPanel1);
			Name = "FormSidebarAttachmentDetails";
			flowLayoutPanel1.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		public FormSidebarAttachmentDetails()
		{
			InitializeComponent();
			downloadImageLocker = new object();
			// Cancellation support is needed by the Value setter's CancelAsync call.
			backgroundWorker = new System.ComponentModel.BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
			backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
		}

		public override object Value
		{
			get { return attachment; }
			set {
				// A value that is not an Attachment leaves attachment null, so only the cleared
				// state is laid out and painted.
				attachment = value as Attachment;

				if (bitmapPreview != null) {
					bitmapPreview.Dispose();
					bitmapPreview = null;
				}

				textToDraw.Clear();
				if (attachment != null) {
					textToDraw.Add(attachment.DisplayName);

					// Create a temporary file to store the attachment. Image related code only works on files.
					this.savedAttachmentFilename = string.Format("{0}{1}{2}", System.IO.Path.GetTempPath(), Guid.NewGuid().ToString(), System.IO.Path.GetExtension(attachment.FileName));

					// A busy worker is cancelled instead of started. Its completion handler sees
					// Cancelled and restarts it, and the new run copies the current attachment to
					// the current temp path.
					if (backgroundWorker.IsBusy) backgroundWorker.CancelAsync();
					else backgroundWorker.RunWorkerAsync();
				}

				PerformLayout();
				Invalidate();
			}
		}

		private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// This runs off the UI thread; a false result from CopyStream marks the run as
			// cancelled, so no preview is built from it.
			using (Stream output = new FileStream(savedAttachmentFilename, FileMode.Create))
			using (Stream input = attachment.MimePart.ContentStream)
				e.Cancel = !MailClient.Utils.Utils.CopyStream(input, output, backgroundWorker);
		}

		private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			if (!e.Cancelled) {
				// The bitmap and the text list are changed through SafeBeginInvoke on the UI
				// thread, because OnPaint reads them.
				Marshaling.SafeBeginInvoke(this,
					new MethodInvoker(delegate {
						lock (downloadImageLocker) {
							try {
								// Get a resized image for preview
								System.Drawing.Image image = ThumbnailUtility.Create(savedAttachmentFilename, maxPreviewSize.Width, maxPreviewSize.Height);
								if (image is Bitmap)
									this.bitmapPreview = image as Bitmap;
								else
									this.bitmapPreview = new Bitmap(image);

								// A Size of -1 is replaced by the length of the temp file just
								// written; for example, a 2048-byte copy is shown as
								// SizeToString(2048).
								if (attachment.Size == -1)
									textToDraw.Add(string.Format(MailClient.Resources.UI.Forms.AttachmentHistoryAttachmentSize, MailClient.Utils.Text.SizeToString(new FileInfo(savedAttachmentFilename).Length)));
								else
									textToDraw.Add(string.Format(MailClient.Resources.UI.Forms.AttachmentHistoryAttachmentSize, MailClient.Utils.Text.SizeToString(attachment.Size)));
							} catch (IOException) {
							} finally {
								// The temp file is deleted whether or not the thumbnail was built,
								// and a failed delete is ignored. An IOException while building
								// the thumbnail leaves only the name line.
								try {
									File.Delete(this.savedAttachmentFilename);
								} catch (Exception) { }
								Invalidate();
							}
						}
					})
				);
			} else backgroundWorker.RunWorkerAsync();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (attachment == null)
				return;

			if (attachment != null) {

				if (bitmapPreview != null) {
					Rectangle rect = imageRect;

					// An image that already fits is drawn at its own size. Otherwise the longer
					// side fills the box and the other side is scaled in proportion; for example,
					// 330x165 in a 165x165 box gives height 165*165/330 = 82.
					if (bitmapPreview.Width <= rect.Width && bitmapPreview.Height <= rect.Height) {
						rect.Width = bitmapPreview.Width;
						rect.Height = bitmapPreview.Height;
					} else if (bitmapPreview.Width > bitmapPreview.Height) {
						rect.Height = (int)(bitmapPreview.Height * ((float)imageRect.Width / (float)bitmapPreview.Width));
					} else {
						rect.Width = (int)(bitmapPreview.Width * ((float)imageRect.Height / (float)bitmapPreview.Height));
					}

					e.Graphics.DrawImage(bitmapPreview, rect, new Rectangle(0, 0, bitmapPreview.Width, bitmapPreview.Height), GraphicsUnit.Pixel);
					e.Graphics.DrawRectangle(SystemPens.ControlDark, rect);
				}

				// Draw text
				TextFormatFlags style = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter;
				Rectangle rectText = textRect;
				bool first = true;
				Font font;
				// Each line is drawn one textRect height below the previous one, and only the
				// first uses boldFont.
				foreach (string text in textToDraw) {
					font = first ? boldFont : Font;
					first = false;
					TextRenderer.DrawText(e.Graphics, text, font, rectText, ForeColor, style);
					rectText.Y += rectText.Height;
				}
			}
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);

			// Without an attachment the image box is 1x1; with one, it is a square whose sides are
			// maxPreviewSize.Width, placed 38 pixels below the top padding.
			imageRect = new Rectangle(Padding.Left, Padding.Top + 38, 1, 1);

			if (attachment != null) {
				imageRect = new Rectangle(Padding.Left, Padding.Top + 38, maxPreviewSize.Width, maxPreviewSize.Width);
			}

			// Text rows span the width inside the padding and are 1.4 bold-font heights tall, the
			// step OnPaint moves down for each line.
			textRect = new Rectangle(
				new Point(Padding.Left, Padding.Top),
				new Size(this.Width - Padding.Left - Padding.Right, (int)(1.4 * boldFont.Height))
				);
		}

		private void toolStripLookButtonOpen_ButtonClicked(object sender, EventArgs e)
		{
			if (attachment != null) CommonOperations.OpenAttachment(this.attachment);
		}

		private void toolStripLookButtonSave_ButtonClicked(object sender, EventArgs e)
		{
			if (attachment != null) CommonOperations.SaveAttachment(this.Owner, this.attachment);
		}
	}
}
