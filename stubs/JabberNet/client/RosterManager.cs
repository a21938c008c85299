// Part of the small working replacement for the jabber-net XMPP library: the roster and the
// subscriptions (RFC 6121), and the presence settings of a connection.
using System.Collections.Generic;
using jabber.connection;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.client
{
    public delegate void RosterItemHandler(object sender, Item ri);
    /// <summary>A contact asks to see the user's presence; item is null for someone not on the roster.</summary>
    public delegate void SubscriptionHandler(RosterManager manager, Item ri, Presence pres);
    /// <summary>A contact no longer wants the user's presence; set remove to drop it from the roster.</summary>
    public delegate void UnsubscriptionHandler(RosterManager manager, Presence pres, ref bool remove);

    /// <summary>
    /// Fetches the roster when the user has logged in and follows the server's changes to it; a
    /// request from a contact already allowed to see the presence is granted at once, any other
    /// is handed to OnSubscription.
    /// </summary>
    public class RosterManager
    {
        private JabberClient stream;
        private readonly Dictionary<JID, Item> items = new Dictionary<JID, Item>();

        public event bedrock.ObjectHandler OnRosterBegin;
        public event RosterItemHandler OnRosterItem;
        public event bedrock.ObjectHandler OnRosterEnd;
        public event SubscriptionHandler OnSubscription;
        public event UnsubscriptionHandler OnUnsubscription;

        /// <summary>When a request is granted, ask for the contact's presence in return.</summary>
        public bool AutoSubscribe { get; set; }

        public JabberClient Stream
        {
            get { return stream; }
            set
            {
                stream = value;
                stream.OnAuthenticate += delegate { requestRoster(); };
                stream.OnIQ += onIQ;
                stream.OnPresence += onPresence;
            }
        }

        /// <summary>The roster item of an address, or null.</summary>
        public Item this[JID jid]
        {
            get
            {
                lock (items)
                {
                    Item item;
                    return items.TryGetValue(new JID(jid.Bare), out item) ? item : null;
                }
            }
        }

        private void requestRoster()
        {
            RosterIQ iq = new RosterIQ(stream.Document);
            iq.Type = IQType.get;
            stream.Tracker.BeginIQ(iq, delegate(object sender, IQ answer, object data)
            {
                if (answer.Type != IQType.result)
                    return;
                lock (items)
                    items.Clear();
                if (OnRosterBegin != null)
                    OnRosterBegin(this);
                Roster roster = answer.Query as Roster;
                if (roster != null)
                {
                    foreach (Item item in roster.GetItems())
                        track(item);
                }
                if (OnRosterEnd != null)
                    OnRosterEnd(this);
            }, null);
        }

        private void track(Item item)
        {
            if (item.JID == null)
                return;
            lock (items)
            {
                if (item.Subscription == Subscription.remove)
                    items.Remove(item.JID);
                else
                    items[item.JID] = item;
            }
            if (OnRosterItem != null)
                OnRosterItem(this, item);
        }

        /// <summary>A roster push: the server tells of a change made by any of the user's clients.</summary>
        private void onIQ(object sender, IQ iq)
        {
            Roster roster = iq.Query as Roster;
            if (iq.Type != IQType.set || roster == null)
                return;
            if (iq.From != null && stream.JID != null && iq.From.Bare != stream.JID.Bare)
                return;

            iq.Handled = true;
            IQ reply = new IQ(stream.Document);
            reply.Type = IQType.result;
            reply.ID = iq.ID;
            stream.Write(reply);

            foreach (Item item in roster.GetItems())
                track(item);
        }

        private void onPresence(object sender, Presence pres)
        {
            if (pres.From == null)
                return;

            if (pres.Type == PresenceType.subscribe)
            {
                Item item = this[pres.From];
                if (item != null && (item.Subscription == Subscription.from || item.Subscription == Subscription.both))
                    reply(pres, PresenceType.subscribed);
                else if (OnSubscription != null)
                    OnSubscription(this, item, pres);
            }
            else if (pres.Type == PresenceType.unsubscribe)
            {
                bool remove = false;
                if (OnUnsubscription != null)
                    OnUnsubscription(this, pres, ref remove);
                reply(pres, PresenceType.unsubscribed);
                if (remove)
                    stream.RemoveRosterItem(new JID(pres.From.Bare));
            }
        }

        /// <summary>Grants a contact's request to see the user's presence.</summary>
        public void ReplyAllow(Presence pres)
        {
            reply(pres, PresenceType.subscribed);
            if (AutoSubscribe)
            {
                Item item = this[pres.From];
                if (item == null || item.Subscription == Subscription.none || item.Subscription == Subscription.from)
                    stream.Subscribe(new JID(pres.From.Bare), null, null);
            }
        }

        /// <summary>Refuses a contact's request to see the user's presence.</summary>
        public void ReplyDeny(Presence pres)
        {
            reply(pres, PresenceType.unsubscribed);
        }

        private void reply(Presence pres, PresenceType type)
        {
            Presence answer = new Presence(stream.Document);
            answer.To = new JID(pres.From.Bare);
            answer.Type = type;
            stream.Write(answer);
        }
    }

    /// <summary>
    /// The presence settings of a connection: the capabilities announced with the user's
    /// presence. The contacts' presences are followed by the program itself (OnPresence).
    /// </summary>
    public class PresenceManager
    {
        private CapsManager capsManager;

        public JabberClient Stream { get; set; }

        public CapsManager CapsManager
        {
            get { return capsManager; }
            set
            {
                capsManager = value;
                if (capsManager != null && Stream != null && capsManager.Stream == null)
                    capsManager.Stream = Stream;
            }
        }
    }
}
