/*
 * Holds one response entry from a CalDav protocol command. It stores the resource URI, its entity
 * tag, the HTTP status and a map of properties keyed by name. All four are set once by the
 * constructor and have no setters.
 */
using System;
using System.Collections.Generic;
using System.Net;

using MailClient.Collections;

namespace MailClient.CalDav.ProtocolCommands
{
    internal class ResponseItem
    {
        private Uri uri;
        private string etag;
        private HttpStatusCode status;
        /// <summary>
        /// The dictionary passed to the constructor is stored by reference, so the caller and every
        /// reader of Properties share one instance.
        /// </summary>
        private Dictionary<string, Property> properties;

        public Uri Uri
        {
            get
            {
                return uri;
            }
        }

        public string Etag
        {
            get
            {
                return etag;
            }
        }

        public HttpStatusCode Status
        {
            get
            {
                return status;
            }
        }

        public Dictionary<string, Property> Properties
        {
            get
            {
                return properties;
            }
        }

        /// <summary>
        /// No argument is checked, so a null uri, etag or properties is stored and later returned
        /// unchanged.
        /// </summary>
        public ResponseItem(Uri uri, string etag, HttpStatusCode status, Dictionary<string, Property> properties)
        {
            this.uri = uri;
            this.etag = etag;
            this.status = status;
            this.properties = properties;
        }
    }
}
