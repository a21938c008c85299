using System;
using jabber.client;
using jabber.connection;
using jabber.protocol.iq;
using System.Windows.Forms;
using MailClient.UI;
using jabber;
using jabber.protocol;
using jabber.protocol.x;
using MailClient.UI.Controls;

namespace MailClient.Jabber
{
    using Data = jabber.protocol.x.Data;

    /// <summary>
    /// Testuje pripojenie a registraciu na XMPP server.
    /// </summary>
    public class JabberRegistrator
    {
        #region TestResult
        public enum TestResult
        {
            CanConnect,
            CantConnect,
            CantConnectBadHost,
            RegistrationFormCompleted,
            RegistrationSuccesful,
            RegistrationFailed,
            RegistrationFailed_UserExists,
            RegistrationFailed_NotSupported,
            RegistrationFailed_MissingInformation
        }
        public enum PerformingTask
        {
            Connecting,
            Registration
        }
        public class TestResultEventArgs : EventArgs
        {
            private TestResult result;
            public TestResult Result
            {
                get { return result; }
            }
            private PerformingTask task;
            public PerformingTask Task
            {
                get { return task; }
            }

            public TestResultEventArgs(TestResult result, PerformingTask task)
            {
                this.result = result;
                this.task = task;
            }
        }
        public event EventHandler TestCompleted;
        #endregion

        #region Privatne Promenne
        private JabberClient jabberClient;
	    private string server;
        private bool useSSL;
        private PerformingTask currentTask;
        private jabber.protocol.client.IQ registerIQ;
        private Form invokeControl;
        ControlJabberXForm controlJabberXForm;
        private string registeredUsername;
        public string RegisteredUserName
        {
            get { return registeredUsername; }
        }
        private string registeredPassword;
        public string RegisteredPassword
        {
            get { return registeredPassword; }
        }

        #endregion

        #region Private Funkcie
        private void initialize(string server, bool useSSL)
        {
            this.server = server;
            this.useSSL = useSSL;

            //Inicializacia objektu Jabber Clienta...
            jabberClient = new JabberClient();
            jabberClient.AutoReconnect = 30;
            jabberClient.AutoStartCompression = true;
            jabberClient.AutoStartTLS = true;
            // AutoLogin stays off so that connecting sends no authentication; registration is then
            // started from OnLoginRequired or OnAuthError instead of a login with an empty user.
            jabberClient.AutoLogin = false; //pouzivam toto...lebo pri tajto moznosti CLIENT po pripojeni NEPOSLE AUTHETICIATION. lebo to sa spusti rovno pri doruceni Stream (teda nechce omeskat eventy...stream pri OnConnect())
            jabberClient.KeepAlive = 30;
            jabberClient.LocalCertificate = null;
            jabberClient.User = "";
            jabberClient.Password = "";

            //Nalinkovanie Eventov pre handleovanie jednotlivych errorov
            jabberClient.OnError += new bedrock.ExceptionHandler(jabberClient_OnError);
            jabberClient.OnInvalidCertificate += new System.Net.Security.RemoteCertificateValidationCallback(jabberClient_OnInvalidCertificate);
            jabberClient.OnAuthenticate += new bedrock.ObjectHandler(jabberClient_OnAuthenticate);
            jabberClient.OnAuthError += new jabber.protocol.ProtocolHandler(jabberClient_OnAuthError);
            jabberClient.OnConnect += new jabber.connection.StanzaStreamHandler(jabberClient_OnConnect);
            // OnAuthenticate is attached a second time here, so the handler runs twice per event;
            // it is empty, so this has no effect today.
            jabberClient.OnAuthenticate += new bedrock.ObjectHandler(jabberClient_OnAuthenticate);
            jabberClient.OnDisconnect += new bedrock.ObjectHandler(jabberClient_OnDisconnect);
            jabberClient.OnRegistered += new IQHandler(jabberClient_OnRegistered);
            jabberClient.OnRegisterInfo += new RegisterInfoHandler(jabberClient_OnRegisterInfo);
            jabberClient.OnLoginRequired += new bedrock.ObjectHandler(jabberClient_OnLoginRequired);
            //Nalinkovanie serveru kam sa ma pripojit...
            jabberClient.Server = server;
            jabberClient.SSL = useSSL;

            // Captured once here so every TestCompleted raised from jabber-net callbacks is
            // marshalled onto the main form's thread; the handlers that use it assume a main form
            // already exists.
            invokeControl = UIUtils.FindMainForm();
        }

