using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace MailClient.Utils
{
	/// <summary>
	/// Stream, structure and bit helpers shared across the program.
	/// </summary>
	public static class Utils
	{
		private const int bufferSize = 81920;

		/// <summary>
		/// The name under which this user's running instance is reachable by a second start
		/// (the start adds its profile to it).
		/// </summary>
		public static string InstanceString { get; set; } = "MailClient-" + Environment.UserName;

		/// <summary>
		/// Copies the rest of <paramref name="source"/> to <paramref name="destination"/>.
		/// </summary>
		public static void CopyStream(Stream source, Stream destination)
		{
			byte[] buffer = new byte[bufferSize];
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				destination.Write(buffer, 0, read);
			}
		}

		/// <summary>
		/// Copies like <see cref="CopyStream(Stream, Stream)"/> but stops when the worker is asked
		/// to cancel.
		/// </summary>
		/// <returns>false when the copy was cancelled, true when it ran to the end.</returns>
		public static bool CopyStream(Stream source, Stream destination, BackgroundWorker worker)
		{
			byte[] buffer = new byte[bufferSize];
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				if (worker.CancellationPending)
				{
					return false;
				}
				destination.Write(buffer, 0, read);
			}
			return true;
		}

		/// <summary>
		/// Reads a structure laid out as in memory (sequential, little endian) from the reader.
		/// </summary>
		public static T ReadStruct<T>(BinaryReader reader) where T : struct
		{
			byte[] bytes = reader.ReadBytes(Marshal.SizeOf(typeof(T)));
			if (bytes.Length < Marshal.SizeOf(typeof(T)))
			{
				throw new EndOfStreamException();
			}
			GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			try
			{
				return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>
		/// Gives the MIME type of a file extension (".png" gives "image/png"); unknown
		/// extensions give "application/octet-stream".
		/// </summary>
		public static string GetFileType(string extension)
		{
			return System.Web.MimeMapping.GetMimeMapping("file" + extension);
		}

		/// <summary>
		/// Counts the bits that are set.
		/// </summary>
		public static int BitCount(uint value)
		{
			int count = 0;
			while (value != 0)
			{
				value &= value - 1;
				count++;
			}
			return count;
		}
	}
}
