/*
 * When a RealPosition is added in the designer, sets its Parent to the hosting form, then runs the
 * base initialization.
 */
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace MailClient.RestoreState
{
    internal class RealPositionDesigner : ComponentDesigner
    {
        public override void InitializeNewComponent(IDictionary defaultValues)
        {
            RealPosition rp = (RealPosition)Component;
            // This cast throws unless the parent component is a Form.
            rp.Parent = (Form)ParentComponent;
            base.InitializeNewComponent(defaultValues);
        }
    }
}
