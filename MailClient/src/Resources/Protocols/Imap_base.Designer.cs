namespace MailClient.Resources.Protocols {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Imap_base {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Imap_base() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MailClient.Resources.Protocols.Imap_base", typeof(Imap_base).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Alert {
            get {
                return ResourceManager.GetString("Alert", resourceCulture);
            }
        }
        
        internal static string AuthenticationAborted {
            get {
                return ResourceManager.GetString("AuthenticationAborted", resourceCulture);
            }
        }
        
        internal static string AuthenticationAborted2 {
            get {
                return ResourceManager.GetString("AuthenticationAborted2", resourceCulture);
            }
        }
        
        internal static string CannotChangeFolder {
            get {
                return ResourceManager.GetString("CannotChangeFolder", resourceCulture);
            }
        }
        
        internal static string CanTSelectMailboxAfter {
            get {
                return ResourceManager.GetString("CanTSelectMailboxAfter", resourceCulture);
            }
        }
        
        internal static string CanTStartSecuredCommunication {
            get {
                return ResourceManager.GetString("CanTStartSecuredCommunication", resourceCulture);
            }
        }
        
        internal static string CanTStartSecuredCommunication2 {
            get {
                return ResourceManager.GetString("CanTStartSecuredCommunication2", resourceCulture);
            }
        }
        
        internal static string ConnectionCouldNotBeCreated {
            get {
                return ResourceManager.GetString("ConnectionCouldNotBeCreated", resourceCulture);
            }
        }
        
        internal static string FailedWhenRunningCommand {
            get {
                return ResourceManager.GetString("FailedWhenRunningCommand", resourceCulture);
            }
        }
        
        internal static string FailedWhenRunningCommand2 {
            get {
                return ResourceManager.GetString("FailedWhenRunningCommand2", resourceCulture);
            }
        }

        internal static string IMAPAccount {
            get {
                return ResourceManager.GetString("IMAPAccount", resourceCulture);
            }
        }
    }
}
