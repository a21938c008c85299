using System.IO;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// What a display handler made of a part: the content to show and its type. Among the parts
    /// of a multipart/alternative the one with the highest score is shown; a score of 0 means
    /// nothing can be shown.
    /// </summary>
    public interface IDisplayInformation
    {
        double AlternativeScore { get; }

        string ContentType { get; }

        Stream ContentStream { get; }
    }
}
