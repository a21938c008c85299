/*
 * Represents one Jabber service entity and tracks whether the current user is registered with it,
 * along with its child services. On construction and on Refresh it sends an in-band register "get"
 * IQ and sets Subscribed when the reply says the user is registered. GetChildServices asks the
 * DiscoManager for the node's items, rebuilds childServices with one JabberService per child, then
 * raises ChildServicesRetrieved through UI.Marshaling.SafeInvoke on the main form. Register
 * fetches the registration fields, shows an XDataForm dialog and sends the filled result as a
 * "set" IQ; Unregister sends a remove request; both report a RegistrationResult through events
 * that are marshalled the same way.
 */
using System;
using System.Collections.Generic;

using jabber.connection;
using jabber.protocol.iq;
using jabber.protocol.client;
using jabber.protocol;
using jabber.protocol.x;
using jabber.client;
using MailClient.UI.Forms;
using System.Windows.Forms;

namespace MailClient.Jabber
{
    using Data = jabber.protocol.x.Data;

    public class JabberService
    {
        public event System.EventHandler RegistrationFinished;
        public event System.EventHandler UnregistrationFinished;
        /// <summary>
        /// Locked while childServices_Received clears and refills the child list.
        /// </summary>
        private object childServicesLocker = new object();

        private DiscoNode discoNode;
        private DiscoManager discoManager;
        private JabberClient jabberClient;
        /// <summary>
        /// Read only when useDiscoNode is false, that is, when the instance was built from a bare
        /// JID.
        /// </summary>
        private jabber.JID jid; //have to use as used account which has no disconode yet
        /// <summary>
        /// Set to true by a "registered" register-info reply or by a successful registration. Set
        /// to false only by a successful unregistration; a reply saying "not registered" leaves it
        /// unchanged.
        /// </summary>
        private bool subscribed;
        private JabberService parentService;
        /// <summary>
        /// Stays empty until the first disco items reply arrives, and is rebuilt from scratch on
        /// every reply.
        /// </summary>
        private List<JabberService> childServices;

        public event System.EventHandler ChildServicesRetrieved;

        #region Properties

        public DiscoNode DiscoNode
        {
            get { return discoNode; }
        }

        public jabber.JID JID
        {
            get
            {
                // With a disco node, the JID is read by casting the node to JIDNode, so a node of
                // another kind throws InvalidCastException.
                if (useDiscoNode)
                {
                    return ((jabber.connection.JIDNode)discoNode).JID;
                }
                else
                {
                    return jid;
                }
            }
        }

        public string Name
        {
            // Requires a disco node. An instance built from a bare JID has none, so reading Name
            // on it throws.
            get { return discoNode.Name; }
        }

        public bool Subscribed
        {
            get { return subscribed; }
        }

        public JabberService ParentService
        {
            get { return parentService; }
        }

        public List<JabberService> ChildServices
        {
            get
            {
                // Returns a copy. Later rebuilds by childServices_Received do not show up in a
                // list the caller already holds.
                return new List<JabberService>(childServices);
            }
        }

        #endregion

        /// <summary>
        /// Set by the constructors: false for the bare-JID constructor, true for every constructor
        /// that goes through initialize.
        /// </summary>
        private bool useDiscoNode;

        /// <summary>
        /// No DiscoManager or DiscoNode is stored here, so Refresh and GetChildServices need a
        /// disco node and cannot be used on an instance made this way.
        /// </summary>
        public JabberService(jabber.client.JabberClient jabberclient, jabber.JID jid)
        {
            useDiscoNode = false;
            this.jid = jid;
            parentService = null;
            jabberClient = jabberclient;
            childServices = new List<JabberService>();
            
            //get subscribtion status
            getRegistrationInfo(jid);
        }

        public JabberService(JabberClient jabberclient, DiscoManager discoManager, DiscoNode discoNode)
        {
            // initialize must run first, because getRegistrationInfo reads jabberClient.
            initialize(jabberclient, discoManager, discoNode);
            parentService = null;

            //get subscribtion status
            getRegistrationInfo(((JIDNode)discoNode).JID);
        }

        private void initialize(JabberClient jabberclient, DiscoManager discoManager, DiscoNode discoNode)
        {
            useDiscoNode = true;
            jabberClient = jabberclient;
            this.discoManager = discoManager;
            this.discoNode = discoNode;
            childServices = new List<JabberService>();
        }

