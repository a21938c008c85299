/*
 * Keeps the mail accounts in memory, keyed by database id, and mirrors each account's
 * configuration into the "Accounts" table as a binary-serialized blob. The constructor
 * deserializes every row whose data is not null and calls OnFinishedDeserialization on each
 * configuration only after all rows are loaded. Add inserts a new row to obtain the id. From then
 * on, each PropertyChanged of a configuration rewrites its row through account_PropertyChanged.
 * AccountsAdded is raised for each loaded and each added account.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using MailClient.Db;
using MailClient.Storage;

namespace MailClient.Accounts.Db
{
  public class AccountCollection : IAccountCollection
  {
    private readonly SortedDictionary<long, IAccount> AccountList = new SortedDictionary<long, IAccount>();
    private readonly BinaryFormatter formatter = new BinaryFormatter();

    public event EventHandler<ItemEventArgs<IAccount>> AccountsAdded;

    internal AccountCollection()
    {
      AccountConfiguration config;

      using (IDataReader Reader = Database.Instance.CommandQuery("select \"id\",\"data\" from \"Accounts\""))
      {
        while (Reader.Read())
        {
          if (!Reader.IsDBNull(1))
          {
            config = DeserializeFromDb(Convert.ToInt32(Reader[0], 
              CultureInfo.InvariantCulture), (byte[])Reader[1]);
            // The row id becomes a long dictionary key, so accounts come out in ascending id
            // order.
            this.AccountList.Add((long)Reader[0], config.Account);
            OnAccountAdded(config.Account);
          }
        }
      }

      // we have to do this, because sorted dictionary returns KeyValuePairs and while the account
      // is in a collection, it doesn't run very smooth.
      foreach (KeyValuePair<long, IAccount> key in AccountList)
      {
        (key.Value.Configuration as AccountConfiguration).OnFinishedDeserialization(this);
      }

    }

    public IAccount GetAccountById(int id)
    {
      IAccount account;

      // The int id widens to the long key. Deleted accounts are still returned here, unlike during
      // enumeration.
      if (AccountList.TryGetValue(id, out account))
      {
        return account;
      }
      else
      {
        return null;
      }

    }

    

    public void Add(IAccount item)
    {
      AccountConfiguration config = item.Configuration as AccountConfiguration;

      if (config == null)
      {
        throw new ArgumentException(MailClient.Resources.Accounts.Db.ArgumentMustBeLocalAccount);
      }

      // Must precede AccountList.Add, because the insert assigns config.id, which is used as the
      // key.
      SerializeToDb(config, true);
      config.PropertyChanged += 
        new PropertyChangedEventHandler(account_PropertyChanged);
      AccountList.Add(config.Id, item);

      //Do not load the "Local" account since we don't have any folders in it
      //and loading it throws at best unnecessary exceptions.
      if(config.Id != 1)
        item.Load();

      OnAccountAdded(item);
    }

    /// <summary>
    /// With createNew the inserted row's generated id is stored back into config.id; otherwise the
    /// existing row with config.id is overwritten.
    /// </summary>
    private void SerializeToDb(AccountConfiguration config, bool createNew)
    {
      MemoryStream ms = new MemoryStream();

      formatter.Serialize(ms, config);

      if (createNew)
      {
        config.id = (int)Database.Instance.InsertWithId("Accounts", new DatabaseParameter("data", ms.ToArray()));        
      }
      else
      {
        Database.Instance.Update("Accounts", new DatabaseParameter("id", config.id), new DatabaseParameter("data", ms.ToArray()));
      }
    }

    private AccountConfiguration DeserializeFromDb(int id, byte[] data)
    {
      AccountConfiguration config = (AccountConfiguration)formatter.Deserialize(new MemoryStream(data));
      // The id is taken from the row, replacing whatever value the deserialized blob held.
      config.id = id;
      config.PropertyChanged += 
        new PropertyChangedEventHandler(account_PropertyChanged);
      return config;
    }

    private void account_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      SerializeToDb(sender as AccountConfiguration, false);
    }

    #region IEnumerable<IAccount> Members

    public IEnumerator<IAccount> GetEnumerator()
    {

      foreach (KeyValuePair<long,IAccount> pair in AccountList)
      {
		// Accounts flagged Deleted stay in the dictionary but are hidden from enumeration.
		if(!(pair.Value.Configuration as AccountConfiguration).Deleted)
			 yield return pair.Value;
      }

    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion

    protected void OnAccountAdded(IAccount account)
    {
      if (AccountsAdded != null)
        AccountsAdded(this, new ItemEventArgs<IAccount>(account));
    }

  }
}
