// Stand-ins for the server-rule parts of account types that this build does not have: Exchange
// (EWS), Gmail (the Gmail API's filters), RalroVan and ZaltaVex. They hold what the rule wizard
// reads and sets when it turns a rule into a rule of such a server. No account of these types
// exists here, so the wizard's branches for them are never reached and no rule goes to a server.
using System;
using System.Collections.Generic;
using MailClient.Accounts.Rules;
using MailClient.Storage.Rule;

namespace MailClient.Protocols.Exchange
{
	public abstract class ExchangeAccount
	{
	}

	public class ExchangeRule : IRule
	{
		public ExchangeRule(Microsoft.Exchange.WebServices.Data.Rule serverRule, IServerRulesAccount account)
		{
			this.ServerRule = serverRule;
			this.Account = account;
		}

		public Microsoft.Exchange.WebServices.Data.Rule ServerRule { get; private set; }

		public IServerRulesAccount Account { get; private set; }

		public string Name { get; set; }

		public bool Active { get; set; }
	}

	public enum MatchType
	{
		Exact,
		Contains
	}

	/// <summary>
	/// An address of a rule: written between asterisks ("*@example.org*") it matches as a part
	/// of an address, else the whole address.
	/// </summary>
	public class AddressWithMatchType
	{
		public AddressWithMatchType(string value)
		{
			this.MatchType = value.StartsWith("*") || value.EndsWith("*") ? MatchType.Contains : MatchType.Exact;
			this.Address = value.Trim('*');
		}

		public MatchType MatchType { get; private set; }

		public string Address { get; private set; }

		/// <summary>
		/// The address without the asterisks that mark the match type.
		/// </summary>
		public string EscapedAddress
		{
			get { return this.Address; }
		}
	}
}

namespace MailClient.Protocols.Gdata
{
	public abstract class GdataSettingsAccount
	{
	}

	public class GdataRule : IRule
	{
		public GdataRule(Google.Apis.Kiota.Gmail.Models.Filter serverRule, IServerRulesAccount account)
		{
			this.ServerRule = serverRule;
			this.Account = account;
		}

		public Google.Apis.Kiota.Gmail.Models.Filter ServerRule { get; private set; }

		public IServerRulesAccount Account { get; private set; }

		/// <summary>
		/// The label to move to, a folder path below the account.
		/// </summary>
		public string MoveToFolderName { get; set; }

		public string CopyToFolderName { get; set; }

		public string Name { get; set; }

		public bool Active { get; set; }
	}
}

namespace MailClient.Protocols.RalroVan
{
	public abstract class RalroVanAccount
	{
	}

	public class RalroVanRule : IRule
	{
		public RalroVanRule(Mail.Objects.Rule serverRule, IServerRulesAccount account)
		{
			this.ServerRule = serverRule;
			this.Account = account;
		}

		public Mail.Objects.Rule ServerRule { get; private set; }

		public IServerRulesAccount Account { get; private set; }

		/// <summary>
		/// The name the rule had on the server before it was edited; null for a new rule.
		/// </summary>
		public string OriginalName { get; set; }

		public string Name { get; set; }

		public bool Active { get; set; }
	}
}

namespace MailClient.Protocols.RalroVan.Mail.Objects
{
	public enum ConditionType
	{
		And,
		Or
	}

	public enum Comparison
	{
		Equals,
		Contains,
		IsAbove,
		IsBelow
	}

	public class Rule
	{
		public Rule()
		{
			this.Conditions = new List<RuleCondition>();
			this.Actions = new List<RuleAction>();
		}

		public ConditionType ConditionType { get; set; }

		public List<RuleCondition> Conditions { get; private set; }

		public List<RuleAction> Actions { get; private set; }
	}

	public class RuleCondition
	{
		public string From { get; set; }

		public Comparison FromComparison { get; set; }

		public string To { get; set; }

		public Comparison ToComparison { get; set; }

		public string Subject { get; set; }

		public Comparison SubjectComparison { get; set; }

		public string Body { get; set; }

		public Comparison BodyComparison { get; set; }

		public int Size { get; set; }

		public Comparison SizeComparison { get; set; }

		public bool Attachments { get; set; }

		public bool Importance { get; set; }
	}

	public class RuleAction
	{
		public string FileInto { get; set; }

		public string ForwardTo { get; set; }

		public string Reply { get; set; }

		public bool Delete { get; set; }

		public bool MarkAsRead { get; set; }
	}
}

namespace MailClient.Protocols.ZaltaVex.Settings
{
	public abstract class ZaltaVexSettingsAccount
	{
		/// <summary>
		/// Whether the server's Sieve knows the "me in To/Cc" tests.
		/// </summary>
		public bool SupportsSentToMeRules { get; protected set; }
	}

	public class ZaltaVexSieveServerRule : IRule
	{
		public ZaltaVexSieveServerRule(IServerRulesAccount account, string sieveCode)
		{
			this.Account = account;
			this.SieveCode = sieveCode;
		}

		public IServerRulesAccount Account { get; private set; }

		public string SieveCode { get; set; }

		public string Name { get; set; }

		public bool Active { get; set; }
	}
}
