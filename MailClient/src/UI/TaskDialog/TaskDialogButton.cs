/*
 * Carries one custom task-dialog button as an id and a caption, laid out sequentially with the
 * caption marshalled as a Unicode string pointer so the struct can be passed to native code; the
 * field order fixes that layout.
 */
using System.Runtime.InteropServices;

namespace MailClient.UI.TaskDialog
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TaskDialogButton
    {
        private int buttonId;
        [MarshalAs(UnmanagedType.LPWStr)]
        private string buttonText;

        public TaskDialogButton(int id, string text)
        {
            this.buttonId = id;
            this.buttonText = text;
        }

        public int ButtonId
        {
            get { return buttonId; }
            set { buttonId = value; }
        }

        public string ButtonText
        {
            get { return buttonText; }
            set { buttonText = value; }
        }
    }
}
