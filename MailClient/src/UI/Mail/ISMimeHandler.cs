using MailClient.Mail;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// Unwraps one S/MIME layer (a signature or an encryption) of a part, recording what it
    /// found in the SMimeInfo, and returns the part inside.
    /// </summary>
    public interface ISMimeHandler
    {
        IMimePart GetDisplayInformation(IMimePart part, SMimeInfo smimeInfo);
    }
}
