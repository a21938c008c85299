using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MailClient.Utils
{
	/// <summary>
	/// Keeps the program's threads in the user interface culture of the program and tells the
	/// windows when that culture changes, so they can load their texts again.
	/// </summary>
	public sealed class CultureChanger
	{
		private static readonly CultureChanger instance = new CultureChanger();
		private readonly CultureInfo currentCulture;

		/// <summary>
		/// Raised after the culture has changed.
		/// </summary>
		public event EventHandler CultureChanged;

		private CultureChanger()
		{
			currentCulture = Thread.CurrentThread.CurrentUICulture;
		}

		public static CultureChanger Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The user interface culture of the program.
		/// </summary>
		public CultureInfo CurrentCulture
		{
			get { return currentCulture; }
		}

		/// <summary>
		/// Puts a thread in the program's culture, so resources it loads come in that language.
		/// </summary>
		public void AddThread(Thread thread)
		{
			thread.CurrentUICulture = currentCulture;
		}

		/// <summary>
		/// Applies the resources again to the components of <paramref name="owner"/> that are not
		/// controls (menu and tool strip items): each field of <paramref name="type"/> holding such
		/// a component gets the resources stored under the field's name.
		/// </summary>
		public void ScanNonControls(object owner, Type type, ComponentResourceManager resources)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				Component component = field.GetValue(owner) as Component;
				if (component != null && !(component is Control))
				{
					resources.ApplyResources(component, field.Name, currentCulture);
				}
			}
		}
	}
}
