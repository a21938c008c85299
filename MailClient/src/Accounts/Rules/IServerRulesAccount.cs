using System;
using System.Collections.Generic;
using System.Threading;
using MailClient.Commands;
using MailClient.Filters.UserRules;
using MailClient.Storage.Rule;

namespace MailClient.Accounts.Rules
{
	/// <summary>
	/// An account whose rules live on its server; the rule wizard saves a rule there with SetRule.
	/// No account type here keeps its rules on a server.
	/// </summary>
	public interface IServerRulesAccount
	{
		IAccountConfiguration Configuration { get; }

		/// <summary>
		/// The Sieve dialect the server takes, for accounts that store rules as Sieve scripts.
		/// </summary>
		SieveConversionOptions SieveConversionOptions { get; }

		bool SupportsRuleDisable { get; }

		event EventHandler<RuleEventArgs> RuleRemoved;

		IAccount GetBindingAccount();

		/// <summary>
		/// Stores the rule on the server; runs on the caller's thread.
		/// </summary>
		CompletionEventArgs SetRule(IRule rule, CancellationToken cancellationToken);
	}

	/// <summary>
	/// The rules that an event is about, e.g. the rules just removed.
	/// </summary>
	public class RuleEventArgs : EventArgs
	{
		private readonly IEnumerable<IRule> rules;

		public RuleEventArgs(IEnumerable<IRule> rules)
		{
			this.rules = rules;
		}

		public IEnumerable<IRule> Rules
		{
			get { return this.rules; }
		}
	}
}
