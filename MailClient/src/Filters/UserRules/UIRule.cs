/*
 * Holds the choices of the rule wizard as public fields and turns them into Sieve script text.
 * Each condition has a bool flag and, where it needs values, a matching data field. ToSieve joins
 * the set conditions into one test that must hold in full, joins the unless conditions into one
 * test that vetoes the rule if any of them matches, appends the chosen actions and prefixes a
 * require line naming every extension used. Serialize and Deserialize carry the same fields as
 * XML, the form kept in Rule.ComposeRuleXml and read back by CreateFromComposer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MailClient.Filters.Sieve;
using System.Xml.Serialization;
using System.IO;
using MailClient.ErrorReporter;
using MailClient.Mail.Classification;
using MailClient.Storage.Rule;

namespace MailClient.Filters.UserRules
{
    [Serializable]
    public class UIRule
    {
        #region Public members
        public bool dataEntered = false;
        public string name = "";
        public bool active = true;
        public Rule.RuleInvocation invocation;

        /// <summary>
        /// Condition fields: each bool switches a test on and the matching Data array supplies its
        /// values, which ToSieve escapes and lists; a test that is switched on with a null or empty
        /// array cannot be built.
        /// </summary>
        public bool wordsInSubject;
        public string[] wordsInSubjectData;
        public bool fromPeople;
        public string[] fromPeopleData;
        public bool usingAccount;
        /// <summary>
        /// The configuration UID of the account; null means no account has been chosen.
        /// </summary>
        public string usingAccountData;
        public bool sentOnlyToMe;
        public bool meInTo;
        public bool meInCc;
        public bool meInToOrCc;
        public bool meNotInTo;
        public bool sentToPeople;
        public string[] sentToPeopleData;
        public bool wordsInBody;
        public string[] wordsInBodyData;
        public bool wordsInSubjectOrBody;
        public string[] wordsInSubjectOrBodyData;
        public bool wordsInHeader;
        public string[] wordsInHeaderData;
        public bool hasAttachment;
        public bool fromMemberOfGroup;
        public string fromMemberOfGroupData;
        public bool toMemberOfGroup;
        public string toMemberOfGroupData;
        public bool hasCategory;
        public string[] hasCategoryData;
        public bool hasClassification;
        /// <summary>
        /// Not written to the rule XML: classification is not part of this build and has no
        /// classes to write.
        /// </summary>
        [XmlIgnore]
        public MailClassification[] hasClassificationData;
        public bool isInvitation;
        public bool isImportant;
        public bool isLowImportance;
        public bool withSize;
        /// <summary>
        /// Size bounds in kilobytes with a default of -1; ToSieve writes them as size :over min K
        /// and size :under max K, both strict.
        /// </summary>
        public int withSizeMax = -1;
        public int withSizeMin = -1;

        /// <summary>
        /// Action fields; the folder data strings are written, escaped, as fileinto targets.
        /// </summary>
        public bool moveToFolder;
        public string moveToFolderData = "";
        public bool moveCopyToFolder;
        public string moveCopyToFolderData = "";
        public bool deleteMail;
        public bool permanentlyDeleteMail;
        public bool forwardToPeople;
        public string[] forwardToPeopleData;
        public bool markAsRead;
        public bool terminateProcessing;
        public bool forwardToPeopleAsAttachment;
        public string[] forwardToPeopleAsAttachmentData;
        public bool markAsFlagged;
        public bool archive;
        public bool moveToJunk;
        public bool addCategories;
        public string[] addCategoriesData;
        public bool removeCategories;
        public string[] removeCategoriesData;
        public bool hideCategories;
        public string[] hideCategoriesData;
        public bool skipNotification;
        public bool expandFolder;
        public bool addNote;
        public string addNoteData;
        public bool reply;
        public string replyData;
        public bool playSound;
        public string playSoundData;
        public bool prefixSubject;
        public string prefixSubjectData;
        public bool postfixSubject;
        public string postfixSubjectData;

        /// <summary>
        /// Unless fields mirror the conditions above; if any one of them matches, the rule's
        /// actions do not run.
        /// </summary>
        public bool unlessWordsInSubject;
        public string[] unlessWordsInSubjectData;
        public bool unlessFromPeople;
        public string[] unlessFromPeopleData;
        public bool unlessUsingAccount;
        public int unlessUsingAccountData = -1;
        public bool unlessSentOnlyToMe;
        public bool unlessMeInTo;
        public bool unlessMeInCc;
        public bool unlessMeInToOrCc;
        public bool unlessMeNotInTo;
        public bool unlessSentToPeople;
        public string[] unlessSentToPeopleData;
        public bool unlessWordsInBody;
        public string[] unlessWordsInBodyData;
        public bool unlessWordsInSubjectOrBody;
        public string[] unlessWordsInSubjectOrBodyData;
        public bool unlessWordsInHeader;
        public string[] unlessWordsInHeaderData;
        public bool unlessHasAttachment;
        public bool unlessWithSize;
        public int unlessWithSizeMax = -1;
        public int unlessWithSizeMin = -1;

        /// <summary>
        /// False for a rule read from a server that the wizard cannot show.
        /// </summary>
        [XmlIgnore]
        public bool CanBeEditedInUI = true;
        #endregion

        /// <summary>
        /// The generation of the Sieve code that ToSieve writes.
        /// </summary>
        public const int SieveCodeVersion = 1;

        /// <summary>
        /// The composer data of a local rule; XML that does not read back is reported and gives
        /// an empty rule.
        /// </summary>
        public static UIRule CreateFromComposer(IRule rule, IErrorReporterFactory errorReporterFactory)
        {
            try
            {
                // Assumes the rule is a Rule; any other IRule throws InvalidCastException, which
                // is not caught here.
                return Deserialize(((Rule)rule).ComposeRuleXml);
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer reports malformed or non-matching XML as
                // InvalidOperationException; it is reported silently and a UIRule with only
                // default field values is returned.
                errorReporterFactory.Create().ReportException(ex, ReporterMode.Silent);
                return new UIRule();
            }
        }

        #region Sieve Builder
        /// <summary>
        /// The options choose between the Sieve dialects of servers; the rules run here take the
        /// same code under every option.
        /// </summary>
        public string ToSieve(SieveConversionOptions options)
        {
            return ToSieve();
        }

        public string ToSieve()
        {
            // Tells whether the current clause list already has an entry, so that a comma goes
            // before every clause but the first.
            bool elements = false;
            // Collects the Sieve extensions used as flags; they become the require line at the
            // end.
            SieveCapabilities cap = 0;

            string result = "";
            // filter and unlessFilter hold comma-separated tests that are later wrapped in allof
            // and anyof.
            string filter = "";
            string actions = "";
            string unlessFilter = "";

            if (wordsInSubject)
            {
                // createStringList gives a bracketed key list such as ["a", "b"], and header
                // :contains matches if the subject contains any one of the words.
                filter += "header :contains \"subject\" " + createStringList(wordsInSubjectData);
                elements = true;
            }

            if (fromPeople)
            {
                if (elements) filter += ",\r\n";
                filter += "header :contains \"from\" " + createStringList(fromPeopleData);
                elements = true;
            }

            if (sentOnlyToMe)
            {
                // Counting To addresses needs relational for :count and the numeric comparator;
                // the test holds when exactly one To address is present and the addressme test on
                // To also holds.
                cap |= SieveCapabilities.ComparatorAsciiNumeric | SieveCapabilities.Relational;
                if (elements) filter += ",\r\n";
                filter += "allof(address :count \"eq\" :comparator \"i;ascii-numeric\" [\"to\"] [\"1\"], addressme :is :all \"to\")";
                elements = true;
            }

            if (meInTo)
            {
                // The :list tag names the "aliases" list that Rule.Execute fills from the bound
                // account's address.
                cap |= SieveCapabilities.MatchList;
                if (elements) filter += ",\r\n";
                filter += "address :is :all :list \"to\" \"aliases\"";
                elements = true;
            }

            if (meInCc)
            {
                cap |= SieveCapabilities.MatchList;
                if (elements) filter += ",\r\n";
                filter += "address :is :all :list \"cc\" \"aliases\"";
                elements = true;
            }

            if (meInToOrCc)
            {
                cap |= SieveCapabilities.MatchList;
                if (elements) filter += ",\r\n";
                filter += "anyof(address :is :all :list \"to\" \"aliases\",address :is :all :list \"cc\" \"aliases\")";
                elements = true;
            }

            if (meNotInTo)
            {
                cap |= SieveCapabilities.MatchList;
                if (elements) filter += ",\r\n";
                filter += "not address :is :all :list \"to\" \"aliases\"";
                elements = true;
            }

            if (sentToPeople)
            {
                if (elements) filter += ",\r\n";
                string persons = createStringList(sentToPeopleData);
                // The same person list serves both To and Cc, so a match in either header is
                // enough.
                filter += "anyof(address :is :all \"to\" " + persons + ", address :is :all \"cc\" " + persons + ")";
                elements = true;
            }

            if (wordsInBody)
            {
                cap |= SieveCapabilities.Body;
                if (elements) filter += ",\r\n";
                filter += "body :contains " + createStringList(wordsInBodyData);
                elements = true;
            }

            if (wordsInSubjectOrBody)
            {
                cap |= SieveCapabilities.Body;
                if (elements) filter += ",\r\n";
                string words = createStringList(wordsInSubjectOrBodyData);
                filter += "anyof(header :contains \"subject\" " + words + ", body :contains " + words + ")";
                elements = true;
            }

            if (wordsInHeader)
            {
                if (elements) filter += ",\r\n";
                // createHeaderQuery returns "true" when no entry has a colon, which keeps the
                // surrounding allof well-formed.
                filter += createHeaderQuery(wordsInHeaderData);
                elements = true;
            }

            if (withSize)
            {
                if (elements) filter += ",\r\n";
                // Both bounds are strict: with min 10 and max 100 this reads allof(size :over 10K,
                // size :under 100K), matching mail above 10 KB and below 100 KB.
                filter += "allof(size :over " + withSizeMin.ToString() + "K, size :under " + withSizeMax.ToString() + "K)";
                elements = true;
            }

            if (hasAttachment)
            {
                cap |= SieveCapabilities.Mime;
                if (elements) filter += ",\r\n";
                // :anychild looks at every MIME part; a part counts as an attachment when its
                // Content-Type carries a name parameter (contains "" matches any value) or its
                // Content-Disposition begins with attachment.
                filter += "anyof(header :mime :anychild :param [\"name\"] :contains [\"Content-Type\"] [\"\"], header :mime :anychild :matches [\"Content-Disposition\"] [\"attachment*\"])";
                elements = true;
            }

            // Importance as MailEnvelope reads it: Importance, else X-Priority, else Priority.
            if (isImportant)
            {
                if (elements) filter += ",\r\n";
                // x-priority is matched on its leading digit, so a value such as "1 (Highest)"
                // counts as high.
                filter += "anyof(header :is \"importance\" \"high\", header :matches \"x-priority\" [\"1*\", \"2*\"], header :is \"priority\" \"urgent\")";
                elements = true;
            }

            if (isLowImportance)
            {
                if (elements) filter += ",\r\n";
                filter += "anyof(header :is \"importance\" \"low\", header :matches \"x-priority\" [\"4*\", \"5*\"], header :is \"priority\" \"non-urgent\")";
                elements = true;
            }

            if (isInvitation)
            {
                cap |= SieveCapabilities.Mime;
                if (elements) filter += ",\r\n";
                // Matches when any MIME part has a text/calendar content type.
                filter += "header :mime :anychild :contenttype \"Content-Type\" \"text/calendar\"";
                elements = true;
            }

            // Reset so that the unless list starts without a leading comma.
            elements = false;

            if (unlessWordsInSubject)
            {
                unlessFilter += "header :contains \"subject\" " + createStringList(unlessWordsInSubjectData);
                elements = true;
            }

            if (unlessFromPeople)
            {
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "header :contains \"from\" " + createStringList(unlessFromPeopleData);
                elements = true;
            }

            if (unlessSentOnlyToMe)
            {
                cap |= SieveCapabilities.ComparatorAsciiNumeric | SieveCapabilities.Relational;
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "allof(address :count \"eq\" :comparator \"i;ascii-numeric\" [\"to\"] [\"1\"], addressme :is :all \"to\")";
                elements = true;
            }

            if (unlessMeInTo)
            {
                cap |= SieveCapabilities.MatchList;
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "address :is :all :list \"to\" \"aliases\"";
                elements = true;
            }

            if (unlessMeInCc)
            {
                cap |= SieveCapabilities.MatchList;
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "address :is :all :list \"cc\" \"aliases\"";
                elements = true;
            }

            if (unlessMeInToOrCc)
            {
                cap |= SieveCapabilities.MatchList;
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "anyof(address :is :all :list \"to\" \"aliases\",address :is :all :list \"cc\" \"aliases\")";
                elements = true;
            }

            if (unlessMeNotInTo)
            {
                cap |= SieveCapabilities.MatchList;
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "not address :is :all :list \"to\" \"aliases\"";
                elements = true;
            }

            if (unlessSentToPeople)
            {
                if (elements) unlessFilter += ",\r\n";
                string persons = createStringList(unlessSentToPeopleData);
                unlessFilter += "anyof(address :is :all \"to\" " + persons + ", address :is :all \"cc\" " + persons + ")";
                elements = true;
            }

            if (unlessWordsInBody)
            {
                cap |= SieveCapabilities.Body;
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "body :contains " + createStringList(unlessWordsInBodyData);
                elements = true;
            }

            if (unlessWordsInSubjectOrBody)
            {
                cap |= SieveCapabilities.Body;
                if (elements) unlessFilter += ",\r\n";
                string words = createStringList(unlessWordsInSubjectOrBodyData);
                unlessFilter += "anyof(header :contains \"subject\" " + words + ", body :contains " + words + ")";
                elements = true;
            }

            if (unlessWordsInHeader)
            {
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += createHeaderQuery(unlessWordsInHeaderData);
                elements = true;
            }

            if (unlessWithSize)
            {
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "allof(size :over " + unlessWithSizeMin.ToString() + "K, size :under " + unlessWithSizeMax.ToString() + "K)";
                elements = true;
            }

            if (unlessHasAttachment)
            {
                cap |= SieveCapabilities.Mime;
                if (elements) unlessFilter += ",\r\n";
                unlessFilter += "anyof(header :mime :anychild :param [\"name\"] :contains [\"Content-Type\"] [\"\"], header :mime :anychild :matches [\"Content-Disposition\"] [\"attachment*\"])";
                elements = true;
            }

            // Flag actions are written before any fileinto because imap4flags applies the current
            // flags to the fileinto and keep that follow them.
            if (markAsRead)
            {
                cap |= SieveCapabilities.Imap4Flags;
                // The C# literal puts \\Seen into the script, which Sieve unescapes to the IMAP
                // flag \Seen.
                actions += "addflag \"\\\\Seen\";\r\n";
            }

            if (markAsFlagged)
            {
                cap |= SieveCapabilities.Imap4Flags;
                actions += "addflag \"\\\\Flagged\";\r\n";
            }

            if (moveToFolder)
            {
                cap |= SieveCapabilities.FileInto;
                // The folder name is escaped so that a quote or backslash in it cannot end the
                // Sieve string early.
                actions += "fileinto \"" + escapeStr(moveToFolderData) + "\";\r\n";
            }

            if (moveCopyToFolder)
            {
                cap |= SieveCapabilities.FileInto | SieveCapabilities.Copy;
                // fileinto :copy files a copy without cancelling the implicit keep, hence the copy
                // extension.
                actions += "fileinto :copy \"" + escapeStr(moveCopyToFolderData) + "\";\r\n";
            }

            if (deleteMail)
            {
                cap |= SieveCapabilities.FileInto;
                actions += "fileinto \"special://Trash\";\r\n";
            }

            if (moveToJunk)
            {
                cap |= SieveCapabilities.FileInto;
                actions += "fileinto \"special://Spam\";\r\n";
            }

            if (permanentlyDeleteMail)
            {
                // discard cancels the implicit keep without filing the mail anywhere.
                actions += "discard;\r\n";
            }

            if (forwardToPeople)
            {
                // One redirect per address, in the given order; a null array throws here.
                foreach (string people in forwardToPeopleData)
                {
                    actions += "redirect \"" + escapeStr(people) + "\";\r\n";
                }
            }

            if (terminateProcessing)
            {
                // stop is written last, so every action before it still runs.
                actions += "stop;\r\n";
            }

            // For wordsInSubject ["x"] and moveToFolder "Archive" the script reads require
            // ["fileinto"];\r\nif allof(header :contains "subject" ["x"]) {\r\nfileinto
            // "Archive";\r\n}.
            if (filter.Length > 0)
            {
                // With both lists this becomes if allof(allof(F) ,not anyof(U)) { A }: every
                // condition holds and no unless condition does.
                result += "if allof(";
                if (unlessFilter.Length > 0)
                    result += "allof(" + filter + ") ,not anyof(" + unlessFilter + ")";
                else
                    result += filter;

                result += ") {\r\n" + actions + "}";
            }
            else if (unlessFilter.Length > 0)
            {
                // Only unless conditions: the actions run for every mail that matches none of
                // them.
                result += "if not anyof(" + unlessFilter + ") {\r\n" + actions + "}";
            }
            else
            {
                // No conditions at all: the actions stand alone and run on every mail.
                result += actions;
            }

            string capabilities = "";
            if (cap != 0)
            {
                // Extensions are listed in this fixed order, each followed by a comma, and the
                // final comma is cut off before the list is closed.
                capabilities = "require [";
                if ((cap & SieveCapabilities.FileInto) != 0)
                    capabilities += "\"fileinto\",";
                if ((cap & SieveCapabilities.ComparatorAsciiNumeric) != 0)
                    capabilities += "\"comparator-i;ascii-numeric\",";
                if ((cap & SieveCapabilities.Relational) != 0)
                    capabilities += "\"relational\",";
                if ((cap & SieveCapabilities.Copy) != 0)
                    capabilities += "\"copy\",";
                if ((cap & SieveCapabilities.Body) != 0)
                    capabilities += "\"body\",";
                if ((cap & SieveCapabilities.Mime) != 0)
                    capabilities += "\"mime\",";
                if ((cap & SieveCapabilities.MatchList) != 0)
                    capabilities += "\"x-matchlist\",";
                if ((cap & SieveCapabilities.Imap4Flags) != 0)
                    capabilities += "\"imap4flags\",";
                capabilities = capabilities.Substring(0, capabilities.Length - 1);
                capabilities += "];\r\n";
            }

            // The require line has to open a Sieve script, so it is put in front.
            return capabilities + result;
        }

        /// <summary>
        /// Each entry has the form "Name: value" and is split at its first colon; the name is kept
        /// as typed and the value trimmed, so "X-Mailer: Foo" becomes header :contains "X-Mailer"
        /// "Foo". Several entries are joined with anyof, and entries without a colon are dropped.
        /// </summary>
        private string createHeaderQuery(string[] wordsInHeader)
        {
            StringBuilder list = new StringBuilder();

            int index;
            foreach (string header in wordsInHeader)
            {
                index = header.IndexOf(':');
                if (index != -1)
                {
                    if (list.Length == 0)
                        list.Append("anyof(");
                    else
                        list.Append(',');

                    list.Append("header :contains \"");
                    list.Append(escapeStr(header.Substring(0, index)));
                    list.Append("\" \"");
                    list.Append(escapeStr(header.Substring(index + 1).Trim()));
                    list.Append("\"");
                }
            }

            if (list.Length == 0)
                return "true";

            list.Append(")");
            return list.ToString();
        }

        /// <summary>
        /// Appends each escaped word followed by ", " and then cuts the last two characters, giving
        /// ["w1", "w2"]; an empty array leaves only "[" and the Remove call throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string createStringList(string[] list)
        {
            StringBuilder result = new StringBuilder("[");

            foreach (string word in list)
                result.AppendFormat("\"{0}\", ", escapeStr(word));

            // Remove last comma
            result.Remove(result.Length - 2, 2);
            result.Append(']');

            return result.ToString();
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, since the other order would double
        /// the backslashes added for the quotes; a"b\c becomes a\"b\\c.
        /// </summary>
        private string escapeStr(string str)
        {
            return str.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        #endregion

        /// <summary>
        /// The ComposeRule root is recognised only by this exact declaration followed by CRLF; any
        /// other text goes to the UIRule serializer, which throws InvalidOperationException when
        /// the root element does not match.
        /// </summary>
        public static UIRule Deserialize(string composeRuleXml)
        {
            UIRule rule;

            StringReader reader = new StringReader(composeRuleXml);

            if (composeRuleXml.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ComposeRule"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ComposeRule));
                // ComposeRule derives from UIRule, so the cast holds.
                rule = (UIRule)serializer.Deserialize(reader);
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UIRule));
                rule = (UIRule)serializer.Deserialize(reader);
            }

            return rule;
        }

        public string Serialize()
        {
            // StringWriter reports UTF-16, so the declaration reads encoding="utf-16", the form
            // Deserialize checks for; the root element written here is always UIRule.
            StringWriter stringWriter = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(typeof(UIRule));
            serializer.Serialize(stringWriter, this);
            return stringWriter.ToString();
        }
    }

    /// <summary>
    /// Lets XML whose root element is ComposeRule be read as a UIRule; it adds no fields.
    /// </summary>
    [Serializable]
    public class ComposeRule : UIRule
    {
    }
}
