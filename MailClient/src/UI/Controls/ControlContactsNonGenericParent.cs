using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// Closes the generic list over contact types, giving a concrete non-generic class the
    /// designer can use.
    /// </summary>
    public class ControlContactsNonGenericParent : controlItemList<ContactItem, ContactItemCollection>
    {
        public ControlContactsNonGenericParent()
        {
        }
    }
}
