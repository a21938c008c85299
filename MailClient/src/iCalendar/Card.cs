using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MailClient.Accounts;
using MailClient.Attachments;
using MailClient.Mail;
using MailClient.Contact;
using MailClient.Protocols.IM.GoogleTalk;
using MailClient.Schedule;
using MailClient.Utils;

namespace MailClient.iCalendar
{
    /// <summary>
    /// VCARD component.
    /// </summary>
    public sealed class Card : MailClient.iCalendar.Component
    {
        #region Constructors

        /// <summary>
        /// Creates empty VCARD component.
        /// </summary>
        public Card()
            : base("VCARD")
        {
        }

        /// <summary>
        /// Creates VCARD component and loads it from given stream.
        /// </summary>
        /// <param name="stream">Stream with VCARD data.</param>
        public Card(Stream stream)
            : base("VCARD")
        {
            // reads data from stream and loads it into VCARD component
            CalendarStreamReader reader;

            // The reader is built over the caller's stream and the stream is not disposed here, so
            // the caller keeps ownership of it.
            reader = new CalendarStreamReader(stream);

            LoadCardComponent(reader);
        }

        /// <summary>
        /// Creates VCARD component and loads it from given reader.
        /// </summary>
        /// <param name="reader">Calendar stream reader.</param>
        public Card(CalendarStreamReader reader)
            : base("VCARD")
        {
            // Shares the caller's reader, so several cards can be read one after another from a
            // single stream.
            LoadCardComponent(reader);
        }

        /// <summary>
        /// Loads VCARD component.
        /// </summary>
        /// <param name="reader">Calendar stream reader.</param>
        private void LoadCardComponent(MailClient.iCalendar.CalendarStreamReader reader)
        {
            // BEGIN line
            string s;
            // Blank lines before the BEGIN line are skipped, so a file may start with empty lines
            // or separate several cards with them.
            do
            {
                s = reader.ReadLine();
            } while (s != null && s == string.Empty);

            // A null line means the stream ended before any card started; that case also throws,
            // with a null argument formatted into the message.
            if (s == null || s.StartsWith("BEGIN:VCARD", StringComparison.InvariantCultureIgnoreCase) == false)
            {
                throw new FormatException(string.Format(MailClient.Resources.iCalendar_base.TheVCardDoesnTHave, s));
            }

            // The BEGIN line has already been consumed here, so LoadComponent starts at the first
            // property line.
            LoadComponent(reader);
        }

        /// <summary>
        /// Creates nested component for current component.
        /// </summary>
        /// <param name="name">Name of component.</param>
        /// <param name="reader">Calendar stream reader.</param>
        /// <returns></returns>
        protected override Component CreateNestedComponent(string name, MailClient.iCalendar.CalendarStreamReader reader)
        {
            // Returning null means a nested BEGIN inside a card yields no child component.
            return null;
        }

        /// <summary>
        /// Reads data from reader until end of the VCARD component reached.
        /// </summary>
        /// <param name="reader">Calendar stream reader.</param>
        public static void TryReachEndOfTheComponent(MailClient.iCalendar.CalendarStreamReader reader)
        {
            // Used to skip the rest of a card, for example after a failed load, so that the next
            // card in the stream can be read.
            string s;
            do
            {
                // Checked before each read, so at the end of the stream the loop stops even if
                // END:VCARD never appeared.
                if (reader.EndOfStream)
                {
                    break;
                }

                // The END:VCARD line itself is consumed, which leaves the reader at the line after
                // it.
                s = reader.ReadLine();
            } while (s != null && s.StartsWith("END:VCARD", StringComparison.InvariantCultureIgnoreCase) == false);
        }
        #endregion

        #region Properties access

        #region Basic

