using System;
using System.Collections.Generic;
using MailClient.Mail;
using MailClient.Utils;
using System.IO;

namespace MailClient.UI.Mail
{
    public class DisplayHandlerRegistry
    {
        /// <summary>
        /// Created by the static constructor, so Instance is set before any caller can read it.
        /// </summary>
        static DisplayHandlerRegistry instance;
        SortedDictionary<string, IDisplayHandler> handlers;

        public static DisplayHandlerRegistry Instance
        {
            get {
                return instance;
            }
        }

        static DisplayHandlerRegistry()
        {
            instance = new DisplayHandlerRegistry();
        }

        private DisplayHandlerRegistry()
        {
            handlers = new SortedDictionary<string, IDisplayHandler>();
            handlers.Add("multipart/alternative", new MultipartAlternativeHandler());
            handlers.Add("multipart/*", new MultipartHandler());
            handlers.Add("text/plain", new TextPlainHandler());
            handlers.Add("text/html", new TextHtmlHandler());
            handlers.Add("text/calendar", new TextCalendarHandler());
        }

        public void Register(string contentType, IDisplayHandler handler)
        {
            // SortedDictionary.Add throws ArgumentException on a key that is already present,
            // including the built-in types.
            handlers.Add(contentType, handler);
        }

        public IDisplayHandler Get(string contentType)
        {
            IDisplayHandler result;

            if (handlers.TryGetValue(contentType, out result)) {
                return result;
            }

            int sep_pos = contentType.IndexOf('/');

            if ((sep_pos != -1) && (handlers.TryGetValue(contentType.Substring(0, sep_pos) + "/*", out result))) {
                return result;
            }

            // Each unmatched call builds a new GenericHandler, so no handler instance is shared.
            return new GenericHandler();
        }
    }

    public class GenericHandler: IDisplayHandler
    {
        class DisplayInformation: IDisplayInformation
        {
            IMimePart part;

            public DisplayInformation(IMimePart part)
            {
                this.part = part;
            }

            public double AlternativeScore
            {
                get {
                    // A fixed score that does not depend on the part's content.
                    return 0.1;
                }
            }

            public string ContentType
            {
                get {
                    return part.ContentType.ToString();
                }
            }

            public Stream ContentStream
            {
                get {
                    return part.ContentStream;
                }
            }
        }

        public IDisplayInformation GetDisplayInformation(IMimePart part)
        {
            return new DisplayInformation(part);
        }        
    }
}
