/*
 * Scripting model objects exposed to AppleScript through Cocoa scripting exports. An outgoing
 * message wraps a send-mail form, reading and writing sender, subject, visibility, body and the
 * three recipient lists directly on that form. Each recipient array getter rebuilds its cached
 * array from the form through AEModelExtensions.UpdateRecipients and stores the result back in the
 * field. A rich-text object, linked to its message through Owner, keeps a plain-text copy of the
 * body and an attachment element list that it re-syncs from the form. Element classes for
 * addressees and attachments identify themselves to scripts with index specifiers under their
 * container's property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailClient.Interop.Win32;
using Foundation;
using ObjCRuntime;
using MailClient.Storage.Query;
using MailClient.Storage.Application;
using MailClient.Mail;
using MacApi;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Mail;
using AppKit;

namespace MailClient.Mac.Scripting
{
	[Register("RENRILIOOutgoingMessage")]
	public class RENRILIOOutgoingMessage : RENRILIOElement
	{
		public MailClient.UI.Forms.formSendMail form { get; set; }

		/// <summary>
		/// Creates a fresh send-mail form through CreateNew and passes it to the other constructor,
		/// so every instance owns a form and shows it.
		/// </summary>
		public RENRILIOOutgoingMessage() : this(MailClient.UI.Forms.formSendMail.CreateNew())
		{
		}

		/// <summary>
		/// Cached scripting element arrays, one per recipient field; the matching getter replaces
		/// each on every read.
		/// </summary>
		NSMutableArray toRecipients = new NSMutableArray();
		NSMutableArray ccRecipients = new NSMutableArray();
		NSMutableArray bccRecipients = new NSMutableArray();

		/// <summary>
		/// A single rich-text object is reused for the body; its Owner is set in the constructor so
		/// it can reach the form.
		/// </summary>
		RENRILIORichText content = new RENRILIORichText();

		public RENRILIOOutgoingMessage(MailClient.UI.Forms.formSendMail form) : base(supportsScriptingProperties: true)
		{
			this.form = form;
			content.Owner = this;

			form.Visible = true;
		}

		[Export("appleScriptSender")]
		public virtual NSString Sender
		{
			get
			{
				// Gives null when the form has no valid selected address, otherwise the address's
				// display string.
				return (Foundation.NSString)((form.SelectedAddress != MailClient.Mail.MailAddress.Invalid) ? form.SelectedAddress.ToDisplayString() : null);
			}
			set
			{
				MailClient.Mail.MailAddress mailAddress;
				// A null value or text that TryCreate rejects is ignored, leaving the current
				// sender unchanged.
				if (value != null && MailClient.Mail.MailAddress.TryCreate(value.ToString(), out mailAddress))
				{
					form.SelectedAddress = mailAddress;
				}
			}
		}

		[Export("appleScriptSubject")]
		public virtual NSString Subject
		{
			get
			{
				return (Foundation.NSString)(form.textSubject.Text);
			}
			set
			{
				form.textSubject.Text = value.ToString();
			}
		}

		[Export("isVisible")]
		public virtual bool IsVisible
		{
			get
			{
				return form.Visible;
			}
			set
			{
				form.Visible = value;
			}
		}

		[Export("content")]
		public virtual RENRILIORichText Content()
		{
			// Refreshes the shared rich-text object from the form's plain-text body and returns
			// that same object.
			return content.Update(form);
		}

		[Export("setContent:")]
		public virtual void SetContent(NSObject obj)
		{
			// Only string values change the body; any other object type is ignored.
			var body = obj as NSString;
			if (body != null)
			{
				form.BodyAsText = body.ToString();
			}
		}

		[Export("htmlContent")]
		public virtual NSString GetHtmlContent()
		{
			// A null HTML body is reported as an empty string.
			return (Foundation.NSString)(form.BodyAsHtml ?? string.Empty);
		}

		[Export("setHtmlContent:")]
		public virtual void SetHtmlContent(NSString value)
		{
			form.BodyAsHtml = value.ToString();
		}

		[Export("window")]
		public virtual NSWindow GetWindow()
		{
			// The form's handle is wrapped as an NSObject; a window is returned only when that
			// object is an NSView, otherwise null.
			return ObjCRuntime.Runtime.GetNSObject(form.Handle) is not NSView view ? null : view.Window;
		}

		[Export("recipients")]
		public virtual NSMutableArray Recipients()
		{
			// Combines To, Cc and Bcc in that order; each getter re-syncs with the form, so this
			// read refreshes all three cached arrays.
			var result = new NSMutableArray();

			result.AddObjects(ToRecipients.ToArray());
			result.AddObjects(CcRecipients.ToArray());
			result.AddObjects(BccRecipients.ToArray());
			return result;
		}

		[Export("insertInRecipients:")]
		public virtual void InsertInRecipients(EMFMessageAddressee value)
		{
		}

		[Export("insertInRecipients:atIndex:")]
		public virtual void InsertInRecipients(EMFMessageAddressee value, int index)
		{
		}

		[Export("removeFromRecipientsAtIndex:")]
		public virtual void RemoveFromRecipients(int index)
		{
		}

		[Export("toRecipients")]
		public virtual NSMutableArray ToRecipients
		{
			get
			{
				// UpdateRecipients receives the current cache, the form's To addresses and the
				// property key, and its return value becomes the new cache.
				return toRecipients = AEModelExtensions.UpdateRecipients(this, toRecipients, form.ToRecipients.Select(x => x.Address), "toRecipients");
			}
			set
			{
				toRecipients = value;
			}
		}

		[Export("insertInToRecipients:")]
		public virtual void InsertInToRecipients(EMFMessageAddressee value)
		{
			// Inserting without an index puts the addressee at the front.
			InsertInToRecipients(value, 0);
		}

		[Export("insertInToRecipients:atIndex:")]
		public virtual void InsertInToRecipients(EMFMessageAddressee value, int index)
		{
			// The form gets the address only when TryCreate accepts the display name and address
			// pair, but the element is given its container and stored in the cache either way.
			if (MailClient.Mail.MailAddress.TryCreate(value.DisplayName.ToString(), value.Address.ToString(), out var mailAddress))
			{
				form.textTo.AddMailAddress(mailAddress, false, true);
			}
			value.SetContainerAndProperty(this, "toRecipients");
			toRecipients.Insert(value, (nint) index);
		}

		[Export("removeFromToRecipientsAtIndex:")]
		public virtual void RemoveFromToRecipients(int index)
		{
			// Removal edits only the cached array; the next ToRecipients read rebuilds it from the
			// form's list.
			toRecipients.RemoveObject(index);
		}

		[Export("ccRecipients")]
		public virtual NSMutableArray CcRecipients
		{
			get
			{
				return ccRecipients = AEModelExtensions.UpdateRecipients(this, ccRecipients, form.CcRecipients.Select(x => x.Address), "ccRecipients");
			}
			set
			{
				ccRecipients = value;
			}
		}

		[Export("insertInCcRecipients:")]
		public virtual void InsertInCcRecipients(EMFMessageAddressee value)
		{
			InsertInCcRecipients(value, 0);
		}

		[Export("insertInCcRecipients:atIndex:")]
		public virtual void InsertInCcRecipients(EMFMessageAddressee value, int index)
		{
			if (MailClient.Mail.MailAddress.TryCreate(value.DisplayName.ToString(), value.Address.ToString(), out var mailAddress))
			{
				form.textCC.AddMailAddress(mailAddress, false, true);
				// Cc and Bcc inserts also call ShowCcBcc so those fields are shown, which To
				// inserts do not.
				form.ShowCcBcc();
			}
			value.SetContainerAndProperty(this, "ccRecipients");
			ccRecipients.Insert(value, (nint) index);
		}

		[Export("removeFromCcRecipientsAtIndex:")]
		public virtual void RemoveFromCcRecipients(int index)
		{
			ccRecipients.RemoveObject(index);
		}

		[Export("bccRecipients")]
		public virtual NSMutableArray BccRecipients
		{
			get
			{
				return bccRecipients = AEModelExtensions.UpdateRecipients(this, bccRecipients, form.BccRecipients.Select(x => x.Address), "bccRecipients");
			}
			set
			{
				bccRecipients = value;
			}
		}

		[Export("insertInBccRecipients:")]
		public virtual void InsertInBccRecipients(EMFMessageAddressee value)
		{
			InsertInBccRecipients(value, 0);
		}

		[Export("insertInBccRecipients:atIndex:")]
		public virtual void InsertInBccRecipients(EMFMessageAddressee value, int index)
		{
			if (MailClient.Mail.MailAddress.TryCreate(value.DisplayName.ToString(), value.Address.ToString(), out var mailAddress))
			{
				form.textBCC.AddMailAddress(mailAddress, false, true);
				form.ShowCcBcc();
			}
			value.SetContainerAndProperty(this, "bccRecipients");
			bccRecipients.Insert(value, (nint) index);
		}

		[Export("removeFromBccRecipientsAtIndex:")]
		public virtual void RemoveFromBccRecipients(int index)
		{
			bccRecipients.RemoveObject(index);
		}

		[Export("handleSendMessageCommand:")]
		public virtual void HandleSendMessageCommand(NSScriptCommand command)
		{
			// Script commands act on the form directly: send, save as draft with an empty
			// completion callback, or close.
			form.Send();
		}

		[Export("handleSaveMessageCommand:")]
		public virtual void HandleSaveMessageCommand(NSScriptCommand command)
		{
			form.SaveAsDraft(() => { });
		}

		[Export("handleCloseScriptCommand:")]
		public virtual void HandleCloseScriptCommand(NSScriptCommand command)
		{
			form.Close();
		}
	}

	/// <summary>
	/// Text storage subclass used as the message body for scripting; its contents live in the inner
	/// storage string, which is overwritten from the form's plain-text body on Update.
	/// </summary>
	[Register("RENRILIORichText")]
	public class RENRILIORichText : NSTextStorage
	{
		public override nint Length
		{
			get
			{
				// Length comes from the inner storage, not from the base NSTextStorage.
				return storage.Length;
			}
		}

		public override string ToString() => storage.Value?.ToString() ?? string.Empty;

		public virtual object Owner { get; set; }

		[Export("attachments")]
		public virtual NSMutableArray Attachments
		{
			get
			{
				if (Owner is RENRILIOOutgoingMessage owner)
				{
					// The attachment list is re-synced only when Owner is an outgoing message;
					// otherwise the cached array is returned as is.
					UpdateAttachments(owner, attachments);
				}
				return attachments;
			}
			set
			{
				attachments = value;
			}
		}

		[Export("insertInAttachments:")]
		public virtual void InsertInAttachments(NSObject attachment)
		{
			InsertInAttachments(attachment, 0);
		}

		[Export("insertInAttachments:atIndex:")]
		public virtual void InsertInAttachments(NSObject value, nint index)
		{
			// Each attachment in an inserted text storage is saved to the temp directory by its
			// preferred filename, and that path is added to the form; the index is not used and
			// the array is not changed here.
			if (Owner is RENRILIOOutgoingMessage message)
			{
				if (value is NSTextStorage textStorage)
				{
					foreach (var attachment in textStorage.GetAllAttachments())
					{
						string fileName = attachment.FileWrapper?.SaveToTemporaryFile();
						if (fileName != null)
						{
							message.form.AddAttachmentsSafe(fileName);
						}
					}
				}
			}
		}

		[Export("string")]
		public virtual NSString GetString()
		{
			if (Owner is RENRILIOOutgoingMessage message)
			{
				// Reads the form's current body before answering so the string matches the form.
				Update(message.form);
			}
			return new NSString(storage.Value ?? string.Empty);
		}

		[Export("replaceCharactersInRange:withString:")]
		public virtual void ReplaceCharactersInRange(NSRange range, NSString value)
		{
			// Edits only the local copy, which the next Update or GetString replaces from the
			// form.
			storage.Replace(range, value);
		}

		[Export("setAttributes:range:")]
		public virtual void SetAttributes(NSDictionary<NSString, NSObject> attrs, NSRange range)
		{
		}

		/// <summary>
		/// Syncs the element array with the form's attachments in two passes. Example: cache [A,
		/// B], form [B, C] gives [B] after the first pass and [B, C] after the second. The owner is
		/// taken from Owner, not from the message parameter.
		/// </summary>
		public virtual unsafe void UpdateAttachments(RENRILIOOutgoingMessage message, NSMutableArray attachments)
		{
			if (!(Owner is RENRILIOOutgoingMessage owner))
			{
				return;
			}

			var formAttachments = new HashSet<Attachment>(owner.form.AllAttachments);

			// Walks backward so RemoveObject at i does not shift the indices still to visit;
			// elements with a null original are kept.
			for (nint i = (nint) attachments.Count - 1; i >= 0; --i)
			{
				var aemAttachment = attachments.GetItem<RENRILIOAttachment>((nuint) i);
				if (aemAttachment?.original is { } aemAttachmentOriginal && !formAttachments.Contains(aemAttachmentOriginal))
				{
					aemAttachment.original = null;
					attachments.RemoveObject(i);
				}
			}

			// Originals still represented after the removals; each form attachment missing from
			// this set gets a new element appended at the end.
			var aemAttachments = new HashSet<Attachment>(attachments.Select(a => ((RENRILIOAttachment) a).original).Where(a => a != null));
			foreach (var a in owner.form.AllAttachments)
			{
				if (!aemAttachments.Contains(a))
				{
					var aemAttachment = new RENRILIOAttachment
					{
						Title = (NSString) a.DisplayName,
						FileName = GetFileUrl(a),
					};
					aemAttachment.original = a;
					aemAttachment.SetContainerAndProperty(this, "attachments");
					attachments.Add(aemAttachment);
				}
			}

		}

		/// <summary>
		/// A name with a directory separator yields null; otherwise the URL points to the temp path
		/// plus the name, e.g. report.pdf, the same place SaveToTemporaryFile writes.
		/// </summary>
		private NSUrl GetFileUrl(MailClient.Mail.Attachment a)
		{
			var rawName = GetFileName(a);
			if (rawName != null && rawName.IndexOf(Path.DirectorySeparatorChar) < 0)
			{
				rawName = Path.Combine(Path.GetTempPath(), rawName);
				if (rawName.Length > 0)
				{
					return NSUrl.FromFilename(rawName);
				}
			}
			return null;
		}

		private string GetFileName(MailClient.Mail.Attachment a)
		{
			// Cloud attachments are named by their shared link's filename, all others by
			// RawFileName.
			if (a is MailClient.Mail.CloudAttachment cloudAttachment)
			{
				return cloudAttachment.SharedLink.Filename;
			}
			return a.RawFileName;
		}

		NSMutableAttributedString storage = new NSMutableAttributedString();
		NSMutableArray attachments = new NSMutableArray();

		public virtual RENRILIORichText Update(MailClient.UI.Forms.formSendMail form)
		{
			// Replaces the whole storage with the plain-text body, with null treated as empty, so
			// any attributes set earlier are dropped.
			var content = form.BodyAsText ?? string.Empty;
			storage.Replace(new NSRange(0, storage.Length), new NSString(content));
			return this;
		}
	}

	[Register("RENRILIOAttachment")]
	public class RENRILIOAttachment : RENRILIOElement
	{
		public RENRILIOAttachment() : base(supportsScriptingProperties: true)
		{
		}

		[Export("url")]
		public virtual NSUrl FileName { get; set; }

		[Export("title")]
		public virtual NSString Title { get; set; }

		/// <summary>
		/// Links the element to the form attachment it mirrors; UpdateAttachments matches and
		/// clears elements through this field.
		/// </summary>
		public MailClient.Mail.Attachment original;
	}

	[Register("EMFMessageAddressee")]
	public class EMFMessageAddressee : RENRILIOElement
	{
		public EMFMessageAddressee() : base(supportsScriptingProperties: true)
		{
		}

		[Export("address")]
		public virtual NSString Address { get; set; } = new NSString();

		[Export("displayName")]
		public virtual NSString DisplayName { get; set; } = new NSString();

		internal MailClient.Mail.MailAddress original;
		/// <summary>
		/// Position used by CreateObjectSpecifier; it defaults to 0 unless set elsewhere.
		/// </summary>
		internal int index;

		[Export("uniqueID")]
		public override NSObject UniqueId => base.UniqueId;

		/// <summary>
		/// The addressee is specified by its index within the container's property; the uniqueId
		/// argument is not used.
		/// </summary>
		protected override IntPtr CreateObjectSpecifier(NSObject container, NSString property, NSObject uniqueId)
		{
			return NSIndexSpecifier.Create(container.GetClassDescription(), container.GetObjectSpecifier(), property, index);
		}
	}


	[Register("EMFAttachment")]
	public class EMFAttachment : RENRILIOElement
	{
		/// <summary>
		/// Read-only view of an attachment on an existing mail item; the constructor registers
		/// container and property at once.
		/// </summary>
		readonly MailClient.Mail.Attachment attachment;
		readonly MailItem parentMailItem;
		internal int index;
		internal MailClient.Mail.Attachment Attachment => attachment;

		public EMFAttachment(MailClient.Mail.Attachment attachment, MailItem parentMailItem, NSObject container, string property) : base(supportsScriptingProperties: true)
		{
			this.attachment = attachment;
			this.parentMailItem = parentMailItem;
			SetContainerAndProperty(container, property);
		}

		[Export("uniqueID")]
		public override NSObject UniqueId => base.UniqueId;

		protected override IntPtr CreateObjectSpecifier(NSObject container, NSString property, NSObject uniqueId)
		{
			return NSIndexSpecifier.Create(container.GetClassDescription(), container.GetObjectSpecifier(), property, index);
		}

		[Export("name")]
		public NSString Name => (NSString) (attachment.DisplayName ?? attachment.FileName ?? string.Empty);

		[Export("MIMEType")]
		public NSString MimeType => (NSString) (attachment.ContentType ?? string.Empty);

		[Export("fileSize")]
		public NSNumber FileSize => new NSNumber(attachment.Size);

		/// <summary>
		/// True for any attachment that is not a MIME part, and for a MIME part whose
		/// IsContentDownloaded is null or true.
		/// </summary>
		[Export("downloaded")]
		public bool IsDownloaded => !(attachment is MimePartAttachment mpa) || (mpa.IsContentDownloaded ?? true);

		[Export("handleSaveAttachmentCommand:")]
		public NSObject HandleSaveAttachmentCommand(NSScriptCommand command)
		{
			var evaluatedArguments = command.GetEvaluatedArguments();
			NSObject result = null;
			evaluatedArguments?.TryGetValue(Foundation.NSString.FromObject("File"), out result);
			// The File argument may be a URL, whose Path is used, or a string; anything else or a
			// missing argument selects the SaveAttachment overload without a path.
			string path = (result is NSUrl url) ? url.Path : (result is NSString str ? str.ToString() : null);
			if (path != null)
			{
				CommonOperations.SaveAttachment(null, attachment, path, parentMailItem);
			}
			else
			{
				CommonOperations.SaveAttachment(null, attachment, parentMailItem);
			}
			return null;
		}
	}
}
