/*
 * Carries a notification's title and text; AdditionalText is not set by the constructor and stays
 * null until assigned.
 */
namespace MailClient.UI.Notifications
{
	public class TextNotification
	{
		public TextNotification(string title, string text)
		{
			Title = title;
			Text = text;
		}

		public string Title { get; set; }
		public string Text { get; set; }
		public string AdditionalText { get; set; }
	}
}
