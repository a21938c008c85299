using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using MailClient.Storage.Application.Event;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A list of events, a row each with the subject, the start, the end and the place. The
    /// calendar takes its selection over with SynchronizeSelectedEventsWithEventList.
    /// </summary>
    public class controlEvents : UserControl
    {
        private ListView listView;

        public controlEvents()
        {
            listView = new ListView();
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.HideSelection = false;
            listView.Name = "listView";
            listView.Columns.Add("Subject", 200);
            listView.Columns.Add("Start", 120);
            listView.Columns.Add("End", 120);
            listView.Columns.Add("Location", 120);

            Controls.Add(listView);
        }

        /// <summary>
        /// The events listed, in the order given.
        /// </summary>
        public IEnumerable<EventItem> Events
        {
            set
            {
                listView.BeginUpdate();
                listView.Items.Clear();

                foreach (EventItem item in value)
                {
                    ListViewItem row = new ListViewItem(new string[] {
                        item.Summary,
                        item.StartLocal.ToString("g", CultureInfo.CurrentCulture),
                        item.EndLocal.ToString("g", CultureInfo.CurrentCulture),
                        item.Location });
                    row.Tag = item;
                    listView.Items.Add(row);
                }

                listView.EndUpdate();
            }
        }

        /// <summary>
        /// The selected events.
        /// </summary>
        public IList<EventItem> SelectedItems
        {
            get
            {
                List<EventItem> items = new List<EventItem>(listView.SelectedItems.Count);

                foreach (ListViewItem row in listView.SelectedItems)
                    items.Add((EventItem)row.Tag);

                return items;
            }
        }
    }
}
