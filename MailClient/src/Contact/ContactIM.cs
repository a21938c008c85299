/*
 * Holds one instant-messaging contact as a set of mutable fields: its display name, protocol type,
 * UIN, URI, bound account, online status, purpose, description and avatar. It also converts
 * between such contacts and "scheme:uin" URI text. The full constructor rejects null strings, and
 * the copy constructor reuses those same checks. The parameterless constructor and the property
 * setters do no checking. TryParseURI splits text at a colon and maps the scheme to an IMType
 * through getIMTypeFromText. GenerateURI goes the other way and writes a lower-case scheme that
 * getIMTypeFromText recognises.
 */
using System;
using MailClient.Accounts;
using MailClient.IM;
using System.Drawing;

namespace MailClient.Contact {
	public sealed class ContactIM : IContactIM {
		private string displayName;
		private IMType iMType;
		private string uin;
		private string uri;
		/// <summary>
		/// Representuje UIN ktere bylo pouzito pri sesrvsavani kontaktu. Muze se lisit od uin pokud je kontakt
		/// navazan k vice UINum.
		/// </summary>
		private string specificUin;
		private IIMAccount boundAccount;
		private OnlineStatus status;
		/// <summary>
		/// Popis jak se na kontaktu v danem sitovem profilu da pracovat
		/// </summary>
		private string purpose;
		/// <summary>
		/// Description of contact, defined by contact
		/// </summary>
		private string description;
		private Image avatar;
		private string avatarHash;

		#region Constructor
		/// <summary>
		/// Leaves every field at its default, so all strings start as null until a setter is
		/// called.
		/// </summary>
		public ContactIM () {

		}

		/// <summary>
		/// Rejects null for all six string arguments. boundAccount and avatar may be null, and
		/// avatarHash is not set here, so it stays null.
		/// </summary>
		public ContactIM (string displayName, IMType iMType, string uin, string uri, string specificUin, IIMAccount boundAccount,
						  OnlineStatus status, string purpose, string description, Image avatar) {

			if (displayName == null) {
				throw new ArgumentNullException("displayName");
			}

			if (uin == null) {
				throw new ArgumentNullException("uin");
			}

			if (uri == null) {
				throw new ArgumentNullException("uri");
			}

			if (specificUin == null) {
				throw new ArgumentNullException("specificUin");
			}

			if (purpose == null) {
				throw new ArgumentNullException("purpose");
			}

			if (description == null) {
				throw new ArgumentNullException("description");
			}

			this.displayName = displayName;
			this.iMType = iMType;
			this.uin = uin;
			this.uri = uri;
			this.specificUin = specificUin;
			this.boundAccount = boundAccount;
			this.status = status;
			this.purpose = purpose;
			this.description = description;
			this.avatar = avatar;
		}

		/// <summary>
		/// Reads each property from item and passes it through the full constructor, so the same
		/// null checks apply. AvatarHash is not copied.
		/// </summary>
		public ContactIM (IContactIM item) : this (item.DisplayName, item.IMType, item.Uin, item.Uri, item.SpecificUin, item.BoundAccount,
			item.Status, item.Purpose, item.Description, item.Avatar) {}
		#endregion

		public string DisplayName {
			get {
				return displayName;
			}

			set {
				displayName = value;
			}
		}

		public IMType IMType {
			get {
				return iMType;
			}

			set {
				iMType = value;
			}
		}

		public string Uin {
			get {
				return uin;
			}

			set {
				uin = value;
			}
		}

		public string Uri {
			get {
				return uri;
			}

			set {
				uri = value;
			}
		}

		public string SpecificUin {
			get {
				return specificUin;
			}

			set {
				specificUin = value;
			}
		}

		public IIMAccount BoundAccount {
			get {
				return boundAccount;
			}

			set {
				boundAccount = value;
			}
		}

		public OnlineStatus Status {
			get {
				return status;
			}

			set {
				status = value;
			}
		}

		public string Purpose {
			get {
				return purpose;
			}

			set {
				purpose = value;
			}
		}

		/// <summary>
		/// Description of contact, defined by contact.
		/// </summary>
		public string Description {
			get {
				return description;
			}

			set {
				description = value;
			}
		}

