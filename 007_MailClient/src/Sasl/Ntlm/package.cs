using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Text;
using System.Resources;

#region Sasl.Ntlm

namespace Sasl.Ntlm
{
	#region NtlmMessage

	public abstract class NtlmMessage
	{
		#region Constructor

		protected NtlmMessage(NtlmMessageType type) {
			this.type = type;
		}

		#endregion

		#region Abstract methods
		public abstract Byte[] GetBytes();
		#endregion

		#region Protected methods

		/// <summary>
		/// Writes the signature and the little-endian type into bytes 0 to 11. messageSize must be
		/// at least 12, or Array.Clear gets a negative count and throws.
		/// </summary>
		protected Byte[] PrepareMessage(Int32 messageSize) {
			Byte[] message = new Byte[messageSize];
			UInt32 dtype = (UInt32)type;

			// Clear buffer because Int32.GetBytes (inside BitConverter class) doesn't clear the MSB.
			// Buffer is set to 0 from offset 12 because it won't be overwritten entirely by message data.
			Array.Clear(message, 12, messageSize - 12);

			// Prepare message header.
			Buffer.BlockCopy(header, 0, message, 0, header.Length);
			message[header.Length + 0] = (Byte)dtype;
			message[header.Length + 1] = (Byte)(dtype >> 8);
			message[header.Length + 2] = (Byte)(dtype >> 16);
			message[header.Length + 3] = (Byte)(dtype >> 24);

			return message;
		}

		/// <summary>
		/// Checks only the fixed 12-byte prefix: the signature and a type matching the one this
		/// instance was built for. Subclasses read their own fields after calling this.
		/// </summary>
		protected virtual void Decode(byte[] message) {
			if (message == null) {
				throw new ArgumentNullException("message");
			}

			if (message.Length < 12) {
				throw new ArgumentException("Invalid message length.");
			}

			// Check message header
			for (int i = 0; i < header.Length; i++) {
				if (message[i] != header[i]) {
					throw new ArgumentException("Invalid message header.");
				}
			}
			if (BitConverter.ToUInt32(message, 8) != (uint)type) {
				throw new ArgumentException("Invalid message type.");
			}
		}

		/// <summary>
		/// Calculates the length of given array of AVPs.
		/// </summary>
		/// <param name="targetInformation">Set of AVPs. If this value is null, field's length is returned as zero.</param>
		/// <returns>Total length of set of AVPs.</returns>
		protected static UInt16 GetTargetInformationLength(AttributeValuePair[] targetInformation) {
			// Each pair adds its value length plus 4 header bytes. For example, values of 6 and 10
			// bytes give 24. The sum is kept in 16 bits.
			if (targetInformation == null)
				return 0;

			UInt16 length = 0;
			foreach (AttributeValuePair avPair in targetInformation) {
				length += (UInt16)(avPair.Value.Length + 4);
			}

			return length;
		}

		/// <summary>
		/// Converts AttributeValuePair[] to byte array.
		/// </summary>
		/// <param name="targetInformation">Separated AVP fields.</param>
		/// <param name="buffer">Byte array where fields will be written. This function don't check if set of AVPs can fit in the buffer.</param>
		/// <param name="offset">Offset which data will be written from.</param>
		protected static void GetTargetInformation(AttributeValuePair[] targetInformation, Byte[] buffer, Int32 offset) {
			// Each pair is written as a 2-byte type, a 2-byte length and the value, all
			// little-endian. targetInformation must not be null, since the foreach would throw.
			int index = offset;
			int avLength;

			foreach (AttributeValuePair avPair in targetInformation) {
				// Truncate AVs that are largest than 65535 bytes.
				avLength = Math.Min(avPair.Value.Length, UInt16.MaxValue);

				// Add AV Pair Type
				buffer[index] = (byte)avPair.Type; buffer[index + 1] = (byte)((UInt16)avPair.Type >> 8);

				// Add AV Pair Length
				buffer[index + 2] = (byte)avLength;	buffer[index + 3] = (byte)(avLength >> 8);

				// Add AV Pair Value
				Buffer.BlockCopy(avPair.Value, 0, buffer, index + 4, avLength);

				// Calculate next index.
				index += avLength + 4;
			}
		}

