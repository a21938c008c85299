/*
 * Defines a public class holding only an empty parameterless constructor.
 */
using System.Windows.Forms;

namespace MailClient.UI
{
    public class CommonDialogs
    {
        public CommonDialogs()
        {
        }
    }
}
