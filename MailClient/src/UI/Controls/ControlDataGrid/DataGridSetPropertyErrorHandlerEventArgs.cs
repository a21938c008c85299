/*
 * Wraps one exception for handlers of a grid error raised while setting a property; the field is
 * readonly and set once.
 */
using System;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridSetPropertyErrorHandlerEventArgs : EventArgs
    {
        public readonly Exception Exception;

        public DataGridSetPropertyErrorHandlerEventArgs(Exception exception)
        {
            this.Exception = exception;
        }
    }

}
