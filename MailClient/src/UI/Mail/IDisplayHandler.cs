using MailClient.Mail;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// Turns a MIME part of one content type into what the message view shows.
    /// </summary>
    public interface IDisplayHandler
    {
        IDisplayInformation GetDisplayInformation(IMimePart part);
    }
}
