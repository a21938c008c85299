using System.Globalization;
using System.Resources;

namespace MailClient.Utils;

/// <summary>
/// Provides utilities related to resource localization and management.
/// </summary>
public static class ResourcesUtils
{
	/// <summary>
	/// Determines whether a specified resource, identified by its name, is localized
	/// in the current culture by comparing its value to its invariant counterpart.
	/// </summary>
	/// <param name="manager">The <see cref="ResourceManager"/> responsible for managing the resources.</param>
	/// <param name="name">The name of the resource to check for localization.</param>
	/// <returns>
	/// <c>true</c> if the resource is identified as localized; otherwise, <c>false</c>.
	/// </returns>
	public static bool IsResourceLocalized(ResourceManager manager, string name)
	{
		// English is always reported as localized, since it is treated as the same as the
		// invariant text.
		if (CultureChanger.Instance.CurrentCulture.TwoLetterISOLanguageName == "en")
		{
			return true;
		}
		// A translation that matches the invariant text word for word is also counted as not
		// localized.
		return manager.GetString(name) != manager.GetString(name, CultureInfo.InvariantCulture);
	}
}
