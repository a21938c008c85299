/*
 * Holds an image together with a list of text strings that stand for it. Every constructor creates
 * the list, so it is never null, though the image may be unset.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MailClient.IM.Emoticons
{
    public class Emoticon
    {
        private List<string> stringRepresentations;
        private Bitmap image;
        
        public Emoticon()
        {
            this.stringRepresentations = new List<string>();
        }

        public Emoticon(Bitmap image)
        {
            this.stringRepresentations = new List<string>();
            this.image = image;
        }

        /// <summary>
        /// Starts the list with the one given string, which is added even when it is null.
        /// </summary>
        public Emoticon(Bitmap image, string representation)
        {
            
            this.stringRepresentations = new List<string>();
            stringRepresentations.Add(representation);
            this.image = image;
        }

        /// <summary>
        /// Returns the live list, so callers add strings to it directly.
        /// </summary>
        public List<string> StringRepresentations
        {
            get { return stringRepresentations; }
        }

        public Bitmap Image
        {
            get { return image; }
            set { image = value; }
        }
    }
}