        /// <summary>
        /// Same as the previous constructor, but also records the parent service.
        /// </summary>
        public JabberService(JabberClient jabberclient, DiscoManager discoManager, DiscoNode discoNode, JabberService parentService)
        {
            initialize(jabberclient, discoManager, discoNode);
            this.parentService = parentService;

            //get subscribtion status
            getRegistrationInfo(((JIDNode)discoNode).JID);
        }

        /// <summary>
        /// Both calls only send requests. Subscribed and ChildServices change later, when the
        /// replies arrive.
        /// </summary>
        public void Refresh()
        {
            //get subscribtion status
            getRegistrationInfo(((JIDNode)discoNode).JID);
            GetChildServices();
        }

        /// <summary>
        /// gets subcribtions status, info ... from server
        /// </summary>
        /// <param name="to"></param>
        private void getRegistrationInfo(jabber.JID to)
        {
            RegisterIQ iq = new RegisterIQ(jabberClient.Document);

            iq.Type = IQType.get;
            iq.From = jabberClient.JID;
            iq.To = to;

            // The reply is handled by jabberClient_OnGetRegisterInfo; no state object is passed.
            jabberClient.Tracker.BeginIQ(iq, new jabber.connection.IqCB(jabberClient_OnGetRegisterInfo), null);
        }

        private void jabberClient_OnGetRegisterInfo(object sender, IQ iq, object data)
        {
            // Error replies are ignored, and so are replies that do not say "registered"; in both
            // cases subscribed keeps its old value.
            if (iq.Type != IQType.error)
            {
                Register register = iq.Query as Register;
                if (register == null)
                {
                    // Thrown inside the tracker callback, not in the constructor or Refresh that
                    // sent the request.
                    throw new jabber.protocol.client.BadProtocolException(iq, "Expected a register response");
                }

                if (register.Registered)
                {
                    subscribed = true;
                }
            }
        }

        /// <summary>
        /// gets async child services
        /// </summary>
        public void GetChildServices()
        {
            // The reply arrives later in childServices_Received; the state argument is not used.
            discoManager.BeginGetItems(discoNode, childServices_Received, null);
        }

        /// <summary>
        /// Each child gets a new JabberService, which sends its own register-info request. The list
        /// is re-sorted after every add, so it ends up ordered by Name using string.Compare.
        /// </summary>
        private void childServices_Received(DiscoManager sender, DiscoNode node, object state)
        {
            lock (childServicesLocker)
            {
                childServices.Clear();
                foreach (DiscoNode childNode in node.Children)
                {
                    JabberService jabberService = new JabberService(jabberClient, discoManager, childNode);
                    childServices.Add(jabberService);
                    childServices.Sort(delegate(JabberService a, JabberService b)
                    {
                        return string.Compare(a.Name, b.Name);
                    });
                }
            }

            // The event is checked once before looking up the main form, and again inside the
            // marshalled delegate, because handlers may be removed before the delegate runs.
            if (ChildServicesRetrieved != null)
            {
                UI.Forms.formMain form = UI.UIUtils.FindMainForm();

                UI.Marshaling.SafeInvoke(form, new MethodInvoker(delegate()
                {
                    if (ChildServicesRetrieved != null)
                    {
                        ChildServicesRetrieved(this, EventArgs.Empty);
                    }
                }));
            }
        }

        #region Registration

        public void Register()
        {
            RegisterIQ iq = new RegisterIQ(jabberClient.Document);
            Register register = iq.Instruction;

            iq.Type = IQType.get;
            iq.To = JID;
            iq.From = jabberClient.JID;

            // Asks the service for its registration fields; the reply goes to
            // jabberClient_OnGetRegister. The state object is the user's bare JID, built from User
            // and Server.
            jabberClient.Tracker.BeginIQ(iq, new jabber.connection.IqCB(jabberClient_OnGetRegister), new jabber.JID(jabberClient.User, jabberClient.Server, null));
        }

        
        public void Unregister()
        {
            RegisterIQ iq = new RegisterIQ(jabberClient.Document);
            Register register = iq.Instruction;

            // The remove flag turns this "set" into an unregistration request; the reply goes to
            // OnSetUnregister.
            register.Remove = true;

            iq.Type = IQType.set;
            iq.To = JID;
            iq.From = jabberClient.JID;

            jabberClient.Tracker.BeginIQ(iq, new jabber.connection.IqCB(OnSetUnregister), new jabber.JID(jabberClient.User, jabberClient.Server, null));
        }

