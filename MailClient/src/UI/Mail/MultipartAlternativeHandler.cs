/*
 * Among a MIME part's subparts, picks the one whose registered handler reports the highest
 * AlternativeScore, falling back to dummy display information.
 */
using MailClient.Mail;

namespace MailClient.UI.Mail
{
    public class MultipartAlternativeHandler : IDisplayHandler
    {
        public IDisplayInformation GetDisplayInformation(IMimePart part)
        {
            double maxScore = 0;

            IDisplayInformation maxScoreInformation = null;
            foreach (IMimePart subpart in part.Subparts)
            {
                IDisplayHandler handler = DisplayHandlerRegistry.Instance.Get(subpart.ContentType.MediaType);
                if (handler != null)
                {
                    IDisplayInformation subpartInformation = handler.GetDisplayInformation(subpart);
                    // Strictly greater, so ties keep the earlier subpart and scores of zero or
                    // below are never picked: scores 0.5, 0.8, 0.8 select the second subpart.
                    // Subparts without a handler are skipped.
                    if (subpartInformation.AlternativeScore > maxScore)
                    {
                        maxScore = subpartInformation.AlternativeScore;
                        maxScoreInformation = subpartInformation;
                    }
                }
            }

            if (maxScoreInformation != null)
                return maxScoreInformation;

            return new DummyDisplayInformation();
        }
    }
}
