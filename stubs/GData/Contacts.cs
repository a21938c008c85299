// Stand-in for the GData contacts service. The service is gone, so there is no account to sign in
// to and nothing to fetch: the service answers from the contacts and groups handed to it (none
// unless a caller adds some).
using System;
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Contacts
{
    public class ContactEntry : AtomEntry
    {
        /// <summary>
        /// Address of the contact's photo; one ending in "/0" means the contact has none.
        /// </summary>
        public Uri PhotoUri { get; set; } = new Uri("http://127.0.0.1/photo/0");

        public List<EMail> Emails { get; } = new List<EMail>();

        public List<PhoneNumber> Phonenumbers { get; } = new List<PhoneNumber>();

        public List<PostalAddress> PostalAddresses { get; } = new List<PostalAddress>();

        public List<Organization> Organizations { get; } = new List<Organization>();

        public List<IMAddress> IMs { get; } = new List<IMAddress>();

        public List<GroupMembership> GroupMembership { get; } = new List<GroupMembership>();
    }

    public class GroupEntry : AtomEntry
    {
    }

    public class ContactsFeed : AtomFeed
    {
    }

    public class GroupsFeed : AtomFeed
    {
    }

    public class GroupsQuery : FeedQuery
    {
        public GroupsQuery(string uri) : base(uri)
        {
        }

        public static string CreateGroupsUri(string user)
        {
            return "https://www.google.com/m8/feeds/groups/" + System.Uri.EscapeDataString(user ?? "default") + "/full";
        }
    }

    public class ContactsQuery : GroupsQuery
    {
        public ContactsQuery(string uri) : base(uri)
        {
        }

        public static string CreateContactsUri(string user)
        {
            return "https://www.google.com/m8/feeds/contacts/" + System.Uri.EscapeDataString(user ?? "default") + "/full";
        }
    }

    public class ContactsService
    {
        /// <summary>
        /// The contacts the service holds.
        /// </summary>
        public static readonly List<ContactEntry> Contacts = new List<ContactEntry>();

        /// <summary>
        /// The contact groups the service holds.
        /// </summary>
        public static readonly List<GroupEntry> Groups = new List<GroupEntry>();

        public ContactsService(string applicationName)
        {
            RequestFactory = new GDataRequestFactory();
        }

        public IGDataRequestFactory RequestFactory { get; set; }

        public void setUserCredentials(string username, string password)
        {
        }

        public ContactsFeed Query(ContactsQuery query)
        {
            ContactsFeed feed = new ContactsFeed();
            lock (Contacts)
                feed.Entries.AddRange(Contacts);
            return feed;
        }

        public GroupsFeed Query(GroupsQuery query)
        {
            GroupsFeed feed = new GroupsFeed();
            lock (Groups)
                feed.Entries.AddRange(Groups);
            return feed;
        }
    }
}
