/*
 * Represents one stored mail rule and runs it against a message. Every property setter changes its
 * field and at once writes that single column of the Rules row keyed by id, while the constructor
 * only fills fields, so building a Rule issues no database writes. Execute builds a new
 * SieveInterpreter from the current code on each call and supplies the bound account's address as
 * the "aliases" list that UIRule's generated tests name. It then performs the returned actions and
 * folds them into a RuleResult: whether the caller should keep or permanently delete the mail,
 * plus the interpreter's terminate flag.
 */
using System;
using MailClient.Filters.Sieve;
using MailClient.Mail;
using MailClient.Storage.Application.Mail;
using MailClient.Utils;
using System.IO;
using MailClient.Storage.Rule;

namespace MailClient.Filters.UserRules
{
    public class Rule : IRule
    {
        #region Structures & Enums
        /// <summary>
        /// Outcome of one Execute call: what the caller should do with the mail, and the terminate
        /// flag that the interpreter passes out.
        /// </summary>
        public class RuleResult
        {
            public RuleAction Action;
            public bool TerminateProcessing;
        }

        public enum RuleInvocation
        {
            OnReceive,
            OnSend,
        }

        /// <summary>
        /// AllLocalAccounts: only local messages and messages on
        ///  all accounts that have no binding
        /// SpecifiedAccount: messages on account with id stored in 'account' argument
        /// AllAccounts: messages on any account
        /// </summary>
        public enum RuleScope
        {
            AllLocalAccounts,
            SpecifiedAccount,
            AllAccounts,
        }

        public enum RuleAction
        {
            Keep,
            Delete,
            DeletePermanent,
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Row key of the rule in the Rules table; every setter uses it to address its Update, and
        /// being readonly it stays fixed for the object's life.
        /// </summary>
        private readonly int id;
        private string name;
        private bool active;
        private RuleInvocation invocation;
        private string sieveCode;
        private RuleScope scope;
        private MailClient.Accounts.MailAccount account;
        private bool composedRule;
        private string composeRuleXml;
        #endregion

        #region Properties
        public int Id
        { get { return id; } }

        /// <summary>
        /// Like each setter below, this writes through to the database at once; assigning an
        /// unchanged value still issues an Update.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value;
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", id), new Db.DatabaseParameter("name", value));
            }
        }

        public bool Active
        {
            get { return active; }
            set { active = value;
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", id), new Db.DatabaseParameter("active", value));
            }
        }

        public RuleInvocation Invocation
        {
            get { return invocation; }
            set { invocation = value;
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", id), new Db.DatabaseParameter("invocation", value));
            }
        }

        public string SieveCode
        {
            get { return sieveCode; }
            set { sieveCode = value;
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", id), new Db.DatabaseParameter("code", value));
            }
        }

        public RuleScope Scope
        {
            get { return scope; }
            set { scope = value;
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", id), new Db.DatabaseParameter("scope", value));
            }
        }

        public MailClient.Accounts.MailAccount Account
        {
            get { return account; }
            set { account = value;
                // Stored as the account's configuration UID, or as null when the rule is unbound.
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", id), new Db.DatabaseParameter("boundAccount", value == null ? null : value.Configuration.ConfigurationUID));
            }
        }

        public bool ComposedRule
        {
            get { return composedRule; }
            set
            {
                composedRule = value;
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", this.id), new Db.DatabaseParameter("composedRule", value));
            }
        }

        public string ComposeRuleXml
        {
            get { return composeRuleXml; }
            set
            {
                composeRuleXml = value;
                Db.Database.Instance.Update("Rules", new Db.DatabaseParameter("id", this.id), new Db.DatabaseParameter("composeRuleXml", value));
            }
        }

        /// <summary>
        /// The newer name of ComposedRule: a rule made in the wizard is a FilterRule, one that is
        /// only Sieve code a Sieve rule.
        /// </summary>
        public RuleType Type
        {
            get { return composedRule ? RuleType.FilterRule : RuleType.Sieve; }
            // Goes through ComposedRule so that the change is persisted; any type other than Sieve
            // counts as a composed rule.
            set { ComposedRule = value != RuleType.Sieve; }
        }

