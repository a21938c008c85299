/*
 * Keeps one Jabber account's XMPP session and mirrors its roster and presence into the
 * application's contact storage and UI. The constructor wires a single client stream to roster,
 * caps, presence, disco and out-of-band managers. ChangeIMOnlineStatus stores the wanted status
 * and calls Connect. After login, the own vCard is fetched, then the chosen privacy list is stored
 * and activated through a chain of IQ callbacks, and that chain ends by sending presence. Roster
 * and presence callbacks update the shared contacts and onlineStatuses dictionaries, guarded by
 * separate lock objects, and raise events marshaled onto the main form. Disconnect clears that
 * state and reports every contact offline.
 */
using System;
using System.Net.Security;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Collections.Generic;

using MailClient.Contact;
using MailClient.IM;
using MailClient.UI;
using MailClient.UI.Forms;
using MailClient.UI.Notifications;
using MailClient.Accounts;
using MailExceptions;
using MailClient.Storage;
using MailClient.Storage.Application.Contact;
using MailClient.Protocols.Jabber;
using jabber;
using ContactIM = MailClient.Storage.Application.Contact.ContactIM;
using ContactName = MailClient.Contact.ContactName;
using PrivacyList = MailClient.Storage.Application.PrivacyList.PrivacyList;
using PrivacyItem = MailClient.Storage.Application.PrivacyList.PrivacyItem;

namespace MailClient.Jabber
{
    /// <summary>
    /// Wraps one jabber client session for a JabberAccount. Most work happens in callbacks raised
    /// by the library, so the fields below are shared between those callbacks and the public
    /// methods called from the UI.
    /// </summary>
    public class JabberManager
    {
        #region Variables

            /// <summary>
            /// Supplies credentials, host configuration, the contact folder that the roster is
            /// mirrored into, and the two privacy lists.
            /// </summary>
            private JabberAccount account;

            /// <summary>
            /// Guards contacts in the roster callbacks and in the disconnect cleanup, where it is
            /// taken before statusesLocker.
            /// </summary>
            private object contactsLocker;

            /// <summary>
            /// Guards onlineStatuses in the presence handler, GetItemOnlineStatus and
            /// ToggleServiceOnlineStatus; the disconnect cleanup also clears the request list and
            /// subscribed services under it.
            /// </summary>
            private object statusesLocker;

            /// <summary>
            /// Guards subscribedServices when roster removals and register replies change it.
            /// </summary>
            private object subscribedServicesLocker;

            /// <summary>
            /// The single stream that every manager below attaches to; Online is read from its
            /// IsAuthenticated flag.
            /// </summary>
            private jabber.client.JabberClient jabberClient;

            /// <summary>
            /// The constructor assigns this field twice; the capabilities manager keeps the first
            /// instance, while fetchServices uses the one assigned last.
            /// </summary>
            private jabber.connection.DiscoManager discoManager;

            /// <summary>
            /// Delivers roster begin, item and end callbacks and subscription requests for the
            /// client stream.
            /// </summary>
            private jabber.client.RosterManager rosterManager;

            /// <summary>
            /// Advertises this client's identity and supported features to other entities through
            /// entity capabilities.
            /// </summary>
            private jabber.connection.CapsManager capsManager;
            
            /// <summary>
            /// Sends files and accepts or declines incoming transfers by the out-of-band method,
            /// over the same client.
            /// </summary>
            private MailClient.Protocols.Jabber.OOBManager oobManager;
            
            /// <summary>
            /// Lowercase hex SHA-1 of the own vCard photo bytes, or null when there is no photo or
            /// parsing failed; every presence this class sends carries it.
            /// </summary>
            private string avatarHash;
    
            /// <summary>
            /// Instance used for invocation
            /// </summary>
            private MailClient.UI.Forms.formMain invokeControl;
            

            /// <summary>
            /// Bound to the capabilities manager and the client stream; nothing else in this class
            /// reads it.
            /// </summary>
            jabber.client.PresenceManager presenceManager;

            /// <summary>
            /// The status the user asked for. It is stored before connecting or applying a privacy
            /// list, so the callbacks that finish those steps know which presence to send.
            /// </summary>
            private MailClient.IM.ExtendedOnlineStatus onlineStatus;

            /// <summary>
            /// Collection of contacts from roster.
            /// </summary>
            private Dictionary<string, jabber.protocol.iq.Item> contacts;
		    private JabberService rootServiceNode;
			// We keep a list of JabberServices which have subscription to the Imp's JID
			private Dictionary<JID, JabberService> subscribedServices;
            /// <summary>
            /// Collection of items online statuses.
            /// </summary>
            private Dictionary<jabber.JID, MailClient.IM.ExtendedOnlineStatus> onlineStatuses;
		    
			/// <summary>
			/// Bare JIDs whose profile data was requested through RefreshCachedProfileData. Entries
			/// are only cleared on disconnect, so each contact is fetched at most once per session.
			/// </summary>
			private List<string> vCardRequests;
            
			/// <summary>
			/// Raised when the own status is announced or when the session drops to offline.
			/// </summary>
			public event EventHandler<PresenceStatusEventArgs> PresenceChanged;
		
			/// <summary>
			/// Raised per contact IM entry when its presence changes or when the session
			/// disconnects.
			/// </summary>
			public event EventHandler<ContactPropertiesChangeEventArgs> ContactPropertiesChanged;

            #endregion

            #region Properties

            /// <summary>
            /// Exposes the underlying client stream so other code can use it directly.
            /// </summary>
            public jabber.client.JabberClient JabberClient
            {
                get
                {
                    return this.jabberClient;
                }
            }

            
            /// <summary>
            /// The main form. Callbacks from the network thread pass it to Marshaling so that
            /// events and dialogs run on its UI thread, and credential prompts use it as their
            /// owner.
            /// </summary>
            public MailClient.UI.Forms.formMain InvokeControl
            {
                get
                {
                    return this.invokeControl;
                }

                set
                {
                    this.invokeControl = value;
                }
            }

                        
            /// <summary>
            /// Reports Offline with empty text whenever the client is not authenticated, even if a
            /// different status is stored; otherwise it returns a new copy of the stored status and
            /// text.
            /// </summary>
            public MailClient.IM.ExtendedOnlineStatus Status
            {
                get
                {
                    OnlineStatus status = (this.Online) ? this.onlineStatus.Status : MailClient.IM.OnlineStatus.Offline;
                    string text = (this.Online) ? this.onlineStatus.Text : string.Empty;

                    return new MailClient.IM.ExtendedOnlineStatus(status, text);
                }
            }

            
            /// <summary>
            /// True only after XMPP authentication has succeeded, not just after the socket has
            /// connected.
            /// </summary>
            public bool Online
            {
                get
                {
                    return this.jabberClient.IsAuthenticated;
                }
            }


            /// <summary>
            /// Gets collection of contacts from roster.
            /// </summary>
            /// <value>The contacts.</value>
            public Dictionary<string, jabber.protocol.iq.Item> Contacts
            {
                get
                {
                    // Returns a shallow copy, so callers can iterate while roster callbacks add or
                    // remove keys; the Item objects themselves are shared.
                    return new Dictionary<string, jabber.protocol.iq.Item>(this.contacts);
                }
            }


            /// <summary>
            /// Gets list of contacts from roster.
            /// </summary>
            /// <value>The contact list.</value>
            public List<jabber.protocol.iq.Item> ContactList
            {
                get
                {
                    // Also a snapshot: later roster changes do not show up in the returned list.
                    return new List<jabber.protocol.iq.Item>(this.contacts.Values);
                }
            }

            
            /// <summary>
            /// Null until service discovery on the server answers after login, and reset to null on
            /// disconnect.
            /// </summary>
            public JabberService RootServiceNode
            {
                get {
                    return this.rootServiceNode;
                }
            }
		    
			public List<JabberService> SubscribedServices
			{
				get
				{
					// Copies the values, so callers get a snapshot rather than a live view of the
					// dictionary.
					List<JabberService> result = new List<JabberService>(this.subscribedServices.Values);
					return result;
				}
			}

            #endregion
                

