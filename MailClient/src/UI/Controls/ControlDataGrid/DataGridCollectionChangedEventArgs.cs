/*
 * Event data holding the list involved in a data grid collection change; the list is stored by
 * reference as passed and exposed read-only.
 */
using System;
using System.Collections;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridCollectionChangedEventArgs : EventArgs
    {
        private IList collection;

        public IList Collection
        {
            get
            {
                return this.collection;
            }
        }

        public DataGridCollectionChangedEventArgs(IList collection)
        {
            this.collection = collection;
        }
    }
}
