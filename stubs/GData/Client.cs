// Stand-in for the core of the Google GData client library (the Atom feed types and the request
// factory). The contacts service it spoke to no longer exists; see ContactsService.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Google.GData.Client
{
    /// <summary>
    /// Text of an Atom element (title, summary).
    /// </summary>
    public class AtomTextConstruct
    {
        public AtomTextConstruct(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>
    /// An Atom link target.
    /// </summary>
    public class AtomUri
    {
        public AtomUri(string content)
        {
            Content = content;
        }

        public string Content { get; set; }
    }

    /// <summary>
    /// One entry of a feed.
    /// </summary>
    public class AtomEntry
    {
        public AtomTextConstruct Title { get; set; } = new AtomTextConstruct(string.Empty);

        public AtomTextConstruct Summary { get; set; } = new AtomTextConstruct(string.Empty);

        /// <summary>
        /// The entry's own address (its "self" link).
        /// </summary>
        public AtomUri SelfUri { get; set; } = new AtomUri(string.Empty);
    }

    /// <summary>
    /// A feed: the entries a query found.
    /// </summary>
    public class AtomFeed
    {
        public List<AtomEntry> Entries { get; } = new List<AtomEntry>();
    }

    /// <summary>
    /// A query of a feed at an address.
    /// </summary>
    public class FeedQuery
    {
        public FeedQuery(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public enum GDataRequestType
    {
        Query,
        Insert,
        Update,
        Delete,
        Batch
    }

    public interface IGDataRequest
    {
        void Execute();

        Stream GetResponseStream();
    }

    public interface IGDataRequestFactory
    {
        IGDataRequest CreateRequest(GDataRequestType type, Uri uriTarget);
    }

    /// <summary>
    /// Reads a resource (a contact's photo) from its address.
    /// </summary>
    public class GDataRequestFactory : IGDataRequestFactory
    {
        public IGDataRequest CreateRequest(GDataRequestType type, Uri uriTarget)
        {
            return new GDataRequest(uriTarget);
        }

        private class GDataRequest : IGDataRequest
        {
            private readonly Uri uri;
            private byte[] response;

            public GDataRequest(Uri uri)
            {
                this.uri = uri;
            }

            public void Execute()
            {
                using (WebResponse webResponse = WebRequest.Create(uri).GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    response = buffer.ToArray();
                }
            }

            public Stream GetResponseStream()
            {
                if (response == null)
                    throw new InvalidOperationException("The request has not been executed.");
                return new MemoryStream(response, false);
            }
        }
    }

    /// <summary>
    /// The service refused the user name or password.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }
}