        /// <summary>
        /// Initializes a new instance of the <see cref="JabberManager"/> class.
        /// </summary>
        public JabberManager( JabberAccount account )
        {
            // All collections and locks are created here and never replaced, so the callbacks can
            // rely on them being non-null.
            this.account = account;

            this.jabberClient = new jabber.client.JabberClient();
            this.contacts = new Dictionary<string,jabber.protocol.iq.Item>();
			this.contactsLocker = new object();
			this.statusesLocker = new object();
			this.subscribedServicesLocker = new object();
			this.onlineStatuses = new Dictionary<jabber.JID, ExtendedOnlineStatus>();
			this.vCardRequests = new List<string>();
			this.subscribedServices = new Dictionary<JID, JabberService>();

			// Attaching to the stream before any connection lets the manager see every stanza of
			// the session.
			this.discoManager = new jabber.connection.DiscoManager();
            this.discoManager.Stream = this.jabberClient;

            // AutoReconnect and KeepAlive are both set to 30; compression is off and TLS is
            // started automatically when the server offers it.
            jabberClient.AutoReconnect = 30f;
            jabberClient.AutoStartCompression = false;
            jabberClient.AutoStartTLS = true;
            jabberClient.AutoLogin = true;
            // Initial presence is not sent at login; it is sent later by the privacy list chain or
            // by setStatusWithNoPrivacyListHandling, once the right list is in place.
            jabberClient.AutoPresence = false;
            jabberClient.KeepAlive = 30f;
            jabberClient.LocalCertificate = null;
            // Plaintext authentication is allowed here, and LocalCertificate is left null so no
            // client certificate is offered.
            jabberClient.PlaintextAuth = true;            
            jabberClient.Resource = @"zaltaVik";
                        
            // Every client event is routed to a handler in this class; most of them run on the
            // library's network thread and marshal to the UI themselves.
            jabberClient.OnError += new bedrock.ExceptionHandler(jabberClient_OnError);
            jabberClient.OnInvalidCertificate += new RemoteCertificateValidationCallback(jabberClient_OnInvalidCertificate);            
            jabberClient.OnAuthenticate += new bedrock.ObjectHandler(jabberClient_OnAuthenticate);
            jabberClient.OnPresence += new jabber.client.PresenceHandler(jabberClient_OnPresence);
            jabberClient.OnAuthError += new jabber.protocol.ProtocolHandler(jabberClient_OnAuthError);
            jabberClient.OnConnect += new jabber.connection.StanzaStreamHandler(jabberClient_OnConnect);            
            jabberClient.OnDisconnect += new bedrock.ObjectHandler(jabberClient_OnDisconnect);             
            jabberClient.OnMessage += new jabber.client.MessageHandler(jabberClient_OnMessage);
            jabberClient.OnWriteText += new bedrock.TextHandler(jabberClient_OnWriteText);
            jabberClient.OnReadText += new bedrock.TextHandler(jabberClient_OnReadText);           
            jabberClient.OnIQ += new jabber.client.IQHandler(jabberClient_OnIQ);
            

            // AutoSubscribe is turned on for the roster manager; subscription requests also reach
            // rosterManager_OnSubscription, which shows them to the user.
            this.rosterManager = new jabber.client.RosterManager();            
            this.rosterManager.Stream = this.jabberClient;           
            this.rosterManager.AutoSubscribe = true;
            this.rosterManager.OnRosterBegin += new bedrock.ObjectHandler(rosterManager1_OnRosterBegin);            
            this.rosterManager.OnRosterItem += new jabber.client.RosterItemHandler(rosterManager_OnRosterItem);
            this.rosterManager.OnRosterEnd += new bedrock.ObjectHandler(rosterManager_OnRosterEnd);
            this.rosterManager.OnSubscription += new jabber.client.SubscriptionHandler(rosterManager_OnSubscription);
            this.rosterManager.OnUnsubscription += new jabber.client.UnsubscriptionHandler(rosterManager_OnUnsubscription);

            
            // The identity announced to others has category client and type pc, and takes its name
            // from the application's product name.
            this.capsManager = new jabber.connection.CapsManager();
            this.capsManager.Stream = this.jabberClient;
            jabber.connection.Ident ident = new jabber.connection.Ident();
            ident.Category = "client";
            ident.Lang = @"en";
            ident.Name = Application.ProductName;
            ident.Type = @"pc";
            this.capsManager.AddIdentity(ident);
            this.capsManager.Node = @"http://www.zaltavik.example";
            this.capsManager.DiscoManager = discoManager;              
            // Advertised features: multi-user chat, both disco namespaces, and both out-of-band
            // forms, which match what oobManager handles.
            this.capsManager.AddFeature("http://jabber.org/protocol/muc");
            this.capsManager.AddFeature("http://jabber.org/protocol/disco#info");
            this.capsManager.AddFeature("http://jabber.org/protocol/disco#items");
			this.capsManager.AddFeature("jabber:iq:oob");
			this.capsManager.AddFeature("jabber:x:oob");

            // The presence manager is linked to the caps manager so presences can be tied to the
            // advertised capabilities.
            this.presenceManager = new jabber.client.PresenceManager();
            this.presenceManager.CapsManager = this.capsManager;            
            this.presenceManager.Stream = jabberClient;


            // A new DiscoManager replaces the one created above on the same stream; fetchServices
            // works with this instance.
            this.discoManager = new jabber.connection.DiscoManager();
            this.discoManager.Stream = jabberClient;
            
            // The out-of-band manager gets the client directly, so it sends and receives through
            // the same session.
            this.oobManager = new MailClient.Protocols.Jabber.OOBManager(jabberClient);
        }
        
        
	
