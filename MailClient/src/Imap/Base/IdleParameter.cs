/*
 * Sends the line that follows an IMAP IDLE command, then blocks the sending thread until the
 * server hands this parameter a literal line or the command completes. A private auto-reset event
 * links Literal to the wait inside Output.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace MailClient.Imap.Base
{
    /// <summary>
    /// Represents command parameter that is used in server command IDLE.
    /// </summary>
    public sealed class IdleParameter : SpecialParameter, IDisposable
    {
        private readonly System.Threading.AutoResetEvent eventLiteral;

		public IdleParameter()
        {
            this.eventLiteral = new System.Threading.AutoResetEvent(false);
        }

        ~IdleParameter()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            this.eventLiteral.Close();
            GC.SuppressFinalize(this);
        }

        public override bool Output(System.IO.TextWriter wrStream, Command command)
        {
            System.Threading.WaitHandle[] evtWaits = new WaitHandle[2]
					{
						this.eventLiteral,
						command.CompletionEvent
					};

            Trace.WriteLine("");
			wrStream.WriteLine();
			wrStream.Flush();

            // Returns as soon as either handle is signaled, so the IDLE call ends on the first
            // server line or on completion.
            WaitHandle.WaitAny(evtWaits);
			return false;	// for compatibility, should assume IDLE is send in single line
        }

		public override void Literal(System.IO.TextWriter wrStream, string line)
        {
            // The line's content is ignored; any literal line just releases the waiting Output
            // call.
            this.eventLiteral.Set();
        }
    }
}
