namespace MailClient.Resources.Storage.Application {
    /// <summary>
    ///   Třída prostředků za silným typem pro vyhledávání nalokalizovaných řetězců apod.
    /// </summary>
    // Tato třída byla automaticky generována třídou StronglyTypedResourceBuilder
    // pomocí nástroje, jako je ResGen nebo Visual Studio.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a poté znovu spusťte ResGen
    // s parametrem /str nebo znovu sestavte projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Mail {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Mail() {
        }
        
        /// <summary>
        ///   Vrací implementaci Resource Manager, kterou používá tato třída.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MailClient.Resources.Storage.Application.Mail", typeof(Mail).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   U všech prostředků napevno typovaných pomocí této třídy přepíše vlastnost CurrentUICulture aktuálního
        ///   vlákna.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá CannotDeleteSpecialFolders.
        /// </summary>
        internal static string CannotDeleteSpecialFolders {
            get {
                return ResourceManager.GetString("CannotDeleteSpecialFolders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá CannotMoveSpecialFolder.
        /// </summary>
        internal static string CannotMoveSpecialFolder {
            get {
                return ResourceManager.GetString("CannotMoveSpecialFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá CannotMoveSpecialFolders.
        /// </summary>
        internal static string CannotMoveSpecialFolders {
            get {
                return ResourceManager.GetString("CannotMoveSpecialFolders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá CannotRenameSpecialFolders.
        /// </summary>
        internal static string CannotRenameSpecialFolders {
            get {
                return ResourceManager.GetString("CannotRenameSpecialFolders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá DraftsName.
        /// </summary>
        internal static string DraftsName {
            get {
                return ResourceManager.GetString("DraftsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá InboxName.
        /// </summary>
        internal static string InboxName {
            get {
                return ResourceManager.GetString("InboxName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá InvalidOperation.
        /// </summary>
        internal static string InvalidOperation {
            get {
                return ResourceManager.GetString("InvalidOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá OutboxName.
        /// </summary>
        internal static string OutboxName {
            get {
                return ResourceManager.GetString("OutboxName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá SentName.
        /// </summary>
        internal static string SentName {
            get {
                return ResourceManager.GetString("SentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá SpamName.
        /// </summary>
        internal static string SpamName {
            get {
                return ResourceManager.GetString("SpamName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec, který odpovídá TrashName.
        /// </summary>
        internal static string TrashName {
            get {
                return ResourceManager.GetString("TrashName", resourceCulture);
            }
        }
    }
}