		#endregion

		#region Fields & Properties

		public NtlmFlags Flags {
			get { return flags; }
			set { flags = value; }
		}

		public NtlmMessageType Type {
			get { return type; }
		}

		private static readonly byte[] header = { (byte)'N', (byte)'T', (byte)'L', (byte)'M', (byte)'S', (byte)'S', (byte)'P', (byte)0x00 };

		private NtlmMessageType type;
		private NtlmFlags flags;
		#endregion
	}
	#endregion

	#region NegotiateMessage

	/// <summary>
	/// Builds the first NTLM message a client sends. The constructor without bytes fills Domain and
	/// Workstation from the local machine. The byte constructor leaves them null unless the
	/// message's flags say they were supplied.
	/// </summary>
	public class NegotiateMessage : NtlmMessage
	{
		#region Constructors

		public NegotiateMessage()
			: base(NtlmMessageType.Negotiate) {
			// Default domain and workstation are local domain and computer name.
			// Developer must set domain and workstation to null if this behaviour is no desirable.
			this.domain = Environment.UserDomainName;
			this.workstation = Environment.MachineName;
			this.Flags = NtlmFlags.NegotiateUnicode | NtlmFlags.RequestTarget | NtlmFlags.NegotiateNtlm | NtlmFlags.NegotiateAlwaysSign;
		}

		public NegotiateMessage(Byte[] message)
			: base(NtlmMessageType.Negotiate) {
			Decode(message);
		}


		#endregion

		#region NtlmMessage implementation

