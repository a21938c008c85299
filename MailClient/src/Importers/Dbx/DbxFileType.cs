/*
 * Internal Dbx file kinds, each given an explicit value rather than its declaration order.
 */
namespace MailClient.Importers.Dbx {
    internal enum DbxFileType {
        Message = 0x6F74FDC5,
        Folder = 0x6F74FDC6,
        POP3UIDL = 0x6F74FDC7,
    }
}
