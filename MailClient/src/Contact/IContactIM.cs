/*
 * IM handle of a contact: network type, identifiers, display name, presence status, avatar and its
 * hash, and the IM account it is bound to.
 */
using System.Drawing;

namespace MailClient.Contact
{
    using MailClient.Accounts;
    using MailClient.IM;

    public interface IContactIM
    {
        string DisplayName { get; set; }
        IMType IMType { get; set; }
        string Uin { get; set; }
        string Uri { get; set; }
        string SpecificUin { get; set; }
        IIMAccount BoundAccount { get; set; }
        OnlineStatus Status { get; set; }
        string Purpose { get; set; }
        string Description { get; set; }
        Image Avatar { get; set; }
        /// <summary>
        /// Avatar and AvatarHash are separate setters, and this contract does not keep them in
        /// step.
        /// </summary>
        string AvatarHash { get; set; }

    }
}
