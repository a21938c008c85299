/*
 * Holds an online status value together with a free-text message and an optional avatar hash, all
 * of them settable through plain properties.
 */
namespace MailClient.IM
{
    public class ExtendedOnlineStatus
    {
        OnlineStatus status;
        string text;
        string avatarHash;
        public OnlineStatus Status
        {
            get { return status; }
            set { status = value; }
        }
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public string AvatarHash
        {
            get { return avatarHash; }
            set { avatarHash = value; }
        }
        /// <summary>
        /// The two-argument form leaves AvatarHash null until the property is set.
        /// </summary>
        public ExtendedOnlineStatus(OnlineStatus status, string text)
        {
            this.status = status;
            this.text = text;
        }

        public ExtendedOnlineStatus(OnlineStatus status, string text, string avatarHash)
        {
            this.status = status;
            this.text = text;
            this.avatarHash = avatarHash;
        }
    }
}
