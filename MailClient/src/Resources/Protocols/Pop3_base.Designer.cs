namespace MailClient.Resources.Protocols
{
    /// <summary>
    ///   Provides strongly typed access to this member.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), System.Diagnostics.DebuggerNonUserCodeAttribute(), System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Pop3_base
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Pop3_base()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MailClient.Resources.Protocols.Pop3_base", typeof(Pop3_base).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Authentication has been aborted..
        /// </summary>
        internal static string AuthenticationAborted
        {
            get
            {
                return ResourceManager.GetString("AuthenticationAborted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Can&apos;t delete message {0} at {1:d}..
        /// </summary>
        internal static string CanTDeletePOP3Message3
        {
            get
            {
                return ResourceManager.GetString("CanTDeletePOP3Message3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Can&apos;t open TLS/SSL session..
        /// </summary>
        internal static string CanTOpenTLSSSLSession
        {
            get
            {
                return ResourceManager.GetString("CanTOpenTLSSSLSession", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Can&apos;t retrieve POP3 message {0} sent at {1:d}..
        /// </summary>
        internal static string CanTRetreivePOP3Message3
        {
            get
            {
                return ResourceManager.GetString("CanTRetreivePOP3Message3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected.
        /// </summary>
        internal static string ConnectedCaption
        {
            get
            {
                return ResourceManager.GetString("ConnectedCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connected..
        /// </summary>
        internal static string ConnectedDetail
        {
            get
            {
                return ResourceManager.GetString("ConnectedDetail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Conecting to server failed with reason &quot;{0}&quot;..
        /// </summary>
        internal static string ConnectFailedWithReason3
        {
            get
            {
                return ResourceManager.GetString("ConnectFailedWithReason3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connecting....
        /// </summary>
        internal static string ConnectingCaption
        {
            get
            {
                return ResourceManager.GetString("ConnectingCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connecting to server &quot;{0}:{1}&quot;..
        /// </summary>
        internal static string ConnectingDetail
        {
            get
            {
                return ResourceManager.GetString("ConnectingDetail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disconnected.
        /// </summary>
        internal static string DisconnectedCaption
        {
            get
            {
                return ResourceManager.GetString("DisconnectedCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disconnected from server &quot;{0}&quot;. {1} messages moved, {2} copied, {3} deleted from server..
        /// </summary>
        internal static string DisconnectedDetail
        {
            get
            {
                return ResourceManager.GetString("DisconnectedDetail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Downloading messages....
        /// </summary>
        internal static string DownloadingMessagesCaption
        {
            get
            {
                return ResourceManager.GetString("DownloadingMessagesCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reading from POP3 account &quot;{0}&quot; (new: {1}, forwarded: {2}, moved: {3}:  {4}% of {5}, {6}).
        /// </summary>
        internal static string DownloadingMessagesDetail
        {
            get
            {
                return ResourceManager.GetString("DownloadingMessagesDetail", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Input/ouput error &quot;{0}&quot; occured..
        /// </summary>
        internal static string InputOutputException
        {
            get
            {
                return ResourceManager.GetString("InputOutputException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid first greeting reply from server..
        /// </summary>
        internal static string InvalidFirstReply
        {
            get
            {
                return ResourceManager.GetString("InvalidFirstReply", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid server prorocol..
        /// </summary>
        internal static string InvalidServerProtocol
        {
            get
            {
                return ResourceManager.GetString("InvalidServerProtocol", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail receive has been aborted..
        /// </summary>
        internal static string MailReceiveAborted
        {
            get
            {
                return ResourceManager.GetString("MailReceiveAborted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail receive has been aborted. New: {0}, forwarded: {1}, moved: {2}..
        /// </summary>
        internal static string MailReceiveAborted2
        {
            get
            {
                return ResourceManager.GetString("MailReceiveAborted2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Can&apos;t list messages from POP3 server with reason &quot;{0}&quot;..
        /// </summary>
        internal static string MessageListingFailedWith3
        {
            get
            {
                return ResourceManager.GetString("MessageListingFailedWith3", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to POP3 receive..
        /// </summary>
        internal static string POP3Receive
        {
            get
            {
                return ResourceManager.GetString("POP3Receive", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Protocol error occured..
        /// </summary>
        internal static string ProtocolErrorOccured
        {
            get
            {
                return ResourceManager.GetString("ProtocolErrorOccured", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Socket error &quot;{0}&quot; occured..
        /// </summary>
        internal static string SocketException
        {
            get
            {
                return ResourceManager.GetString("SocketException", resourceCulture);
            }
        }
    }
}