        private void jabberClient_OnLoginRequired(object sender)
        {
            //je to LOGIN REQUIRED???OK RELY NA Standard LOGIN FORM....TUTO IDU REGISTROVAT!!!!
            if (currentTask == PerformingTask.Registration)
            {
                // Only the registration task asks the server for its form; a plain connection test
                // ignores the login request.
                customRegister();
            }
        }

        private void customRegister()
        {
            RegisterIQ getRegisterRequest = new RegisterIQ(jabberClient.Document);
            Register r = getRegisterRequest.Instruction;
            getRegisterRequest.Type = jabber.protocol.client.IQType.get;
            getRegisterRequest.To = server;
            r.Username = jabberClient.User;

            // The JID passed as state comes back as the data argument of
            // jabberClient_OnGetRegister, which reads its User and Server to address the set
            // request.
            jabberClient.Tracker.BeginIQ(getRegisterRequest, new IqCB(jabberClient_OnGetRegister), new jabber.JID(jabberClient.User, jabberClient.Server, null));
        }

        /// <summary>
        /// handler ktory handluje formular...je jedno ci Standard alebo X-Forma
        /// </summary>
        private bool jabberClient_OnRegisterInfo(object sender, Register register)
        {
            // Returning true with no x-data form lets jabber-net go on with the standard username
            // and password fields.
            if (register.Form == null) //nema X-form..takze predpokladame ze sa da pouzit standard LOGINFORM...
                return true;

            DialogResult dr = DialogResult.Cancel;
            MailClient.UI.Forms.XDataForm form = new MailClient.UI.Forms.XDataForm(register.Form);
            // The dialog is shown on the main form's thread, and dr is read only after SafeInvoke
            // returns, so this relies on SafeInvoke running the delegate before it returns.
            MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate { dr = form.ShowDialog(); }));

            // Any result other than OK, including closing the window, cancels registration.
            if (dr != DialogResult.OK)
                return false; //usser nechce byt registrovany alebo neci spravil Cancel

