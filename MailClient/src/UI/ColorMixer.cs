using System.Drawing;

namespace MailClient.UI
{
    public static class ColorMixer
    {
        /// <summary>
        /// Mixes two colors in the ratio 1:1.
        /// </summary>
        public static Color MixHalf(Color a, Color b)
        {
            // Halves each 8-bit channel separately in one int operation. Masking with 0xfe before
            // shifting stops a bit from spilling into the next channel. The last term adds 1 back
            // when both low bits are set. For example, channels 201 and 101 give 100 + 50 + 1 =
            // 151.
            int A = a.ToArgb();
            int B = b.ToArgb();

            return Color.FromArgb(unchecked((int)(((uint)A & 0xfefefefeu) >> 1) + (int)(((uint)B & 0xfefefefeu) >> 1) + (A & B & 0x01010101)));
        }

        /// <summary>
        /// Mixes two colors in the given ratio
        /// </summary>
        public static Color Mix(Color a, Color b, float ratio)
        {
            // ratio weights a: 1 returns a, 0 returns b. Exactly 0.5 uses the integer path. Values
            // outside 0..1 can give channels that FromArgb rejects.
            if (ratio == 0.5f)
                return MixHalf(a, b);
            return Color.FromArgb((int)(a.A * ratio + b.A * (1 - ratio)), (int)(a.R * ratio + b.R * (1 - ratio)), (int)(a.G * ratio + b.G * (1 - ratio)), (int)(a.B * ratio + b.B * (1 - ratio)));
        }
    }
}
