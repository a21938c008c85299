// Stand-in for the macOS host (Xamarin.Mac, AudioToolbox): opens a sound file for its format and
// length by reading the headers of WAVE, AIFF/AIFC, CAF and MP3 files.
using System;
using System.IO;
using System.Text;
using Foundation;

namespace AudioToolbox
{
	/// <summary>
	/// Only headers of WAVE, AIFF/AIFC, CAF and MP3 files are parsed here, so a file of any other
	/// type that Core Audio could open fails here with UnsupportedFileType.
	/// </summary>
	public enum AudioFileType
	{
		AIFF = 0x41494646,
		AIFC = 0x41494643,
		WAVE = 0x57415645,
		CAF = 0x63616666,
		MP3 = 0x4d504733,
	}

	public enum AudioFormatType
	{
		LinearPCM = 0x6c70636d,
		AppleIMA4 = 0x696d6134,
		ULaw = 0x756c6177,
		ALaw = 0x616c6177,
		MPEGLayer3 = 0x2e6d7033,
		Other = 0,
	}

	public enum AudioFileError
	{
		Success = 0,
		UnsupportedFileType = 0x7479703f,
		InvalidFile = 0x64746121,
		FileNotFound = -43,
	}

	public struct AudioStreamBasicDescription
	{
		public double SampleRate;
		public AudioFormatType Format;
		public int ChannelsPerFrame;
		public int BitsPerChannel;
	}

	public class AudioFile : IDisposable
	{
		AudioFile(AudioFileType fileType, AudioStreamBasicDescription format, double duration)
		{
			FileType = fileType;
			DataFormat = format;
			EstimatedDuration = duration;
		}

		public AudioFileType FileType { get; }

		public AudioStreamBasicDescription? DataFormat { get; }

		public double EstimatedDuration { get; }

		/// <summary>
		/// The file is opened, its headers are read and it is closed again before this returns. A
		/// file that is cut short or malformed gives InvalidFile with null rather than an
		/// exception.
		/// </summary>
		public static AudioFile OpenRead(NSUrl url, out AudioFileError error)
		{
			error = AudioFileError.Success;
			if (!File.Exists(url.Path))
			{
				error = AudioFileError.FileNotFound;
				return null;
			}
			try
			{
				using (var reader = new BinaryReader(File.OpenRead(url.Path)))
				{
					var file = Read(reader);
					if (file == null)
						error = AudioFileError.UnsupportedFileType;
					return file;
				}
			}
			catch (Exception ex) when (ex is EndOfStreamException || ex is IOException || ex is ArgumentException || ex is DivideByZeroException)
			{
				error = AudioFileError.InvalidFile;
				return null;
			}
		}

		/// <summary>
		/// Does nothing here, because no file stays open. In Xamarin.Mac this closes the native
		/// audio file.
		/// </summary>
		public void Dispose()
		{
		}

		static string FourCC(BinaryReader r) => Encoding.ASCII.GetString(r.ReadBytes(4));

		static uint BE32(BinaryReader r) { var b = r.ReadBytes(4); return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }

		static ulong BE64(BinaryReader r) => (ulong)BE32(r) << 32 | BE32(r);

		static int BE16(BinaryReader r) { var b = r.ReadBytes(2); return b[0] << 8 | b[1]; }

