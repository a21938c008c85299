// Part of the small working replacement for the jabber-net XMPP library: one XML stream to a
// server over TCP, with TLS, read element by element.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace jabber.connection
{
    public delegate void StanzaStreamHandler(object sender, StanzaStream stream);

    /// <summary>
    /// The XML stream of one connection (RFC 6120). Each top-level element is handed out as soon
    /// as its end tag is read, so the reader never waits for the next one first; the stream is
    /// opened again after STARTTLS and after SASL, on the same socket.
    /// </summary>
    public class StanzaStream
    {
        private const string StreamsNamespace = "http://etherx.jabber.org/streams";

        private readonly XmlDocument document;
        private readonly TcpClient tcp;
        private Stream stream;
        private XmlReader reader;
        private readonly object writeLock = new object();
        private bool secure;
        private string streamId;

        internal StanzaStream(XmlDocument document, string host, int port)
        {
            this.document = document;
            this.tcp = new TcpClient();
            this.tcp.NoDelay = true;
            this.tcp.Connect(host, port);
            this.stream = this.tcp.GetStream();
        }

        /// <summary>Whether the stream runs over TLS.</summary>
        public bool Secure
        {
            get { return secure; }
        }

        /// <summary>The id the server gave the current stream.</summary>
        public string StreamID
        {
            get { return streamId; }
        }

        /// <summary>Set when the client ended this connection itself.</summary>
        internal volatile bool Closing;

        internal event bedrock.TextHandler OnReadText;
        internal event bedrock.TextHandler OnWriteText;

        /// <summary>Negotiates TLS on the socket; the server certificate is checked by the callback.</summary>
        internal void StartTls(string serverName, X509Certificate localCertificate, RemoteCertificateValidationCallback validation)
        {
            SslStream ssl = new SslStream(this.stream, false, validation);
            X509CertificateCollection certificates = new X509CertificateCollection();
            if (localCertificate != null)
                certificates.Add(localCertificate);
            ssl.AuthenticateAsClient(serverName, certificates, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
            this.stream = ssl;
            this.secure = true;
        }

        /// <summary>
        /// Sends the stream header and reads the server's; returns false when the server closed
        /// the connection instead.
        /// </summary>
        internal bool Open(string to)
        {
            WriteRaw("<?xml version='1.0'?><stream:stream to='" + SecurityElementEscape(to) +
                "' xmlns='jabber:client' xmlns:stream='" + StreamsNamespace + "' version='1.0'>");

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.CloseInput = false;
            settings.NameTable = this.document.NameTable;
            // Straight on the stream, which hands out what has arrived: a StreamReader whose read
            // filled its buffer reads again, and waits, even when the element is complete.
            this.reader = XmlReader.Create(this.stream, settings);

            while (this.reader.Read())
            {
                if (this.reader.NodeType == XmlNodeType.Element)
                {
                    if (this.reader.LocalName != "stream" || this.reader.NamespaceURI != StreamsNamespace)
                        throw new jabber.protocol.client.BadProtocolException(null, "Expected a stream header, got " + this.reader.Name);
                    this.streamId = this.reader.GetAttribute("id");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The next top-level element of the stream, or null when the server ended the stream.
        /// </summary>
        internal XmlElement ReadElement()
        {
            while (this.reader.Read())
            {
                if (this.reader.NodeType == XmlNodeType.Element && this.reader.Depth == 1)
                {
                    XmlElement element = build();
                    if (this.OnReadText != null)
                        this.OnReadText(this, element.OuterXml);
                    return element;
                }
                if (this.reader.NodeType == XmlNodeType.EndElement && this.reader.Depth == 0)
                    return null;
            }
            return null;
        }

        private XmlElement build()
        {
            XmlElement root = create();
            if (this.reader.IsEmptyElement)
                return root;

            Stack<XmlElement> open = new Stack<XmlElement>();
            XmlElement current = root;
            while (this.reader.Read())
            {
                switch (this.reader.NodeType)
                {
                    case XmlNodeType.Element:
                        XmlElement child = create();
                        current.AppendChild(child);
                        if (!this.reader.IsEmptyElement)
                        {
                            open.Push(current);
                            current = child;
                        }
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace:
                        current.AppendChild(this.document.CreateTextNode(this.reader.Value));
                        break;
                    case XmlNodeType.EndElement:
                        if (open.Count == 0)
                            return root;
                        current = open.Pop();
                        break;
                }
            }
            throw new EndOfStreamException("The stream ended inside an element");
        }

        private XmlElement create()
        {
            XmlElement element = this.document.CreateElement(this.reader.Prefix, this.reader.LocalName, this.reader.NamespaceURI);
            if (this.reader.MoveToFirstAttribute())
            {
                do
                {
                    if (this.reader.NamespaceURI == "http://www.w3.org/2000/xmlns/")
                        continue;
                    XmlAttribute attribute = this.document.CreateAttribute(this.reader.Prefix, this.reader.LocalName, this.reader.NamespaceURI);
                    attribute.Value = this.reader.Value;
                    element.Attributes.Append(attribute);
                }
                while (this.reader.MoveToNextAttribute());
                this.reader.MoveToElement();
            }
            return element;
        }

        internal void Write(XmlElement element)
        {
            WriteRaw(element.OuterXml);
        }

        internal void WriteRaw(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            lock (this.writeLock)
            {
                this.stream.Write(bytes, 0, bytes.Length);
                this.stream.Flush();
            }
            if (this.OnWriteText != null)
                this.OnWriteText(this, text);
        }

        /// <summary>Ends the stream and closes the socket.</summary>
        internal void Close(bool sendEnd)
        {
            this.Closing = true;
            try
            {
                if (sendEnd)
                    WriteRaw("</stream:stream>");
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            this.tcp.Close();
        }

        private static string SecurityElementEscape(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? string.Empty);
        }
    }
}
