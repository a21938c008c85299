using System;
using System.Collections.Generic;

namespace MailClient.Filters.UI
{
	/// <summary>
	/// What the rule wizard offers for one kind of account: the rows of its four lists (value of
	/// the wizard's enumeration and text) and whether the rule has a name of its own.
	/// </summary>
	public class RuleWizardOptions
	{
		public RuleWizardOptions(Dictionary<int, string> templates, Dictionary<int, string> conditions, Dictionary<int, string> actions, Dictionary<int, string> exceptions)
		{
			this.Templates = templates;
			this.Conditions = conditions;
			this.Actions = actions;
			this.Exceptions = exceptions;
			this.EditableName = true;
		}

		public Dictionary<int, string> Templates { get; private set; }

		public Dictionary<int, string> Conditions { get; private set; }

		public Dictionary<int, string> Actions { get; private set; }

		public Dictionary<int, string> Exceptions { get; private set; }

		public bool EditableName { get; set; }
	}

	/// <summary>
	/// A rule made from a message: which of its fields become conditions, whether the folder to
	/// move to is asked for at once, and which wizard pages are left out.
	/// </summary>
	public class MailRule
	{
		public bool UseFrom { get; set; }

		public bool UseSubject { get; set; }

		public bool UseSentTo { get; set; }

		public bool UseAccount { get; set; }

		public bool AskForFolder { get; set; }

		public bool SkipConditions { get; set; }

		public bool SkipActions { get; set; }

		public bool SkipExceptions { get; set; }
	}
}
