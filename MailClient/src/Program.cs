using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.ErrorReporter;

namespace MailClient
{
	/// <summary>
	/// The program: its start (Program.Start.cs), the state of its run and the objects of the
	/// profile it runs on. The parts of the start that need optional parts of the program are in
	/// Program.*.cs beside it.
	/// </summary>
	public static partial class Program
	{
		private static readonly IErrorReporterFactory errorReporterFactory = new ConsoleErrorReporterFactory();

		/// <summary>
		/// Set once the profile is open and the main window made, just before the program runs.
		/// </summary>
		public static bool Initialized { get; private set; }

		/// <summary>
		/// Set once the program is closing; work queued for the window is skipped from then on.
		/// </summary>
		public static bool ShuttingDown { get; private set; }

		/// <summary>
		/// Set when the user quits before the main window runs; the start then ends without it.
		/// </summary>
		public static bool QuitBeforeRun { get; set; }

		/// <summary>
		/// The context the program runs in; its MainForm is the main window.
		/// </summary>
		public static ApplicationContext Context { get; private set; }

		/// <summary>
		/// The settings of the profile.
		/// </summary>
		public static Settings.Settings Settings
		{
			get { return MailClient.Settings.Settings.Instance; }
		}

		/// <summary>
		/// The profile folder, where its databases are, ending with a path separator.
		/// </summary>
		public static string DbLocation
		{
			get { return Settings == null ? null : Settings.GetValue("DBLocation", null); }
		}

		/// <summary>
		/// The folder of the program's own files.
		/// </summary>
		public static string ResourcePath
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		public static IErrorReporterFactory ErrorReporterFactory
		{
			get { return errorReporterFactory; }
		}

		/// <summary>
		/// The main window is closing: the other windows (a message being written, for one) close
		/// first, and one of them that stays open keeps the program running.
		/// </summary>
		public static void Context_LastFormClosing(object sender, FormClosingEventArgs e)
		{
			List<Form> others = new List<Form>();
			foreach (Form form in Application.OpenForms)
			{
				if (form != sender && (Context == null || form != Context.MainForm))
					others.Add(form);
			}
			foreach (Form form in others)
			{
				form.Close();
				if (!form.IsDisposed && form.Visible)
				{
					e.Cancel = true;
					return;
				}
			}
		}

		/// <summary>
		/// The main window closed: the program ends.
		/// </summary>
		public static void Context_LastFormClosed(object sender, FormClosedEventArgs e)
		{
			ShuttingDown = true;
			if (Context != null)
				Context.ExitThread();
		}
	}
}
