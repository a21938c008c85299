using System;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace MailClient.UI.Wizard {
	public class WizardPageDesigner : ParentControlDesigner {
		#region Overridden Properties
		public override DesignerVerbCollection Verbs {
			get {
				return new DesignerVerbCollection (new DesignerVerb[] {
																		  new DesignerVerb ("Remove Page", new EventHandler (handleRemovePage))
																	  });
			}
		}
		#endregion
		
		#region Event Handlers
		private void handleRemovePage(object sender, EventArgs e) {
			// Assumes the designed control is a WizardPage; otherwise selection is null.
			WizardPage selection = Control as WizardPage;
			
			IDesignerHost host = (IDesignerHost)this.GetService (typeof (IDesignerHost));
			IComponentChangeService changeSvc = (IComponentChangeService)this.GetService (typeof (IComponentChangeService));
			// The transaction groups the whole removal into one undo step and is committed only
			// after all changes succeed.
			DesignerTransaction t = host.CreateTransaction ("Remove Page");
  
			if (selection.Parent is Wizard) {
				//Remove the WizardPage and associated controls completely and destroy them.
				Wizard wiz = selection.Parent as Wizard;
  
				//Notify we are changing things.
				changeSvc.OnComponentChanging (wiz, null);
  
				//Remove the WizardPage from the Wizard
				wiz.Pages.Remove (selection);
				// The page leaves both Pages and Controls, so neither keeps a destroyed component.
				wiz.Controls.Remove (selection);
  
				//Notify we have changed things
				changeSvc.OnComponentChanged (wiz, null, null, null);
  
				//Destory them.
				host.DestroyComponent (selection);
			}
			else { 
				//The Wizard page was not inserted in to a Wizard so you do not need to do all that removal
				//stuff
  
				changeSvc.OnComponentChanging (selection, null);
  
				selection.Dispose ();
  
				changeSvc.OnComponentChanged (selection, null, null, null);
			}
			t.Commit ();
		}
		#endregion
	}
}