        /// <summary>
        /// Called when IQ response from Iq, query request was recived.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="iq">The iq.</param>
        void jabberClient_OnIQ(object sender, jabber.protocol.client.IQ iq)
        {
            // Handles roster pushes that arrive as plain IQs. Every item marked subscription
            // remove drops its JID from contacts and queues this account's local contact items
            // that hold that JID for deletion.
            if (iq.NamespaceURI == "jabber:client")
            {
                if (iq.Query != null)
                {
                    List<MailClient.Storage.Application.Contact.ContactItem> removeItems = new List<ContactItem>();

                    foreach (XmlNode node in iq.Query.ChildNodes)
                    {
                        // Reading item.JID can throw when the JID contains characters stringprep
                        // forbids; that one child is skipped and the loop goes on with the rest.
                        try
                        {
                            jabber.protocol.iq.Item item = node as jabber.protocol.iq.Item;
                            if (item != null)
                            {
                                if (item.NamespaceURI == "jabber:iq:roster")
                                {
                                    if (item.JID != null)
                                    {
                                        if (item.Subscription == jabber.protocol.iq.Subscription.remove)
                                        {
                                            // A JID may be stored in several contact items across
                                            // folders; only those in this account's folder are
                                            // removed.
                                            List<ContactIM> imItems = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(item.JID.Bare));
                                            foreach (ContactIM im in imItems)
                                            {
                                                if (im.parentItem.Folder == account.AccountFolder)
                                                {
                                                    removeItems.Add(im.parentItem);
                                                }
                                            }

                                            if (contacts.ContainsKey(item.JID.Bare))
                                            {
                                                contacts.Remove(item.JID.Bare);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (stringprep.steps.ProhibitedCharacterException)
                        {
                        }
                    }

                    // All collected items are removed in one RemoveRange call after the loop,
                    // rather than one at a time.
                    if (removeItems.Count > 0)
                    {
                        account.AccountFolder.ContactItems.RemoveRange(removeItems);
                    }
                }
            }
        }

        
        
        /// <summary>
        /// Receives every raw text chunk read from the stream; nothing is done with it.
        /// </summary>
        void jabberClient_OnReadText(object sender, string txt)
        {
        }

        
        /// <summary>
        /// Receives every raw text chunk written to the stream; nothing is done with it.
        /// </summary>
        void jabberClient_OnWriteText(object sender, string txt)
        {
        }    

        
        void jabberClient_OnAuthError(object sender, XmlElement rp)
        {
            // Asks the user for new credentials, owned by the main form. Only when new ones are
            // supplied does it close and reconnect, and Connect then reads the new user name and
            // password.
            if (this.account.Credentials.ReacquireCredentials(this.invokeControl,
                MailClient.Resources.Protocols.Jabber_base.JabberAccount ))
            {                
                Disconnect();
                Connect();
            }            
        }


        /// <summary>
        /// Connects imp client to Jabber server.
        /// </summary>
        private void Connect()
        {            
            // Host and port always come from the account configuration, while the XMPP domain may
            // come from the user name below.
            jabberClient.NetworkHost = this.account.JabberConfiguration.Host;
            jabberClient.Port = this.account.JabberConfiguration.Port;            

            // Prompts for a password when none is stored. The result is not checked, so the
            // connect attempt goes ahead either way.
            if (!this.account.Credentials.PasswordIsSet)
            {
                this.account.Credentials.ReacquireCredentials(this.invokeControl, "Jabber");
            }

            int atPos = (this.account.Credentials.UserName ?? string.Empty).IndexOf('@');
            if (atPos != -1)
            {
                this.jabberClient.Server = this.account.Credentials.UserName.Substring( atPos + 1);
                this.jabberClient.User = this.account.Credentials.UserName.Substring(0, atPos );
            }
            else
            {
                this.jabberClient.Server = this.account.JabberConfiguration.Host;
                this.jabberClient.User = this.account.Credentials.UserName ;
            }

            this.jabberClient.Password = this.account.Credentials.Password;
            this.jabberClient.SSL = this.account.JabberConfiguration.UseSSL;             
                        
            // With no '@' in the name and an empty host, Server stays empty and no connection is
            // attempted; nothing is reported.
            if (!string.IsNullOrEmpty(this.jabberClient.Server))
				jabberClient.Connect();
        }

        
        /// <summary>
        /// Disconnects Imp client from Jabber server.
        /// </summary>
        public void Disconnect()
		{
			// Only closes the stream; state cleanup and offline notifications happen in
			// jabberClient_OnDisconnect when the library reports the disconnect.
			this.jabberClient.Close();
		}

        
        /// <summary>
        /// Unloads Imp client.
        /// </summary>
        public void Unload()
        {
        }
	
        
        /// <summary>
        /// Jabber client callback. Called when Invalid ssl certificate is recived.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns></returns>
        private bool jabberClient_OnInvalidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {            
            // Accepts the server certificate only when validation found no policy error; any name
            // mismatch, chain error or missing certificate makes the TLS handshake fail.
            return sslPolicyErrors == SslPolicyErrors.None;
        }


        /// <summary>
        /// Jabber client callback. Called when XMPP authentication phase of logging is successfuly completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        void jabberClient_OnAuthenticate(object sender)
        {
            // Persists the credential configuration now that it has been proven to work. Then the
            // own vCard is requested with the startup flag, so the privacy list and presence
            // follow, and server discovery starts.
            account.Credentials.UpdateConfiguration();

            this.getOwnVCard(true);
            this.fetchServices();
        }


        /// <summary>
        /// Retrieves own VCARD.
        /// </summary>
        private void getOwnVCard (bool startupRequest)
        {
            // A vCard get with no To address asks the server for this account's own vCard.
            MailClient.Jabber.VCardIQ viq = new VCardIQ(this.jabberClient.Document);
            viq.From = this.jabberClient.JID;
            viq.Type = jabber.protocol.client.IQType.get;
            // The startup path ends in ApplyPrivacyList, which also sends presence; a later
            // refresh only resends presence with the new avatar hash.
            if (startupRequest) {
                this.jabberClient.Tracker.BeginIQ(viq, new jabber.connection.IqCB(ownVCard_RetrievedOnStartup),
                    null);            
			}
			else {
                this.jabberClient.Tracker.BeginIQ(viq, new jabber.connection.IqCB(ownVCard_Retrieved),
                    null);
			
			}

        }

        /// <summary>
        /// Recomputes avatarHash from the own vCard. An error reply leaves the previous hash
        /// untouched, while a parse failure or a photo that cannot be decoded sets it to null.
        /// </summary>
        private void handleOwnVCardResult( jabber.protocol.client.IQ iq )
        {
            if (iq.Error == null)
            {
                try
                {                    
                    jabber.protocol.iq.VCard icv = (jabber.protocol.iq.VCard)iq["vCard"];
                    if (icv != null)
                    {
                        // The protocol vCard's inner XML is copied into the application's own
                        // VCard type, which exposes Photo with both a decoded Bitmap and the raw
                        // bytes.
                        MailClient.Jabber.VCard vcard = new MailClient.Jabber.VCard(icv.OwnerDocument);
                        vcard.InnerXml = icv.InnerXml;                        
                        if (vcard.Photo != null && vcard.Photo.Bitmap != null)
                        {
                            this.avatarHash = SHA1HexaHash(vcard.Photo.RawData);
                        }
                        else
                        {
                            this.avatarHash = null;
                        }                        
                    }
                }
                catch
                {
                    this.avatarHash = null;                    
                }
            }            
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, for example bytes 0x0A and 0xFF become
        /// "0aff"; a 20-byte SHA-1 digest gives 40 characters.
        /// </summary>
        private static string HexString(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buf)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        private static string SHA1HexaHash(byte[] buf)
        {
            // The hash is taken over the raw photo bytes, not over the decoded bitmap, so it
            // follows the same rule the presence handler compares contact hashes against.
            return HexString(new System.Security.Cryptography.SHA1Managed().ComputeHash(buf));
        }

        /// <summary>
        /// Called when retrieving our own vCard has been completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="iq">Data of IQ response</param>
        /// <param name="data">User data.</param>
        void ownVCard_Retrieved(object sender, jabber.protocol.client.IQ iq, object data)
        {
            // After a manual refresh, the current presence is sent again so contacts receive the
            // new avatar hash, without changing the privacy list.
            handleOwnVCardResult(iq);

            this.setStatusWithNoPrivacyListHandling(this.onlineStatus);
            
        }


        void ownVCard_RetrievedOnStartup(object sender, jabber.protocol.client.IQ iq, object data)
        {
            handleOwnVCardResult(iq);
            // The privacy list is chosen from the status stored before connecting: the
            // invisibility list for Invisible, the primary list for anything else.
            PrivacyList plist = (onlineStatus.Status == OnlineStatus.Invisible) ? this.account.InvisibilityPrivacyList : this.account.PrimaryPrivacyList;
            // the next method does not only apply the privacy list, but also sets the online status
            this.ApplyPrivacyList(plist);
        }

        /// <summary>
        /// Retrieves VCARD.
        /// </summary>
        private void getVCARD(JID jid)
        {
            // Asks the contact's server for that JID's vCard; the reply goes to vCard_Retrieved,
            // which only refreshes avatars.
            MailClient.Jabber.VCardIQ viq = new VCardIQ(this.jabberClient.Document);
            viq.To = jid;
            viq.Type = jabber.protocol.client.IQType.get;
            
            this.jabberClient.Tracker.BeginIQ(viq, new jabber.connection.IqCB(vCard_Retrieved),
                null);
        }


        /// <summary>
        /// Called when vCard has been non-invasively retrieved.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="iq">Data of IQ response</param>
        /// <param name="data">User data.</param>
        void vCard_Retrieved(object sender, jabber.protocol.client.IQ iq, object data)
        {
            // Error replies and any exception while parsing are ignored, so the contact keeps its
            // previous avatar.
            if (iq.Error == null)
            {
                try
                {
                    if (iq.From != null)
                    {
                        jabber.protocol.iq.VCard icv = (jabber.protocol.iq.VCard)iq["vCard"];
                        if (iq.From != null && icv != null)
                        {                            
                            MailClient.Jabber.VCard vcard = new MailClient.Jabber.VCard(icv.OwnerDocument);
                            vcard.InnerXml = icv.InnerXml;                                     

                            // No usable photo gives an empty string rather than null, so this
                            // differs from any hash a later presence announces.
                            string contactAvatarHash;
                            if (vcard.Photo != null && vcard.Photo.Bitmap != null)
                            {
                                contactAvatarHash = SHA1HexaHash(vcard.Photo.RawData);
                            }
                            else
                            {
                                contactAvatarHash = string.Empty;
                            }

                            // Only IM entries bound to this account get the new avatar; the same
                            // JID held under another account is left alone.
                            List<ContactIM> imItems = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(iq.From.Bare));
                            foreach (ContactIM im in imItems)
                            {
                                if (im.BoundAccount != null && im.BoundAccount == account)
                                {                                                                        
                                    im.AvatarHash = contactAvatarHash;

                                    // Avatar is only assigned when the vCard has a Photo element,
                                    // so a Photo whose Bitmap is null sets the avatar to null,
                                    // while a vCard without one keeps the old image.
                                    if (vcard.Photo != null )
                                    {                                        
                                        im.Avatar = vcard.Photo.Bitmap;
                                    }                                    
                                }
                            }
                        }
                    }
                }
                catch
                {                    
                }
            }            
        }

		#region Roster_items_callback
        /// <summary>
        /// Instance begins to recive list of roster items.
        /// </summary>
        /// <param name="sender">The sender.</param>
        void rosterManager1_OnRosterBegin(object sender)
        {            
            // A new roster delivery replaces the whole dictionary, so items removed on the server
            // while offline do not linger.
            lock (this.contactsLocker)
			{
                this.contacts.Clear();
			}
        }


        /// <summary>
        /// Recived roster item.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ri">The roster item.</param>
        void rosterManager_OnRosterItem(object sender, jabber.protocol.iq.Item ri)
        {
            // Runs for every item of the initial roster and for later roster pushes, all under
            // contactsLocker.
            lock (this.contactsLocker)
            {
                // A removed item is dropped from contacts and from subscribedServices, then the
                // method returns without touching the local folder.
                if (ri.Subscription == jabber.protocol.iq.Subscription.remove)
                {
                    if (this.contacts.ContainsKey(ri.JID.Bare))
                    {
                        // Remove from roster directory
                        this.contacts.Remove(ri.JID.Bare);

                        lock (this.subscribedServicesLocker)
                        {
                            if (this.subscribedServices.ContainsKey(ri.JID))
                                {
                                    this.subscribedServices.Remove(ri.JID);
                                }
                        }
                    }

                    return;
                }

                // Known JIDs have their item replaced so nickname and subscription changes are
                // picked up.
                if (this.contacts.ContainsKey(ri.JID.Bare))
                {
                    this.contacts[ri.JID.Bare] = ri;
                }
                else
                {
                    this.contacts.Add(ri.JID.Bare, ri);
				
					// A JID without a user part belongs to a service such as a gateway; a register
					// get asks it whether this account is already registered there.
					if (ri.JID.User == null)
					{
						jabber.protocol.iq.RegisterIQ iq = new jabber.protocol.iq.RegisterIQ(this.jabberClient.Document);
						iq.Type = jabber.protocol.client.IQType.get;
						iq.From = this.jabberClient.JID;
						iq.To = ri.JID;
						this.jabberClient.Tracker.BeginIQ(iq, new jabber.connection.IqCB(jabberClient_OnGetRegisterInfo),
							null);
					}
                }
                // Every kept or updated item is mirrored into the account's contact folder while
                // contactsLocker is still held.
                this.synchronizeIMContactWithLocalFolder(ri);
            }
        }


		private void jabberClient_OnGetRegisterInfo(object sender, jabber.protocol.client.IQ iq, object data)
		{			
			// Error replies and replies without a register query are ignored, so such a service
			// never appears in SubscribedServices.
			if (iq.Type != jabber.protocol.client.IQType.error)
			{
				jabber.protocol.iq.Register ri = iq.Query as jabber.protocol.iq.Register;
				if(ri == null)
					return;

				// Only a Registered answer records the service, and only once per JID, since a
				// roster item can be delivered again by later pushes.
				if (ri.Registered)
				{
					lock(this.subscribedServicesLocker)
					{
						if (!this.subscribedServices.ContainsKey(iq.From))
						{
							JabberService service = new JabberService(jabberClient, iq.From);
							subscribedServices.Add(iq.From, service);
						}
					}
				}
			}
		}

        /// <summary>
        /// Synchronizes instant messenger contact in directory with local contact folder.
        /// </summary>
        /// <param name="item">The roster item.</param>
        private void synchronizeIMContactWithLocalFolder(jabber.protocol.iq.Item item)
        {
            // Items without a JID have nothing to match local contacts on and are skipped.
            if (item.JID == null)
            {
                return;
            }

            // Determine roster directory name (if nickname is not present JabberID can be used instead)            
            string displayName;
            if (item.Nickname == null || item.Nickname == string.Empty)
                if (item.JID.User == null || item.JID.User == string.Empty )
                    displayName = item.JID.Bare;
                else
                    displayName = item.JID.User;
                
            else
                displayName = item.Nickname;
                        
            // Contacts found in other folders are not touched; only the first match in this
            // account's folder is updated, and the method then returns.
            List<ContactIM> imItems = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(item.JID.Bare));
            foreach (ContactIM im in imItems)
            {
                if (im.parentItem.Folder == this.account.AccountFolder)
                {
                    // The name and FileAs are only assigned when they differ, so an unchanged
                    // roster does not modify stored contacts.
                    if (im.DisplayName != displayName)
                    {
                        im.DisplayName = displayName;
                    }

                    if (im.parentItem.FileAs != displayName)
                    {
                        im.parentItem.FileAs = displayName;
                    }

                    return;                    
                }
            }

            // No local contact exists yet, so a new one is created holding only the display name
            // and a single offline IM entry for the bare JID, bound to this account.
            IContactName contactName = new ContactName(string.Empty, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, displayName, string.Empty, string.Empty);

            ContactComposer contactItem = new ContactComposer(ContactType.Contact, Gender.Unknown, DateTime.MinValue,
                contactName, displayName, string.Empty, string.Empty, string.Empty, null, null, null,
                null, null, string.Empty, string.Empty, string.Empty, string.Empty, null, null,
                null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                string.Empty, DateTime.MinValue, string.Empty, string.Empty, DateTime.MinValue,
                DateTime.MinValue, string.Empty, string.Empty, string.Empty, Schedule.ScheduleClass.None, null);

            IContactIM newContactIM = new MailClient.Contact.ContactIM(displayName, MailClient.IM.Common.GuessIMType(item.JID.Bare), item.JID.Bare, "", item.JID.Bare, this.account, MailClient.IM.OnlineStatus.Offline, string.Empty, string.Empty, null );
            contactItem.InstantMessengers.Add(newContactIM);

            this.account.AccountFolder.ContactItems.Add(new ContactItem(contactItem));
        }


        /// <summary>
        /// Deletes every contact in the account folder that has no IM entry whose uin is a roster
        /// key, including contacts with no IM entries at all. It runs at roster end, when contacts
        /// holds the complete roster.
        /// </summary>
        private void removeIMContactsNotPresentInRoster()
        {
            List<ContactItem> removeItems = new List<ContactItem>();
            bool containsJID;

            foreach (ContactItem item in this.account.AccountFolder.ContactItems)
            {
                containsJID = false;

                foreach (IContactIM im in item.InstantMessengers)
                {
                    if (contacts.ContainsKey(im.SpecificUin))
                    {
                        containsJID = true;
                        break;
                    }
                }

                if (!containsJID)
                {
                    removeItems.Add(item);
                }
            }

            this.account.AccountFolder.ContactItems.RemoveRange(removeItems);
        }


        /// <summary>
        /// Jabber client callback. Jabber client succesfully connected to server.         
        /// </summary>        
        /// <param name="sender">The sender.</param>
        void jabberClient_OnConnect(object sender, jabber.connection.StanzaStream stream)
        {              
        }
        
        
        /// <summary>
        /// Jabber client callback. All roster items has been recived.
        /// </summary>
        /// <param name="sender">The sender.</param>
        void rosterManager_OnRosterEnd(object sender)
        {            
            // After the full roster has arrived, local contacts that no longer exist on the server
            // are removed before the optional import wizard runs.
            removeIMContactsNotPresentInRoster();
            // The first-connection dialog and import wizard run on the UI thread; afterwards the
            // flag is cleared, so they only appear on the first successful roster load.
            if ( this.account.JabberConfiguration.ShowImportWizardWhenConnected )
            {
                UI.Marshaling.SafeInvoke(this.invokeControl, delegate()
                {
                    IMManager.Instance.FirstConnectionNotify(account);
                    DialogResult result;
                    using (FormFirstIMConnection form = new FormFirstIMConnection(this.account))
                    {
                        result = form.ShowDialog(this.invokeControl);
                    }
                    if (result == DialogResult.Yes)
                    {
                        using (WizardFileIMContacts form = new WizardFileIMContacts())
                        {
                            form.ShowDialog(this.invokeControl);
                        }
                    }

                    this.account.JabberConfiguration.ShowImportWizardWhenConnected = false;
                });
            }
        }


        /// <summary>
        /// Jabber client callback. Jabber client disconnected from server.
        /// </summary>
        /// <param name="sender">The sender.</param>
        void jabberClient_OnDisconnect(object sender)
        {            
            // contactsLocker is taken before statusesLocker, the same order used nowhere in
            // reverse in this class.
            lock (this.contactsLocker) 
            {
                lock (this.statusesLocker)
				{
                    // Cached presences, the once-per-session vCard request list and the registered
                    // services are all dropped, so the next session rebuilds them.
                    this.onlineStatuses.Clear();
					this.vCardRequests.Clear();
					this.subscribedServices.Clear();
                }
				
				this.rootServiceNode = null;

                // For each roster JID, every IM entry of a known type is set Offline and reported;
                // if none exist, a temporary entry with no bound account is reported instead, so
                // the UI can still update that JID.
                foreach (string specificUin in this.contacts.Keys)
                {
                    bool anyPresence = false;
                    List<ContactIM> imItems = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(specificUin));
                    foreach (ContactIM im in imItems)
                    {
                        if ( im.IMType == IMType.Unknown ) continue;
                        im.Status = MailClient.IM.OnlineStatus.Offline;                                                
                        if (ContactPropertiesChanged != null )
                        {
                            Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
                            {
                                ContactPropertiesChanged(this, new ContactPropertiesChangeEventArgs(im, false));
                            });
                        }                        
                        anyPresence = true;
                    }

                    if (!anyPresence && ContactPropertiesChanged != null )
                    {
                        MailClient.Contact.ContactIM im = new MailClient.Contact.ContactIM(
                            this.contacts[specificUin].JID.User == null ? this.contacts[specificUin].JID.Bare : this.contacts[specificUin].JID.User,
                            MailClient.IM.Common.GuessIMType(this.contacts[specificUin].JID.Bare), string.Empty, string.Empty,
                            this.contacts[specificUin].JID.Bare, null, MailClient.IM.OnlineStatus.Offline, string.Empty, string.Empty, null);

                        Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
                        {
                            ContactPropertiesChanged(this, new ContactPropertiesChangeEventArgs(im, false));
                        });
                    }
                }

                // contacts is cleared only after the loop, because the fallback entries above read
                // JIDs from it.
                this.contacts.Clear();
            }

            // The own offline status is reported with the library's sender, not this manager, and
            // marshaled like the other events.
            if ( this.PresenceChanged != null )
            {           
                Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
                {
                    PresenceChanged(sender, new PresenceStatusEventArgs(new ExtendedOnlineStatus(MailClient.IM.OnlineStatus.Offline, string.Empty)));
                });                
            }
        }
        #endregion

       
		
