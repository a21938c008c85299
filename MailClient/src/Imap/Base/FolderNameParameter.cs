/*
 * FolderNameParameter turns a folder name into an IMAP quoted string and writes it into a command
 * stream. SpecialParameter is the base for such parameters, with an Output hook and a Literal
 * hook. Quotes and backslashes are escaped and the name is wrapped in double quotes. The result
 * goes through WTF7Encoding and its bytes are read back as ASCII.
 */
using System;
using System.IO;
using System.Text;

namespace MailClient.Imap.Base {
	public abstract class SpecialParameter {

		public abstract bool Output(TextWriter wrStream, Command command);
		public abstract void Literal(TextWriter wrStream, string line);
	}


	public sealed class FolderNameParameter : SpecialParameter {
		private readonly String value;

		public FolderNameParameter(string value) {
			this.value = value;
		}

		public override String ToString() {
			return this.value;
		}

		public String ToImapString() {
			StringBuilder b = new StringBuilder();
			b.Append('"');
			for(int i = 0; i < this.value.Length; i++) {
				// Escaping turns a"b into "a\"b".
				if(this.value[i] == '"' || this.value[i] == '\\') {
					b.Append('\\');
				}
				b.Append(this.value[i]);
			}
			b.Append('"');
			// Encoding runs after quoting, so the added quotes and backslashes pass through
			// WTF7Encoding as well.
			return Encoding.ASCII.GetString(new WTF7Encoding().GetBytes(b.ToString()));
		}

		/// <summary>
		/// The text is written and traced in full, so this always reports true.
		/// </summary>
		public override bool Output(TextWriter wrStream, Command command) {
			String s = this.ToImapString();
			wrStream.Write(s);
			System.Diagnostics.Trace.Write(s);
			return true;
		}

		public override void Literal(TextWriter wrStream, string line) {
		}
	}
}
