/*
 * Read-only event data pairing a caption with a percentage, the payload of a job's ProgressChanged
 * event.
 */
using System;

namespace MailClient.Data
{
    public class ProgressEventArgs : EventArgs
    {
        private string caption;
        private int percents;

        public string Caption
        {
            get { return caption; }
        }

        public int Percents
        {
            get { return percents; }
        }

        /// <summary>
        /// Both values are stored unchecked, so any int is accepted.
        /// </summary>
        public ProgressEventArgs(string caption, int percents)
        {
            this.caption = caption;
            this.percents = percents;
        }
    }
}
