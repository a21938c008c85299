using System;

namespace MailClient.ErrorReporter
{
	/// <summary>
	/// How an error report is made: without a word to the user, as a report the user may send,
	/// or sent without asking.
	/// </summary>
	public enum ReporterMode
	{
		Silent,
		Safe,
		SendAutomatically
	}

	/// <summary>
	/// Reports an exception that the program caught but could not handle.
	/// </summary>
	public interface IErrorReporter
	{
		void ReportException(Exception exception, ReporterMode mode);
	}

	/// <summary>
	/// Makes the error reporters of the program.
	/// </summary>
	public interface IErrorReporterFactory
	{
		IErrorReporter Create();
	}

	/// <summary>
	/// Stand-in for the bug-report service: there is no service to send reports to here, so each
	/// report, whatever its mode, goes to the standard error output.
	/// </summary>
	public class ConsoleErrorReporterFactory : IErrorReporterFactory, IErrorReporter
	{
		public IErrorReporter Create()
		{
			return this;
		}

		public void ReportException(Exception exception, ReporterMode mode)
		{
			Console.Error.WriteLine("[{0}] {1}", mode, exception);
		}
	}
}
