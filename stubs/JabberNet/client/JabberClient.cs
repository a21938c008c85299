// Part of the small working replacement for the jabber-net XMPP library: the client connection
// (RFC 6120/6121): TLS, SASL (SCRAM-SHA-1, PLAIN), resource binding, session, stanza
// dispatch, in-band registration, keep-alive and reconnection.
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.client
{
    public delegate void IQHandler(object sender, IQ iq);
    public delegate void MessageHandler(object sender, Message msg);
    public delegate void PresenceHandler(object sender, Presence pres);
    /// <summary>The fields a server asks for to register; return false to give up.</summary>
    public delegate bool RegisterInfoHandler(object sender, Register register);

    /// <summary>
    /// A connection of one user to an XMPP server. Connect returns at once; the connection runs
    /// on its own thread and the events are raised there.
    /// </summary>
    public class JabberClient
    {
        private const string TlsNamespace = "urn:ietf:params:xml:ns:xmpp-tls";
        private const string SaslNamespace = "urn:ietf:params:xml:ns:xmpp-sasl";
        private const string BindNamespace = "urn:ietf:params:xml:ns:xmpp-bind";
        private const string SessionNamespace = "urn:ietf:params:xml:ns:xmpp-session";

        private readonly ElementFactoryDocument document = new ElementFactoryDocument();
        private readonly IQTracker tracker;
        private readonly object stateLock = new object();

        private StanzaStream stream;
        private bool closing;
        private volatile bool authenticated;
        private bool saslDone;
        private bool restart;
        private JID jid;
        private XmlElement features;
        private Scram scram;
        private Timer keepAliveTimer;
        private Timer reconnectTimer;

        internal CapsManager Caps;

        public JabberClient()
        {
            this.tracker = new IQTracker(this);
            this.AutoStartTLS = true;
            this.AutoLogin = true;
            this.AutoPresence = true;
            this.AutoReconnect = -1;
            this.KeepAlive = 20f;
            this.Resource = "Jabber.Net";
        }

        public event bedrock.ExceptionHandler OnError;
        public event bedrock.ObjectHandler OnAuthenticate;
        public event bedrock.ObjectHandler OnDisconnect;
        /// <summary>Raised when the stream is ready for login and AutoLogin is off.</summary>
        public event bedrock.ObjectHandler OnLoginRequired;
        public event StanzaStreamHandler OnConnect;
        public event ProtocolHandler OnAuthError;
        public event RemoteCertificateValidationCallback OnInvalidCertificate;
        public event PresenceHandler OnPresence;
        public event MessageHandler OnMessage;
        public event IQHandler OnIQ;
        public event bedrock.TextHandler OnReadText;
        public event bedrock.TextHandler OnWriteText;
        /// <summary>The answer to the registration sent after OnRegisterInfo.</summary>
        public event IQHandler OnRegistered;
        public event RegisterInfoHandler OnRegisterInfo;

        /// <summary>Seconds to wait before connecting again after the connection was lost; 0 or less: never.</summary>
        public float AutoReconnect { get; set; }
        /// <summary>Seconds between the blanks that keep an idle connection open; 0 or less: none.</summary>
        public float KeepAlive { get; set; }
        /// <summary>Stream compression is not offered here; the setting is kept.</summary>
        public bool AutoStartCompression { get; set; }
        public bool AutoStartTLS { get; set; }
        public bool AutoLogin { get; set; }
        public bool AutoPresence { get; set; }
        public X509Certificate LocalCertificate { get; set; }
        /// <summary>Whether the password may be sent (SASL PLAIN) over a connection without TLS.</summary>
        public bool PlaintextAuth { get; set; }
        public string Resource { get; set; }
        /// <summary>The host to connect to, when it is not the server's domain.</summary>
        public string NetworkHost { get; set; }
        /// <summary>The port; 0 takes 5222, or 5223 with SSL.</summary>
        public int Port { get; set; }
        /// <summary>The domain of the user.</summary>
        public string Server { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        /// <summary>TLS from the first byte (the old port 5223) instead of STARTTLS.</summary>
        public bool SSL { get; set; }

        public bool IsAuthenticated
        {
            get { return authenticated; }
        }

        /// <summary>The full address the server bound, once logged in.</summary>
        public JID JID
        {
            get { return jid; }
        }

        public XmlDocument Document
        {
            get { return document; }
        }

        public IQTracker Tracker
        {
            get { return tracker; }
        }

        public void Connect()
        {
            lock (this.stateLock)
            {
                if (this.reconnectTimer != null)
                {
                    this.reconnectTimer.Dispose();
                    this.reconnectTimer = null;
                }
                this.closing = false;
            }
            Thread thread = new Thread(run);
            thread.IsBackground = true;
            thread.Name = "XMPP " + this.User + "@" + this.Server;
            thread.Start();
        }

        /// <summary>Ends the stream and the connection; no reconnection follows.</summary>
        public void Close()
        {
            StanzaStream current;
            lock (this.stateLock)
            {
                this.closing = true;
                current = this.stream;
                if (this.reconnectTimer != null)
                {
                    this.reconnectTimer.Dispose();
                    this.reconnectTimer = null;
                }
            }
            if (current != null)
                current.Close(true);
        }

        public void Write(XmlElement element)
        {
            // Between connections (a dropped one waits for its reconnect) the stanza is lost, as it
            // would be on the closed connection; the program asks again once it is online.
            StanzaStream current = this.stream;
            if (current == null)
                return;
            Presence presence = element as Presence;
            if (presence != null && this.Caps != null)
                this.Caps.Stamp(presence);
            current.Write(element);
        }

        /// <summary>Announces the user's presence to the contacts.</summary>
        public void Presence(PresenceType type, string status, string show, int priority, string avatarHash)
        {
            Presence presence = new Presence(this.document);
            presence.Type = type;
            presence.Status = status;
            presence.Show = show;
            if (type == PresenceType.available)
                presence.Priority = priority.ToString();
            presence.AvatarHash = avatarHash;
            Write(presence);
        }

        /// <summary>Adds a contact to the roster and asks to see its presence.</summary>
        public void Subscribe(JID to, string nickname, string[] groups)
        {
            RosterIQ iq = new RosterIQ(this.document);
            iq.Type = IQType.set;
            Item item = iq.Instruction.AddItem();
            item.JID = to;
            if (!string.IsNullOrEmpty(nickname))
                item.Nickname = nickname;
            if (groups != null)
            {
                foreach (string group in groups)
                    item.AddGroup(group);
            }
            this.tracker.BeginIQ(iq, null, null);

            Presence presence = new Presence(this.document);
            presence.To = to;
            presence.Type = PresenceType.subscribe;
            Write(presence);
        }

        /// <summary>Removes a contact from the roster, which also ends both subscriptions.</summary>
        public void RemoveRosterItem(JID to)
        {
            RosterIQ iq = new RosterIQ(this.document);
            iq.Type = IQType.set;
            Item item = iq.Instruction.AddItem();
            item.JID = to;
            item.Subscription = Subscription.remove;
            this.tracker.BeginIQ(iq, null, null);
        }

        /// <summary>
        /// Registers the account with the server (XEP-0077): asks for the fields, lets
        /// OnRegisterInfo fill them in or give up, and reports the answer through OnRegistered.
        /// Fields (and form fields) that the handler left empty get the user name and password of the client.
        /// </summary>
        public void Register(JID to)
        {
            RegisterIQ request = new RegisterIQ(this.document);
            request.Type = IQType.get;
            request.To = to.Server;
            this.tracker.BeginIQ(request, delegate(object sender, IQ iq, object data)
            {
                if (iq.Type != IQType.result || !(iq.Query is Register))
                {
                    if (this.OnRegistered != null)
                        this.OnRegistered(this, iq);
                    return;
                }

                Register register = (Register)iq.Query;
                if (this.OnRegisterInfo != null && !this.OnRegisterInfo(this, register))
                    return;

                if (register.IsUsernameRequested && string.IsNullOrEmpty(register.Username))
                    register.Username = to.User;
                if (register.IsPasswordRequested && string.IsNullOrEmpty(register.Password))
                    register.Password = this.Password;
                if (register.Form != null)
                {
                    jabber.protocol.x.Field field = register.Form.GetField("username");
                    if (field != null && string.IsNullOrEmpty(field.Val))
                        field.Val = to.User;
                    field = register.Form.GetField("password");
                    if (field != null && string.IsNullOrEmpty(field.Val))
                        field.Val = this.Password;
                    register.Form.Type = jabber.protocol.x.XDataType.submit;
                }

                RegisterIQ set = new RegisterIQ(this.document);
                set.Type = IQType.set;
                set.To = to.Server;
                set.Query = (XmlElement)register.CloneNode(true);
                XmlElement instructions = set.Query["instructions", register.NamespaceURI];
                if (instructions != null)
                    set.Query.RemoveChild(instructions);
                this.tracker.BeginIQ(set, delegate(object sender2, IQ answer, object data2)
                {
                    if (this.OnRegistered != null)
                        this.OnRegistered(this, answer);
                    if (answer.Type == IQType.result && this.AutoLogin && !this.saslDone)
                        login();
                }, null);
            }, null);
        }

        private void run()
        {
            StanzaStream current = null;
            bool connected = false;
            bool wasAuthenticated = false;
            try
            {
                string host = string.IsNullOrEmpty(this.NetworkHost) ? this.Server : this.NetworkHost;
                int port = this.Port > 0 ? this.Port : (this.SSL ? 5223 : 5222);
                try
                {
                    current = new StanzaStream(this.document, host, port);
                }
                catch (SocketException ex)
                {
                    throw new bedrock.net.AsyncSocketConnectionException(string.Format("Cannot connect to {0}:{1}: {2}", host, port, ex.Message), ex);
                }

                lock (this.stateLock)
                {
                    if (this.closing)
                    {
                        current.Close(false);
                        return;
                    }
                    this.stream = current;
                    this.saslDone = false;
                    this.authenticated = false;
                    this.jid = null;
                }
                current.OnReadText += delegate(object s, string text) { if (this.OnReadText != null) this.OnReadText(this, text); };
                current.OnWriteText += delegate(object s, string text) { if (this.OnWriteText != null) this.OnWriteText(this, text); };

                if (this.SSL)
                    current.StartTls(this.Server, this.LocalCertificate, validate);

                if (!current.Open(this.Server))
                    return;
                connected = true;
                if (this.OnConnect != null)
                    this.OnConnect(this, current);

                XmlElement element;
                while ((element = current.ReadElement()) != null)
                {
                    try
                    {
                        dispatch(current, element);
                    }
                    catch (Exception ex) when (!(ex is StreamFailure || ex is System.IO.IOException || ex is SocketException || ex is ObjectDisposedException || ex is System.Security.Authentication.AuthenticationException))
                    {
                        // A handler of the program failed on this stanza: it is reported and the
                        // connection goes on.
                        if (this.OnError != null)
                            this.OnError(this, ex);
                    }
                    wasAuthenticated |= this.authenticated;
                    if (this.restart)
                    {
                        this.restart = false;
                        if (!current.Open(this.Server))
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                bool expected;
                lock (this.stateLock)
                    expected = this.closing || (current != null && current.Closing);
                if (!expected && this.OnError != null)
                    this.OnError(this, ex);
            }
            finally
            {
                bool reconnect;
                lock (this.stateLock)
                {
                    reconnect = !this.closing && !(current != null && current.Closing) && wasAuthenticated && this.AutoReconnect > 0;
                    if (this.stream == current)
                    {
                        this.stream = null;
                        this.authenticated = false;
                        if (this.keepAliveTimer != null)
                        {
                            this.keepAliveTimer.Dispose();
                            this.keepAliveTimer = null;
                        }
                    }
                }
                if (current != null)
                    current.Close(false);
                this.tracker.Clear();
                if (connected && this.OnDisconnect != null)
                    this.OnDisconnect(this);
                if (reconnect)
                {
                    lock (this.stateLock)
                    {
                        if (!this.closing)
                            this.reconnectTimer = new Timer(delegate { Connect(); }, null, (int)(this.AutoReconnect * 1000), Timeout.Infinite);
                    }
                }
            }
        }

        private bool validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (this.OnInvalidCertificate != null)
                return this.OnInvalidCertificate(this, certificate, chain, errors);
            return errors == SslPolicyErrors.None;
        }

        private void dispatch(StanzaStream current, XmlElement element)
        {
            switch (element.NamespaceURI)
            {
                case "http://etherx.jabber.org/streams":
                    if (element.LocalName == "features")
                        onFeatures(current, element);
                    else if (element.LocalName == "error")
                        throw new StreamFailure("Stream error: " + describe(element));
                    return;
                case TlsNamespace:
                    if (element.LocalName == "proceed")
                    {
                        current.StartTls(this.Server, this.LocalCertificate, validate);
                        this.restart = true;
                    }
                    else
                    {
                        throw new StreamFailure("The server refused to start TLS");
                    }
                    return;
                case SaslNamespace:
                    onSasl(current, element);
                    return;
            }

            IQ iq = element as IQ;
            if (iq != null)
            {
                if (this.tracker.Dispatch(iq))
                    return;
                if (this.OnIQ != null)
                    this.OnIQ(this, iq);
                if (!iq.Handled && (iq.Type == IQType.get || iq.Type == IQType.set))
                    answerUnhandled(iq);
                return;
            }

            Message message = element as Message;
            if (message != null)
            {
                if (this.OnMessage != null)
                    this.OnMessage(this, message);
                return;
            }

            Presence presence = element as Presence;
            if (presence != null && this.OnPresence != null)
                this.OnPresence(this, presence);
        }

        private static string describe(XmlElement error)
        {
            foreach (XmlNode node in error.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName != "text")
                    return node.LocalName;
            }
            return error.InnerText;
        }

        /// <summary>Pings are answered; any other request nobody handled is refused.</summary>
        private void answerUnhandled(IQ iq)
        {
            IQ reply = new IQ(this.document);
            reply.ID = iq.ID;
            reply.To = iq.From;
            if (iq.Type == IQType.get && iq.Query != null && iq.Query.LocalName == "ping" && iq.Query.NamespaceURI == "urn:xmpp:ping")
            {
                reply.Type = IQType.result;
            }
            else
            {
                reply.Type = IQType.error;
                if (iq.Query != null)
                    reply.AppendChild(this.document.ImportNode(iq.Query, true));
                Error error = reply.Error;
                error.SetAttribute("type", "cancel");
                error.AppendChild(this.document.CreateElement(null, "service-unavailable", "urn:ietf:params:xml:ns:xmpp-stanzas"));
            }
            Write(reply);
        }

        private XmlElement feature(string localName, string ns)
        {
            return this.features == null ? null : this.features[localName, ns];
        }

        private void onFeatures(StanzaStream current, XmlElement element)
        {
            this.features = element;

            if (!current.Secure && this.AutoStartTLS && feature("starttls", TlsNamespace) != null)
            {
                current.WriteRaw("<starttls xmlns='" + TlsNamespace + "'/>");
                return;
            }

            if (!this.saslDone)
            {
                if (this.AutoLogin)
                    login();
                else if (this.OnLoginRequired != null)
                    this.OnLoginRequired(this);
                return;
            }

            bind();
        }

        /// <summary>Authenticates with the best mechanism the server offers.</summary>
        private void login()
        {
            StanzaStream current = this.stream;
            XmlElement mechanisms = feature("mechanisms", SaslNamespace);
            bool scramOffered = false, plainOffered = false;
            if (mechanisms != null)
            {
                foreach (XmlNode node in mechanisms.ChildNodes)
                {
                    // This stub looks only for SCRAM-SHA-1 and PLAIN. Other mechanisms that
                    // jabber-net supports, such as DIGEST-MD5, are never chosen, so a server that
                    // offers only those ends the connection with a StreamFailure.
                    if (node.InnerText == "SCRAM-SHA-1")
                        scramOffered = true;
                    else if (node.InnerText == "PLAIN")
                        plainOffered = true;
                }
            }

            if (scramOffered)
            {
                this.scram = new Scram(this.User, this.Password);
                current.WriteRaw("<auth xmlns='" + SaslNamespace + "' mechanism='SCRAM-SHA-1'>" + this.scram.First() + "</auth>");
            }
            else if (plainOffered && (current.Secure || this.PlaintextAuth))
            {
                this.scram = null;
                string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + this.User + "\0" + this.Password));
                current.WriteRaw("<auth xmlns='" + SaslNamespace + "' mechanism='PLAIN'>" + plain + "</auth>");
            }
            else
            {
                throw new StreamFailure("The server offers no login this client can use");
            }
        }

        private void onSasl(StanzaStream current, XmlElement element)
        {
            switch (element.LocalName)
            {
                case "challenge":
                    if (this.scram == null)
                        throw new StreamFailure("Unexpected SASL challenge");
                    current.WriteRaw("<response xmlns='" + SaslNamespace + "'>" + this.scram.Final(element.InnerText) + "</response>");
                    break;
                case "success":
                    if (this.scram != null && !this.scram.Verify(element.InnerText))
                        throw new StreamFailure("The server did not prove it knows the password");
                    this.saslDone = true;
                    this.restart = true;
                    break;
                case "failure":
                    if (this.OnAuthError != null)
                        this.OnAuthError(this, element);
                    break;
            }
        }

        private void bind()
        {
            IQ iq = new IQ(this.document);
            iq.Type = IQType.set;
            XmlElement bindElement = this.document.CreateElement(null, "bind", BindNamespace);
            if (!string.IsNullOrEmpty(this.Resource))
            {
                XmlElement resource = this.document.CreateElement(null, "resource", BindNamespace);
                resource.InnerText = this.Resource;
                bindElement.AppendChild(resource);
            }
            iq.AppendChild(bindElement);
            this.tracker.BeginIQ(iq, delegate(object sender, IQ answer, object data)
            {
                XmlElement bound = answer.Query == null ? null : answer.Query["jid", BindNamespace];
                if (answer.Type != IQType.result || bound == null)
                {
                    if (this.OnError != null)
                        this.OnError(this, new BadProtocolException(answer, "The server refused to bind the resource"));
                    Close();
                    return;
                }
                this.jid = new JID(bound.InnerText);

                XmlElement session = feature("session", SessionNamespace);
                if (session != null && session["optional", SessionNamespace] == null)
                {
                    IQ start = new IQ(this.document);
                    start.Type = IQType.set;
                    start.AppendChild(this.document.CreateElement(null, "session", SessionNamespace));
                    this.tracker.BeginIQ(start, delegate(object s2, IQ started, object d2)
                    {
                        if (started.Type == IQType.result)
                            loggedIn();
                        else
                        {
                            if (this.OnError != null)
                                this.OnError(this, new BadProtocolException(started, "The server refused the session"));
                            Close();
                        }
                    }, null);
                }
                else
                {
                    loggedIn();
                }
            }, null);
        }

        private void loggedIn()
        {
            this.authenticated = true;
            if (this.KeepAlive > 0)
            {
                int period = (int)(this.KeepAlive * 1000);
                this.keepAliveTimer = new Timer(delegate
                {
                    StanzaStream current = this.stream;
                    try
                    {
                        if (current != null)
                            current.WriteRaw(" ");
                    }
                    catch (Exception)
                    {
                    }
                }, null, period, period);
            }

            if (this.OnAuthenticate != null)
                this.OnAuthenticate(this);

            if (this.AutoPresence)
                Presence(PresenceType.available, null, null, 0, null);
        }

        /// <summary>The stream cannot go on: the connection ends.</summary>
        private class StreamFailure : Exception
        {
            public StreamFailure(string message) : base(message)
            {
            }
        }

        /// <summary>SCRAM-SHA-1 (RFC 5802) without channel binding.</summary>
        private class Scram
        {
            private readonly string user;
            private readonly string password;
            private readonly string clientNonce;
            private string clientFirstBare;
            private byte[] serverSignature;

            public Scram(string user, string password)
            {
                this.user = (user ?? string.Empty).Replace("=", "=3D").Replace(",", "=2C");
                this.password = password ?? string.Empty;
                byte[] nonce = new byte[18];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(nonce);
                this.clientNonce = Convert.ToBase64String(nonce);
            }

            public string First()
            {
                this.clientFirstBare = "n=" + this.user + ",r=" + this.clientNonce;
                return Convert.ToBase64String(Encoding.UTF8.GetBytes("n,," + this.clientFirstBare));
            }

            public string Final(string challenge)
            {
                string serverFirst = Encoding.UTF8.GetString(Convert.FromBase64String(challenge.Trim()));
                string nonce = null, salt = null;
                int iterations = 0;
                foreach (string part in serverFirst.Split(','))
                {
                    if (part.StartsWith("r="))
                        nonce = part.Substring(2);
                    else if (part.StartsWith("s="))
                        salt = part.Substring(2);
                    else if (part.StartsWith("i="))
                        iterations = int.Parse(part.Substring(2));
                }
                if (nonce == null || salt == null || iterations <= 0 || !nonce.StartsWith(this.clientNonce))
                    throw new StreamFailure("Bad SCRAM challenge");

                byte[] salted;
                using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(this.password), Convert.FromBase64String(salt), iterations))
                    salted = pbkdf2.GetBytes(20);

                string withoutProof = "c=biws,r=" + nonce;
                byte[] authMessage = Encoding.UTF8.GetBytes(this.clientFirstBare + "," + serverFirst + "," + withoutProof);

                byte[] clientKey = hmac(salted, Encoding.UTF8.GetBytes("Client Key"));
                byte[] storedKey;
                using (SHA1 sha = SHA1.Create())
                    storedKey = sha.ComputeHash(clientKey);
                byte[] clientSignature = hmac(storedKey, authMessage);
                byte[] proof = new byte[clientKey.Length];
                for (int i = 0; i < proof.Length; i++)
                    proof[i] = (byte)(clientKey[i] ^ clientSignature[i]);

                this.serverSignature = hmac(hmac(salted, Encoding.UTF8.GetBytes("Server Key")), authMessage);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(withoutProof + ",p=" + Convert.ToBase64String(proof)));
            }

            public bool Verify(string success)
            {
                if (this.serverSignature == null || string.IsNullOrEmpty(success))
                    return false;
                string final = Encoding.UTF8.GetString(Convert.FromBase64String(success.Trim()));
                return final == "v=" + Convert.ToBase64String(this.serverSignature);
            }

            private static byte[] hmac(byte[] key, byte[] data)
            {
                using (HMACSHA1 h = new HMACSHA1(key))
                    return h.ComputeHash(data);
            }
        }
    }
}