		public Image Avatar {
			get {
				return avatar;
			}

			set {
				avatar = value;
			}
		}

		public string AvatarHash {
			get {
				return avatarHash;
			}

			set {
				avatarHash = value;
			}
		}

		#region Methods

		/// <summary>
		/// Tries to parse URI
		/// </summary>
		/// <param name="text">Text that should represent URI</param>
		/// <param name="contactIM"></param>
		/// <returns>True if uri was successfully parsed</returns>
		public static bool TryParseURI (string text, out ContactIM contactIM) {
			// Splits at the first colon only. For example, "xmpp:a:b" gives type text "xmpp" and
			// UIN "a:b".
			int colonIndex = text.IndexOf(':');

			if (colonIndex == -1) { //not found
				contactIM = null;
				return false;
			}

			//get type and uin portions
			string typeText = text.Substring(0, colonIndex);
			// Text that ends in a colon, such as "icq:", gives an empty UIN, and the method still
			// returns true.
			string uin = text.Substring(colonIndex + 1);

			//try to guess type
			IMType type = getIMTypeFromText(typeText);

			// The UIN doubles as the display name and the whole input is kept as the URI. Empty
			// strings fill specificUin, purpose and description so the constructor's null checks
			// pass, and status starts as Unknown with no account or avatar.
			contactIM = new ContactIM(uin, type, uin, text, String.Empty, null, OnlineStatus.Unknown, String.Empty, String.Empty, null);

			return true;
		}

		private static IMType getIMTypeFromText(string text) {
			IMType type;
			// Matching ignores case because the text is upper-cased first, and several aliases map
			// to one type. For example, "Jabber" and "xmpp" both give Jabber, while an unlisted
			// scheme gives Unknown.
			switch (text.ToUpper()) {
				case "XMPP":
				case "JABBER":
					type = IMType.Jabber;
					break;

				case "ICQ":
					type = IMType.ICQ;
					break;

				case "IRC":
					type = IMType.IRC;
					break;

				case "MSN":
					type = IMType.MSN;
					break;

				case "SKYPE":
					type = IMType.Skype;
					break;

				case "AIM":
					type = IMType.AIM;
					break;

				case "YMSGR":
				case "YAHOO":
					type = IMType.Yahoo;
					break;

				case "GADU":
				case "GADUGADU":
					type = IMType.GaduGadu;
					break;

				case "GOOGLETALK":
				case "GOOGLE":
					type = IMType.GoogleTalk;
					break;

				default:
					type = IMType.Unknown;
					break;
			}
			return type;
		}

		/// <summary>
		/// Generates URI for this contact.
		/// </summary>
		/// <param name="type">Type of IM.</param>
		/// <param name="uin">UIN of IM account.</param>
		/// <returns>URI of contact.</returns>
		public static string GenerateURI(IMType type, string uin) {
			// Picks a lower-case scheme that includes its colon. For example, (ICQ, "12345") gives
			// "icq:12345", which TryParseURI maps back to ICQ. Jabber writes "xmpp:" and Yahoo
			// writes "ymsgr:".
			string protocolName;
			switch (type) {
				case IMType.AIM:
					protocolName = "aim:";
					break;

				case IMType.IRC:
					protocolName = "irc:";
					break;

				case IMType.Jabber:
					protocolName = "xmpp:";
					break;

				case IMType.MSN:
					protocolName = "msn:";
					break;

				case IMType.Yahoo:
					protocolName = "ymsgr:";
					break;

				case IMType.GaduGadu:
					protocolName = "gadu:";
					break;

				case IMType.GoogleTalk:
					protocolName = "google:";
					break;

				case IMType.ICQ:
					protocolName = "icq:";
					break;

				case IMType.Skype:
					protocolName = "skype:";
					break;

				// Any type without a case here gives no prefix, so the result is the bare UIN.
				// TryParseURI returns false for that text unless the UIN itself contains a colon.
				default:
					protocolName = String.Empty;
					break;
			}

			return String.Format("{0}{1}", protocolName, uin);
		}
		#endregion
	}
}