        /// <summary>
        /// Point-of-contact for the most accurate directory information. Usually a url.
        /// </summary>
        public string Source
        {
            set
            {
                this.Properties.SetTextValueProperty("SOURCE", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("SOURCE");
            }
        }

        /// <summary>
        /// The name associated with the directory object that the vCard represents. Use with the VALUE=text parameter for non-individual entities such as groups and organizations.
        /// </summary>
        public string DisplayName
        {
            set
            {
                this.Properties.SetTextValueProperty("NAME", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("NAME");
            }
        }

        /// <summary>
        /// Specifies the kind of object, individual, group, organization or other. The value defaults to "individual". Use VALUE=text when the value is something other than "individual", "group", or "org". For example, KIND;VALUE=text:relation.
        /// </summary>
        public string Kind
        {
            set
            {
                this.Properties.SetTextValueProperty("KIND", value);
            }
            get
            {
                // A missing KIND is reported as "individual"; a getter result of "individual"
                // therefore does not show whether the property is present.
                return this.Properties.GetTextValueProperty("KIND") ?? "individual";
            }
        }

        /// <summary>
        /// Unique identifier of Card. Usefull for setping Card as AddressBook parent and for CardReminder identification.
        /// Optional. http://tools.ietf.org/html/rfc2426#section-3.5.8
        /// </summary>
        public string Uid
        {
            set
            {
                this.Properties.SetTextValueProperty("UID", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("UID");
            }
        }

        #endregion

        #region Identification

        /// <summary>
        /// The formatted text corresponding to the name of the object the vCard represents. As required in RFC 2426.
        /// </summary>
        public string FormattedName
        {
            set
            {
                this.Properties.SetTextValueProperty("FN", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("FN");
            }
        }

        /// <summary>
        /// The structured property value corresponding to the name of the object the vCard represents. Optional in RFC 2426, but normally required by zaltaVik.
        /// </summary>
        public string[][] StructuredName
        {
            set
            {
                this.Properties.SetStructuredTextValueProperty("N", value);
            }
            get
            {
                return this.Properties.GetStructuredTextValueProperty("N");
            }
        }

        /// <summary>
        /// The text corresponding to the nickname of the object the vCard represents. MS extension. Not default.
        /// </summary>
        public string Nickname
        {
            set
            {
                this.Properties.SetTextValueProperty("NICKNAME", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("NICKNAME");
            }
        }

        /// <summary>
        /// An image or photograph of the object the vCard represents.
        /// </summary>
        public Image Photo
        {
            set
            {
                // Images are always re-encoded as PNG on write, whatever their original format.
                this.SetImage("PHOTO", value);
            }
            get
            {
                return this.GetImage("PHOTO");
            }
        }

        /// <summary>
        /// Gets Photo as (external URI).
        /// </summary>
        public string PhotoUri
        {
            get
            {
                // Only a PHOTO stored as a URI shows up here; an inline binary photo is read
                // through Photo.
                return this.Properties.GetUriValueProperty("PHOTO");
            }
        }

        /// <summary>
        /// The date of birth of the object the vCard represents.
        /// </summary>
        public DateTime Birthday
        {
            set
            {
                this.Properties.SetDateTimeValueProperty("BDAY", value);
            }
            get
            {
                // BDAY shares one property with BirthdayText, so setting either value replaces the
                // other.
                return this.Properties.GetDateTimeValueProperty("BDAY");
            }
        }

        /// <summary>
        /// The text of birthday of the object the vCard represents. It is used if the birthday does not have one of standard value formats (e.g. W/c 20th Dec").
        /// </summary>
        public string BirthdayText
        {
            set
            {
                // Writes the same BDAY property as Birthday, as free text for dates that cannot be
                // parsed.
                this.Properties.SetTextValueProperty("BDAY", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("BDAY");
            }
        }

        /// <summary>
        /// The date of death of the object the vCard represents.
        /// </summary>
        public DateTime Deathday
        {
            set
            {
                this.Properties.SetDateTimeValueProperty("DDAY", value);
            }
            get
            {
                return this.Properties.GetDateTimeValueProperty("DDAY");
            }
        }

        /// <summary>
        /// The text of date of death of the object the vCard represents. It is used if the deathday does not have one of standard value formats (e.g. kdy si to kdo pamatuje :).
        /// </summary>
        public string DeathdayText
        {
            set
            {
                // Shares the DDAY property with Deathday; the last setter called decides the
                // stored value.
                this.Properties.SetTextValueProperty("DDAY", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("DDAY");
            }
        }

        /// <summary>
        /// The location that this person was born at. Free form text.
        /// </summary>
        public string BirthLocation
        {
            set
            {
                this.Properties.SetTextValueProperty("BIRTH", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("BIRTH");
            }
        }

        /// <summary>
        /// The location that this person died at. Free form text.
        /// </summary>
        public string DeathLocation
        {
            set
            {
                this.Properties.SetTextValueProperty("DEATH", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("DEATH");
            }
        }

        /// <summary>
        /// Contact gender.
        /// </summary>
        public Gender Gender
        {
            set
            {
                // Only Male and Female are written; any other value removes GENDER entirely, so
                // Unknown round-trips as an absent property.
                switch (value)
                {
                    case Gender.Male: 
                        this.Properties.SetTextValueProperty("GENDER", "M");
                        break;
                    case Gender.Female: 
                        this.Properties.SetTextValueProperty("GENDER", "F");
                        break;
                    default: 
                        this.Properties.Remove("GENDER");
                        break;
                }
            }
            get
            {
                string s = this.Properties.GetTextValueProperty("GENDER");

                if (s == null)
                {
                    return Gender.Unknown;
                }

                // Reading is case-insensitive, and any text other than M or F, for example "O",
                // maps to Unknown.
                if (s.Equals("M", StringComparison.OrdinalIgnoreCase))
                {
                    return Gender.Male;
                }

                if (s.Equals("F", StringComparison.OrdinalIgnoreCase))
                {
                    return Gender.Female;
                }

                return Gender.Unknown;
            }
        }
        #endregion

        #region Adresses
    /// <summary>
    /// The structured property value corresponding to the delivery address of the object the vCard represents. 
		/// </summary>
		public string[][] Address
        {
            set
            {
                this.Properties.SetStructuredTextValueProperty("ADR", value);
            }
            get
            {
                return this.Properties.GetStructuredTextValueProperty("ADR");
            }
        }

        /// <summary>
        /// The formatted text corresponding to the delivery address of the object the vCard represents.
        /// </summary>
        public string Label
        {
            set
            {
                this.Properties.SetTextValueProperty("LABEL", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("LABEL");
            }
        }

        #endregion

        #region Telephone 

        /// <summary>
        /// A message service and delivery telephone number for telephony communication with the object the vCard represents.
        /// </summary>
        public IEnumerable<IContactTelephone> Telephones
        {
            set
            {
                // Every TEL line is replaced on each set, so the assigned sequence must hold the
                // full list of numbers.
                this.Properties.Remove("TEL");

                foreach (IContactTelephone telephone in value)
                {
                    IProperty p = new Property("TEL", new TextValue(telephone.Telephone, false) );

                    if (telephone.IsPrimary)
                    {
                        p.Parameters.Add(new Parameter("PREF"));
                    }

                    if (!string.IsNullOrEmpty(telephone.Description))
                    {
                        // description in this case overrides composed property
                        Property descriptionProperty = new Property(telephone.Description, (CalendarStreamReader)null);
                        // A description is parsed as a whole property line, and its parameters are
                        // copied in place of the default parameters for the purpose group.
                        foreach (IParameter parameter in descriptionProperty.Parameters)
                        {
                            p.Parameters.Add(parameter);
                        }
                    }
                    else
                    {
                        // it is not necessary, and even should not be, to add parameters defined in Property specification
                        // (e.g. HOME corresponding to "Home" group, or CAR corresponding to "Car" group)
                        foreach (IParameter parameter in GetDefaultPhoneParamsFromGroup(telephone.Purpose))
                        {
                            p.Parameters.Add(parameter);
                        }
                    }

                    // parameter containing number name (purpose) like "PHONE1_HOME_VOICE" should be added if not previously defined by Description
                    if (p.Parameters.Find("X-GROUP") == null)
                    {
                        // The suffix after the last underscore is dropped, so "PHONE1_HOME" is
                        // stored as X-GROUP=PHONE1.
                        p.Parameters.Add(GetParamFromPurpose(telephone.Purpose));
                    }

                    this.Properties.Add(p);
                }
            }

            get
            {
                foreach (IProperty p in this.Properties.FindAll("TEL"))
                {
                    // TEL lines whose value count is not exactly one are skipped silently.
                    if (p.Values.Count == 1)
                    {
                        // The value is read as URIValue or TextValue, so a TEL value parsed as any
                        // other type throws here.
                        string tel = p.Values[0] is URIValue ? ((URIValue)p.Values[0]).URIData : ((TextValue)p.Values[0]).TextData;
                        bool pref = false;
                        bool typed = false;

                        string group = null;
                        // A scratch property gathers the remaining parameters; its composed text
                        // becomes the Description, which the setter later parses back.
                        Property composedProperty = new Property("X", new Value("x"));

                        foreach (IParameter par in p.Parameters)
                        {
                            if (par.Name.Equals("TYPE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                typed = true;
                                // vCard 4.0 may also quote the list as one value,
                                // TYPE="work,voice", so each value is split again.
                                foreach (ParameterValue val in par.Values)
                                foreach (string type in val.ParameterData.ToUpper().Split(','))
                                {
                                    // Each TYPE value becomes a bare parameter, e.g.
                                    // TYPE=work,voice gives WORK and VOICE, so that
                                    // GetPhoneGroupFromParams can match them by name.
                                    if (type.Equals("PREF", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        pref = true;
                                    }
                                    else
                                    {
                                        composedProperty.Parameters.Add(new Parameter(type));
                                    }
                                }
                            }
                            else if (par.Name.Equals("PREF", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // this syntax was not mentioned by rfc2426, we recognize better this one
                                // http://lists.w3.org/Archives/Public/public-pwg/2003Jul/0013.html
                                pref = true;
                            }
                            else if (par.Name.Equals("X-GROUP", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // picking up important parameter about telephone number name group
                                if (par.Values.Count > 0)
                                {
                                    // An explicit X-GROUP takes precedence over the group worked
                                    // out from the type parameters.
                                    group = par.Values[0].Data;
                                }
                            }
                            else
                            {
                                // copying parameters for Description if there are unknown
                                composedProperty.Parameters.Add(par);
                            }
                        }

                        // A number whose kinds are TYPE values (RFC 2426) is a voice number unless
                        // they say fax, so TYPE=WORK is read as the WORK;VOICE written for a work
                        // phone; a bare WORK alone stays the company's number.
                        if (typed && composedProperty.Parameters.Find("WORK") != null && composedProperty.Parameters.Find("FAX") == null && composedProperty.Parameters.Find("VOICE") == null)
                            composedProperty.Parameters.Add(new Parameter("VOICE"));

                        yield return new ContactTelephone(
                            string.Empty,
                            tel,
                            string.Empty,
                            group ?? GetPhoneGroupFromParams(composedProperty.Parameters),
                            composedProperty.Compose(), // Description
                            pref);
                    }
                }
            }
        }

        #endregion

        #region Email

        /// <summary>
        /// The address for electronic mail communication with the object the vCard represents.
        /// </summary>
        public IEnumerable<IContactEmail> Emails
        {
            set
            {
                this.Properties.Remove("EMAIL");

                foreach (IContactEmail email in value)
                {
                    // Only the address part of the MailAddress is written; any display name is
                    // lost.
                    IProperty p = new Property("EMAIL", new TextValue(email.Email.Address, false));

                    // HOME or WORK becomes a bare parameter, a plain "EMAIL" purpose adds nothing,
                    // and any other group is written as X-GROUP.
                    IParameter param = GetEmailParamFromPurpose(email.Purpose);
                    if (param != null)
                    {
                        p.Parameters.Add(param);
                    }

                    if (email.IsPrimary)
                    {
                        p.Parameters.Add(new Parameter("PREF"));
                    }

                    this.Properties.Add(p);
                }
            }

            get
            {
                foreach (IProperty p in this.Properties.FindAll("EMAIL"))
                {
                    if (p.Values.Count == 1)
                    {
                        string mail = ((TextValue)p.Values[0]).TextData;
                        // An X-GROUP value wins over HOME or WORK; when neither is present the
                        // purpose becomes an empty string.
                        string group = GetGroupFromParam(p.Parameters) ?? string.Empty;

                        yield return new ContactEmail(
                            new MailAddress(mail),
                            group,
                            string.Empty, // name
                            GetPrefFromParam(p.Parameters));
                    }
                }
            }
        }

        #endregion

        #region Instant messaging

        /// <summary>
        /// IM addresses for instant messaging communication with the object the vCard represents.
        /// </summary>
        public IEnumerable<IContactIM> InstantMessengers
        {
            set
            {
                // Every IMPP line is replaced, as with telephones.
                this.Properties.Remove("IMPP");

                foreach (IContactIM im in value)
                {
                    // Uri format can be defined directly
                    string uri = im.Uri;

                    // but if not known, then it has to be composed manually
                    if (string.IsNullOrEmpty(uri))
                    {
                        // Generated from the IM type and UIN only when the contact has no ready
                        // URI.
                        uri = ContactIM.GenerateURI(im.IMType, im.Uin);
                    }
                    
                    IProperty p = new Property("IMPP", new TextValue(uri, false));

                    // Uses the same purpose-to-parameter mapping as e-mail, so IM purposes follow
                    // the HOME, WORK and X-GROUP rules.
                    IParameter param = GetEmailParamFromPurpose(im.Purpose);
                    if (param != null)
                    {
                        p.Parameters.Add(param);
                    }

                    this.Properties.Add(p);
                }
            }

            get
            {
                foreach (IProperty p in this.Properties.FindAll("IMPP"))
                {
                    if (p.Values.Count == 1)
                    {
                        string im = ((TextValue)p.Values[0]).TextData;
                        string group = GetGroupFromParam(p.Parameters) ?? string.Empty;

                        ContactIM contactIm;

                        // URIs that no known IM client recognizes are still returned, as an
                        // Unknown entry whose URI text fills the identifying fields.
                        if (ContactIM.TryParseURI(im, out contactIm))
                        {
                            contactIm.Purpose = group;

                            yield return contactIm;
                        }
                        else
                        {
                            if (im != null)
                                // im identifier was not recognized by any IM client
                                yield return new ContactIM(im, IMType.Unknown, im, im, string.Empty, (IIMAccount)null, MailClient.IM.OnlineStatus.Unknown, string.Empty, string.Empty, (Image)null);
                        }
                    }
                }
            }
        }

        #endregion

        #region Organization

        /// <summary>
        /// The title corresponding to the position or job of the object the vCard represents.
        /// </summary>
        public string Title
        {
            set
            {
                this.Properties.SetTextValueProperty("TITLE", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("TITLE");
            }
        }

        /// <summary>
        /// The text corresponding to the role, occupation, or business category of the object the vCard represents.
        /// </summary>
        public string Role
        {
            set
            {
                this.Properties.SetTextValueProperty("ROLE", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("ROLE");
            }
        }

        /// <summary>
        /// A graphic image of a logo associated with the object the vCard represents.
        /// </summary>
        public Image Logo
        {
            set
            {
                this.SetImage("LOGO", value);
            }
            get
            {
                return this.GetImage("LOGO");
            }
        }

        /// <summary>
        /// Gets Logo as (external URI).
        /// </summary>
        public string LogoUri
        {
            get
            {
                return this.Properties.GetUriValueProperty("LOGO");
            }
        }

        /// <summary>
        /// The organizational name and units associated with the vCard. E.g. (A.T & T;Universal Consumer Trends;; )
        /// </summary>
        public string[][] Organization
        {
            set
            {
                this.Properties.SetStructuredTextValueProperty("ORG", value);
            }
            get
            {
                return this.Properties.GetStructuredTextValueProperty("ORG");
            }
        }

        /// <summary>
        /// An identifier for a vCard that represents an individual associated with a group (members) vCard.
        /// </summary>
        public IEnumerable<Member> Members
        {
            set
            {
                // All MEMBER lines are replaced; the CN parameter is written only when the name is
                // not null.
                this.Properties.Remove("MEMBER");

                foreach (Member member in value)
                {
                    string uid = member.Uri;
                    IProperty p = new Property("MEMBER", new TextValue(uid, false));

                    if (member.Name != null)
                    {
                        p.Parameters.Add(new Parameter("CN", new Value(member.Name)));
                    }

                    this.Properties.Add(p);
                }
            }

            get
            {
                foreach (IProperty p in this.Properties.FindAll("MEMBER"))
                {
                    if (p.Values.Count == 1)
                    {
                        // Read as URIValue or TextValue, so a MEMBER value of any other type throws here.
                        string uri = p.Values[0] is URIValue ? ((URIValue)p.Values[0]).URIData : ((TextValue)p.Values[0]).TextData;
                        string name = null;
                        foreach (IParameter par in p.Parameters)
                        {
                            switch (par.CapitalizedName)
                            {
                                // A CN with no value gives an empty name, while a missing CN
                                // leaves the name null, so these two cases stay distinct.
                                case "CN": if (par.Values.Count > 0) { name = par.Values[0].Data; } else { name = string.Empty; } break;
                            }
                        }

                        yield return new Member(uri, name);
                    }
                }
            }
        }
        #endregion

        #region Relations

        /// <summary>
        /// The name of the type of related entity specified in the related address and the supervisor of the object the vCard represents.
        /// </summary>
        public string RelatedManager
        {
            set
            {
                // RELATED entries are keyed by their TYPE parameter; see SetRelatedValueByType for
                // how replacement works.
                SetRelatedValueByType("manager", value);
            }
            get
            {
                return GetRelatedValueByType("manager");
            }
        }

        /// <summary>
        /// The name of the type of related entity specified in the related address and the assistant of the object the vCard represents.
        /// </summary>
        public string RelatedAssistant
        {
            set
            {
                SetRelatedValueByType("assistant", value);
            }
            get
            {
                return GetRelatedValueByType("assistant");
            }
        }
        
        /// <summary>
        /// The name of the type of related entity specified in the related address and the child of the object the vCard represents.
        /// </summary>
        public string RelatedChild
        {
            set
            {
                SetRelatedValueByType("child", value);
            }
            get
            {
                return GetRelatedValueByType("child");
            }
        }

        /// <summary>
        /// The name of the related entity specified in the related text and the spouse of the object the vCard represents.
        /// </summary>
        public string RelatedSpouse
        {
            set
            {
                // "x-spouse" is an extension type, not one of the standard RELATED types.
                SetRelatedValueByType("x-spouse", value);
            }
            get
            {
                return GetRelatedValueByType("x-spouse");
            }
        }

        #endregion

        #region RelatedPerson

        /// <summary>
        /// The office of an organization.
        /// </summary>
        public string Office
        {
            set
            {
                this.Properties.SetTextValueProperty("OFFICE", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("OFFICE");
            }
        }

        /// <summary>
        /// The name of the person who referred the vCard object, in the format defined by the FN (Formatted Name) property.
        /// </summary>
        public string RelatedReferredBy
        {
            set
            {
                // The type is matched case-insensitively on read, so this upper-case key is found
                // regardless of case in the file.
                SetRelatedValueByType("X-EM-REFERREDBY", value);
            }
            get
            {
                return GetRelatedValueByType("X-EM-REFERREDBY");
            }
        }

        /// <summary>
        /// The interest and hobbies of the person the object represents.
        /// Microsoft defined proprietary extension. Not default.
        /// </summary>
        public string Hobbies
        {
            set
            {
                this.Properties.SetTextValueProperty("X-MS-INTERESTS", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("X-MS-INTERESTS");
            }
        }

        /// <summary>
        /// The bank account of the person the object represents.
        /// Proprietary extension. Not default.
        /// </summary>
        public string BankAccount
        {
            set
            {
                this.Properties.SetTextValueProperty("X-EM-BANKACCOUNT", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("X-EM-BANKACCOUNT");
            }
        }

        /// <summary>
        /// The salutation for the person the object represents.
        /// Microsoft defined proprietary extension. Not default.
        /// </summary>
        public string Salutation
        {
            set
            {
                this.Properties.SetTextValueProperty("X-SALUTATION", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("X-SALUTATION");
            }
        }

        /// <summary>
        /// The language or languages that the object understands.
        /// </summary>
        public IEnumerable<string> Langs
        {
            set
            {
                this.Properties.Remove("LANG");

                foreach (string lang in value)
                {
                    IProperty p = new Property("LANG", new TextValue(lang, false));

                    this.Properties.Add(p);
                }
            }

            get
            {
                foreach (IProperty p in this.Properties.FindAll("LANG"))
                {
                    if (p.Values.Count == 1)
                    {
                        yield return ((TextValue)p.Values[0]).TextData;
                    }
                }
            }
        }

        #endregion

        #region Explanatory

        /// <summary>
        /// The application category information about the vCard, also known as "tags".
        /// </summary>
        public string[] Categories
        {
            set
            {
                this.Properties.SetAllTextValuesProperty("CATEGORIES", value);
            }
            get
            {
                // A missing CATEGORIES property returns an empty array rather than null.
                return this.Properties.GetAllTextValuesProperty("CATEGORIES") ?? new string[0];
            }
        }

        /// <summary>
        /// Supplemental information or a comment that is associated with the vCard.
        /// </summary>
        public string Note
        {
            set
            {
                this.Properties.SetTextValueProperty("NOTE", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("NOTE");
            }
        }

        /// <summary>
        /// The string to be used for national-language based sorting.
        /// </summary>
        public string FileAs
        {
            set
            {
                this.Properties.SetTextValueProperty("SORT-STRING", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("SORT-STRING");
            }
        }

        /// <summary>
        /// The access classification for a vCard object.
        /// </summary>
        public ScheduleClass Class
        {
            set
            {
                // None is stored by clearing CLASS, which the getter maps back to None.
                if (value == ScheduleClass.None)
                {
                    this.Properties.SetTextValueProperty("CLASS", null);
                    return;
                }

                this.Properties.SetTextValueProperty("CLASS", value.ToString());
            }

            get
            {
                string s = this.Properties.GetTextValueProperty("CLASS");

                if (s == null)
                {
                    return ScheduleClass.None;
                }

                return ScheduleClass.FromString(s);
            }
        }
        #endregion

        #region Extension 

        /// <summary>
        /// An include property that includes a file in vCard format.
        /// </summary>
        public IEnumerable<IAttachment> Attachments
        {
            set
            {
                this.Properties.Remove("ATTACH");
                foreach (IAttachment attachment in value)
                {
                    IProperty p;
                    if (attachment.AttachmentType == AttachmentType.Local)
                    {
                        // compose attachment data
                        byte[] bytes;

                        // Compared by reference with Stream.Null, which gives an empty inline
                        // attachment.
                        if (attachment.ContentStream == Stream.Null)
                        {
                            bytes = new byte[0];
                        }
                        else
                        {
                            // A MemoryStream is used directly; any other stream is first copied
                            // into a buffer that is pre-sized only when the length is known.
                            MemoryStream memoryStream = attachment.ContentStream as MemoryStream;
                            if (memoryStream == null)
                            {
                                memoryStream = new MemoryStream(attachment.ContentStream.CanSeek ? (int)attachment.ContentStream.Length : 0);
                                Utils.Utils.CopyStream(attachment.ContentStream, memoryStream);
                            }

                            // ToArray copies the full buffer regardless of the stream's current
                            // position.
                            bytes = memoryStream.ToArray();
                        }

                        p = new Property("ATTACH", new BinaryValue(bytes));
                        // VALUE=BINARY and ENCODING=BASE64 tell readers how the inline bytes are
                        // encoded.
                        p.Parameters.Add(new Parameter("VALUE", new Value("BINARY")));
                        p.Parameters.Add(new Parameter("ENCODING", new Value("BASE64")));
                    }
                    else
                    {
                        // compose from link
                        p = new Property("ATTACH", new URIValue(attachment.ReferenceUri));
                    }

                    // filename shall be composed
                    p.Parameters.Add(new Parameter("X-ORACLE-FILENAME", new Value(attachment.Filename)));
                    this.Properties.Add(p);
                }
            }

            get
            {
                // The counter advances only for inline attachments and is used in their fallback
                // names.
                int i = 0;
                foreach (IProperty p in this.Properties.FindAll("ATTACH"))
                {
                    // try to find out attachment filename
                    string filename = p.Parameters.GetParameterValueParameter("X-ORACLE-FILENAME");

                    BinaryValue bval;
                    // Only the first value is inspected, so an ATTACH line with no value throws
                    // here.
                    if ((bval = p.Values[0] as BinaryValue) != null)
                    {
                        // inline attachment
                        if (filename == null)
                        {
                            // Inline attachments without a filename get a localized numbered name,
                            // e.g. the third unnamed one gets 2.
                            filename = string.Format(MailClient.Resources.iCalendar_base.Attachment, i);
                        }

                        yield return new AttachmentComposer(
                            AttachmentType.Local,
                            filename,
                            "",
                            new MemoryStream(bval.BinaryData),
                            null);

                        ++i;
                    }
                    else
                    {
                        // linked attachment

                        URIValue uval;
                        if ((uval = (p.Values[0] as URIValue)) != null)
                        {
                            if (filename == null)
                            {
                                // determine filename from uri
                                Uri uri = new Uri(uval.URIData);
                                filename = uri.Segments[uri.Segments.Length - 1];
                            }

                            if (filename == null)
                            {
                                filename = "Attachment " + i;
                            }

                            yield return new AttachmentComposer(
                                AttachmentType.Reference,
                                filename,
                                "",
                                uval.URIData,
                                null);
                        }
                    }
                }
            }
        }
        #endregion

        #region MS

        /// <summary>
        /// The date, and possibly time, of the marriage anniversary of the object the vCard represents.
        /// </summary>
        public DateTime Anniversary
        {
            set
            {
                this.Properties.SetDateTimeValueProperty("ANNIVERSARY", value);
            }
            get
            {
                return this.Properties.GetDateTimeValueProperty("ANNIVERSARY");
            }
        }

        /// <summary>
        /// The text of anniversary of the object the vCard represents. It is used if the anniversary date does not have one of standard value formats. 
        /// </summary>
        public string AnniversaryText
        {
            set
            {
                this.Properties.SetTextValueProperty("ANNIVERSARY", value);
            }
            get
            {
                return this.Properties.GetTextValueProperty("ANNIVERSARY");
            }
        }
        #endregion

        #region Helper methods

        private Image GetImage(string name)
        {
            MemoryStream memoryStream = this.Properties.GetBinaryValueProperty(name);

            if (memoryStream != null)
            {
                // The bitmap is built over the stream, which must stay open for as long as the
                // image is used, so it is not disposed here.
                return new Bitmap(memoryStream);
            }

            return null;
        }

        private void SetImage(string name, Image image)
        {
            if (image != null)
            {
                MemoryStream memoryStream = new MemoryStream();
                image.Save(memoryStream, ImageFormat.Png);

                this.Properties.SetBinaryValueProperty(name, memoryStream);
                // TYPE and ENCODING are set after the value, since the parameters are attached to
                // the property that line creates.
                this.Properties.SetParameterValueParameter(name, "TYPE", "image/png");
                this.Properties.SetParameterValueParameter(name, "ENCODING", "b");
            }
            else
            {
                // A null image removes the property, including any URI form that PhotoUri or
                // LogoUri would read.
                this.Properties.Remove(name);
            }
        }

        private static bool GetPrefFromParam(ParameterCollection parameters)
        {
            foreach (IParameter p in parameters)
            {
                if (p.Name.Equals("PREF", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static string GetGroupFromParam(ParameterCollection parameters)
        {
            string name = null;

            foreach (IParameter p in parameters)
            {
                // Parameter names are compared in upper case, so "home" and "HOME" match alike.
                string capName = p.Name.ToUpper();
                switch (capName)
                {
                    case "HOME":
                    case "WORK":
                        name = capName;
                        break;
                    case "X-GROUP":
                        if (p.Values != null && p.Values.Count > 0)
                        {
                            // The first X-GROUP with a value returns at once and overrides any
                            // HOME or WORK parameter seen before it.
                            return ((ParameterValue)p.Values[0]).ParameterData;
                        }
                        break;
                }
            }

            return name;
        }

        private static string GetGroupFromPurpose(string purpose)
        {
            // Removes the suffix after the last underscore, e.g. "EMAIL1_HOME" gives "EMAIL1";
            // without an underscore the purpose is unchanged. A null purpose throws.
            int pos = purpose.LastIndexOf('_');

            if (pos != -1)
            {
                purpose = purpose.Substring(0, pos);
            }

            return purpose;
        }

        private static Parameter GetEmailParamFromPurpose(string purpose)
        {
            string p = GetGroupFromPurpose(purpose);

            // Plain HOME and WORK map to bare parameters; "EMAIL" and the empty string mean no
            // parameter.
            switch (p)
            {
                case "HOME":
                case "WORK":
                    return new Parameter(p);
                case "EMAIL":
                case "":
                    return null;
                default:
                    // group name cannot be distingushed from name of parameter, param value as parameter name seems to be out of RFC2426 syntax
                    return new Parameter("X-GROUP", new TextValue(p, false));
            }
        }

        private static Parameter GetParamFromPurpose(string purpose)
        {
            return new Parameter("X-GROUP", new TextValue(GetGroupFromPurpose(purpose), false));
        }

        private static string GetPhoneGroupFromParams(ParameterCollection parameters)
        {
            // An X-GROUP is checked first; after that the order of the branches decides
            // precedence, e.g. WORK with FAX gives FAXWORK even when CELL is present too.
            IParameter param = parameters.Find("X-GROUP");
            if (param != null && param.Values.Count > 0)
            {
                return param.Values[0].ToString();
            }
            else if (parameters.Find("WORK") != null)
            {
                if (parameters.Find("FAX") != null) return "FAXWORK";
                else if (parameters.Find("VOICE") != null) return "WORK";
                else return "COMPANY";
            }
            else if (parameters.Find("HOME") != null)
            {
                if (parameters.Find("FAX") != null) return "FAXHOME";
                else return "HOME";
            }
            else if (parameters.Find("SECR") != null)
            {
                return "ASSISTANT";
            }
            else if (parameters.Find("FAX") != null)
            {
                return "FAXOTHER";
            }
            else if (parameters.Find("CAR") != null)
            {
                return "CAR";
            }
            else if (parameters.Find("ISDN") != null)
            {
                return "ISDN";
            }
            else if (parameters.Find("CELL") != null)
            {
                return "CELL";
            }
            else if (parameters.Find("PAGER") != null)
            {
                return "PAGER";
            }
            else
                return "OTHER";
        }

        /// <summary>
        /// Maps a purpose group to the bare vCard type parameters; unknown groups, OTHER among
        /// them, yield nothing. ASSISTANT and MANAGER both map to SECR, so on reading back both
        /// become ASSISTANT unless X-GROUP was kept.
        /// </summary>
        private static IEnumerable<IParameter> GetDefaultPhoneParamsFromGroup(string group)
        {
            switch (group)
            {
                case "HOME":
                    yield return new Parameter("HOME");
                    yield return new Parameter("VOICE");
                    break;
                case "ASSISTANT":
                    yield return new Parameter("SECR");
                    break;
                case "MANAGER":
                    yield return new Parameter("SECR");
                    break;
                case "WORK":
                    yield return new Parameter("WORK");
                    yield return new Parameter("VOICE");
                    break;
                case "COMPANY":
                    yield return new Parameter("WORK");
                    break;
                case "FAXWORK":
                    yield return new Parameter("WORK");
                    yield return new Parameter("FAX");
                    break;
                case "FAXHOME":
                    yield return new Parameter("HOME");
                    yield return new Parameter("FAX");
                    break;
                case "FAXOTHER":
                    yield return new Parameter("FAX");
                    break;
                case "CAR":
                    yield return new Parameter("CAR");
                    break;
                case "ISDN":
                    yield return new Parameter("ISDN");
                    break;
                case "CELL":
                    yield return new Parameter("CELL");
                    break;
                case "PAGER":
                    yield return new Parameter("PAGER");
                    break;
                default:
                    break;
            }
        }

        private IEnumerable<IProperty> GetRelatedByType(string type)
        {
            List<IProperty> relatedList = this.Properties.FindAll("RELATED");

            foreach (IProperty p in relatedList)
            {
                IParameter param;
                // Matches only when TYPE has exactly one value, so a RELATED line with several
                // types is never picked up here.
                if ((param = p.Parameters.Find("TYPE")) != null && param.Values.Count == 1 && param.Values[0].Data.Equals(type, StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return p;
                }
            }
        }

        private string GetRelatedValueByType(string type)
        {
            foreach (IProperty p in GetRelatedByType(type))
            {
                if (p.Values.Count == 1)
                {
                    TextValue textValue;
                    if ((textValue = p.Values[0] as TextValue) != null)
                    {
                        return textValue.TextData;
                    }
                }
            }

            // Returns an empty string, not null, when no text entry of that type exists.
            return string.Empty;
        }

        private void SetRelatedValueByType(string type, string value)
        {
            // remove current definitions
            foreach (IProperty p in GetRelatedByType(type))
            {
                // Only text-valued entries are removed; RELATED entries of the same type that hold
                // a URI are kept.
                if (p.Values.Count == 1 && p.Values[0] is TextValue)
                {
                    this.Properties.Remove(p);
                }
            }

            // add new definition
            if (!string.IsNullOrEmpty(value))
            {
                IProperty newRel = new Property("RELATED", new TextValue(value, false));
                // VALUE=text marks the value as free text rather than a URI.
                newRel.Parameters.Add(new Parameter("VALUE", new Value("text")));
                newRel.Parameters.Add(new Parameter("TYPE", new Value(type)));

                this.Properties.Add(newRel);
            }
        }
        #endregion

        #endregion

        #region Additional methods

        /// <summary>
        /// Creates UID and sets it to Uid property.
        /// </summary>
        public void CreateUid()
        {
            // A new UID replaces any existing one on each call.
            this.Uid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Clones VCARD component (deep copy).
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Each property and each nested component is cloned one by one, so the copy shares no
            // mutable state with this card.
            Card card = new Card();

            // copies all properties
            foreach (IProperty p in this.Properties)
            {
                card.Properties.Add((IProperty)p.Clone());
            }

            // copies all nested components
            foreach (Component c in this.Components)
            {
                card.Components.Add((Component)c.Clone());
            }

            return card;
        }

        #endregion
    }

    public class Member
    {
        string uri;
        string name;

        public Member(string uri, string name)
        {
            this.uri = uri;
            this.name = name;
        }

        public string Uri { get { return uri; } set { uri = value; } }
        public string Name { get { return name; } set { name = value; } }
    }
}
