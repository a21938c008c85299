/*
 * Holds one wizard contact choice: the action stored as its integer value, together with the label
 * shown for it. Both can be replaced after construction through the properties.
 */
using MailClient.IM;
using MailClient.IM.Services;
using MailClient.IM.Services.Params;
using MailClient.UI.Forms;
using MailClient.UI.Navigation;

namespace MailClient
{
    public class WizardFileIMContactAction
    {
        private int _id;
        private string _label;
        
        public WizardFileIMContactAction(WizardContactAction action, string Label)
        {
            _id = (int)action;
            _label = Label;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
    }
}
