using MailClient.Accounts;
using MailClient.Accounts.Db;
using MailClient.Db;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Rule;
using MailClient.Accounts.Rules;
using MailClient.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace MailClient.Filters.UserRules
{
  /// <summary>
  /// Manages the persisted rules from and to the application database 
  /// and executes the rules if the application fetches and receives a new email
  /// </summary>
  public class RuleManager
  {
    /// <summary>
    /// Set by the static constructor, so the rules are loaded from the database when the type is
    /// first used.
    /// </summary>
    private static RuleManager instance;
    private readonly object ruleManipulationLock = new object();
    /// <summary>
    /// Keyed by the "order" column; the SortedList keeps rules in ascending order, which is also
    /// their execution order.
    /// </summary>
    private readonly SortedList<int, Rule> ruleList = new SortedList<int, Rule>();

    /// <summary>
    /// Raised after rules were deleted, so that editors of them close.
    /// </summary>
    public event EventHandler<RuleEventArgs> RuleRemoved;

    /// <summary>
    /// Gets the shared instance.
    /// </summary>
    public static RuleManager Instance
    {
      get
      {
        return instance;
      }
    }

    static RuleManager()
    {
      instance = new RuleManager();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleManager"/> class.
    /// </summary>
    public RuleManager()
    {
      this.LoadRulesList();
    }

    /// <summary>
    /// Registers this instance into the MailFilterHandler message stream.
    /// </summary>
    public void Register()
    {
      MailFilterManager.Instance.ReceivedMessageFilter += new EventHandler<MailFilterEventArgs>(this.ProcessReceivedMail);
      MailFilterManager.Instance.SendMessageFilter += new EventHandler<MailFilterEventArgs>(this.ProcessSentMail);
    }

    /// <summary>
    /// Unregisters this instance from the MailFilterHandler message stream.
    /// </summary>
    public void Unregister()
    {
      MailFilterManager.Instance.ReceivedMessageFilter -= new EventHandler<MailFilterEventArgs>(this.ProcessReceivedMail);
      MailFilterManager.Instance.SendMessageFilter -= new EventHandler<MailFilterEventArgs>(this.ProcessSentMail);
    }

    /// <summary>
    /// Handles the on received email message event from the email fetch stream.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="filterArgs"></param>
    private void ProcessReceivedMail(object sender, MailFilterEventArgs filterArgs)
    {
      this.ProcessMessage(filterArgs, Rule.RuleInvocation.OnReceive);
    }

    /// <summary>
    /// Handles the on sent event from the email send stream
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="filterArgs"></param>
    private void ProcessSentMail(object sender, MailFilterEventArgs filterArgs)
    {
      this.ProcessMessage(filterArgs, Rule.RuleInvocation.OnSend);
    }

    protected void ProcessMessage(MailFilterEventArgs filterArgs, Rule.RuleInvocation invocation)
    {
      // Keep is the starting result, so a message that no rule matches leaves the filter action
      // unchanged.
      Rule.RuleAction resultAction = Rule.RuleAction.Keep;
      foreach (Rule rule in this.GetRules())
      {
        if (rule.Active && rule.Invocation == invocation)
        {
          bool inScope = false;
          switch (rule.Scope)
          {
            case Rule.RuleScope.AllAccounts:
              inScope = true;
              break;
            case Rule.RuleScope.AllLocalAccounts:
              MailItem localMailItem = filterArgs.TargetMail as MailItem;
              // AllLocalAccounts matches items that are not MailItems or whose account is not
              // synchronizable.
              if (localMailItem == null || !(localMailItem.Account is ISynchronizableAccount))
              {
                inScope = true;
                break;
              }
              else
                break;
            case Rule.RuleScope.SpecifiedAccount:
              MailItem boundMailItem = filterArgs.TargetMail as MailItem;
              // For SpecifiedAccount, an item that is not a MailItem never matches.
              if (boundMailItem != null)
              {
                inScope = Utils.Accounts.GetBindingMailAccount(boundMailItem.Account) == rule.Account;
                break;
              }
              else
                break;
          }
          if (inScope)
          {
            Rule.RuleResult ruleResult = rule.Execute(filterArgs.TargetMail);
            // The first non-Keep action wins; later rules can only raise Delete to
            // DeletePermanent. For example, Move and then Delete still gives Move.
            if (resultAction == Rule.RuleAction.Keep && ruleResult.Action != Rule.RuleAction.Keep)
            {
              resultAction = ruleResult.Action;
            }
            else if (resultAction == Rule.RuleAction.Delete
              && ruleResult.Action == Rule.RuleAction.DeletePermanent)
            {
              resultAction = ruleResult.Action;
            }
            // TerminateProcessing skips all remaining rules, even ones that would match.
            if (ruleResult.TerminateProcessing)
              break;
          }
        }
      }
      // The action is only ever raised: if the existing action's numeric value is equal or higher,
      // it stays.
      if ((int) resultAction <= (int) filterArgs.Action)
        return;
      filterArgs.Action = (MailFilterAction) resultAction;
    }

    /// <summary>
    /// Loads the rules list from the persisted database.
    /// </summary>
    private void LoadRulesList()
    {
      using (IDataReader dataReader = Database.Instance.CommandQuery("select \"id\", \"name\", \"order\", \"active\", \"invocation\", \"code\", \"scope\", \"boundAccount\", \"composedRule\", \"composeRuleXml\" from \"Rules\" order by \"order\""))
      {
        while (dataReader.Read())
        {
          int id = dataReader.GetInt32(0);
          string name = dataReader.IsDBNull(1) ? "" : dataReader.GetString(1);
          // A rule is active only when the column holds 1; null means inactive.
          bool active = !dataReader.IsDBNull(3) && dataReader.GetInt32(3) == 1;
          int invocation = dataReader.IsDBNull(4) ? 0 : (int) dataReader.GetInt16(4);
          string description = dataReader.IsDBNull(5) ? "" : dataReader.GetString(5);
          // A null scope defaults to the value 2 cast to RuleScope.
          int scope = dataReader.IsDBNull(6) ? 2 : dataReader.GetInt32(6);
          // The bound account is looked up among the local accounts; a missing account or one that
          // is not a MailAccount gives null.
          MailAccount account = dataReader.IsDBNull(7) ? null : AccountManager.Instance.LocalAccounts.GetAccountById((int) dataReader.GetInt64(7)) as MailAccount;
          bool composedRule = !dataReader.IsDBNull(8) && dataReader.GetInt32(8) == 1;
          string composeRuleXml = dataReader.IsDBNull(9) ? "" : dataReader.GetString(9);
          Rule rule = new Rule(id, name, active, (Rule.RuleInvocation) invocation, description, (Rule.RuleScope) scope, account, composedRule, composeRuleXml);
          // A null order maps to key 0, so such a rule sorts before all others.
          int index = dataReader.IsDBNull(2) ? 0 : dataReader.GetInt32(2);
          // Rows with the same order value overwrite each other; the last one read stays in the
          // list.
          this.ruleList[index] = rule;
        }
      }
    }

    /// <summary>
    /// Creates a new rule and inserts it to the persisted database
    /// </summary>
    /// <param name="name">name of the rule</param>
    /// <param name="active">rule state, true if enabled</param>
    /// <param name="invocation"></param>
    /// <param name="sieveCode">Written sieve code for this rule</param>
    /// <param name="scope"></param>
    /// <param name="account">account instance the rule is bound to</param>
    /// <param name="composedRule"></param>
    /// <param name="composeRuleXml">Serialized xml of the rule conditions and action.</param>
    /// <returns>newly created rule interface</returns>
    public Rule CreateRule(string name, bool active, Rule.RuleInvocation invocation, string sieveCode, Rule.RuleScope scope, MailAccount account, bool composedRule, string composeRuleXml)
    {
      MailAccountConfiguration configuration = (MailAccountConfiguration) null;
      if (account != null)
      {
        configuration = account.Configuration as MailAccountConfiguration;
        if (configuration == null)
          throw new ArgumentException("The bound account muset be local.");
      }
      lock (this.ruleManipulationLock)
      {
        // The new rule is placed after the highest key, or at 1 when the list is empty. For
        // example, keys 1, 2 and 5 give 6.
        int key = this.ruleList.Count <= 0 ? 1 : this.ruleList.Keys[this.ruleList.Count - 1] + 1;
                // The row is inserted first so the rule is built with its database id.
                int id = (int)Database.Instance.InsertWithId("Rules",
                    new DatabaseParameter("name", name),
                    new DatabaseParameter("order", key.ToString()),
                    new DatabaseParameter("active", active ? "1" : "0"),
                    new DatabaseParameter("invocation", ((int)invocation).ToString()),
                    new DatabaseParameter("code", sieveCode),
                    new DatabaseParameter("scope", ((int)scope).ToString()),
                    new DatabaseParameter("boundAccount", account == null ? null : configuration.Id.ToString()),
                    new DatabaseParameter("composedRule", composedRule ? "1" : "0"),
                    new DatabaseParameter("composeRuleXml", composeRuleXml));

                Rule rule = new Rule(id, name, active, invocation, sieveCode, scope, account, composedRule, composeRuleXml);
        this.ruleList[key] = rule;
        return rule;
      }
    }

    /// <summary>
    /// Creates a rule as the rule wizard names its parts: the account by its configuration UID,
    /// the composer kind as a RuleType. The code version is not stored.
    /// </summary>
    public Rule CreateRule(string name, bool active, Rule.RuleInvocation invocation, string sieveCode, Rule.RuleScope scope, string accountId, RuleType type, string composeRuleXml, int sieveCodeVersion)
    {
      MailAccount account = accountId == null ? null : AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(accountId)) as MailAccount;
      return this.CreateRule(name, active, invocation, sieveCode, scope, account, type != RuleType.Sieve, composeRuleXml);
    }

    /// <summary>
    /// Deletes a rule form the database
    /// </summary>
    /// <param name="rule"></param>
    public void DeleteRule(Rule rule)
    {
      lock (this.ruleManipulationLock)
      {
        Database.Instance.CommandNonQuery("delete from \"Rules\" where \"id\"=" + rule.Id);
        this.ruleList.RemoveAt(this.ruleList.IndexOfValue(rule));
      }
      this.RuleRemoved?.Invoke(this, new RuleEventArgs(new IRule[] { rule }));
    }

    /// <summary>
    /// Increases the order of a rule for 1 and decresed the order of the behind rule for 1
    /// </summary>
    /// <param name="rule">Rule to increase</param>
    public void IncreaseRuleOrder(Rule rule)
    {
      lock (this.ruleManipulationLock)
      {
        // IndexOfValue compares by reference equality here, so the exact instance from this
        // manager must be passed.
        int index = this.ruleList.IndexOfValue(rule);
        // Index 0 is already first and -1 means not found; both leave the order unchanged.
        if (index <= 0)
          return;
        int key1 = this.ruleList.Keys[index];
        int key2 = this.ruleList.Keys[index - 1];
        // The two rules swap keys, but the keys themselves stay, so gaps survive. For example,
        // with keys 1 and 4, the rule at 4 moves to 1 and the other moves to 4.
        this.ruleList[key1] = this.ruleList[key2];
        this.ruleList[key2] = rule;
        Database.Instance.Update("Rules", new DatabaseParameter("id", this.ruleList[key1].Id), new DatabaseParameter("order", key1));
        Database.Instance.Update("Rules", new DatabaseParameter("id", rule.Id), new DatabaseParameter("order", key2));
      }
    }

    /// <summary>
    /// Decreases the order of a rule for 1 and increses the order of the behind rule for 1
    /// </summary>
    /// <param name="rule">Rule instance to order</param>
    public void DecreaseRuleOrder(Rule rule)
    {
      lock (this.ruleManipulationLock)
      {
        int index = this.ruleList.IndexOfValue(rule);
        // A missing rule, or the last rule, cannot move down.
        if (index == -1 || index >= this.ruleList.Count - 1)
          return;
        int key1 = this.ruleList.Keys[index];
        int key2 = this.ruleList.Keys[index + 1];
        this.ruleList[key1] = this.ruleList[key2];
        this.ruleList[key2] = rule;
        Database.Instance.Update("Rules", new DatabaseParameter("id", this.ruleList[key1].Id), new DatabaseParameter("order", key1));
        Database.Instance.Update("Rules", new DatabaseParameter("id", rule.Id), new DatabaseParameter("order", key2));
      }
    }

    /// <summary>
    /// Gets a list of rules in the order they are set here
    /// </summary>
    /// <returns></returns>
    public IEnumerable<Rule> GetRules()
    {
      lock (this.ruleManipulationLock)
        return (IEnumerable<Rule>) new List<Rule>((IEnumerable<Rule>) this.ruleList.Values);
    }
  }
}