		static AudioFile Read(BinaryReader r)
		{
			var stream = r.BaseStream;
			var magic = FourCC(r);
			if (magic == "RIFF")
			{
				r.ReadUInt32();
				if (FourCC(r) != "WAVE")
					return null;
				var format = new AudioStreamBasicDescription();
				uint byteRate = 0;
				while (stream.Position + 8 <= stream.Length)
				{
					var id = FourCC(r);
					var size = r.ReadUInt32();
					var next = stream.Position + size + (size & 1);
					if (id == "fmt ")
					{
						var tag = r.ReadUInt16();
						format.Format = tag == 1 || tag == 3 || tag == 0xfffe ? AudioFormatType.LinearPCM : tag == 6 ? AudioFormatType.ALaw : tag == 7 ? AudioFormatType.ULaw : tag == 0x11 ? AudioFormatType.AppleIMA4 : AudioFormatType.Other;
						format.ChannelsPerFrame = r.ReadUInt16();
						format.SampleRate = r.ReadUInt32();
						byteRate = r.ReadUInt32();
						r.ReadUInt16();
						format.BitsPerChannel = r.ReadUInt16();
					}
					else if (id == "data")
						return new AudioFile(AudioFileType.WAVE, format, byteRate == 0 ? 0 : Math.Min(size, stream.Length - stream.Position) / (double)byteRate);
					stream.Position = next;
				}
				return null;
			}
			if (magic == "FORM")
			{
				BE32(r);
				var kind = FourCC(r);
				if (kind != "AIFF" && kind != "AIFC")
					return null;
				while (stream.Position + 8 <= stream.Length)
				{
					var id = FourCC(r);
					var size = BE32(r);
					var next = stream.Position + size + (size & 1);
					if (id == "COMM")
					{
						var format = new AudioStreamBasicDescription { ChannelsPerFrame = BE16(r) };
						var frames = BE32(r);
						format.BitsPerChannel = BE16(r);
						// 80-bit extended float: sign and exponent, then a 64-bit mantissa.
						var exponent = BE16(r) & 0x7fff;
						var mantissa = BE64(r);
						format.SampleRate = mantissa * Math.Pow(2, exponent - 16383 - 63);
						var compression = kind == "AIFC" ? FourCC(r) : "NONE";
						format.Format = compression == "NONE" || compression == "sowt" || compression == "fl32" ? AudioFormatType.LinearPCM : compression == "ima4" ? AudioFormatType.AppleIMA4 : compression == "ulaw" ? AudioFormatType.ULaw : compression == "alaw" ? AudioFormatType.ALaw : AudioFormatType.Other;
						// An ima4 frame count is in packets of 64 samples.
						var sampleFrames = format.Format == AudioFormatType.AppleIMA4 ? frames * 64.0 : frames;
						return new AudioFile(kind == "AIFC" ? AudioFileType.AIFC : AudioFileType.AIFF, format, format.SampleRate == 0 ? 0 : sampleFrames / format.SampleRate);
					}
					stream.Position = next;
				}
				return null;
			}
			if (magic == "caff")
			{
				r.ReadBytes(4);
				var format = new AudioStreamBasicDescription();
				uint bytesPerPacket = 0, framesPerPacket = 0;
				long validFrames = -1;
				while (stream.Position + 12 <= stream.Length)
				{
					var id = FourCC(r);
					var size = (long)BE64(r);
					var next = size < 0 ? stream.Length : stream.Position + size;
					if (id == "desc")
					{
						format.SampleRate = BitConverter.Int64BitsToDouble((long)BE64(r));
						var formatId = FourCC(r);
						format.Format = formatId == "lpcm" ? AudioFormatType.LinearPCM : formatId == "ima4" ? AudioFormatType.AppleIMA4 : formatId == "ulaw" ? AudioFormatType.ULaw : formatId == "alaw" ? AudioFormatType.ALaw : formatId == ".mp3" ? AudioFormatType.MPEGLayer3 : AudioFormatType.Other;
						BE32(r);
						bytesPerPacket = BE32(r);
						framesPerPacket = BE32(r);
						format.ChannelsPerFrame = (int)BE32(r);
						format.BitsPerChannel = (int)BE32(r);
					}
					else if (id == "pakt")
					{
						BE64(r);
						validFrames = (long)BE64(r);
					}
					else if (id == "data")
					{
						var dataBytes = (next - stream.Position) - 4;
						double frames = validFrames >= 0 ? validFrames : bytesPerPacket == 0 ? 0 : dataBytes / (double)bytesPerPacket * framesPerPacket;
						return new AudioFile(AudioFileType.CAF, format, format.SampleRate == 0 ? 0 : frames / format.SampleRate);
					}
					stream.Position = next;
				}
				return null;
			}
			return ReadMp3(r);
		}

		static readonly int[] mp3Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
		static readonly int[] mp3SampleRates = { 44100, 48000, 32000 };

		/// <summary>An MPEG-1 layer III file: its length from the size and the first frame's bit rate.</summary>
		static AudioFile ReadMp3(BinaryReader r)
		{
			var stream = r.BaseStream;
			stream.Position = 0;
			long start = 0;
			var head = r.ReadBytes(10);
			if (head.Length == 10 && head[0] == 'I' && head[1] == 'D' && head[2] == '3')
				start = 10 + (head[6] << 21 | head[7] << 14 | head[8] << 7 | head[9]);
			stream.Position = start;
			var header = r.ReadBytes(4);
			if (header.Length < 4 || header[0] != 0xff || (header[1] & 0xfe) != 0xfa)
				return null;
			var bitrate = mp3Bitrates[Math.Min(header[2] >> 4, 14)];
			var sampleRate = mp3SampleRates[Math.Min((header[2] >> 2) & 3, 2)];
			var format = new AudioStreamBasicDescription { Format = AudioFormatType.MPEGLayer3, SampleRate = sampleRate, ChannelsPerFrame = (header[3] >> 6) == 3 ? 1 : 2 };
			return new AudioFile(AudioFileType.MP3, format, bitrate == 0 ? 0 : (stream.Length - start) * 8.0 / (bitrate * 1000));
		}
	}
}