		/// <summary>
		/// Layout is an 8-byte signature, a 4-byte type, flags at 12, then the domain and
		/// workstation fields (length, maximum length, offset) at 16 and 24. The strings follow
		/// from byte 32. For example, domain "CORP" and workstation "PC1" give a 39-byte message,
		/// with the domain at 32 and the workstation at 36.
		/// </summary>
		public override Byte[] GetBytes() {
			const int constDataLength = 32; // 8 byte header + 24 bytes for message info.

			Int16 domainLength = 0;
			Int16 domainOffset = 32;
			Byte[] bytesDomain = null;

			Int16 workstationLength = 0;
			Int16 workstationOffset = 32;
			Byte[] bytesWorkstation = null;

			// Change flags
			this.Flags &= ~(NtlmFlags.NegotiateVersion | NtlmFlags.NegotiateDomainSupplied | NtlmFlags.NegotiateWorkstationSupplied);

			if (domain != null) {
				// Upper-cased with the invariant culture and encoded as ASCII, so one byte per
				// character is assumed by the length fields below.
				bytesDomain = Encoding.ASCII.GetBytes(domain.ToUpper(CultureInfo.InvariantCulture));
				domainLength = (Int16)bytesDomain.Length;
				this.Flags |= NtlmFlags.NegotiateDomainSupplied;

				// The workstation offset stays at 32 when no domain is written, so both offsets
				// may point to the same place when the domain is absent.
				workstationOffset += domainLength; // Add domain length to workstation offset only if domain is transmitted.
			}

			if (workstation != null) {
				bytesWorkstation = Encoding.ASCII.GetBytes(workstation.ToUpper(CultureInfo.InvariantCulture));
				workstationLength = (Int16)bytesWorkstation.Length;
				this.Flags |= NtlmFlags.NegotiateWorkstationSupplied;
			}

			Byte[] message = PrepareMessage(constDataLength + domainLength + workstationLength);

			// Fill message values
			message[12] = (byte)Flags; message[13] = (byte)((uint)Flags >> 8); message[14] = (byte)((uint)Flags >> 16); message[15] = (byte)((uint)Flags >> 24);
			// The length is written twice because the maximum-length field carries the same value
			// as the length field.
			message[16] = message[18] = (byte)domainLength; message[17] = message[19] = (byte)(domainLength >> 8);
			message[20] = (byte)domainOffset; message[21] = (byte)(domainOffset >> 8);
			message[24] = message[26] = (byte)workstationLength; message[25] = message[27] = (byte)(workstationLength >> 8);
			message[28] = (byte)workstationOffset; message[29] = (byte)(workstationOffset >> 8);

			// Add strings to message main buffer.
			if (domain != null)
				Buffer.BlockCopy(bytesDomain, 0, message, domainOffset, domainLength);
			if (workstation != null)
				Buffer.BlockCopy(bytesWorkstation, 0, message, workstationOffset, workstationLength);

			return message;
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Domain and workstation are read only when their flags are set; otherwise they stay null.
		/// An offset and length pointing past the array make GetString throw.
		/// </summary>
		protected override void Decode(byte[] message) {
			base.Decode(message);

			// Read flags
			this.Flags = (NtlmFlags)BitConverter.ToUInt32(message, 12);

			// Read domain
			if ((this.Flags & NtlmFlags.NegotiateDomainSupplied) != 0) {
				int length = BitConverter.ToUInt16(message, 16);
				int offset = BitConverter.ToUInt16(message, 20);
				this.domain = Encoding.ASCII.GetString(message, offset, length);
			}

			// Read workstation
			if ((this.Flags & NtlmFlags.NegotiateWorkstationSupplied) != 0) {
				int length = BitConverter.ToUInt16(message, 24);
				int offset = BitConverter.ToUInt16(message, 28);
				this.workstation = Encoding.ASCII.GetString(message, offset, length);
			}
		}
		#endregion

		#region Properties

		public String Domain {
			get {
				return domain;
			}
			set {
				domain = value;
			}
		}

		public String Workstation {
			get {
				return workstation;
			}
			set {
				workstation = value;
			}
		}

		#endregion

		#region Fields

		private String domain;
		private String workstation;

		#endregion
	}
	#endregion
}

#endregion

#region MailClient.CalDav.ProtocolCommands

namespace MailClient.CalDav.ProtocolCommands
{
	#region PutCommand

	/// <summary>
	/// This class represents the PUT method that is sent to the server.
	/// If the put command is used to replace existing resource, the header If-Match is used
	/// where we check the current tag of resource and that tag is sent. If the resource is new
	/// the If-None-Match header is used and value is set to '*' 
	/// </summary>
	internal sealed class PutCommand : ICommand
	{
		#region Constructor
		public PutCommand(Uri path, string versionId, string content, string contentType)
			: this(path, versionId, content, contentType, false) {
		}

		public PutCommand(Uri path, string versionId, string content, string contentType, bool overwrite) {
			this.uri = path;
			this.versionId = versionId;
			this.content = content;
			this.contentType = contentType;
			this.overwrite = overwrite;
		}
		#endregion

		#region ICommand Members
		public Uri Uri {
			get { return this.uri; }
		}

		/// <summary>
		/// With overwrite set, no precondition header is sent and the server replaces whatever is
		/// there. Otherwise a known version sends If-Match, so the write succeeds only if the
		/// resource is unchanged. No version sends If-None-Match "*", so the write succeeds only if
		/// nothing exists yet.
		/// </summary>
		public HttpWebResponse Execute(HttpWebRequest request) {
			request.Method = "PUT";
			request.ContentType = this.contentType;
			if (!this.overwrite) {
				if (!string.IsNullOrEmpty(this.versionId))
					request.Headers.Add("If-Match", this.versionId);
				else
					request.Headers.Add("If-None-Match", "*");
			}
			string content = this.content;

			// The length is taken from the UTF-8 bytes, not the string, because characters outside
			// ASCII take more than one byte.
			byte[] contentData = Encoding.UTF8.GetBytes(content);
			request.ContentLength = contentData.Length;
			using (Stream s = request.GetRequestStream()) {
				s.Write(contentData, 0, contentData.Length);
			}

			// GetResponse throws WebException for error statuses such as a failed precondition, so
			// callers see those as exceptions rather than as a returned response.
			HttpWebResponse response = request.GetResponse() as HttpWebResponse;
			return response;
		}

