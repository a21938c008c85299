/*
 * Notification turns the text of an untagged server response into a typed notification object.
 * FromUntaggedResponse takes the word after the first space as the keyword and picks a subclass
 * from it. Some subclasses also get the reader, so they can read more input. A numeric keyword is
 * a message number, and the word after it decides the subclass. Keywords it does not know give
 * null. OkNotification splits an optional bracketed response code from the message text.
 */
using System;
using System.Globalization;
using MailClient.Utils;

namespace MailClient.Imap.Base {
	public class Notification {
		private readonly String keyword;
		
		public String Keyword {
			get { return this.keyword; }
		}
		
		protected Notification(string keyword) {
			this.keyword = keyword;
		}

		/// <summary>
		/// A value starting with a quote is parsed by QuotedParameter with no reader. Any other
		/// value is returned whole, as an atom.
		/// </summary>
		private static String StringFromAstring(ref String line) {
			if(line[0] == '"') {
				return QuotedParameter.FromStream((UnbufferedTextReader)null, ref line).ToString();
			}
			return line;
		}

		/// <summary>
		/// For "* 3 EXISTS": sp1 is 1 and sp2 is 3, so the keyword is "3". The second pass finds
		/// "EXISTS", so this returns a MessageNumberNotification for message 3.
		/// </summary>
		internal static Notification FromUntaggedResponse(String line, UnbufferedTextReader reader) {
			int sp1 = line.IndexOf(' ');
			if(sp1 == -1) {
				throw new InvalidOperationException("IMAP protocol violation");
			}
			Int32 sp2 = line.IndexOf(' ', sp1 + 1);
			if(sp2 == -1) {
				sp2 = line.Length;
			}
			String keyword = line.Substring(sp1 + 1, sp2 - sp1 - 1);
			// If nothing follows the keyword, next is empty. For numeric keywords it still starts
			// with the second word, for example "FETCH (...)".
			String next = sp2 + 1 < line.Length ? (line.Substring(sp2 + 1)) : (String.Empty);
			switch(keyword) {
				case "SEARCH":
					return new SearchNotification(next);
				case "LIST":
				case "LSUB":
				case "XLIST":
					return new ListNotification(keyword, next, reader);
				case "NAMESPACE":
					return new NamespaceNotification(next, reader);
				case "STATUS":
					return new StatusNotification(next, reader);
				case "OK":
					return new OkNotification(next);
				case "CAPABILITY":
					return new CapabilityNotification(next);
				case "GENURLAUTH":
					return new UrlAuthNotification(StringFromAstring(ref next));
				case "ALERT":
					return new AlertNotification(StringFromAstring(ref next));
			}
			if(Char.IsDigit(keyword[0])) {
				// UInt32.Parse throws on non-digit characters or values above UInt32.MaxValue.
				UInt32 number = UInt32.Parse(keyword, CultureInfo.InvariantCulture);
				sp1 = sp2;
				sp2 = line.IndexOf(' ', sp1 + 1);
				if(sp2 == -1) {
					sp2 = line.Length;
				}
				keyword = line.Substring(sp1 + 1, sp2 - sp1 - 1);
				switch(keyword) {
					case "EXISTS":
					case "RECENT":
					case "EXPUNGE":
						return new MessageNumberNotification(number, keyword);
					case "FETCH":
						return new FetchNotification(number, next, reader);
				}
			}
			// Callers must handle null for unknown keywords.
			return null;
		}
	}

	public sealed class OkNotification : Notification {
		private readonly String responseText;
		private readonly String messageText;

		public OkNotification(String line) : base("OK") {
			// "[UIDNEXT 4] Predicted" gives response text "UIDNEXT 4" and message text "
			// Predicted", with the leading space kept.
			int lb = line.IndexOf('[');
			if(lb == -1) {
				this.responseText = String.Empty;
				this.messageText = line;
			} else {
				int rb = line.IndexOf(']', lb + 1);
				if(rb == -1) {
					throw new InvalidOperationException(Resources.Protocols.Imap.Base.Notifications.IMAPProtocolError);
				}
				this.responseText = line.Substring(lb + 1, rb - lb - 1);
				this.messageText = line.Substring(rb + 1);
			}
		}

		public String ResponseText {
			get { return this.responseText; }
		}

		public String MessageText {
			get { return this.messageText; }
		}
	}
}