        /// <summary>
        /// request for registration forms and data
        /// If jabber server do not support forms, simple default forms will be constructed
        /// </summary>
        private void jabberClient_OnGetRegister(object sender, IQ iq, object data)
        {
            // A null reply ends handling, and nothing is sent.
            if (iq == null)
            {
                return;
            }

            // Written inside the dialog delegate and read after SafeInvoke returns. The final send
            // therefore happens only if the delegate has already run and set OK by that point.
            DialogResult res = DialogResult.None;

            if (iq.Type == IQType.error)
            {
                return;
            }

            if (iq.Type == IQType.result)
            {
                jabber.JID jidToSet = (jabber.JID)data;

                // The received result IQ is reused as the outgoing request: its type and addresses
                // are rewritten in place before the fields are filled.
                iq.Type = IQType.set;
                iq.From = jabberClient.JID;
                iq.To = JID;
                iq.Handled = true;

                Register register = iq.Query as Register;
                if (register == null)
                {
                    throw new jabber.protocol.client.BadProtocolException(iq, "Expected a register response");
                }

                UI.Marshaling.SafeInvoke(UI.UIUtils.FindMainForm(), new MethodInvoker(delegate()
                {
                    XDataForm f;

                    // Holds the names of the legacy registration fields the service asked for, in
                    // a fixed order. XDataForm uses them only when the service sent no data form.
                    List<string> fields = new List<string>();
                    if (register.IsUsernameRequested)
                    {
                        fields.Add("username");
                    }
                    if (register.IsNickRequested)
                    {
                        fields.Add("nick");
                    }
                    if (register.IsPasswordRequested)
                    {
                        fields.Add("password");
                    }

                    if (register.IsNameRequested)
                    {
                        fields.Add("name");
                    }
                    if (register.IsFirstNameRequested)
                    {
                        fields.Add("first");
                    }
                    if (register.IsLastNameRequested)
                    {
                        fields.Add("last");
                    }

                    if (register.IsEmailRequested)
                    {
                        fields.Add("email");
                    }

                    if (register.IsAddressRequested)
                    {
                        fields.Add("address");
                    }
                    if (register.IsCityRequested)
                    {
                        fields.Add("city");
                    }
                    if (register.IsStateRequested)
                    {
                        fields.Add("state");
                    }
                    if (register.IsZipRequested)
                    {
                        fields.Add("zip");
                    }
                    if (register.IsPhoneRequested)
                    {
                        fields.Add("phone");
                    }
                    if (register.IsURLRequested)
                    {
                        fields.Add("url");
                    }

                    if (register.IsDateRequested)
                    {
                        fields.Add("date");
                    }

                    if (register.IsMiscRequested)
                    {
                        fields.Add("misc");
                    }

                    if (register.IsTextRequested)
                    {
                        fields.Add("text");
                    }

                    if (register.IsKeyRequested)
                    {
                        fields.Add("key");
                    }

                    // With no data form, a simple form is built from the instructions and the
                    // requested field names. Otherwise the service's own data form is shown.
                    if (register.Form == null)
                    {
                        f = new XDataForm(register.Instructions, fields);
                    }
                    else
                    {
                        f = new XDataForm(register.Form);
                    }

                    res = f.ShowDialog();
                    if (res == DialogResult.OK)
                    {
                        // Legacy path: each requested field is copied from the dialog into the
                        // register element, and fields that were not requested are left untouched.
                        if (register.Form == null)
                        {
                            if (register.IsUsernameRequested)
                            {
                                register.Username = f.Username;
                            }
                            if (register.IsNickRequested)
                            {
                                register.Nick = f.Nick;
                            }
                            if (register.IsPasswordRequested)
                            {
                                register.Password = f.Password;
                            }

                            if (register.IsNameRequested)
                            {
                                register.JName = f.Name;
                            }
                            if (register.IsFirstNameRequested)
                            {
                                register.First = f.FirstName;
                            }
                            if (register.IsLastNameRequested)
                            {
                                register.Last = f.LastName;
                            }

                            if (register.IsEmailRequested)
                            {
                                register.Email = f.Email;
                            }

                            if (register.IsAddressRequested)
                            {
                                register.Address = f.Address;
                            }
                            if (register.IsCityRequested)
                            {
                                register.City = f.City;
                            }
                            if (register.IsStateRequested)
                            {
                                register.State = f.State;
                            }
                            if (register.IsZipRequested)
                            {
                                register.Zip = f.Zip;
                            }
                            if (register.IsPhoneRequested)
                            {
                                register.Phone = f.Phone;
                            }
                            if (register.IsURLRequested)
                            {
                                register.Url = f.Url;
                            }

                            if (register.IsDateRequested)
                            {
                                register.Date = f.Date;
                            }

                            if (register.IsMiscRequested)
                            {
                                register.Misc = f.Misc;
                            }

                            if (register.IsTextRequested)
                            {
                                register.Text = f.UserText;
                            }

                            if (register.IsKeyRequested)
                            {
                                register.Key = f.Key;
                            }
                        }
                        else
                        {
                            // The dialog's values are written into the service's data form. Any
                            // username and password found in the x:data child are also copied into
                            // the legacy fields, and the form is then marked as a submit.
                            f.FillInResponse(register.Form);

                            //special wierd behavior for Google Talk (they don't return what we need below)
                            Data retForm = register["x", "jabber:x:data"] as Data;
                            if (retForm != null)
                            {
                                Field userName = retForm.GetField("username");
                                if (userName != null)
                                {
                                    register.Username = userName.Val;
                                }

                                Field password = retForm.GetField("password");
                                if (password != null)
                                {
                                    register.Password = password.Val;
                                }
                            }

                            register.Form.Type = XDataType.submit;
                        }

                        f.Dispose();
                    }

                }));

                // Nothing is sent when the dialog was not confirmed with OK.
                if (res == DialogResult.OK)
                {
                    // Sends the filled request; the reply goes to OnSetRegister.
                    jabberClient.Tracker.BeginIQ(iq, new IqCB(OnSetRegister), jabberClient.JID);   
                }
            }
        }
        
