/*
 * Exposes the rows of the Signatures table as an enumerable of Signature and adds or removes rows
 * there. Each enumeration opens its own data reader over the rows ordered by name and builds one
 * Signature per row. The reader is released by Dispose or by the finalizer. Removing a signature
 * first clears it from every local mail account configuration that uses it for new messages,
 * replies or forwards, then deletes its row.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MailClient.Db;
using MailClient.Accounts;
using System.Collections;
using System.Data;

namespace MailClient.UI.Mail
{
	public class SignatureList : IEnumerable<Signature>
	{ 
		private class SignatureEnumerator : IEnumerator<Signature>
		{
			private IDataReader signatures;

			private Signature current;

			public Signature Current
			{
				get { return current; }
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public void Dispose()
			{
				if (signatures != null)
				{
					signatures.Dispose();
					signatures = null;
				}
				GC.SuppressFinalize(this);
			}

			public SignatureEnumerator()
			{
				Reset(); ;
			}

			~SignatureEnumerator()
			{
				Dispose();
			}

			/// <summary>
			/// Reruns the query after disposing any previous reader, so a reset starts again from
			/// the first signature by name.
			/// </summary>
			public void Reset()
			{
				string sql = "select \"id\",\"name\",\"body\" from \"Signatures\" order by \"name\"";
				if (signatures != null)
					signatures.Dispose();
				signatures = Database.Instance.CommandQuery(sql);
			}

			public bool MoveNext()
			{
				// Columns 0, 1 and 2 are id, name and body, in the order selected in Reset.
				if (signatures.Read())
				{
					string body = signatures.GetString(2);
					current = new Signature(signatures.GetInt32(0), signatures.GetString(1),
						signatures.GetString(2));
					return true;
				}
				else
					return false;
			}

		}

		public SignatureList()
		{ 
		}

		public IEnumerator<Signature> GetEnumerator()
		{
			return new SignatureEnumerator();
		}

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Adds the given signature to the list
		/// </summary>
		/// <param name="sign">signature to add</param>
		public void AddSignature(Signature sign)
		{
			// The id produced by the insert is written back into the given signature, so later
			// removal by ID finds this row.
			sign.ID = (int)Database.Instance.InsertWithId("Signatures", new DatabaseParameter("name", sign.Name),
				new DatabaseParameter("body", sign.Body));
		}

		/// <summary>
		/// Removes the given signature from the list
		/// </summary>
		/// <param name="sign">signature to remove</param>
		public void RemoveSignature(Signature sign)
		{
			// Account settings are matched by signature ID, not by reference.
			foreach (IAccount a in AccountManager.Instance.LocalAccounts)
			{
				IMailAccountConfiguration c = a.Configuration as IMailAccountConfiguration;
				if (c != null)
				{
					if (c.SignatureForForwards != null && c.SignatureForForwards.ID == sign.ID)
						c.SignatureForForwards = null;
					
					if (c.SignatureForNew != null && c.SignatureForNew.ID == sign.ID)
						c.SignatureForNew = null;
					
					if (c.SignatureForReplies != null && c.SignatureForReplies.ID == sign.ID)
						c.SignatureForReplies = null;
				}
			}

			Database.Instance.Delete("Signatures", new DatabaseParameter("id", sign.ID));
		}
	}
}
