using System;
using System.Collections.Generic;
using System.ComponentModel;
using MailClient.Collections;
using MailClient.Mail;
using MailClient.Storage.Application.Contact;
using MailClient.UI.History.Provider;

namespace MailClient.UI.History
{
	/// <summary>
	/// The history of one owner as a list that a grid binds to. The providers look the history up
	/// on worker threads; each batch they find is filtered, sorted and handed out as a new list,
	/// so the events come on those threads.
	/// </summary>
	public abstract class BaseHistory<TItem> : Component
	{
		private readonly object itemsLock = new object();
		private readonly HashSet<TItem> allItems = new HashSet<TItem>();
		private BindableList<TItem> items = new BindableList<TItem>();
		private readonly HistoryProvider provider = new HistoryProvider();
		private HistoryOwner owner;
		private string textFilter = String.Empty;

		/// <summary>
		/// The list was emptied and a look-up began.
		/// </summary>
		public event EventHandler ListEmpty;

		/// <summary>
		/// Items holds a new list.
		/// </summary>
		public event EventHandler ListUpdated;

		/// <summary>
		/// The look-up has ended.
		/// </summary>
		public event EventHandler ListComplete;

		protected BaseHistory()
		{
			provider.WorkCompleted += provider_WorkCompleted;
		}

		protected BaseHistory(IContainer container)
			: this()
		{
			container.Add(this);
		}

		/// <summary>
		/// Which providers are asked.
		/// </summary>
		protected abstract HistoryType HistoryType { get; }

		/// <summary>
		/// Whether an item passes the type filter and the text filter.
		/// </summary>
		protected abstract bool Matches(TItem item);

		/// <summary>
		/// The order of the list.
		/// </summary>
		protected abstract IComparer<TItem> Comparer { get; }

		protected HistoryProvider Provider
		{
			get { return provider; }
		}

		/// <summary>
		/// Whose history is shown; setting it looks the history up anew.
		/// </summary>
		[Browsable(false)]
		public HistoryOwner Owner
		{
			get { return owner; }
			set
			{
				owner = value;
				Refresh();
			}
		}

		/// <summary>
		/// Only items whose text contains this are listed; empty lists all.
		/// </summary>
		public string TextFilter
		{
			get { return textFilter; }
			set
			{
				textFilter = value ?? String.Empty;
				Update();
			}
		}

		/// <summary>
		/// The filtered and sorted items. A new list each time they change.
		/// </summary>
		[Browsable(false)]
		public BindableList<TItem> Items
		{
			get
			{
				lock (itemsLock)
					return items;
			}
		}

		public void GetHistoryFor(ContactItem contact)
		{
			Owner = new HistoryOwner(contact);
		}

		public void GetHistoryFor(MailAddress address)
		{
			Owner = new HistoryOwner(address);
		}

		/// <summary>
		/// Empties the list and looks the owner's history up again.
		/// </summary>
		public void Refresh()
		{
			lock (itemsLock)
			{
				allItems.Clear();
				items = new BindableList<TItem>();
			}

			OnListEmpty(EventArgs.Empty);
			provider.SetWork(owner, HistoryType);
		}

		/// <summary>
		/// Adds the items a provider found for the current owner.
		/// </summary>
		protected void AddItems(IEnumerable<TItem> newItems)
		{
			lock (itemsLock)
			{
				foreach (TItem item in newItems)
					allItems.Add(item);
			}

			Update();
		}

		/// <summary>
		/// Filters and sorts the items anew.
		/// </summary>
		protected void Update()
		{
			lock (itemsLock)
			{
				List<TItem> list = new List<TItem>();
				foreach (TItem item in allItems)
				{
					if (Matches(item))
						list.Add(item);
				}

				list.Sort(Comparer);
				items = new BindableList<TItem>(list);
			}

			OnListUpdated(EventArgs.Empty);
		}

		/// <summary>
		/// Whether the text contains the text filter, ignoring case.
		/// </summary>
		protected bool MatchesText(string text)
		{
			return textFilter.Length == 0 || (text != null && text.IndexOf(textFilter, StringComparison.CurrentCultureIgnoreCase) >= 0);
		}

		private void provider_WorkCompleted(object sender, HistoryCompletedEventArgs e)
		{
			OnListComplete(EventArgs.Empty);
		}

		protected virtual void OnListEmpty(EventArgs e)
		{
			if (ListEmpty != null)
				ListEmpty(this, e);
		}

		protected virtual void OnListUpdated(EventArgs e)
		{
			if (ListUpdated != null)
				ListUpdated(this, e);
		}

		protected virtual void OnListComplete(EventArgs e)
		{
			if (ListComplete != null)
				ListComplete(this, e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				provider.Dispose();

			base.Dispose(disposing);
		}
	}
}