		public IResponse CreateResponse(HttpWebResponse response) {
			return new PutResponse(response, this);
		}
		#endregion

		#region Private Fields
		Uri uri;
		string versionId;
		string content;
		string contentType;
		bool overwrite;
		#endregion
	}
	#endregion
}

#endregion

#region MailClient.CalDav.ProtocolCommands

namespace MailClient.CalDav.ProtocolCommands
{
	#region DeleteCommand

	/// <summary>
	/// This class is used to delete item on the server
	/// If the etag is set, the If-Match header is used
	/// </summary>
	internal sealed class DeleteCommand : ICommand
	{
		#region Constructor
		public DeleteCommand(Uri uri, string etag) {
			this.uri = uri;
			this.etag = etag;
		}
		#endregion

		#region ICommand Members
		public Uri Uri {
			get { return this.uri; }
		}

		/// <summary>
		/// Without an etag the delete is unconditional. With one, the server deletes only if the
		/// item still has that version.
		/// </summary>
		public HttpWebResponse Execute(HttpWebRequest request) {
			request.Method = "DELETE";
			if (!string.IsNullOrEmpty(this.etag))
				request.Headers.Add("If-Match", etag);
			var response = request.GetResponse() as HttpWebResponse;
			return response;
		}

		public IResponse CreateResponse(HttpWebResponse response) {
			return new DeleteResponse(response);
		}
		#endregion

		#region Private Fields
		Uri uri;
		string etag;
		#endregion
	}
	#endregion
}

#endregion

#region MailClient.Importers.Outlook.ComWrappers

namespace MailClient.Importers.Outlook.ComWrappers
{
	#region Exception

	internal class Exception : AutoReleaseComObject<Microsoft.Office.Interop.Outlook.Exception>
	{
		public Exception(Microsoft.Office.Interop.Outlook.Exception exception)
			: base(exception) {
		}

		public AppointmentItem AppointmentItem {
			get { return new AppointmentItem(this.ComObject.AppointmentItem); }
		}

		public Microsoft.Office.Interop.Outlook.OlObjectClass Class {
			get { return this.ComObject.Class; }
		}

		public bool Deleted {
			get { return this.ComObject.Deleted; }
		}

		public DateTime OriginalDate {
			get { return this.ComObject.OriginalDate; }
		}
	}
	#endregion
}

#endregion

#region MailClient.Imap.Db

namespace MailClient.Imap.Db
{
	#region ImapAccountConfiguration

	[Serializable]
	internal class ImapAccountConfiguration : MailClient.Accounts.AccountConfiguration, IImapAccountConfiguration
	{
		protected string host;
		protected int port = 0;
		protected MailClient.Accounts.TlsType sSL;
		protected MailClient.Accounts.CredentialsModelTypes accountCredentialsModel;
		protected MailClient.Accounts.NotificationSettingCollection notificationSettings;

		protected string sentPath;
		protected string draftsPath;
		protected string trashPath;
		protected string spamPath;

		public ImapAccountConfiguration(string accountName, string username, string password, bool passwordIsSet, bool enabled, string host, int port, MailClient.Accounts.TlsType sSL, MailClient.Accounts.CredentialsModelTypes accountCredentialsModel, MailClient.Accounts.NotificationSettingCollection notificationSettings)
			: base(accountName, username, password, passwordIsSet, enabled) {
			this.host = host;
			this.port = port;
			this.sSL = sSL;
			this.accountCredentialsModel = accountCredentialsModel;
			this.notificationSettings = notificationSettings;
			// The passed collection is used directly, so null throws here. The lazy getter below
			// covers the case where the field is null otherwise.
			notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
		}

