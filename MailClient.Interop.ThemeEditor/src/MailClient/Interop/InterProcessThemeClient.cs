/*
 * Ignores dbLocation: always reports a previous instance, connects by returning a new
 * AppleEventClient, and gives an empty pipe name.
 */
namespace MailClient.Interop;

public class InterProcessThemeClient
{
	public static IThemeEditorApplication ConnectToPreviousInstance(string dbLocation)
	{
		return new AppleEventClient();
	}

	public static bool PreviousInstanceExists(string dbLocation)
	{
		return true;
	}

	public static string GetPipeName(string dbLocation)
	{
		return string.Empty;
	}
}
