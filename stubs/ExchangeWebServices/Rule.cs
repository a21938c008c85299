// Stand-in for the inbox rule types of the Exchange Web Services client library, which is not
// served here. It holds the members the rule wizard sets when it turns a rule into an Exchange
// rule; no Exchange account exists here, so nothing sends such a rule to a server.
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
	public class Rule
	{
		public Rule()
		{
			this.Conditions = new RulePredicates();
			this.Actions = new RuleActions();
			this.Exceptions = new RulePredicates();
		}

		public string Id { get; set; }

		public int Priority { get; set; }

		public RulePredicates Conditions { get; private set; }

		public RuleActions Actions { get; private set; }

		public RulePredicates Exceptions { get; private set; }
	}

	public class RulePredicates
	{
		public RulePredicates()
		{
			this.FromAddresses = new EmailAddressCollection();
			this.SentToAddresses = new EmailAddressCollection();
			this.ContainsSenderStrings = new StringList();
			this.ContainsRecipientStrings = new StringList();
			this.ContainsSubjectStrings = new StringList();
			this.ContainsSubjectOrBodyStrings = new StringList();
			this.ContainsBodyStrings = new StringList();
			this.WithinSizeRange = new RulePredicateSizeRange();
		}

		public EmailAddressCollection FromAddresses { get; private set; }

		public EmailAddressCollection SentToAddresses { get; private set; }

		public StringList ContainsSenderStrings { get; private set; }

		public StringList ContainsRecipientStrings { get; private set; }

		public StringList ContainsSubjectStrings { get; private set; }

		public StringList ContainsSubjectOrBodyStrings { get; private set; }

		public StringList ContainsBodyStrings { get; private set; }

		public RulePredicateSizeRange WithinSizeRange { get; private set; }

		public bool SentToMe { get; set; }

		public bool SentCcMe { get; set; }

		public bool SentToOrCcMe { get; set; }

		public bool NotSentToMe { get; set; }

		public bool SentOnlyToMe { get; set; }

		public bool HasAttachments { get; set; }
	}

	/// <summary>
	/// Sizes in kilobytes.
	/// </summary>
	public class RulePredicateSizeRange
	{
		public int? MinimumSize { get; set; }

		public int? MaximumSize { get; set; }
	}

	public class RuleActions
	{
		public RuleActions()
		{
			this.AssignCategories = new StringList();
			this.ForwardToRecipients = new EmailAddressCollection();
			this.ForwardAsAttachmentToRecipients = new EmailAddressCollection();
		}

		public FolderId MoveToFolder { get; set; }

		public FolderId CopyToFolder { get; set; }

		public StringList AssignCategories { get; private set; }

		public EmailAddressCollection ForwardToRecipients { get; private set; }

		public EmailAddressCollection ForwardAsAttachmentToRecipients { get; private set; }

		public bool Delete { get; set; }

		public bool PermanentDelete { get; set; }

		public bool MarkAsRead { get; set; }

		public bool StopProcessingRules { get; set; }
	}

	public class FolderId
	{
		public FolderId(string uniqueId)
		{
			this.UniqueId = uniqueId;
		}

		public string UniqueId { get; private set; }
	}

	/// <summary>
	/// This stub's collection holds plain address strings, unlike the Exchange Web Services class,
	/// which holds EmailAddress objects and also offers Add overloads taking an address string.
	/// </summary>
	public class EmailAddressCollection : List<string>
	{
	}

	public class StringList : List<string>
	{
	}
}