        /// <summary>
        /// Jabber client callback. Jabber client returned error.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">Exception response.</param>
        void jabberClient_OnError(object sender, System.Exception ex)
        {
            Marshaling.SafeBeginInvoke(this.invokeControl, delegate() 
            {
                // Socket and I/O failures are reported as connection problems for this account;
                // any other exception is reported as a general operation error with its message.
                if (ex is IOException || ex is bedrock.net.AsyncSocketConnectionException ||
                    ex is System.Net.Sockets.SocketException )
                {                    
                    GUIStatus.Instance.ReportException(new ConnectionException(this.account, string.Empty, ex.Message));
                }
                else
                {
                    GUIStatus.Instance.ReportException(new OperationException(this.account, ex.Message));
                }
            });
        }

        #region Subscription_handlers

        /// <summary>
        /// Jabber client callback. New contact invites us to his roster.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="ri">The ri.</param>
        /// <param name="pres">The pres.</param>
        void rosterManager_OnSubscription(jabber.client.RosterManager manager, jabber.protocol.iq.Item ri, jabber.protocol.client.Presence pres)
        {
            // Builds a temporary IM entry from the requester's bare JID with Unknown status; the
            // subscription form gets the manager and the presence so it can answer the request
            // itself.
            string bareJid = pres.From.Bare;

            MailClient.Contact.ContactIM im = new MailClient.Contact.ContactIM(MailClient.IM.Common.GetDisplayName(bareJid), MailClient.IM.Common.GuessIMType(bareJid),
                bareJid, string.Empty, bareJid, this.account, MailClient.IM.OnlineStatus.Unknown, "", "", null );

            Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
            {
                FormIMContactSubscription.Instance.AddContactAndShow(im, this.account, manager, pres );
            });
        }