		public override bool Deleted {
			get { return base.Deleted; }
			set {
				base.Deleted = value;
			}
		}

		public override string AccountName {
			get {
				// Prefers the name from the bound account's configuration and falls back to Host
				// when that name is empty. Account must implement IBindableAccount or this line
				// throws.
				string configAccountName = (Account as MailClient.Accounts.IBindableAccount).BindingAccount.Configuration.AccountName;
				if (!string.IsNullOrEmpty(configAccountName))
					return configAccountName;
				else return Host;
			}
			set {
				base.AccountName = value;
			}
		}

		public string Host {
			get { return this.host; }
			set {
				// Change notification fires only on a real change. Setting the same value again
				// raises nothing.
				if (host != value) {
					host = value;
					OnPropertyChanged("Host");
				}
			}
		}

		public int Port {
			get { return this.port; }
			set {
				if (port != value) {
					this.port = value;
					OnPropertyChanged("Port");
				}
			}
		}

		public MailClient.Accounts.TlsType SSL {
			get { return this.sSL; }
			set {
				if (sSL != value) {
					this.sSL = value;
					OnPropertyChanged("SSL");
				}
			}
		}

		public MailClient.Accounts.CredentialsModelTypes AccountCredentialsModel {
			get { return this.accountCredentialsModel; }
			set {
				if (accountCredentialsModel != value) {
					accountCredentialsModel = value;
					OnPropertyChanged("AccountCredentialsModel");
				}
			}
		}

		public string SentPath {
			get { return sentPath; }
			set {
				if (sentPath != value) {
					sentPath = value;
					OnPropertyChanged("SentPath");
				}
			}
		}

		public string DraftsPath {
			get { return draftsPath; }
			set {
				if (draftsPath != value) {
					draftsPath = value;
					OnPropertyChanged("DraftsPath");
				}
			}
		}

		public string TrashPath {
			get { return trashPath; }
			set {
				if (trashPath != value) {
					trashPath = value;
					OnPropertyChanged("TrashPath");
				}
			}
		}

		public string SpamPath {
			get { return spamPath; }
			set {
				if (spamPath != value) {
					spamPath = value;
					OnPropertyChanged("SpamPath");
				}
			}
		}

		/// <summary>
		/// Returns a collection of settings describing how the account should signal new mail
		/// </summary>
		public Accounts.NotificationSettingCollection NotificationSettings {
			get {
				if (notificationSettings == null) {
					notificationSettings = new Accounts.NotificationSettingCollection();
					notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
				}
				return notificationSettings;
			}
		}

		/// <summary>
		/// Changes inside the notification collection are re-raised under their own property names,
		/// so listeners on this configuration see them too.
		/// </summary>
		private void notificationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			OnPropertyChanged(e.PropertyName);
		}

		#region Abstract methods

		internal override MailClient.Accounts.IAccount CreateAccount() {
			return new ImapAccount(this);
		}
		#endregion
	}
	#endregion
}

#endregion

#region MailClient.UI.Forms.SidebarForms

namespace MailClient.UI.Forms.SidebarForms
{
	/// <summary>
	/// Summary description for FormSidebarDetachedBox.
	/// </summary>
	public class FormSidebarDetachedBox : ThemeForm
	{
		#region Variables

		private MailClient.UI.Controls.ControlSidebar.ControlSidebarBox detachedBox;
		private bool dragging = false;
		private Point oldMousePos = new Point();

		private MouseEventHandler mouseDown;
		private MouseEventHandler mouseMove;
		private MouseEventHandler mouseUp;
		private EventHandler boxAttach;

		protected MailClient.UI.Controls.ControlSidebar.SidebarBoxHeaderIconInfo onTopIcon;

		#endregion Variables

		#region Properties

		public MailClient.UI.Controls.ControlSidebar.ControlSidebarBox DetachedBox {
			get { return detachedBox; }
		}