            form.FillInResponse(register.Form);
            return true;
        }

        /// <summary>
        /// Vola server z TestCompleted Handlera!!!!pre posielanie formulara na server...
        /// GUI musi existovat>>>musi fungovat na form MAIN!!!!!
        /// </summary>
        public void SendRegistrationForm()
        {
            // Needs registerIQ set by jabberClient_OnGetRegister and the three-argument
            // constructor for controlJabberXForm; otherwise this throws a NullReferenceException.
            Register iq = (registerIQ.Query as Register);

            if (controlJabberXForm.IsStandardLoginScreen)
            {
                iq.Username = controlJabberXForm.Username;
                iq.Password = controlJabberXForm.Password;
            }
            else
            {
                controlJabberXForm.FillInResponse(iq.Form);
            }

            //ulozim zadane meno a heslo...
            Data formData = (iq["x", "jabber:x:data"] as Data);
            if (formData != null)
            {
                Field formField = formData.GetField("username");
                if (formField != null) registeredUsername = formField.Val;
                formField = formData.GetField("password");
                if (formField != null) registeredPassword = formField.Val;
            }
            else
            {
                registeredUsername = iq.Username;
                registeredPassword = iq.Password;
            }

            // The received form must go back as type submit, otherwise the server does not treat
            // it as an answer.
            if (formData != null)
                formData.Type = jabber.protocol.x.XDataType.submit; //zmenit na submit paket!!

            jabberClient.Tracker.BeginIQ(registerIQ, new IqCB(OnSetRegister), new jabber.JID(jabberClient.User, jabberClient.Server, null)); //poslem form!!
        }

        private void OnSetRegister(object sender, jabber.protocol.client.IQ iq, object data)
        {
            TestResult result;
            if (iq.Type == jabber.protocol.client.IQType.error)
            {
                // 409 and 406 are the XMPP conflict and not-acceptable codes, reported as user
                // exists and missing information; any other error is a general failure.
                if (iq.Error.Code == 409) result = TestResult.RegistrationFailed_UserExists;
                else if (iq.Error.Code == 406) result = TestResult.RegistrationFailed_MissingInformation;
                else result = TestResult.RegistrationFailed;
                
            }
            else
            {
                result = TestResult.RegistrationSuccesful;
                // Only a successful registration closes the connection here; after an error it
                // stays open, so the form can be sent again.
                jabberClient.Close(); //ukoncim spojenie zasa....
            }

            if (TestCompleted != null)
                MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate { TestCompleted(this, new TestResultEventArgs(result, currentTask)); }));
        }

        //toto potrebujem ked chcem ziskat register INFO od serveru!!!! toto je IQ od servera...
        private void jabberClient_OnGetRegister(object sender, jabber.protocol.client.IQ iq, object data)
        {
            //cb: PAKET PRISIEL...TUTO SA TESTUJE!
            if (iq == null)
            {
                if (TestCompleted != null)
                    MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate { TestCompleted(this, new TestResultEventArgs(TestResult.RegistrationFailed, currentTask)); }));
                return;
            }

            //zle spojenie(treba povolit in-band registration!!! a zle udaje...)
            if (iq.Type == jabber.protocol.client.IQType.error)
            {
                if (TestCompleted != null)
                    MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate { TestCompleted(this, new TestResultEventArgs(TestResult.RegistrationFailed, currentTask)); }));
                return;
            }

            //dostal som register...ak je];naplnim a poslem na server...
            if (iq.Type == jabber.protocol.client.IQType.result)
            {
                JID j = (JID)data;

                // The received result is reused as the set request: its type and addressing are
                // changed and it gets a fresh ID, so it is not matched to the earlier tracker
                // entry.
                iq.Type = jabber.protocol.client.IQType.set;
                iq.From = null;
                iq.To = j.Server;
                iq.ID = jabber.protocol.Element.NextID();

                Register registerIq = iq.Query as Register;
                if (registerIq == null)
                    throw new jabber.protocol.client.BadProtocolException(iq, "Expected a register response");

                //je x-input na registaciu???
                Data inputData = (registerIq["x", "jabber:x:data"] as Data);
                if (inputData != null)
                {
                    Field field = inputData.GetField("username");
                    if (field != null) field.Val = j.User;
                    field = inputData.GetField("password");
                    if (field != null) field.Val = jabberClient.Password;
                }
                else //normal register iq..nemal x-input..nastavime standardne meno...
                {
                    registerIq.Username = j.User;
                    registerIq.Password = jabberClient.Password;
                }

                // Stored for SendRegistrationForm, which sends this same IQ after the user edits
                // the form.
                registerIQ = iq;

                //standardny form???
                if (registerIq.Form == null)
                {
                    // An empty instruction string falls back to the stored standard text; a null
                    // one is passed on unchanged.
                    invokeCreateStandardLoginControls(registerIq.Instructions == string.Empty ? MailClient.Resources.Protocols.Jabber_base.StandardLoginFormInstructions : registerIq.Instructions);
                }
                else
                {
                    invokeLoadJabberRegistrationForm(registerIq.Form);
                }

                //zavolam jabber form....
                if (TestCompleted != null)
                    MailClient.UI.Marshaling.SafeInvoke(UIUtils.FindMainForm(), new MethodInvoker(delegate { TestCompleted(this, new TestResultEventArgs(TestResult.RegistrationFormCompleted, currentTask)); }));

            }
        }

        private delegate void DelegateLoadJabberRegistrationForm(Data x);
        private delegate void DelegateCreateStandardLoginControls(string instructions);

        private void invokeLoadJabberRegistrationForm(Data x)
        {
            MailClient.UI.Marshaling.SafeInvoke(controlJabberXForm, new MethodInvoker(delegate { controlJabberXForm.LoadForm(x); }));
        }
        private void invokeCreateStandardLoginControls(string instructions)
        {
            MailClient.UI.Marshaling.SafeInvoke(controlJabberXForm, new MethodInvoker(delegate { controlJabberXForm.CreateStandardLoginControls(instructions); }));
        }

        //handler vysledku registracie...ak bola uspesna>>oznamim uspech...ak nie>>oznamim ze sa da pripojit
        private void jabberClient_OnRegistered(object sender, jabber.protocol.client.IQ iq)
        {
            if (iq.Type == jabber.protocol.client.IQType.result)
            {
                if (TestCompleted != null)
                    MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate { TestCompleted(this, new TestResultEventArgs(TestResult.RegistrationSuccesful, currentTask)); jabberClient.Close(); }));


            }
            else if(TestCompleted != null)
                MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate { TestCompleted(this, new TestResultEventArgs(TestResult.CanConnect, currentTask)); jabberClient.Close(); }));
            
            jabberClient.Close(); //chcem sa zatial odpojit..nepotrebujem pripojenie...
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public JabberRegistrator(string server, bool useSSL, ControlJabberXForm controljabberxform)
        {
            initialize(server, useSSL);
            this.controlJabberXForm = controljabberxform;
        }
        /// <summary>
        /// Constructor for a server whose domain is served at another host or port.
        /// </summary>
        public JabberRegistrator(string server, bool useSSL, ControlJabberXForm controljabberxform, string host, int port)
            : this(server, useSSL, controljabberxform)
        {
            jabberClient.NetworkHost = host;
            jabberClient.Port = port;
        }
        public JabberRegistrator(string server, bool useSSL)
        {
            initialize(server, useSSL);
        }

        /// <summary>
        /// Eventy otestovania prihlasenia na server!!!.....
        /// </summary>
        public void TryToConnect()
        {
            currentTask = PerformingTask.Connecting;
            jabberClient.Connect();
        }

        /// <summary>
        /// test zatial registrovanie servera...testuje vsetky funkcie a prihlasi IQGet na server( subscribe na register server....)
        /// od neho ocakava iq s register query a poli...
        /// </summary>
        public void TryToRegister()
        {
            currentTask = PerformingTask.Registration;
            jabberClient.Connect();
        }


        private void jabberClient_OnAuthError(object sender, System.Xml.XmlElement rp)
        {
            //len pre Connecting tu testujem riadne tu ma nezaujima nic ineho..
            if (currentTask == PerformingTask.Connecting)
            {
                // For a connection test, an auth error still shows the server answered, and
                // CanConnect has already been sent from OnConnect.
                jabberClient.Close();
                return;//tu nemusim dalej testovat>>>server jabber podporuje in-band authentication...zatial nepotrebujem testovat...teraz nepreverujem ci je to presne to co chcem!!
            }

            //ak je to na Registration!! tak by som mal skacat do OnGetRegister hned ako sa pripojim..no hlavne pre to lebo mam nastaveny Default username!!! Lebo nemozem
            //pouzit CustomRegister!!!
            if (currentTask == PerformingTask.Registration)
            {
                //TAKTO TO funguje!!!! registracia uz je len na OnLoginRequried a i tu zapnem dialogy a volam invoke register na REGISTER OKNE!!!!!!
                //tento userName je DEFAULT>>>nemozem sem retardovat registraciu lebo CALLBACK OnRegister je zatial null! a dostava sa sem aj keby che funguje OnRegistration!!!!
                jabberClient.Register(new JID(jabberClient.User, jabberClient.Server, null));
            }
        }

        #region Zatial nepotrebne eventy... - nemaju sa co robit a eventy NIC nespracovavaju...(len by my mali...asi)
        private bool jabberClient_OnInvalidCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Only certificates with no policy errors at all are accepted; self-signed or
            // mismatched server certificates make the connection fail.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        private void jabberClient_OnAuthenticate(object sender)
        {
        }

        private void jabberClient_OnConnect(object sender, jabber.connection.StanzaStream stream)
        {
            //iba testujem CONNECT>>>OnAuthentication je posledna cast ktora ma upozorni na to ze ma zajima len o proces CONNECTU!!!

            //testovanie moze prebiehat konektor RETURN CallBack!!
            if (currentTask == PerformingTask.Connecting)
            {
                // For a connection test, a finished TCP/stream connect counts as success before
                // any authentication happens.
                if (TestCompleted != null)
                    MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate { TestCompleted(this, new TestResultEventArgs(TestResult.CanConnect, currentTask)); }));
            }
        }

        private void jabberClient_OnDisconnect(object sender)
        {
        }
        #endregion

        private void jabberClient_OnError(object sender, Exception ex)
        {
            //toto sa vola ak sa pripojenie nepodari!!!! ked je chyba DNSA>> UnknonwHost...NEMUSI sa vykonat ani CONNECT EVENT
            //CONNECTION NIKDY NEMUSI NASTAT NAPR>>> DNS UDAJ JE NA NEEXISTUJUCU ADRESU!!! toto hanldovanie toho patri tu a nie na konce testu!!!
            if (TestCompleted != null)
            {
                MailClient.UI.Marshaling.SafeInvoke(invokeControl, new MethodInvoker(delegate
                {
                    // A socket connection exception, for example an unknown host, is reported as a
                    // bad host; every other error is reported as RegistrationFailed, even during a
                    // connection test.
                    if (ex is bedrock.net.AsyncSocketConnectionException)
                    {
                        TestCompleted(this, new TestResultEventArgs(TestResult.CantConnectBadHost, currentTask)); //toto nieje usecny efekt...ale moze to pomoct
                    }
                    else
                    {
                        TestCompleted(this, new TestResultEventArgs(TestResult.RegistrationFailed, currentTask));
                    }
                }));
                
            }

            // Closed on every error, whether or not anyone is listening.
            jabberClient.Close(); //zatvoril som spojenie ked prisiel error>>>
        }
        #endregion
    }
}
