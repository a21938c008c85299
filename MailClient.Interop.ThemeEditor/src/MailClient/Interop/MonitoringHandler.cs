using System;

namespace MailClient.Interop;

/// <summary>
/// Interop class providing access to .NETCore methods through .NET Framework and vice versa
/// </summary>
public class MonitoringHandler : MarshalByRefObject
{
	public DateTime LastChange { get; set; }

	public MonitoringHandler()
	{
		// Construction counts as a change, so LastChange is never left at its default value.
		UpdateLastChange();
	}

	/// <summary>
	/// Uses local time, so readers in another process compare against local clocks.
	/// </summary>
	public void UpdateLastChange()
	{
		LastChange = DateTime.Now;
	}
}