		#endregion

		#region Construction and destruction

		/// <summary>
		/// Constructor
		/// </summary>
		public FormSidebarDetachedBox(MailClient.UI.Controls.ControlSidebar.ControlSidebarBox box) {
			InitializeComponent();

			this.SuspendLayout();

			// A spring label at index 0 takes up spare width and pushes the other status items to
			// the right.
			ToolStripStatusLabel emptyLabel = new ToolStripStatusLabel("");
			emptyLabel.Spring = true;
			this.controlStatus1.Items.Insert(0, emptyLabel);
			this.controlStatus1.RefreshInfo();

			this.detachedBox = box;
			this.Size = detachedBox.Size;

			// Fill docking sizes the box to the form's remaining area; SendToBack makes the status
			// strip dock first so it keeps the bottom.
			this.detachedBox.Dock = DockStyle.Fill; // Naplnime celu formu
			this.Controls.Add(this.detachedBox);
			this.controlStatus1.SendToBack(); // Controlu posleme aby bol dole

			// Nadstavime DragAndDrop
			mouseDown = new MouseEventHandler(sidebarBox_MouseDown);
			mouseMove = new MouseEventHandler(sidebarBox_MouseMove);
			mouseUp = new MouseEventHandler(sidebarBox_MouseUp);
			this.detachedBox.MouseDown += mouseDown;
			this.detachedBox.MouseMove += mouseMove;
			this.detachedBox.MouseUp += mouseUp;

			// Icon "Always on top"
			this.TopMost = Settings.Settings.Instance.GetBoolValue("SidebarDetachedBoxOnTop", true);
			this.onTopIcon = new Controls.ControlSidebar.SidebarBoxHeaderIconInfo(
				MailClient.Resources.UI.Controls.ControlSidebar_base.AlwaysOnTop,
				Properties.Resources.onTop_icon,
				Properties.Resources.onTop_icon,
				new MailClient.UI.Controls.ControlSidebar.HeaderIconClickAction(box_OnTopIconClick));
			// The icon starts in the same state as TopMost, so the first click toggles
			// consistently.
			onTopIcon.IsSelected = this.TopMost;
			box.Icons.Add(onTopIcon);

			// Attach needed
			boxAttach = new EventHandler(sidebarBox_AttachNeeded);
			box.AttachNeeded += boxAttach;
			this.ResumeLayout();
		}
		#endregion

		#region SnapToDesktopBorder

