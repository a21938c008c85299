using System;
using System.Collections.Generic;
using System.Text;
using MailClient.Mail;
using System.IO;
using InternetProtocol;

namespace MailClient.IM.Emoticons
{
    public class EmoticonList
    {
        #region private fields
        private List<Emoticon> emoticonList;
        private MailComposer emoticonsMail;
        private string emoticonsMailId;
        #endregion

        #region public properties
        /// <summary>
        /// Gets the emoticons
        /// </summary>
        public List<Emoticon> Emoticons
        {
            get { return emoticonList; }
        }
        #endregion

        #region public constructors
        /// <summary>
        /// Constructs an emoticon list containing the available emoticons for a skin
        /// </summary>
        /// <param name="resourcetype"></param>
        public EmoticonList(Type resourcetype)
        {
            emoticonList = new List<Emoticon>();
            LoadEmoticons(resourcetype);

            // Compose a e-mail from emoticons
            MailComposer.MimePart mailtoplevelpart = new MailComposer.MimePart (System.IO.Stream.Null);
            mailtoplevelpart.MediaType = "multipart/mixed";

            foreach (Emoticon e in emoticonList)
            {
                if (e.Image == null || e.StringRepresentations.Count == 0)
                    continue;
                // Each of the emoticon images will be appended to the MIME
                MemoryStream ms = new MemoryStream();
                e.Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Rewind so the MIME part reads the PNG from the start instead of from the end of
                // what was written.
                ms.Seek(0, SeekOrigin.Begin);
                MailComposer.MimePart emotipart = new MailComposer.MimePart(ms);
                // Content-ID: Base64("<smile>")
                emotipart.ContentId = Convert.ToBase64String(Encoding.ASCII.GetBytes(e.StringRepresentations[0]));
                emotipart.MediaType = "image/png";
                mailtoplevelpart.Subparts.Add(emotipart);
            }

            MailAddress dummy = new MailAddress("dummy@example.org");
            /* Add the MIME as a virtual message so the emoticon images can be accessed using msg://<< emoticonsMailId>>/cid:... */
            emoticonsMail = new MailComposer(new MailEnvelope(DateTime.MinValue, "", dummy, dummy, dummy, new MailAddressCollection(), new MailAddressCollection(), new MailAddressCollection(), null, ""), mailtoplevelpart);
            emoticonsMailId = MsgProtocol.AddMessage(emoticonsMail, new MailView(emoticonsMail), delegate(string url){ return true; }, null);
        }
        #endregion

        #region public destructors
        /// <summary>
        /// Destructor
        /// </summary>
        ~EmoticonList()
        {
            /* Remove the virtual message */
            MsgProtocol.RemoveMessage(emoticonsMailId);
        }
        #endregion

        #region private members
        /// <summary>
        /// Reads the emoticon definitions from the resource
        /// </summary>
        /// <param name="resourcetype"></param>
        private void LoadEmoticons(Type resourcetype)
        {
            /* Use the default SmileyT resources, because using ICSharpCode.SharpZipLib to access
             * the emoticons.zip doesn't allow the access to the emoticons.xml
             */

            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(resourcetype);
            // The icondef resource is read as a flat stream of nodes rather than a tree, so each
            // text node is matched to the element that opened just before it.
            System.Xml.XmlTextReader xml = new System.Xml.XmlTextReader(new StringReader(resources.GetString("icondef")));
            System.Xml.XmlNodeType prevnt = System.Xml.XmlNodeType.None;
            string prevname = String.Empty;

            Emoticon emot = null;
            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                    {
                        if (xml.Name == "icon")
                        {
                            // New emoticon
                            emot = new Emoticon();
                        }

                        prevname = xml.Name;
                        break;
                    }
                    case System.Xml.XmlNodeType.EndElement:
                    {
                        if (xml.Name == "icon")
                        {
                            // An end tag for icon adds the emoticon built since the last icon
                            // start tag, even when it got no image or no text.
                            emoticonList.Add(emot);
                        }
                        break;
                    }
                    case System.Xml.XmlNodeType.Text:
                    {
                        if (prevnt == System.Xml.XmlNodeType.Element)
                        {
                            if (prevname == "text")
                            {
                                // String representation of the emoticon
                                emot.StringRepresentations.Add(xml.Value);
                            }
                            else if (prevname == "object")
                            {
                                // Load the emoticon image
                                emot.Image = (System.Drawing.Bitmap)resources.GetObject(Path.GetFileNameWithoutExtension(xml.Value));
                            }
                        }
                        break;
                    }
                    default:
                        break;
                }
                // Remembering the previous node type lets a text node be tied only to an element
                // that directly encloses it, not to text following a closing tag.
                prevnt = xml.NodeType;
            }

        }

        #endregion

        #region public methods
        public string ReplaceStringEmoticonsWithImages(string orig)
        {
            string result = orig;
            // The loop scans one position at a time; after a replacement the index is moved past
            // the inserted tag so no text inside the img element is matched again.
            for (int i = 0; i < result.Length; ++i)
            {
                // Replace each emoticon string representation with a link to the emoticon image this representation represents
                // The images are embedded in a e-mail object, referenced using msg://
                bool replaced = false;
                foreach (Emoticon emot in emoticonList)
                {
                    // Emoticons without an image are never replaced, since their cid would not
                    // point at any part.
                    if (emot.Image != null)
                    {
                        foreach (string emotstr in emot.StringRepresentations)
                        {
                            // At most one representation is replaced per position: the first
                            // emoticon in list order whose text matches there wins, so an earlier,
                            // shorter string can shadow a longer one.
                            if (String.CompareOrdinal (result, i, emotstr, 0, emotstr.Length) == 0)
                            {
                                string rep = String.Format("<img src=\"msg://{0}/cid:{1}\">", emoticonsMailId, Convert.ToBase64String(Encoding.ASCII.GetBytes(emot.StringRepresentations[0])));
                                result = result.Substring(0, i) + 
                                    rep +
                                    result.Substring(i + emotstr.Length);
                                // With the loop's ++i this lands on the first character after the
                                // tag; for a 40-character tag at i = 3 the next check is at 43.
                                i += rep.Length - 1;
                                replaced = true;
                                break;
                            }
                        }
                    }
                    if (replaced)
                        break;
                }
            }
            return result;
        }
        #endregion
    }
}
