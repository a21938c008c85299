/*
 * Serializable query modifier holding the sort fields for a Query, kept in the order given.
 */
using System;

namespace MailClient.Data.QueryObjects
{
    [Serializable]
    public class OrderModifier : QueryModifier
    {
        private SortField[] fields;

        public SortField[] Fields
        {
            get { return fields; }
        }

        public OrderModifier(SortField field)
        {
            fields = new SortField[] { field };
        }

        public OrderModifier(params SortField[] fields)
        {
            // The caller's array is kept by reference, so later changes to it show through Fields.
            this.fields = fields;
        }
    }
}