		/// <summary>
		/// Snapping runs before base.WndProc so the edited WINDOWPOS in LParam is what the default
		/// handling applies.
		/// </summary>
		protected override void WndProc(ref Message m) {
			const int WM_WINDOWPOSCHANGING = 70;

			switch (m.Msg) {
				case WM_WINDOWPOSCHANGING:
					SnapToDesktopBorder(this, m.LParam, 0);
					break;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// The (WM_WINDOWPOSCHANGING)
		/// message is sent to a window whose size, position, or place in the
		/// Z order is about to change and has been altered by a call to
		/// uses this message structure to contain information about a window
		/// position change.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			/// <summary>
			/// Window handle
			/// </summary>
			public IntPtr hwnd;

			/// <summary>
			/// Window to precede in Z-Order
			/// </summary>
			public IntPtr hwndInsertAfter;

			/// <summary>
			/// X-Position
			/// </summary>
			public int x;

			/// <summary>
			/// Y-Position
			/// </summary>
			public int y;

			/// <summary>
			/// Width
			/// </summary>
			public int cx;

			/// <summary>
			/// Height
			/// </summary>
			public int cy;

			/// <summary>
			/// Flags or'ed together
			/// </summary>
			public int flags;
		}

		// the number of pixel's to the right or bottom where the form will snap or jump to nearest location
		private const int SNAP_OFFSET = 15;

		/// <summary>
		/// Rewrites the proposed position inside the WM_WINDOWPOSCHANGING structure so the window
		/// jumps to a working-area edge when within SNAP_OFFSET pixels. ArgumentException from
		/// marshalling is swallowed, leaving the position unchanged.
		/// </summary>
		public void SnapToDesktopBorder(Form clientForm, IntPtr LParam, int widthAdjustment) {
			if (clientForm == null) {
				throw new ArgumentNullException();
			}

			try {
				// this is the edge of the users form in screen coords
				WINDOWPOS wp = new WINDOWPOS();
				wp = (WINDOWPOS)System.Runtime.InteropServices.Marshal.PtrToStructure(LParam, wp.GetType());

				// A proposed x or y of exactly 0 leaves the position as proposed.
				if (wp.y == 0 || wp.x == 0)
					return; // Panel betwason attached to mouse pointer.

				// Coordinates of complete form (including border and title)
				Rectangle windowRectangle = clientForm.RectangleToScreen(clientForm.ClientRectangle);
				// Widens the client rectangle by the frame and caption so the edge tests use the
				// outer window size.
				windowRectangle.Width = windowRectangle.Width + (SystemInformation.FrameBorderSize.Width - widthAdjustment);
				windowRectangle.Height = windowRectangle.Height + (SystemInformation.FrameBorderSize.Height + SystemInformation.CaptionHeight);

				// this is the only screen
				Rectangle curScreen = Screen.FromControl(clientForm).WorkingArea;

				if (wp.x >= curScreen.X - SNAP_OFFSET && wp.x <= curScreen.X + SNAP_OFFSET) {
					wp.x = curScreen.X;
				}

				// dont snap X since if the form snaps left it might hide the form on the right

				Rectangle scr = Screen.FromControl(clientForm).WorkingArea;
				int visibleScreenHeight = scr.Height = curScreen.Height;

				if (wp.y >= -SNAP_OFFSET && curScreen.Y > 0 && wp.y <= (visibleScreenHeight + SNAP_OFFSET)
					|| curScreen.Y <= 0 && wp.y <= SNAP_OFFSET) {
					if (visibleScreenHeight > 0) {
						// Ak je table v tomto okne alebo sa zdraha premiestnenia ploche.
						wp.y = curScreen.Y;
					} else {
						wp.y = 0;
					}
				}

				// Right-edge example: working area right at 1920, window width 300 and frame 4
				// give x = 1920 - 304 = 1616.
				if (wp.x + windowRectangle.Width <= curScreen.Right + SNAP_OFFSET
					&& wp.x + windowRectangle.Width >= curScreen.Right - SNAP_OFFSET) {
					// the current right border of the form is in snap range of the desktop
					wp.x = (curScreen.Right - (windowRectangle.Width + SystemInformation.FrameBorderSize.Width));
				}

				// Same as the right edge, applied vertically, using the frame height.
				if (wp.y + windowRectangle.Height <= curScreen.Bottom + SNAP_OFFSET
					&& wp.y + windowRectangle.Height >= curScreen.Bottom - SNAP_OFFSET) {
					// the current bottom border of the form is in snap range of the desktop
					wp.y = (curScreen.Bottom - (windowRectangle.Height + SystemInformation.FrameBorderSize.Height));
				}

				// Writes the edited structure back into the message memory.
				System.Runtime.InteropServices.Marshal.StructureToPtr(wp, LParam, true);
			} catch (ArgumentException) {
			}
		}
		#endregion

		/// <summary>
		/// Takes the on-top icon out of the box before it is attached again, so it does not appear
		/// outside this window.
		/// </summary>
		private void sidebarBox_AttachNeeded(object sender, EventArgs e) {
			// vytiahneme z troench ikonu pricpinenia
			if (onTopIcon != null) {
				this.detachedBox.Icons.Remove(onTopIcon);
				onTopIcon = null;
			}
		}

		private void box_OnTopIconClick(MailClient.UI.Controls.ControlSidebar.SidebarBoxHeaderIconInfo info) {
			// The icon's selection drives TopMost and is stored for the next detach.
			this.TopMost = info.IsSelected;
			Settings.Settings.Instance.SetBoolValue("SidebarDetachedBoxOnTop", this.TopMost);
		}

		/// <summary>
		/// Overided from Control
		/// </summary>
		/// <param name="e">CancelEventArgs</param>
		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);

