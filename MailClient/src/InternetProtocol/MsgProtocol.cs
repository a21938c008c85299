using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MailClient.Mail;
using MailClient.UI.Mail;

namespace InternetProtocol
{
    /// <summary>
    /// The msg scheme: serves the messages that views have added, by the id AddMessage gave.
    /// <list type="bullet">
    /// <item>msg://ID/viewable: the page of the message as the display handlers make it. Each
    /// remote resource it references is offered to the view's AllowDownloadDelegate; a refused
    /// one is replaced by about:blank.</item>
    /// <item>msg://ID/viewable-plain: the plain-text body (or the page made plain) as a
    /// page.</item>
    /// <item>msg://ID/attachment:N: attachment N of the message view; msg://ID/cid:X: the part
    /// with Content-ID X (pictures the page shows).</item>
    /// </list>
    /// An id that is not (or no longer) added is refused with FileNotFoundException.
    /// </summary>
    public class MsgProtocol
    {
        public delegate bool AllowDownloadDelegate(string url);

        public delegate void ExceptionDelegate(IMail mail, Exception e);

        private class Message
        {
            public IMail Mail;
            public MailView View;
            public AllowDownloadDelegate AllowDownload;
            public ExceptionDelegate Exception;
        }

        private static readonly Dictionary<string, Message> messages = new Dictionary<string, Message>();
        private static int lastId;

        /// <summary>
        /// Remote resources in a page: src, background and href of style sheets, and url(...) in
        /// styles.
        /// </summary>
        private static readonly Regex remoteResource = new Regex(
            @"(?<prefix>\b(?:src|background|lowsrc)\s*=\s*[""']?|<link\b[^>]*\bhref\s*=\s*[""']?|url\(\s*[""']?)(?<url>(?:https?|ftp)://[^""'\s>)]*)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string AddMessage(IMail mail, MailView view, AllowDownloadDelegate allowDownload, ExceptionDelegate exception)
        {
            Message message = new Message { Mail = mail, View = view, AllowDownload = allowDownload, Exception = exception };
            lock (messages)
            {
                string id = (++lastId).ToString(System.Globalization.CultureInfo.InvariantCulture);
                messages.Add(id, message);
                return id;
            }
        }

        public static void RemoveMessage(string id)
        {
            lock (messages)
            {
                messages.Remove(id);
            }
        }

        /// <summary>
        /// The type of what the last Start returned.
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// Opens the resource the URL names.
        /// </summary>
        public Stream Start(string url)
        {
            Uri uri = new Uri(url);
            string id = uri.Host;
            string path = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));

            Message message;
            lock (messages)
            {
                if (!messages.TryGetValue(id, out message))
                {
                    throw new FileNotFoundException("No message is shown under this address.", url);
                }
            }

            try
            {
                if (path == "viewable")
                {
                    return this.getPage(message, false);
                }
                if (path == "viewable-plain")
                {
                    return this.getPage(message, true);
                }
                if (path.StartsWith("attachment:", StringComparison.OrdinalIgnoreCase))
                {
                    int index;
                    if (Int32.TryParse(path.Substring("attachment:".Length), out index) && index >= 0 && index < message.View.Attachments.Count)
                    {
                        return this.getPart(message.View.Attachments[index].MimePart);
                    }
                }
                else if (path.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
                {
                    IMimePart part = findPart(message.Mail.MimeStructure, path.Substring("cid:".Length));
                    if (part != null)
                    {
                        return this.getPart(part);
                    }
                }
            }
            catch (Exception e)
            {
                if (message.Exception != null)
                {
                    message.Exception(message.Mail, e);
                }
                this.ContentType = "text/html; charset=utf-8";
                return new MemoryStream(new byte[0], false);
            }
            throw new FileNotFoundException("The message has no such part.", url);
        }

        private Stream getPart(IMimePart part)
        {
            this.ContentType = part.ContentType.MediaType;
            return part.ContentStream;
        }

        private Stream getPage(Message message, bool plain)
        {
            IMimePart root = message.Mail.MimeStructure;
            IDisplayInformation information = null;
            IMimePart text = plain ? findPlainText(root, message.View) : null;
            if (text != null)
            {
                information = DisplayHandlerRegistry.Instance.Get("text/plain").GetDisplayInformation(text);
            }
            else
            {
                information = DisplayHandlerRegistry.Instance.Get(root.ContentType.MediaType).GetDisplayInformation(root);
            }

            byte[] content;
            using (Stream stream = information.ContentStream)
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                content = buffer.ToArray();
            }

            ContentType type = new ContentType(information.ContentType);
            if (type.MediaType != "text/html")
            {
                this.ContentType = information.ContentType;
                return new MemoryStream(content, false);
            }

            Encoding encoding = CharsetEncoding.GetEncoding(type.CharSet, content);
            string html = encoding.GetString(content);
            if (plain && text == null)
            {
                // The message has no plain text: the text of its page is shown.
                html = TextPlainHandler.ToHtml(MailClient.Utils.Text.MakePlainText(html));
                encoding = Encoding.UTF8;
            }
            html = remoteResource.Replace(html, delegate(Match match)
            {
                string resource = match.Groups["url"].Value;
                bool allowed = message.AllowDownload == null || message.AllowDownload(resource);
                return allowed ? match.Value : match.Groups["prefix"].Value + "about:blank";
            });

            this.ContentType = "text/html; charset=" + encoding.WebName;
            return new MemoryStream(encoding.GetBytes(html), false);
        }

        /// <summary>
        /// The first text/plain part of the structure that is not an attachment.
        /// </summary>
        private static IMimePart findPlainText(IMimePart part, MailView view)
        {
            if (part.ContentType.Type == "multipart")
            {
                foreach (IMimePart subpart in part.Subparts)
                {
                    IMimePart found = findPlainText(subpart, view);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
            if (part.ContentType.MediaType != "text/plain")
            {
                return null;
            }
            foreach (Attachment attachment in view.Attachments)
            {
                if (attachment.MimePart == part)
                {
                    return null;
                }
            }
            return part;
        }

        private static IMimePart findPart(IMimePart part, string contentId)
        {
            if (String.Equals(part.ContentId, contentId, StringComparison.OrdinalIgnoreCase))
            {
                return part;
            }
            foreach (IMimePart subpart in part.Subparts)
            {
                IMimePart found = findPart(subpart, contentId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
