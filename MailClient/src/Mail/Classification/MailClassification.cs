using System;

namespace MailClient.Mail.Classification
{
	/// <summary>
	/// The classes that automatic mail classification sorts messages into. Classification is not
	/// part of this build (ApplicationFeatures.Classification is off), so there are none.
	/// </summary>
	public enum MailClassification
	{
	}

	public static class MailClassificationExtensions
	{
		public static string GetDisplayName(this MailClassification classification)
		{
			return classification.ToString();
		}
	}

	/// <summary>
	/// Whether automatic mail classification is switched on. It is not part of this build, so it
	/// stays off and never changes.
	/// </summary>
	public class MailClassificationFeature
	{
		public bool Enabled
		{
			get { return false; }
		}

		public event EventHandler EnabledChanged
		{
			add { }
			remove { }
		}
	}
}