			// The handlers are removed because the box outlives this form and would otherwise keep
			// references to it.
			detachedBox.MouseDown -= mouseDown;
			detachedBox.MouseMove -= mouseMove;
			detachedBox.AttachNeeded -= boxAttach;

			if (onTopIcon != null) {
				this.detachedBox.Icons.Remove(onTopIcon);
				onTopIcon = null;
			}
		}

		/// <summary>
		/// A drag starts only when the press is inside the header strip at the top of the box.
		/// </summary>
		private void sidebarBox_MouseDown(object sender, MouseEventArgs e) {
			// Ak sme v horame, sme v podstate v hlavicke
			Rectangle detachedRect = new Rectangle(0, 0, this.detachedBox.Width, this.detachedBox.HeaderHeight);
			this.dragging = detachedRect.Contains(e.Location);

			if (this.dragging) {
				this.oldMousePos = e.Location;
			}
		}

		private void sidebarBox_MouseUp(object sender, MouseEventArgs e) {
			// Uvolnime capture
			this.dragging = false;
		}

		private void sidebarBox_MouseMove(object sender, MouseEventArgs e) {
			// Presunieme formu
			if (dragging) {
				// e is in box coordinates, and the box moves with the form. Keeping the pointer at
				// the same offset within the box therefore drags the form by the pointer's
				// movement.
				this.Location = new Point(Location.X + e.X - this.oldMousePos.X, this.Location.Y + e.Y - this.oldMousePos.Y);
			}
		}

		private void controlStatus1_Paint(object sender, PaintEventArgs e) {
			// The gradient is drawn over the clip rectangle only, using the active theme's tool
			// strip colours.
			using (LinearGradientBrush brush = new LinearGradientBrush(e.ClipRectangle, MailClient.UI.Themes.ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientBegin, MailClient.UI.Themes.ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientEnd, LinearGradientMode.Vertical)) {
				e.Graphics.FillRectangle(brush, e.ClipRectangle);
			}
		}

		#region Designer

		private System.ComponentModel.IContainer components = null;
		private MailClient.RestoreState.RealPosition realPosition;
		private MailClient.UI.Controls.controlStatus controlStatus1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSidebarDetachedBox));
			this.controlStatus1 = new MailClient.UI.Controls.controlStatus(this.components);
			this.realPosition = new MailClient.RestoreState.RealPosition(this.components);
			((System.ComponentModel.ISupportInitialize)(this.realPosition)).BeginInit();
			this.SuspendLayout();
			// 
			// controlStatus1
			// 
			this.controlStatus1.ActionLabelVisible = false;
			this.controlStatus1.ActionProgressVisible = false;
			resources.ApplyResources(this.controlStatus1, "controlStatus1");
			this.controlStatus1.IMButtonVisible = true;
			this.controlStatus1.Name = "controlStatus1";
			this.controlStatus1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.controlStatus1.SizingGrip = false;
			this.controlStatus1.TotalVisible = false;
			this.controlStatus1.UnreadVisible = false;
			this.controlStatus1.Paint += new System.Windows.Forms.PaintEventHandler(this.controlStatus1_Paint);
			// 
			// realPosition
			// 
			this.realPosition.Parent = this;
			// 
			// FormSidebarDetachedBox
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ControlBox = false;
			this.Controls.Add(this.controlStatus1);
			this.DoubleBuffered = true;
			this.Name = "FormSidebarDetachedBox";
			this.realPosition.SetRestoreLocation(this, true);
			this.ShowInTaskbar = false;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.realPosition)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}

#endregion