        /// <summary>
        /// The bound account by its configuration UID, as the wizard names accounts.
        /// </summary>
        public string AccountId
        {
            get { return account == null ? null : account.Configuration.ConfigurationUID; }
            // Parses the string as an integer id and looks it up among local accounts; a
            // non-numeric string throws FormatException, and a result that is not a MailAccount
            // becomes null, which unbinds the rule.
            set { Account = value == null ? null : MailClient.Accounts.AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(value)) as MailClient.Accounts.MailAccount; }
        }

        /// <summary>
        /// The version tells which UIRule generation wrote the code; the Rules table keeps only
        /// the code (DatabaseUpgrade rebuilds it from the composer XML).
        /// </summary>
        public void SetSieveCode(string sieveCode, int sieveCodeVersion)
        {
            SieveCode = sieveCode;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Fills the fields directly instead of using the setters, so constructing a Rule writes
        /// nothing back to the Rules table.
        /// </summary>
        public Rule(int id, string rulename, bool active, RuleInvocation invocation, string sieveCode, RuleScope scope, MailClient.Accounts.MailAccount account, bool composedRule, string composeRuleXml)
        {
            this.id = id;
            this.name = rulename;
            this.active = active;
            this.invocation = invocation;
            this.sieveCode = sieveCode;
            this.scope = scope;
            this.account = account;
            this.composedRule = composedRule;
            this.composeRuleXml = composeRuleXml;
        }
        #endregion

        public RuleResult Execute(IMail mail)
        {
            // A new interpreter on every call, so a list added below for one mail does not carry
            // over to the next.
            SieveInterpreter interpreter = new SieveInterpreter(sieveCode);
            RuleResult result = new RuleResult();

            // Adding aliases for the account the mail is bound to
            if (mail is MailItem)
            {
                // The mail's stored account is mapped to its binding mail account; when that gives
                // null, no aliases list is added at all.
                MailClient.Accounts.MailAccount activeAccount = MailClient.Utils.Accounts.GetBindingMailAccount(((MailClient.Storage.Application.Mail.MailItem)mail).Account);
                if (activeAccount != null)
                {
                    // The list holds only the account's configured address; UIRule's meInTo,
                    // meInCc, meInToOrCc and meNotInTo tests name this list.
                    interpreter.AddList("aliases", new string[] {activeAccount.MailConfiguration.Address});
                }
            }

            try
            {
                // Process writes the stop flag straight into result.TerminateProcessing; the
                // returned actions are copied into a list so they can be counted and indexed.
                System.Collections.Generic.List<ISieveAction> actions = new System.Collections.Generic.List<ISieveAction>(interpreter.Process(mail, out result.TerminateProcessing));

                // If it's only one fileinto action and the mail is a MailItem, then
                // invoke a move so that the MailItem doesn't need to be recreated.
                if (actions.Count == 1 && mail is MailItem && invocation == RuleInvocation.OnSend && actions[0] is FileIntoAction)
                {
                    ((FileIntoAction)actions[0]).PerformMove();
                    // Keep tells the caller not to remove the item that PerformMove has already
                    // acted on.
                    result.Action = RuleAction.Keep;
                }
                else
                {
                    // Starts as DeletePermanent and becomes Keep only if some KeepAction is in the
                    // list; a single fileinto on received mail, which skips the move branch above,
                    // therefore yields DeletePermanent.
                    result.Action = RuleAction.DeletePermanent;
                    foreach (ISieveAction action in actions)
                    {
                        if (action is KeepAction)
                            result.Action = RuleAction.Keep;
                        // Every action runs in list order, even after a Keep was seen; if an
                        // IOException or SieveException is thrown partway, earlier actions stay
                        // done and the result falls back to Keep.
                        action.Perform();
                    }
                }
            }
            catch (IOException)
            {
                // Something when wrong, keep the item
                result.Action = RuleAction.Keep;
            }
            catch (SieveException)
            {
                // Something when wrong, keep the item
                result.Action = RuleAction.Keep;
            }

            return result;
        }

        /// <summary>
        /// Returns Name, so the rule shows by its name wherever it is turned into a string.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
