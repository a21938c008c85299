using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
namespace MailClient.Resources.UI
{
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal class TaskDialog
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (TaskDialog.resourceMan == null)
				{
					ResourceManager resourceManager = new ResourceManager("MailClient.Resources.UI.TaskDialog", typeof(TaskDialog).Assembly);
					TaskDialog.resourceMan = resourceManager;
				}
				return TaskDialog.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return TaskDialog.resourceCulture;
			}
			set
			{
				TaskDialog.resourceCulture = value;
			}
		}

		internal static string Cancel
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("Cancel", TaskDialog.resourceCulture);
			}
		}

		internal static string Change
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("Change", TaskDialog.resourceCulture);
			}
		}

		internal static string CloSe
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("CloSe", TaskDialog.resourceCulture);
			}
		}

		internal static string No
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("No", TaskDialog.resourceCulture);
			}
		}

		internal static string NoAction
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("NoAction", TaskDialog.resourceCulture);
			}
		}

		internal static string Ok
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("Ok", TaskDialog.resourceCulture);
			}
		}

		internal static string Ok2
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("Ok2", TaskDialog.resourceCulture);
			}
		}

		internal static string Remove
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("Remove", TaskDialog.resourceCulture);
			}
		}

		internal static string Retry
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("Retry", TaskDialog.resourceCulture);
			}
		}

		internal static string Yes
		{
			get
			{
				return TaskDialog.ResourceManager.GetString("Yes", TaskDialog.resourceCulture);
			}
		}

		internal TaskDialog()
		{
		}
	}
}
