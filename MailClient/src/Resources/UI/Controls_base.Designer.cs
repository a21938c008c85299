namespace MailClient.Resources.UI {
    /// <summary>
    ///   Třída prostředků se silnými typy pro vyhledávání lokalizovaných řetězců atd.
    /// </summary>
    // Tato třída byla vygenerována automaticky nástrojem StronglyTypedResourceBuilder
    // explicitně pro práci s zdroji textu pomocí nástroje ResGen nebo sady Visual Studio.
    // Chcete-li přidat nebo odebrat člena, upravte soubor ResX a znovu spusťte nástroj ResGen
    // s možností /str nebo znovu sestavte projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Controls_base {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Controls_base() {
        }
        
        /// <summary>
        ///   Vrací třídu ResourceManager uloženou v mezipaměti tohoto balíčku.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MailClient.Resources.UI.Controls_base", typeof(Controls_base).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Přepsá vlastnost CurrentUICulture aktuálního vlákna pro všechna
        ///   vyhledávání zdrojů pomocí této třídy zdroje textu.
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
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Account {
            get {
                return ResourceManager.GetString("Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AddAttachment {
            get {
                return ResourceManager.GetString("AddAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AddName {
            get {
                return ResourceManager.GetString("AddName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AllContacts {
            get {
                return ResourceManager.GetString("AllContacts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ApplyRule {
            get {
                return ResourceManager.GetString("ApplyRule", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AreYouSureYouWantToDelete {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AreYouSureYouWantToDelete2 {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDelete2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AreYouSureYouWantToDeleteContact {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AreYouSureYouWantToDeleteContacts {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteContacts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AreYouSureYouWantToDeleteJunk {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteJunk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AreYouSureYouWantToEmpty {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AreYouSureYouWantToOpenAllAttachemnts {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToOpenAllAttachemnts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Attachment {
            get {
                return ResourceManager.GetString("Attachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AttachmentOpeningFailed {
            get {
                return ResourceManager.GetString("AttachmentOpeningFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AttachmentSavingFailed {
            get {
                return ResourceManager.GetString("AttachmentSavingFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string AttemptsToViewPossibly {
            get {
                return ResourceManager.GetString("AttemptsToViewPossibly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Authorization {
            get {
                return ResourceManager.GetString("Authorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Bcc {
            get {
                return ResourceManager.GetString("Bcc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string BecomeInvisibleForTheUser {
            get {
                return ResourceManager.GetString("BecomeInvisibleForTheUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string BecomeVisibleForTheUser {
            get {
                return ResourceManager.GetString("BecomeVisibleForTheUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CannotAddFileBecauseFolderIsntAMailFolder {
            get {
                return ResourceManager.GetString("CannotAddFileBecauseFolderIsntAMailFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CannotCopyFolderToItself {
            get {
                return ResourceManager.GetString("CannotCopyFolderToItself", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CannotImportFiles {
            get {
                return ResourceManager.GetString("CannotImportFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CannotMoveFolderToItself {
            get {
                return ResourceManager.GetString("CannotMoveFolderToItself", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CannotShowAttachmentHistoryBecausePrimaryEmailAddressIsNotSet {
            get {
                return ResourceManager.GetString("CannotShowAttachmentHistoryBecausePrimaryEmailAddressIsNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CannotShowContactHistoryBecausePrimaryEmailAddressIsNotSet {
            get {
                return ResourceManager.GetString("CannotShowContactHistoryBecausePrimaryEmailAddressIsNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Cc {
            get {
                return ResourceManager.GetString("Cc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Cc2 {
            get {
                return ResourceManager.GetString("Cc2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CertificateFileFilter {
            get {
                return ResourceManager.GetString("CertificateFileFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CertificateImported {
            get {
                return ResourceManager.GetString("CertificateImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CertificateImportFailed {
            get {
                return ResourceManager.GetString("CertificateImportFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ChangeColor {
            get {
                return ResourceManager.GetString("ChangeColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ColumnsConfiguration {
            get {
                return ResourceManager.GetString("ColumnsConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string contacts {
            get {
                return ResourceManager.GetString("contacts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CouldNotListTheMessages {
            get {
                return ResourceManager.GetString("CouldNotListTheMessages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string CouldNotReadFile {
            get {
                return ResourceManager.GetString("CouldNotReadFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Days2 {
            get {
                return ResourceManager.GetString("Days2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DeleteAttachment {
            get {
                return ResourceManager.GetString("DeleteAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DeleteContact {
            get {
                return ResourceManager.GetString("DeleteContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DeleteContactS {
            get {
                return ResourceManager.GetString("DeleteContactS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DeleteFolder {
            get {
                return ResourceManager.GetString("DeleteFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DeleteJunkMessages {
            get {
                return ResourceManager.GetString("DeleteJunkMessages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DeletingTheFolderFailed {
            get {
                return ResourceManager.GetString("DeletingTheFolderFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DontAskMeAgain {
            get {
                return ResourceManager.GetString("DontAskMeAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DoYouWantToAddFileAsAttachment {
            get {
                return ResourceManager.GetString("DoYouWantToAddFileAsAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DoYouWantToAddFilesAsAttachments {
            get {
                return ResourceManager.GetString("DoYouWantToAddFilesAsAttachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DoYouWantToPairMailAddress {
            get {
                return ResourceManager.GetString("DoYouWantToPairMailAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string DoYouWantToPairMessagingContact {
            get {
                return ResourceManager.GetString("DoYouWantToPairMessagingContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string emails {
            get {
                return ResourceManager.GetString("emails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string EmptyDeletedFolder {
            get {
                return ResourceManager.GetString("EmptyDeletedFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string EmptyFolder {
            get {
                return ResourceManager.GetString("EmptyFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string EnterCertificatePassword {
            get {
                return ResourceManager.GetString("EnterCertificatePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ErrorOccuredWhenAddingContactToRoster {
            get {
                return ResourceManager.GetString("ErrorOccuredWhenAddingContactToRoster", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ErrorOccuredWhenDeletingContact {
            get {
                return ResourceManager.GetString("ErrorOccuredWhenDeletingContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ErrorOccuredWhenTryingToOpenSkypeChat {
            get {
                return ResourceManager.GetString("ErrorOccuredWhenTryingToOpenSkypeChat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ErrorOccurredWhenOpeningAttachment {
            get {
                return ResourceManager.GetString("ErrorOccurredWhenOpeningAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ErrorOccurredWhenSavingAttachment {
            get {
                return ResourceManager.GetString("ErrorOccurredWhenSavingAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ErrorOccurredWhenSavingAttachments {
            get {
                return ResourceManager.GetString("ErrorOccurredWhenSavingAttachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string events {
            get {
                return ResourceManager.GetString("events", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Female {
            get {
                return ResourceManager.GetString("Female", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string FileBin {
            get {
                return ResourceManager.GetString("FileBin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Flag {
            get {
                return ResourceManager.GetString("Flag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string FollowingProblemOccurredWhenProcessing {
            get {
                return ResourceManager.GetString("FollowingProblemOccurredWhenProcessing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string From2 {
            get {
                return ResourceManager.GetString("From2", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string GrantAuthorization {
            get {
                return ResourceManager.GetString("GrantAuthorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Hour {
            get {
                return ResourceManager.GetString("Hour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Hours2 {
            get {
                return ResourceManager.GetString("Hours2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Hours3 {
            get {
                return ResourceManager.GetString("Hours3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Hours4 {
            get {
                return ResourceManager.GetString("Hours4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string HtmlBodyBUnableToDisplay {
            get {
                return ResourceManager.GetString("HtmlBodyBUnableToDisplay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IgnoreEverything {
            get {
                return ResourceManager.GetString("IgnoreEverything", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IgnoreMessages {
            get {
                return ResourceManager.GetString("IgnoreMessages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IgnoreNothing {
            get {
                return ResourceManager.GetString("IgnoreNothing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IgnoreUsersStatusChanges {
            get {
                return ResourceManager.GetString("IgnoreUsersStatusChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IMAccounts {
            get {
                return ResourceManager.GetString("IMAccounts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IMContactCantBeMoved {
            get {
                return ResourceManager.GetString("IMContactCantBeMoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IMContactRename {
            get {
                return ResourceManager.GetString("IMContactRename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ImipError {
            get {
                return ResourceManager.GetString("ImipError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string InvalidArgumentColumn0IsNotValid {
            get {
                return ResourceManager.GetString("InvalidArgumentColumn0IsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string InvalidArgumentIndex0IsNotValid {
            get {
                return ResourceManager.GetString("InvalidArgumentIndex0IsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string InvalidFileName {
            get {
                return ResourceManager.GetString("InvalidFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string IsTyping {
            get {
                return ResourceManager.GetString("IsTyping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string KBcompleted01 {
            get {
                return ResourceManager.GetString("KBcompleted01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string MakeASkypeCall {
            get {
                return ResourceManager.GetString("MakeASkypeCall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Male {
            get {
                return ResourceManager.GetString("Male", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string MarkAllMessagesAsRead {
            get {
                return ResourceManager.GetString("MarkAllMessagesAsRead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string MarkForDownload {
            get {
                return ResourceManager.GetString("MarkForDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string MessageNotDownloaded {
            get {
                return ResourceManager.GetString("MessageNotDownloaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string MessageNotDownloadedAndMarked {
            get {
                return ResourceManager.GetString("MessageNotDownloadedAndMarked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Minutes2 {
            get {
                return ResourceManager.GetString("Minutes2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Minutes3 {
            get {
                return ResourceManager.GetString("Minutes3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Minutes4 {
            get {
                return ResourceManager.GetString("Minutes4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Minutes5 {
            get {
                return ResourceManager.GetString("Minutes5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string MultiLineSortColumnHeader {
            get {
                return ResourceManager.GetString("MultiLineSortColumnHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string MultilineSortedBy {
            get {
                return ResourceManager.GetString("MultilineSortedBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Name0NType1 {
            get {
                return ResourceManager.GetString("Name0NType1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NewCalendar {
            get {
                return ResourceManager.GetString("NewCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NewContact {
            get {
                return ResourceManager.GetString("NewContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NewContactFolder {
            get {
                return ResourceManager.GetString("NewContactFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NewEvent {
            get {
                return ResourceManager.GetString("NewEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NewFolder {
            get {
                return ResourceManager.GetString("NewFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NewMail {
            get {
                return ResourceManager.GetString("NewMail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NewTask {
            get {
                return ResourceManager.GetString("NewTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NoCategory {
            get {
                return ResourceManager.GetString("NoCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NonexistentFolder {
            get {
                return ResourceManager.GetString("NonexistentFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string NoReminder {
            get {
                return ResourceManager.GetString("NoReminder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string OpenAllAttachments {
            get {
                return ResourceManager.GetString("OpenAllAttachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string OpeningMailAttachment {
            get {
                return ResourceManager.GetString("OpeningMailAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string PairContacts {
            get {
                return ResourceManager.GetString("PairContacts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string PairEmailWithContact {
            get {
                return ResourceManager.GetString("PairEmailWithContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string PairWithContact {
            get {
                return ResourceManager.GetString("PairWithContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string PleaseEnterNewName {
            get {
                return ResourceManager.GetString("PleaseEnterNewName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Preparing {
            get {
                return ResourceManager.GetString("Preparing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Priority {
            get {
                return ResourceManager.GetString("Priority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Privacy {
            get {
                return ResourceManager.GetString("Privacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ReadReceiptRequested {
            get {
                return ResourceManager.GetString("ReadReceiptRequested", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Received {
            get {
                return ResourceManager.GetString("Received", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string RemoveAuthorization {
            get {
                return ResourceManager.GetString("RemoveAuthorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string RequestAuthorization {
            get {
                return ResourceManager.GetString("RequestAuthorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SaveAllAttachments {
            get {
                return ResourceManager.GetString("SaveAllAttachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SelectDate {
            get {
                return ResourceManager.GetString("SelectDate", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SendChatMessage {
            get {
                return ResourceManager.GetString("SendChatMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SendFile {
            get {
                return ResourceManager.GetString("SendFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SendMailTo {
            get {
                return ResourceManager.GetString("SendMailTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SendSkypeChatMessage {
            get {
                return ResourceManager.GetString("SendSkypeChatMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ServiceDiscovery {
            get {
                return ResourceManager.GetString("ServiceDiscovery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ShownTextMustContainExactly {
            get {
                return ResourceManager.GetString("ShownTextMustContainExactly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ShowOnlineStatusMessage {
            get {
                return ResourceManager.GetString("ShowOnlineStatusMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ShowUserProfile {
            get {
                return ResourceManager.GetString("ShowUserProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Size2 {
            get {
                return ResourceManager.GetString("Size2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SortOrderAscending {
            get {
                return ResourceManager.GetString("SortOrderAscending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SortOrderDescending {
            get {
                return ResourceManager.GetString("SortOrderDescending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string SpeedAndTime {
            get {
                return ResourceManager.GetString("SpeedAndTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string StopIgnoringMessages {
            get {
                return ResourceManager.GetString("StopIgnoringMessages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string StopIgnoringUsersStatusChanges {
            get {
                return ResourceManager.GetString("StopIgnoringUsersStatusChanges", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Subject2 {
            get {
                return ResourceManager.GetString("Subject2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string tasks {
            get {
                return ResourceManager.GetString("tasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string TheFolderYouAreAboutToDelete {
            get {
                return ResourceManager.GetString("TheFolderYouAreAboutToDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string TheMessageSenderHasRequested {
            get {
                return ResourceManager.GetString("TheMessageSenderHasRequested", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ThereIsNoSkypeUser {
            get {
                return ResourceManager.GetString("ThereIsNoSkypeUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ThisAttachmentIsPresent {
            get {
                return ResourceManager.GetString("ThisAttachmentIsPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string To2 {
            get {
                return ResourceManager.GetString("To2", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string To3 {
            get {
                return ResourceManager.GetString("To3", resourceCulture);
            }
        }

        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Total0 {
            get {
                return ResourceManager.GetString("Total0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string TransferCanceled {
            get {
                return ResourceManager.GetString("TransferCanceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string TransferCompleted {
            get {
                return ResourceManager.GetString("TransferCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string TwoIMContactsCantBePaired {
            get {
                return ResourceManager.GetString("TwoIMContactsCantBePaired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string UnableToMoveIMContact {
            get {
                return ResourceManager.GetString("UnableToMoveIMContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string UnnamedAttachment {
            get {
                return ResourceManager.GetString("UnnamedAttachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Unread0 {
            get {
                return ResourceManager.GetString("Unread0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string Unspecified {
            get {
                return ResourceManager.GetString("Unspecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string ViewBlockedContent {
            get {
                return ResourceManager.GetString("ViewBlockedContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string WouldYouLikeToOpenThe {
            get {
                return ResourceManager.GetString("WouldYouLikeToOpenThe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Vyhledá přetypovaný řetězec prostředku, který hledáte.
        /// </summary>
        internal static string YouAreNotConnectedToJabberAccount {
            get {
                return ResourceManager.GetString("YouAreNotConnectedToJabberAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flagged.
        /// </summary>
        internal static string Flagged {
            get {
                return ResourceManager.GetString("Flagged", resourceCulture);
            }
        }
    }
}
