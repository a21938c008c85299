using System;
using System.Collections.Generic;
using MailClient.Collections;

namespace MailClient.Filters.UI
{
	/// <summary>
	/// One row of a rule wizard list: a check box and the text beside it.
	/// </summary>
	public abstract class UIItemNonGeneric
	{
		private readonly string displayName;
		private bool selected;

		protected UIItemNonGeneric(string displayName)
		{
			this.displayName = displayName;
		}

		public string DisplayName
		{
			get { return this.displayName; }
		}

		/// <summary>
		/// Raises SelectedChanged when the value changes.
		/// </summary>
		public bool Selected
		{
			get { return this.selected; }
			set
			{
				if (this.selected == value)
					return;
				this.selected = value;
				this.SelectedChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler SelectedChanged;

		public override string ToString()
		{
			return this.displayName;
		}
	}

	/// <summary>
	/// A wizard row named by a value of the wizard's own enumeration (template, condition, ...).
	/// </summary>
	public class UIItem<T> : UIItemNonGeneric
	{
		private readonly T name;

		public UIItem(T name, string displayName) : base(displayName)
		{
			this.name = name;
		}

		public T Name
		{
			get { return this.name; }
		}
	}

	/// <summary>
	/// The rows of one wizard list, bound to its grid.
	/// </summary>
	public class UIItemList<T> : BindableList<UIItem<T>>
	{
		/// <summary>
		/// The row with the name, or null when the list does not offer it.
		/// </summary>
		public UIItem<T> this[T name]
		{
			get
			{
				foreach (UIItem<T> item in this)
				{
					if (EqualityComparer<T>.Default.Equals(item.Name, name))
						return item;
				}
				return null;
			}
		}

		/// <summary>
		/// The row with the name; a rule that uses a row the list does not offer cannot be shown.
		/// </summary>
		public UIItem<T> GetRequiredItem(T name)
		{
			UIItem<T> item = this[name];
			if (item == null)
				throw new KeyNotFoundException(name.ToString());
			return item;
		}
	}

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