        private void OnSetRegister(object sender, IQ iq, object data)
        {
            // Everything here, including setting subscribed on success, happens only when
            // RegistrationFinished has at least one handler.
            if (RegistrationFinished != null)
            {
                RegistrationResult result;

                if (iq.Error == null)
                {
                    result = RegistrationResult.Success;
                    subscribed = true;
                }
                else
                {
                    result = transformErrorCodeToRegistrationResult(iq.Error.Code);
                }

                UI.Marshaling.SafeInvoke(UI.UIUtils.FindMainForm(), new MethodInvoker(delegate()
                {
                    if (RegistrationFinished != null)
                    {
                        RegistrationFinished(this, new RegistrationResultEventArgs(result));
                    }
                }));
            }
        }

        /// <summary>
        /// Maps a legacy Jabber error code to a RegistrationResult. For example, 409 gives
        /// UsernameConflict, while a code not listed, such as 404, gives UnknownError.
        /// </summary>
        private RegistrationResult transformErrorCodeToRegistrationResult(int code)
        {
            switch (code)
            {
                case 400:
                    return RegistrationResult.BadRequest;
                case 401:
                    return RegistrationResult.Forbidden;
                case 405:
                    return RegistrationResult.NotAllowed;
                case 406:
                    return RegistrationResult.SomeRequiredInformationNotProvided;
                case 407:
                    return RegistrationResult.RegistrationRequired;
                case 409:
                    return RegistrationResult.UsernameConflict;
                default:
                    return RegistrationResult.UnknownError;
            }

        }

        private void OnSetUnregister(object sender, IQ iq, object data)
        {
            // Mirrors OnSetRegister: it runs only when a handler exists, and on success it clears
            // subscribed.
            if (UnregistrationFinished != null)
            {
                RegistrationResult result;

                if (iq.Error == null)
                {
                    result = RegistrationResult.Success; ;
                    subscribed = false;
                }
                else
                {
                    result = transformErrorCodeToRegistrationResult(iq.Error.Code);
                }

                UI.Marshaling.SafeInvoke(UI.UIUtils.FindMainForm(), new MethodInvoker(delegate()
                {
                    if (UnregistrationFinished != null)
                    {
                        UnregistrationFinished(this, new RegistrationResultEventArgs(result));
                    }
                }));
            }
        }
        #endregion

    }
}
