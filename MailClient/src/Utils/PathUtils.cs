using System;
using System.IO;

namespace MailClient.Utils
{
	/// <summary>
	/// Path comparison and clean-up helpers.
	/// </summary>
	public static class PathUtils
	{
		/// <summary>
		/// The absolute form of the path, without a trailing separator (except for a root).
		/// </summary>
		public static string GetFullPath(string path)
		{
			string fullPath = Path.GetFullPath(path);
			string trimmed = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return trimmed.Length == 0 || trimmed.EndsWith(Path.VolumeSeparatorChar.ToString(), StringComparison.Ordinal) ? fullPath : trimmed;
		}

		/// <summary>
		/// Whether both paths name the same file or folder, whether relative or absolute and with
		/// or without a trailing separator. Case counts where the file system is case sensitive.
		/// </summary>
		public static bool PointsToSameLocationAs(string path, string otherPath)
		{
			if (path == null || otherPath == null)
			{
				return path == otherPath;
			}
			StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return string.Equals(GetFullPath(path), GetFullPath(otherPath), comparison);
		}

		/// <summary>
		/// Replaces each character that a path may not contain with an underscore.
		/// </summary>
		public static string ReplaceInvalidPathCharsWithUnderscore(string path)
		{
			foreach (char invalid in Path.GetInvalidPathChars())
			{
				path = path.Replace(invalid, '_');
			}
			return path;
		}
	}
}
