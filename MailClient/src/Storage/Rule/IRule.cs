namespace MailClient.Storage.Rule
{
	/// <summary>
	/// A mail rule as the rule wizard edits it: a local rule (Filters.UserRules.Rule) or a rule
	/// kept on a server.
	/// </summary>
	public interface IRule
	{
		string Name { get; set; }

		bool Active { get; set; }
	}

	/// <summary>
	/// How a local rule was made: in the rule wizard (its composer XML rebuilds the wizard), as
	/// Sieve code only, or imported with composer data from elsewhere.
	/// </summary>
	public enum RuleType
	{
		FilterRule,
		Sieve,
		Imported
	}
}
