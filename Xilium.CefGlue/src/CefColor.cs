/*
 * Packs a colour into one uint with alpha in the top byte and blue in the lowest; each getter
 * shifts its byte down and truncates.
 */
namespace Xilium.CefGlue
{
	/// <summary>
	///     Represents a 32-bit ARGB color value.
	/// </summary>
	public struct CefColor
	{
		private uint _value;

		public CefColor(uint argb)
		{
			_value = argb;
		}


		public CefColor(byte alpha, byte red, byte green, byte blue)
		{
            // For example, (255, 0, 128, 0) packs to 0xFF008000.
            _value = (uint)(alpha << 24
					| red   << 16
					| green <<  8
					| blue  <<  0);
		}


		public byte A
		{
			get { return (byte)((_value >> 24)); }
		}


		public byte R
		{
			get { return (byte)((_value >> 16)); }
		}


		public byte G
		{
			get { return (byte)((_value >> 8)); }
		}


		public byte B
		{
			get { return (byte)((_value >> 0)); }
		}


		public uint ToArgb()
		{
			return _value;
		}
	}
}
