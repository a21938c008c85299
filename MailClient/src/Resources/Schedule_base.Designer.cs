namespace MailClient.Resources {
    /// <summary>
    ///   Třída prostředků se silnými typy pro vyhledávání lokalizovaných řetězců atd.
    /// </summary>
    // Tato třída byla automaticky generována třídou StronglyTypedResourceBuilder,
    // generátorem silně typových prostředků, tj. pomocí programu ResGen
    // nebo sady Visual Studio. 
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a pak znovu spust
    // program ResGen s příznakem /str nebo znovu sestavte svůj projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Schedule_base {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Schedule_base() {
        }
        
        /// <summary>
        ///   Vrací ukládanou instanci třídy ResourceManager používanou touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MailClient.Resources.Schedule_base", typeof(Schedule_base).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Přepíše nastavenou vlastnost CurrentCulture aktuálního vlákna pro
        ///   provádění všech vyhledávání prostředků s využitím třídy ResourceManager.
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
        ///   Vyhledá lokalizovaný řetězec podobný Component in RRULE must have FREQ specification..
        /// </summary>
        internal static string RecurringComponentMustHave {
            get {
                return ResourceManager.GetString("RecurringComponentMustHave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error when saving item: {0} {1}.
        /// </summary>
        internal static string ErrorWhenSavingItem {
            get {
                return ResourceManager.GetString("ErrorWhenSavingItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status needs action.
        /// </summary>
        internal static string StatusNeedsAction {
            get {
                return ResourceManager.GetString("StatusNeedsAction", resourceCulture);
            }
        }
    }
}
