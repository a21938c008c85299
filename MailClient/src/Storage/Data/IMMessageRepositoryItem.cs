using System;
using MailClient.IM;
using MailClient.Contact;

namespace MailClient.Storage.Data
{
  /// <summary>
  /// Represents a IM message stored in the repository.
  /// </summary>
  public class IMMessageRepositoryItem : RepositoryItem, IIMMessageRepositoryItem
  {
    /// <summary>
    /// Only AccountId can be changed after construction; every other field is read-only.
    /// </summary>
    private string accountId;
    private ulong userIMId;
    private IMType iMType;
    private string userUIN;
    private IMFlags flags;
    private MessageType type;
    private DateTime time;
    private string thread;
    private string subject;
    private string message;

    /// <summary>
    /// Constructs a new repository item.
    /// </summary>
    /// <param name="accountId">Account ID of this item</param>
    /// <param name="userIMId">User Object ID</param>
    /// <param name="iMType">Type of IM, JABBER, ICQ...</param>
    /// <param name="userUIN">User UIN string</param>
    /// <param name="flags">IM flags</param>
    /// <param name="type">Message type</param>
    /// <param name="time">Message time</param>
    /// <param name="thread">Message thread ID</param>
    /// <param name="subject">Message subject</param>
    /// <param name="message">Message</param>
    public IMMessageRepositoryItem(string accountId, ulong userIMId, IMType iMType, string userUIN, IMFlags flags, MessageType type, DateTime time, string thread, string subject, string message)
      : this(0, accountId, userIMId, iMType, userUIN, flags, type, time, thread, subject, message)
    {
      ;
    }

    /// <summary>
    /// Constructs a new repository item.
    /// </summary>
    /// <param name="oid">Object Id</param>
    /// <param name="accountId">Account ID of this item</param>
    /// <param name="userIMId">User Object ID</param>
    /// <param name="iMType">Type of IM, JABBER, ICQ...</param>
    /// <param name="userUIN">User UIN string</param>
    /// <param name="flags">IM flags</param>
    /// <param name="type">Message type</param>
    /// <param name="time">Message time</param>
    /// <param name="thread">Message thread ID</param>
    /// <param name="subject">Message subject</param>
    /// <param name="message">Message</param>
    public IMMessageRepositoryItem(ulong oid, string accountId, ulong userIMId, IMType iMType, string userUIN, IMFlags flags, MessageType type, DateTime time, string thread, string subject, string message)
      : base(oid)
    {
      this.accountId = accountId;
      this.userIMId = userIMId;
      this.iMType = iMType;
      this.userUIN = userUIN;
      this.flags = flags;
      this.type = type;
      this.time = time;
      this.thread = thread;
      this.subject = subject;
      this.message = message;
    }

    /// <summary>
    /// Gets/sets message's account id.
    /// </summary>
    public string AccountId
    {
      get { return accountId; }
      set { accountId = value; }
    }

    /// <summary>
    /// Gets user im id.
    /// </summary>
    public ulong UserIMId
    {
      get { return userIMId; }
    }

    /// <summary>
    /// Gets user UIN.
    /// </summary>
    public string UserUIN
    {
      get { return userUIN; }
    }

    /// <summary>
    /// Gets IM type, ICQ, JABBER...
    /// </summary>
    public IMType IMType
    {
      get { return iMType; }
    }

    /// <summary>
    /// Gets message's flags.
    /// </summary>
    public IMFlags Flags
    {
      get { return flags; }
    }

    /// <summary>
    /// Gets message's type.
    /// </summary>
    public MessageType Type
    {
      get { return type; }
    }

    /// <summary>
    /// Gets message's time.
    /// </summary>
    public DateTime Time
    {
      get { return time; }
    }

    /// <summary>
    /// Gets message's thread id.
    /// </summary>
    public string Thread
    {
      get { return thread; }
    }

    /// <summary>
    /// Gets message's subject.
    /// </summary>
    public string Subject
    {
      get { return subject; }
    }

    /// <summary>
    /// Gets message's text.
    /// </summary>
    public string Message
    {
      get { return message; }
    }

    /// <summary>
    /// Create a copy of this storage item.
    /// </summary>
    /// <returns>Clone of the item.</returns>
    public override IRepositoryItem Copy()
    {
      // The copy gets Oid 0, so it stands for a record that is not yet stored and every other
      // field is carried over.
      return new IMMessageRepositoryItem(0, AccountId, userIMId, iMType, userUIN, flags, type, time, thread, subject, message);
    }
  }
}