        private void rosterManager_OnUnsubscription(jabber.client.RosterManager manager, jabber.protocol.client.Presence pres, ref bool remove)
        {
            // When a contact withdraws authorization, each of its IM entries with a known type
            // shows NotAuthorized. The remove flag is left unchanged, so the roster manager
            // decides whether the item goes.
            List<ContactIM> imItems = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(pres.From.Bare));
            foreach (ContactIM im in imItems)
            {
                if (im.IMType == IMType.Unknown) continue;
                im.Status = MailClient.IM.OnlineStatus.NotAuthorized;              
            }
        }
        #endregion

        /// <summary>
        /// Jabber client callback. Recived presence change notification from contact.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="pres">Presence change data.</param>
        void jabberClient_OnPresence(object sender, jabber.protocol.client.Presence pres)
        {
            // Maps an incoming presence to an OnlineStatus, stores it per bare JID, and when
            // something changed updates this account's IM entries, raises ContactPropertiesChanged
            // and may show a notification.
            bool initialchange;
            MailClient.IM.OnlineStatus status = MailClient.IM.OnlineStatus.Unknown;

            if (pres.Error != null)
            {
                // An error presence about another JID becomes that contact's status: 403 gives
                // NotAuthorized, any other code gives Unknown, and processing continues.
                if (!string.IsNullOrEmpty(pres.GetAttribute("from")) && pres.From.Bare != this.jabberClient.JID.Bare)
                {
                    if (pres.Error.Code == 403)
                    {
                        status = MailClient.IM.OnlineStatus.NotAuthorized;
                    }
                    else
                    {
                        status = MailClient.IM.OnlineStatus.Unknown;
                    }
                }
                else
                {
                    // An error about the own JID, or one without a from attribute, changes the own
                    // status instead: a rejected "invisible" show falls back to Online with
                    // default text, anything else goes Offline.
                    if (string.Equals(pres.Show, "invisible"))
                    {
                        this.ChangeIMOnlineStatus(new ExtendedOnlineStatus(MailClient.IM.OnlineStatus.Online, MailClient.IM.Common.GetDefaultOnlineStatusText(MailClient.IM.OnlineStatus.Online)));
                    }
                    else
                    {
                        this.ChangeIMOnlineStatus(new ExtendedOnlineStatus(MailClient.IM.OnlineStatus.Offline, string.Empty));
                    }
                    return;
                }
            }
            else if (!pres.HasAttribute("type") || pres.Type == jabber.protocol.client.PresenceType.available)
            {
                // A presence without show means plain Online; unrecognised show values are also
                // treated as Online.
                if (pres.Show == null)
                {
                    status = MailClient.IM.OnlineStatus.Online;
                }
                else
                {
                    switch (pres.Show.ToLower())
                    {
                        case "away":
                            status = MailClient.IM.OnlineStatus.Away;
                            break;
                        case "dnd":
                            status = MailClient.IM.OnlineStatus.DoNotDisturb;
                            break;
                        case "xa":
                            status = MailClient.IM.OnlineStatus.NotAvailable;
                            break;
                        case "chat":
                            status = MailClient.IM.OnlineStatus.FreeForChat;
                            break;
                        default:
                            status = MailClient.IM.OnlineStatus.Online;
                            break;
                    }
                }
            }
            else if (pres.Type == jabber.protocol.client.PresenceType.unsubscribed)
            {
                status = MailClient.IM.OnlineStatus.NotAuthorized;
            }
            else if (pres.Type == jabber.protocol.client.PresenceType.unavailable || pres.Type == jabber.protocol.client.PresenceType.error)
            {
                status = MailClient.IM.OnlineStatus.Offline;
            }
            else if (pres.Type == jabber.protocol.client.PresenceType.subscribe || pres.Type == jabber.protocol.client.PresenceType.subscribed || pres.Type == jabber.protocol.client.PresenceType.unsubscribe)
            {
                return;
            }

            MailClient.IM.ExtendedOnlineStatus currentStatus = null;

            // Statuses are keyed by bare JID, so presences from several resources of one contact
            // overwrite each other.
            lock (this.statusesLocker)
            {
                // The first presence for a JID is stored and marked initial, which later
                // suppresses the notification popup.
                if (!this.onlineStatuses.TryGetValue(pres.From.Bare, out currentStatus))                
                {
                    this.onlineStatuses.Add( pres.From.Bare, new ExtendedOnlineStatus(status, pres.Status, pres.AvatarHash) );
                    initialchange = true;
                }
                else if (currentStatus.Status == status && currentStatus.Text == pres.Status && currentStatus.AvatarHash == pres.AvatarHash)
                {
                    return;
                }                
                else
                {
                    this.onlineStatuses[pres.From.Bare] = new ExtendedOnlineStatus(status, pres.Status, pres.AvatarHash);
                    initialchange = false;
                }
            }

            bool anyPresence = false;
            // Every IM entry with this uin and a known type gets the new status, but events and
            // notifications are raised only for entries bound to this account.
            List<ContactIM> imItems = new List<ContactIM>(ContactItem.FindContactIMBySpecificUin(pres.From.Bare));
            foreach (ContactIM im in imItems)
            {
                if (im.IMType == IMType.Unknown) continue;
                im.Status = status;
                if (im.BoundAccount != null && im.BoundAccount == account)
                {
                    // A new avatar hash from another contact triggers a vCard fetch. If only the
                    // avatar changed, the method returns before any event, and vCard_Retrieved
                    // updates the image; this return also skips any remaining entries.
                    if (pres.From.Bare != this.jabberClient.JID.Bare && pres.AvatarHash != null && pres.AvatarHash != im.AvatarHash)
                    {
                        getVCARD(pres.From);
                        if (currentStatus != null && currentStatus.Status == status && currentStatus.Text == pres.Status)
                        {
                            return;
                        }
                    }

                    if (ContactPropertiesChanged != null)
                    {
                        Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
                        {
                            ContactPropertiesChanged(this, new ContactPropertiesChangeEventArgs(im, initialchange));
                        });
                    }
                    anyPresence = true;
                    // A notification is shown only for changes after the first presence of a JID,
                    // so logging in does not pop one up per contact.
                    if (!initialchange)
                    {
                        Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
                        {
                            this.showStatusNotificationWindow(im);
                        });
                    }
                }
            }

            // With no bound IM entry, a temporary entry carrying this account and the new status
            // is reported, so the UI can show JIDs that have no local contact.
            if (!anyPresence && ContactPropertiesChanged != null)
            {
                MailClient.Contact.ContactIM im = new MailClient.Contact.ContactIM(
                    pres.From.User == null ? pres.From.Bare : pres.From.User,
                    MailClient.IM.Common.GuessIMType(pres.From.Bare), string.Empty, string.Empty,
                    pres.From.Bare, this.account, status, string.Empty, string.Empty, null);

                Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
                {
                    ContactPropertiesChanged(this, new ContactPropertiesChangeEventArgs(im, initialchange));
                    if (!initialchange)
                    {
                        this.showStatusNotificationWindow(im);
                    }
                });
            }
        }


        #region Subscriptions
        /// <summary>
        /// Grants authoization requesting of user.
        /// </summary>
        /// <param name="im">Contact Instance Messenger Data.</param>
        public void GrantAuthorization( IContactIM im )
        {            
            // Answers a subscription request with a subscribed presence to the contact's uin,
            // letting the contact see this account's presence.
            jabber.protocol.client.Presence presence =
                new jabber.protocol.client.Presence(this.jabberClient.Document);
            presence.To = new jabber.JID(im.SpecificUin);
            presence.Type = jabber.protocol.client.PresenceType.subscribed;
            this.jabberClient.Write(presence);
        }


        /// <summary>
        /// Requests authorization from user.
        /// </summary>
        /// <param name="im">Contact Instance Messenger Data.</param>
        public void RequestAuthorization( IContactIM im )
        {
            // Sends a subscribe presence to ask to see the contact's presence; the answer arrives
            // through the presence and roster callbacks.
            jabber.protocol.client.Presence presence =
                new jabber.protocol.client.Presence(this.jabberClient.Document);
            presence.To = new jabber.JID(im.SpecificUin);
            presence.Type = jabber.protocol.client.PresenceType.subscribe;
            this.jabberClient.Write(presence);
        }
        
        
        /// <summary>
        /// Removes user's authorization.
        /// </summary>
        /// <param name="im">Contact Instance Messenger Data.</param>
        public void RemoveAuthorization( IContactIM im )
        {
            // An unsubscribed presence withdraws the contact's right to see this account's
            // presence; the roster entry stays.
            jabber.protocol.client.Presence presence =
                new jabber.protocol.client.Presence(this.jabberClient.Document);
            presence.To = new jabber.JID(im.SpecificUin);
            presence.Type = jabber.protocol.client.PresenceType.unsubscribed;
            this.jabberClient.Write(presence);
        }
        #endregion


        #region Message_handling

        /// <summary>
        /// Shows status notification window.
        /// </summary>
        /// <param name="im">Contact that raised status notification window.</param>
        private void showStatusNotificationWindow( MailClient.Contact.IContactIM im )
        {
            // The popup is queued only when the entry has a uin and none of the application's
            // forms is active, that is, when the application is not in the foreground.
            if (im.Uin != null && Form.ActiveForm == null )
            {
                Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
                {
                    Notifier.Instance.AddNotification(im, im.BoundAccount );
                });
            }
        }                

        
        /// <summary>
        /// Gets the online status of item in roster.
        /// </summary>
        /// <param name="jid">Jid of contact or service</param>
        /// <returns>Current online status linked to item in roster.</returns>
        public MailClient.IM.ExtendedOnlineStatus GetItemOnlineStatus(jabber.JID jid)
        {
            // Returns Unknown with empty text for JIDs with no stored presence, for example before
            // any presence has arrived or after a disconnect.
            MailClient.IM.ExtendedOnlineStatus status;
            lock (this.statusesLocker)
            {
                if (this.onlineStatuses.ContainsKey(jid))
                {
                    status = this.onlineStatuses[jid];
                }
                else
                {
                    status = new MailClient.IM.ExtendedOnlineStatus(MailClient.IM.OnlineStatus.Unknown, string.Empty);
                }
            }

            return status;
        }
        /// <summary>
        /// Jabber client callback. Recived message from contact.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="msg">Sended message data.</param>
        void jabberClient_OnMessage(object sender, jabber.protocol.client.Message msg)
        {
            // The message is handed over on the UI thread with only the sender's bare JID, so the
            // resource it came from is dropped.
            Marshaling.SafeBeginInvoke(this.invokeControl, delegate()
            {
                IMManager.Instance.ProcessIncomingIMMessage(this.account, msg.From.Bare, msg.Thread, msg.Subject, msg.Body);
            });
        }
        
        /// <summary>
        /// Sends IM message to contact.
        /// </summary>
        /// <param name="message">The message.</param>
        public void SendMessage(IIMMessage message)
        {
            // Outgoing messages are always of type chat, addressed to the contact's uin string as
            // a JID.
            jabber.protocol.client.Message msg = new jabber.protocol.client.Message(this.jabberClient.Document);
            msg.To = message.UserIM.SpecificUin;
            msg.From = this.jabberClient.JID;
            msg.Body = message.Message;
            msg.Type = jabber.protocol.client.MessageType.chat;

            this.jabberClient.Write(msg);
        }


		/// <summary>
		/// Sends the file.
		/// </summary>
		/// <param name="im">The im.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="description">The description.</param>
		public void SendFile(MailClient.Contact.IContactIM im, string fileName, string description)
		{
			// Delegates to the out-of-band manager using the contact's uin as the target JID.
			this.oobManager.SendFile(im.SpecificUin, fileName, description );
		}
        #endregion

        #region Setting_status_handling

        /// <summary>
        /// Applies online status to IM client.
        /// </summary>
        /// <param name="newStatus">The status.</param>
        private void SetStatus(MailClient.IM.ExtendedOnlineStatus newStatus)
        {
            // Entering or leaving Invisible requires swapping the privacy list, and the presence
            // is then sent when that chain finishes; moving between other statuses sends presence
            // at once.
            if (newStatus.Status == MailClient.IM.OnlineStatus.Invisible)
            {
                // The status is stored before applying the list, because the callbacks at the end
                // of the chain read onlineStatus to choose which presence to send.
                this.onlineStatus = newStatus;
                this.ApplyPrivacyList(this.account.InvisibilityPrivacyList);
            }
            else if (this.onlineStatus.Status == MailClient.IM.OnlineStatus.Invisible)
            {
                this.onlineStatus = newStatus;
                this.ApplyPrivacyList(this.account.PrimaryPrivacyList);
            }
            else
            {
                this.onlineStatus = newStatus;
                this.setStatusWithNoPrivacyListHandling(newStatus);
            }
        }

        private void setStatusWithNoPrivacyListHandling(MailClient.IM.ExtendedOnlineStatus newStatus)
        {
            // Chooses the show value from the stored onlineStatus but takes the text from the
            // argument. Offline and Unknown match no case and send nothing, although the event
            // below is still raised.
            switch (this.onlineStatus.Status)
            {                
                case MailClient.IM.OnlineStatus.Online:
				    // Every presence goes out as available with priority 0 and the current avatar
				    // hash; Online sends no show value.
				    this.jabberClient.Presence(jabber.protocol.client.PresenceType.available, newStatus.Text, null, 0, this.avatarHash );
                    break;
                case MailClient.IM.OnlineStatus.FreeForChat:
                    this.jabberClient.Presence(jabber.protocol.client.PresenceType.available, newStatus.Text, "chat", 0, this.avatarHash );
                    break;                
                case MailClient.IM.OnlineStatus.Away:
                    this.jabberClient.Presence(jabber.protocol.client.PresenceType.available, newStatus.Text, "away", 0, this.avatarHash );
                    break;
                case MailClient.IM.OnlineStatus.NotAvailable:
                    this.jabberClient.Presence(jabber.protocol.client.PresenceType.available, newStatus.Text, "xa", 0, this.avatarHash );
                    break;
                case MailClient.IM.OnlineStatus.DoNotDisturb:
                    this.jabberClient.Presence(jabber.protocol.client.PresenceType.available, newStatus.Text, "dnd", 0, this.avatarHash );
                    break;
                case MailClient.IM.OnlineStatus.Invisible:
                    this.jabberClient.Presence(jabber.protocol.client.PresenceType.available, newStatus.Text, "invisible", 0, this.avatarHash );
                    break;
            }
            // Raised on the calling thread, which may be the library's thread when this runs from
            // an IQ callback.
            if ( PresenceChanged != null )
            {
                PresenceChanged(this, new PresenceStatusEventArgs(this.onlineStatus));
            }
        }

        /// <summary>
        /// Changes instant messenger online status.
        /// </summary>
        /// <param name="newStatus">New online status.</param>
        public void ChangeIMOnlineStatus(MailClient.IM.ExtendedOnlineStatus newStatus)
        {
            // Going Offline stores the status and closes an authenticated session; the disconnect
            // callback then reports offline.
            if (newStatus.Status == MailClient.IM.OnlineStatus.Offline)
            {
                this.onlineStatus = newStatus;

                if (this.jabberClient.IsAuthenticated)
                { 
                    this.jabberClient.Close();
                }
            }
            else if (!this.jabberClient.IsAuthenticated )
            {
                this.onlineStatus = newStatus;
                this.Connect();   
            }
            else
            {
                this.SetStatus(newStatus);            
            }
        }


        /// <summary>
        /// Toggles service online status.
        /// </summary>
        /// <param name="jid">Jid of service to send presence request to.</param>
        public void ToggleServiceOnlineStatus(jabber.JID jid)
        {
            // Sends a presence with priority 5 to a service JID, switching between available and
            // unavailable based on its cached status.
            jabber.protocol.client.Presence presence =
                new jabber.protocol.client.Presence(this.jabberClient.Document);

            presence.Priority = @"5";
            presence.To = jid;                        
            
            // Only a cached Online counts as online; Unknown or any other status sends available.
            if (this.GetItemOnlineStatus(jid).Status == MailClient.IM.OnlineStatus.Online)
            {                
                presence.Type = jabber.protocol.client.PresenceType.unavailable;

                lock (this.statusesLocker)
                {
                    List<JID> itemsToRemove = new List<JID>();

                    foreach (JID tempJid in this.onlineStatuses.Keys)
                    {
                        if (tempJid.Server == jid.Bare && tempJid.Bare != jid.Bare)
                        {
                            itemsToRemove.Add(tempJid);
                        }
                    }

                    foreach (JID tempJid in itemsToRemove)
                    {
                        this.onlineStatuses.Remove(tempJid);
                    }
                }
                
            }
            else
            {
                presence.Type = jabber.protocol.client.PresenceType.available;
                
                lock (this.statusesLocker)
                {
                    List<JID> itemsToRemove = new List<JID>();

                    foreach (JID tempJid in this.onlineStatuses.Keys)
                    {
                        if (tempJid.Server == jid.Bare && tempJid.Bare != jid.Bare)
                        {
                            itemsToRemove.Add(tempJid);
                        }
                    }

                    foreach (JID tempJid in itemsToRemove)
                    {
                        this.onlineStatuses.Remove(tempJid);
                    }
                }                
            }

            this.jabberClient.Write(presence);
        }

        #endregion

        #region Add_remove_contact_and_subscription_handling
        /// <summary>
        /// Adds contact to roster.
        /// </summary>
        /// <param name="contactim">Contact to add.</param>
        public void AddContact(MailClient.Contact.IContactIM contactim)
        {            
            // Subscribes to the uin with the display name as nickname and no groups; the roster
            // callbacks then add the local contact.
            this.jabberClient.Subscribe(contactim.SpecificUin, contactim.DisplayName, null);
        }


        /// <summary>
        /// Removes contact from roster.
        /// </summary>
        /// <param name="contactim">Contact to remove.</param>
        public void RemoveContact(MailClient.Contact.IContactIM contactim)
        {
            // Asks the server to delete the roster item; the removal comes back as a roster push
            // handled by jabberClient_OnIQ and rosterManager_OnRosterItem.
            this.jabberClient.RemoveRosterItem(contactim.SpecificUin);
        }


        /// <summary>
        /// Renames the contact.
        /// </summary>
        /// <param name="contactim">The contact.</param>
        /// <param name="newName">The new name.</param>
        public void RenameContact(MailClient.Contact.IContactIM contactim, string newName)
        {
            // Sends a roster set carrying the new nickname; the server's roster push then updates
            // the local name through synchronizeIMContactWithLocalFolder.
            jabber.protocol.iq.RosterIQ iq = new jabber.protocol.iq.RosterIQ(this.jabberClient.Document);
            iq.Type = jabber.protocol.client.IQType.set;
            jabber.protocol.iq.Roster ri = iq.Instruction;
            if (this.contacts.ContainsKey(contactim.SpecificUin))
            {
                // A clone of the known item keeps its groups and other attributes, and the
                // original stays unchanged until the server's push replaces it.
                jabber.protocol.iq.Item item = (jabber.protocol.iq.Item)contacts[contactim.SpecificUin].Clone();
                item.Nickname = newName;
                ri.AddChild(item);
            }
            else
            {
                // For a JID not in the roster, a bare item with only JID and nickname is sent,
                // which adds it to the server roster.
                jabber.protocol.iq.Item item = ri.AddItem();
                item.JID = contactim.SpecificUin;
                item.Nickname = newName;
            }

            this.jabberClient.Write(iq);
        }

        #endregion
		
        
        /// <summary>
        /// Starts receiving incoming file.
        /// </summary>
        /// <param name="type">File transfer type.</param>
        /// <param name="originalName">Original file name.</param>
        /// <param name="fileName">Local cache file name.</param>
        /// <param name="data">Additional data.</param>
        public void StartReceivingIncomingFile( MailClient.IM.FileTransferType type, string originalName, string fileName, object data)
		{
			// Only out-of-band transfers are handled, and data must then be the offer IQ; any
			// other transfer type is ignored.
			switch (type)
			{
				case MailClient.IM.FileTransferType.OutOfBand:
					oobManager.StartReceivingFile( originalName, fileName, (jabber.protocol.client.IQ)data );
					break;			
			}
		}


        /// <summary>
        /// Declines incoming file.
        /// </summary>
        /// <param name="type">File transfer type.</param>
        /// <param name="data">Additional data.</param>
		public void DeclineIncomingFile(MailClient.IM.FileTransferType type, object data)
		{
			// Same rule as receiving: the out-of-band branch casts data to the offer IQ, and other
			// types do nothing.
			switch (type)
			{
				case MailClient.IM.FileTransferType.OutOfBand:
					oobManager.DeclineFile( (jabber.protocol.client.IQ)data );
					break;			
			}		
		}

        #region Privacy_lists_handling

        /// <summary>
        /// Applies the privacy list.
        /// </summary>
        /// <param name="privacyList">The privacy list.</param>
        public void ApplyPrivacyList( PrivacyList privacyList)
        {
            // A null list returns at once, and then no presence is sent by this path.
            if (privacyList == null)
            {
                return;
            }

            // Goes unavailable first; an available presence is only sent after the server answers
            // the IQs below.
            this.jabberClient.Presence(jabber.protocol.client.PresenceType.unavailable, string.Empty, string.Empty, 0, this.avatarHash);

            // The set IQ stores the list under its name without making it active yet; activation
            // happens in privacyListStore_Set.
            jabber.protocol.iq.PrivacyIQ privacyIQ =
                new jabber.protocol.iq.PrivacyIQ(this.jabberClient.Document);
            jabber.protocol.iq.Privacy privacy = privacyIQ.Instruction;

            privacy.PrivacyListName = privacyList.Name;
            privacyIQ.From = this.jabberClient.JID;            
            privacyIQ.Type = jabber.protocol.client.IQType.set;

            // The list flags give the default action for each of the three rights, used both for
            // the catch-all rules and to skip redundant per-item rules.
            bool privacyAllowInPres = (privacyList.Flags & PrivacyListFlags.AllowPresenceInAsDefaultAction) != 0;
            bool privacyAllowOutPres = (privacyList.Flags & PrivacyListFlags.AllowPresenceOutAsDefaultAction) != 0;
            bool privacyAllowMessages = (privacyList.Flags & PrivacyListFlags.AllowMessagesAsDefaultAction) != 0;
            

            foreach (PrivacyItem item in privacyList.Items)
            {
                bool itemAllowInPres = (item.Flags & PrivacyItemFlags.AllowPresenceIn) != 0;
                bool itemAllowOutPres = (item.Flags & PrivacyItemFlags.AllowPresenceOut) != 0;
                bool itemAllowMessages = (item.Flags & PrivacyItemFlags.AllowMessages) != 0;

                // Only rights that differ from the default produce a rule. For example, with
                // messages denied by default and allowed for an item, that item gets one
                // allow-messages rule; an item matching every default adds nothing.
                if (itemAllowInPres != privacyAllowInPres)
                {
                    privacy.AddPrivacyItem(item.ResourceIdentifier, itemAllowInPres ? jabber.protocol.iq.PrivacyItemAction.allow : jabber.protocol.iq.PrivacyItemAction.deny, 
                        jabber.protocol.iq.PrivacyItemRights.presenceIn);
                }

                if (itemAllowOutPres != privacyAllowOutPres)
                {
                    privacy.AddPrivacyItem(item.ResourceIdentifier, itemAllowOutPres ? jabber.protocol.iq.PrivacyItemAction.allow : jabber.protocol.iq.PrivacyItemAction.deny, 
                        jabber.protocol.iq.PrivacyItemRights.presenceOut);
                }

                if (itemAllowMessages != privacyAllowMessages)
                {
                    privacy.AddPrivacyItem(item.ResourceIdentifier, itemAllowMessages ? jabber.protocol.iq.PrivacyItemAction.allow : jabber.protocol.iq.PrivacyItemAction.deny,
                        jabber.protocol.iq.PrivacyItemRights.messages);
                }
            }
            
            // Add fallback that matches everything
            privacy.AddPrivacyItem(privacyAllowInPres ? jabber.protocol.iq.PrivacyItemAction.allow : jabber.protocol.iq.PrivacyItemAction.deny, jabber.protocol.iq.PrivacyItemRights.presenceIn);
            // The catch-all rules come after every per-item rule, so under the ordered rule
            // processing of XMPP privacy lists they only decide stanzas that no earlier rule
            // matched.
            privacy.AddPrivacyItem(privacyAllowOutPres ? jabber.protocol.iq.PrivacyItemAction.allow : jabber.protocol.iq.PrivacyItemAction.deny, jabber.protocol.iq.PrivacyItemRights.presenceOut);
            privacy.AddPrivacyItem(privacyAllowMessages ? jabber.protocol.iq.PrivacyItemAction.allow : jabber.protocol.iq.PrivacyItemAction.deny, jabber.protocol.iq.PrivacyItemRights.messages);
            
            // The list object is passed as callback state, so the reply handler knows which name
            // to activate.
            this.jabberClient.Tracker.BeginIQ(privacyIQ, new jabber.connection.IqCB(privacyListStore_Set),
               privacyList);            
        }

        private void privacyListStore_Set(object sender, jabber.protocol.client.IQ iq, object data)
        {
            // After a successful store, a second set IQ makes the list active by name; if storing
            // failed, activation is skipped and the presence is sent anyway.
            if (iq.Error == null)
            {
                PrivacyList privacyList = data as PrivacyList;
                if(privacyList == null)
                    return;

                
                jabber.protocol.iq.PrivacyIQ privacyIQ =
                        new jabber.protocol.iq.PrivacyIQ(this.jabberClient.Document);
                jabber.protocol.iq.Privacy privacy = privacyIQ.Instruction;

                privacy.ActiveName = privacyList.Name;
                
                // The activation IQ is sent from the bare JID, unlike the store IQ, which uses the
                // full JID.
                privacyIQ.From = this.jabberClient.JID.Bare;
                privacyIQ.Type = jabber.protocol.client.IQType.set;

                this.jabberClient.Tracker.BeginIQ(privacyIQ, new jabber.connection.IqCB(privacyList_Set),
                   null);
            }
            else
            {
                this.setStatusWithNoPrivacyListHandling(this.onlineStatus);
            }
        }

        private void privacyList_Set(object sender, jabber.protocol.client.IQ iq, object data)
        {
            // The presence for the stored status is sent whether or not activation succeeded,
            // which completes the login or status-change chain.
            this.setStatusWithNoPrivacyListHandling(this.onlineStatus);
        }
        #endregion

        #region Service_discovery

        private void fetchServices() {
            // Asks for the features of the server domain, taken from the Server value Connect set.
            jabber.connection.DiscoNode rootNode = discoManager.GetNode((jabber.JID)this.jabberClient.Server, null);
            this.discoManager.BeginGetFeatures(rootNode,
                                               new jabber.connection.DiscoNodeHandler(
                                                    this.initialFeatures_received),
                                               null);
        }

        private void initialFeatures_received( jabber.connection.DiscoManager sender, jabber.connection.DiscoNode node, object state) {
            // The root service wraps the answered node and is then asked to discover its child
            // services.
            this.rootServiceNode = new JabberService(this.jabberClient, this.discoManager, node);
            this.rootServiceNode.GetChildServices();
        }
        #endregion

        #region profile_data_handling

        /// <summary>
        /// Refreshes own avatar hash.
        /// </summary>
        public void RefreshOwnAvatarHash()
        {
            // Uses the non-startup path, which recomputes the hash and resends presence but leaves
            // the privacy list alone.
            this.getOwnVCard(false);
        }

        public void RefreshCachedProfileData(MailClient.Contact.IContactIM im)
        {
            // Each uin is requested once per session; a second call does nothing until a
            // disconnect clears the list.
            if (!this.vCardRequests.Contains(im.SpecificUin))
            {
                ContactIM imItem = im as ContactIM;
                // Only storage ContactIM objects are handled; other IContactIM implementations are
                // ignored without error.
                if (imItem != null)
                {
                    // Asking this manager about an entry bound to another account throws, since
                    // the reply would update contact data with the wrong account.
                    if (imItem.BoundAccount != this.account)
                    {
                        throw new InvalidOperationException(MailClient.Resources.Protocols.Jabber_base.ProfileDataRequestPassedToInvalidAccount);
                    }

                    ContactItem cItem = imItem.parentItem;

                    MailClient.Jabber.VCardIQ viq = new VCardIQ(this.jabberClient.Document);
                    viq.To = im.SpecificUin;
                    viq.Type = jabber.protocol.client.IQType.get;

                    this.vCardRequests.Add(im.SpecificUin);

                    // The IM entry goes along as callback state, so the reply handler can find the
                    // contact item to update.
                    this.jabberClient.Tracker.BeginIQ(viq, new jabber.connection.IqCB(vcard_Retrieved),
                        im);
                }
            }
        }

        void vcard_Retrieved(object sender, jabber.protocol.client.IQ iq, object data)
        {
            if (iq.Error == null)
            {
                try
                {
                    // Copies vCard data into the contact item: missing text fields become empty
                    // strings and a missing photo clears the avatar. Errors and exceptions are
                    // ignored.
                    jabber.protocol.iq.VCard icv = (jabber.protocol.iq.VCard)iq["vCard"];
                    if (icv != null)
                    {                        
                        MailClient.Jabber.VCard vcard = new MailClient.Jabber.VCard(icv.OwnerDocument);
                        vcard.InnerXml = icv.InnerXml;
                        ContactIM oIm = data as ContactIM;
                        ContactItem item = oIm.parentItem;

                        item.Name.DisplayName = vcard.FullName ?? string.Empty;
                        item.Name.NickName = vcard.Nickname ?? string.Empty;
                        int number;
                        // A caption that parses as an integer is taken as a default name. FileAs
                        // then becomes the nickname or else the full name, or stays as it is when
                        // the vCard has neither, and the result is sent as the roster nickname.
                        if (int.TryParse(item.Caption, out number))
                        {
                            // Rename the contact when it's using the default naming
                            if (!string.IsNullOrEmpty(vcard.Nickname))
                            {
                                item.FileAs = vcard.Nickname;
                            }
                            else if (!string.IsNullOrEmpty(vcard.FullName))
                            {
                                item.FileAs = vcard.FullName;
                            }
                            RenameContact((ContactIM)oIm, item.FileAs);
                        }
                        // Organization is only touched when the vCard has an organization element,
                        // so an existing value is kept otherwise.
                        if (vcard.Organization != null)
                        {
                            item.Organization = vcard.Organization.OrgName ?? string.Empty;
                        }

                        item.Description = vcard.Description ?? string.Empty;

                        // Unlike vCard_Retrieved, which sets the IM entry's avatar, this sets the
                        // contact item's avatar and clears it when the vCard has no decodable
                        // photo.
                        if (vcard.Photo != null && vcard.Photo.Bitmap != null)
                        {
                            item.Avatar = vcard.Photo.Bitmap;
                        }
                        else
                        {
                            item.Avatar = null;
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion


    }
}
