using MailClient.Filters;

namespace MailClient
{
	public static partial class Program
	{
		/// <summary>
		/// The filters that incoming and outgoing messages go through.
		/// </summary>
		public static MailFilterManager MailFilterManager
		{
			get { return MailFilterManager.Instance; }
		}

		static partial void InitializeFilters()
		{
			MailFilterManager.Initialize();
		}

		static partial void UninitializeFilters()
		{
			MailFilterManager.Uninitialize();
		}
	}
}
