/*
 * Chooses display information for a multipart MIME part from the handlers registered for its
 * subparts' media types.
 */
using MailClient.Mail;

namespace MailClient.UI.Mail
{
	public class MultipartHandler : IDisplayHandler
	{
		public MultipartHandler()
		{
		}

		public IDisplayInformation GetDisplayInformation(IMimePart part)
		{
			foreach (IMimePart current in part.Subparts)
			{
				IDisplayHandler displayHandler = DisplayHandlerRegistry.Instance.Get(current.ContentType.MediaType);
				if (displayHandler != null)
				{
					IDisplayInformation displayInformation = displayHandler.GetDisplayInformation(current);
					// The first subpart with a positive AlternativeScore wins, and subparts with
					// no handler are skipped; with no match a DummyDisplayInformation is returned.
					if (displayInformation.AlternativeScore > 0)
					{
						return displayInformation;
					}
				}
			}
			return new DummyDisplayInformation();
		}
	}
}
