using System;
using System.Collections.Generic;

namespace MailClient.XContact
{
  #region XCard

  #region XContact
  /// <summary>
  /// Represents a contact. Contains information about a contact. 
  /// </summary>
  public class Contact : IContact
  {
    private ContactType type = ContactType.Undefined;
    private ContactName name;
    private string listSubscribe;
    private string listUnsubscribe;
    private string listHelp;
    private bool listSubscribed = false;
    private ICollection<ContactEmail> emails = new List<ContactEmail>();
    private ICollection<ContactHomepage> homePages = new List<ContactHomepage>();
    private ICollection<ContactTelephone> telephones = new List<ContactTelephone>();
    private ICollection<ContactAddress> addresses = new List<ContactAddress>();
    private string comment = null;
    private string description = null;
    private string organization = null;
    private string title = null;
    private ICollection<string> languageList = new List<string>();

    /// <summary>
    /// The four lists and the language list are copied, so later changes to this contact's lists do
    /// not affect the source; the Name object itself is shared.
    /// </summary>
    public Contact(IContact contact)
    {
      type = contact.Type;
      name = contact.Name; ;
      listSubscribe = contact.ListSubscribe;
      listUnsubscribe = contact.ListUnsubscribe;
      listHelp = contact.ListHelp;
      listSubscribed = contact.ListSubscribed;

      // These lines throw if the source returns a null collection.
      emails = new List<ContactEmail>(contact.Emails);
      homePages = new List<ContactHomepage>(contact.HomePages);
      telephones = new List<ContactTelephone>(contact.Telephones);
      addresses = new List<ContactAddress>(contact.Addresses);

      comment = contact.Comment;
      description = contact.Description;
      organization = contact.Organization;
      title = contact.Title;
      languageList = new List<string>(contact.LanguageList);
    }

    /// <summary>
    /// Name and the mailing-list fields stay null here, and Name has no setter, so a contact made
    /// this way never has a name.
    /// </summary>
    public Contact(ContactType type)
    {
      this.type = type;
      this.emails = new List<ContactEmail>();
      this.homePages = new List<ContactHomepage>();
      this.telephones = new List<ContactTelephone>();
      this.addresses = new List<ContactAddress>();
      this.languageList = new List<string>();
    }

    /// <summary>
    /// Type and Name can only be set by the constructors.
    /// </summary>
    public ContactType Type { get { return type; } }
    public ContactName Name { get { return name; } }
    /// [Mailing List] LIST-SUBSCRIBE
    public string ListSubscribe
    {
      get { return listSubscribe; }
      set { listSubscribe = value; }
    }
    /// [Mailing List] LIST-UNSUBSCRIBE
    public string ListUnsubscribe
    {
      get { return listUnsubscribe; }
      set { listUnsubscribe = value; }
    }
    /// [Mailing List] LIST-HELP
    public string ListHelp
    {
      get { return listHelp; }
      set { listHelp = value; }
    }
    /// <summary>
    /// Independent of ListSubscribe, which is a separate text value.
    /// </summary>
    public bool ListSubscribed
    {
      get { return listSubscribed; }
      set { listSubscribed = value; }
    }
    /// <summary>
    /// The collections are returned live, so callers edit the contact by adding to or removing from
    /// them directly.
    /// </summary>
    public ICollection<ContactEmail> Emails { get { return emails; } }
    public ICollection<ContactHomepage> HomePages { get { return homePages; } }
    public ICollection<ContactTelephone> Telephones { get { return telephones; } }
    public ICollection<ContactAddress> Addresses { get { return addresses; } }
    /// [Mailing List] General comment
    /// [vCard]        TEXT Supplemental information or commentary. [RFC2426]
    public string Comment { get { return comment; } set { comment = value; } }
    /// [Mailing List] Group/Tribe description
    /// [vCard]        TEXT Descriptive information about the object the vCard represents. [RFC2426]
    public string Description { get { return description; } set { description = value; } }
    /// [Mailing List] Business/Organization name
    /// [vCard]        TEXT This is the organization name. [RFC2426]
    public string Organization { get { return organization; } set { organization = value; } }
    /// [Mailing List] Business/Organization title
    /// [vCard]        TEXT Job title, functional position or function
    public string Title { get { return title; } set { title = value; } }
    /// [Mailing List] "languages/0" - 
    /// [vCard]        Language. [RFC2426]
    public ICollection<string> LanguageList { get { return languageList; } }
  }
  #endregion
}

#endregion
