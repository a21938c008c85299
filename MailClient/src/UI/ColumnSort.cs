/*
 * Column sort direction; None sets neither direction bit.
 */
using System;

namespace MailClient.UI
{
    [Flags]
    public enum ColumnSort : int
    {
        None = 0,
        SortAscending = 1,
        SortDescending = 2,
    }
}
