namespace MailClient.UI
{
	/// <summary>
	/// Whether the user may be disturbed by notifications now.
	/// </summary>
	public static class UserNotificationState
	{
		/// <summary>
		/// Whether no full-screen program or presentation is running. A WinForms program under
		/// X11 is not told about either, so the user may always be notified.
		/// </summary>
		public static bool ShouldNotifyUser()
		{
			return true;
		}
	}
}
