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
