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

		private static readonly MailClient.Mail.Classification.MailClassificationFeature mailClassificationFeature = new MailClient.Mail.Classification.MailClassificationFeature();

		/// <summary>
		/// Automatic mail classification, which rules can test (switched off in this build).
		/// </summary>
		public static MailClient.Mail.Classification.MailClassificationFeature MailClassificationFeature
		{
			get { return mailClassificationFeature; }
		}

		private static readonly MailClient.UI.LongOperationService longOperationService = new MailClient.UI.LongOperationService();

		/// <summary>
		/// Runs the saving of a rule to a server off the window's thread.
		/// </summary>
		public static MailClient.UI.LongOperationService LongOperationService
		{
			get { return longOperationService; }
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
