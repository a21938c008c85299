/*
 * Design-time designer for a parent control. It removes the BackgroundImage property from the
 * property list the designer exposes, so the property is not offered at design time.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace MailClient.UI.Wizard
{
	public class InfoContainerDesigner : ParentControlDesigner
	{
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);

			if (properties.Contains("BackgroundImage"))
			{
				properties.Remove("BackgroundImage");
			}
		}
	}
}
