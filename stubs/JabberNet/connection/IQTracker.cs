// Part of the small working replacement for the jabber-net XMPP library: requests matched with
// their answers.
using System.Collections.Generic;
using jabber.protocol.client;

namespace jabber.connection
{
    /// <summary>The answer (result or error) to a request sent through the tracker.</summary>
    public delegate void IqCB(object sender, IQ iq, object data);

    /// <summary>
    /// Sends IQs and calls back with the answer of the same id. Answers and other replies are
    /// just sent. Requests still waiting when the connection ends are dropped.
    /// </summary>
    public class IQTracker
    {
        private readonly jabber.client.JabberClient client;
        private readonly Dictionary<string, KeyValuePair<IqCB, object>> pending = new Dictionary<string, KeyValuePair<IqCB, object>>();

        internal IQTracker(jabber.client.JabberClient client)
        {
            this.client = client;
        }

        public void BeginIQ(IQ iq, IqCB cb, object cbArg)
        {
            if (iq.ID == null)
                iq.ID = jabber.protocol.Element.NextID();

            if (cb != null && (iq.Type == IQType.get || iq.Type == IQType.set))
            {
                lock (this.pending)
                    this.pending[iq.ID] = new KeyValuePair<IqCB, object>(cb, cbArg);
            }

            this.client.Write(iq);
        }

        /// <summary>Calls back the request this answer belongs to; false when there is none.</summary>
        internal bool Dispatch(IQ iq)
        {
            if (iq.ID == null || (iq.Type != IQType.result && iq.Type != IQType.error))
                return false;

            KeyValuePair<IqCB, object> entry;
            lock (this.pending)
            {
                if (!this.pending.TryGetValue(iq.ID, out entry))
                    return false;
                this.pending.Remove(iq.ID);
            }

            entry.Key(this.client, iq, entry.Value);
            return true;
        }

        internal void Clear()
        {
            lock (this.pending)
                this.pending.Clear();
        }
    }
}
