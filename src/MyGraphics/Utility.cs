/*
 * Scales a colour's brightness by multiplying R, G and B by rate, rounding to the nearest integer
 * and clipping at 255. The result is opaque, while a rate of zero or less gives fully transparent
 * black.
 */
namespace MyGraphics
{
    class Utility
    {
        public static System.Drawing.Color ConvertColorBrightness(System.Drawing.Color color, double rate)
        {
            if (rate <= 0)
                return System.Drawing.Color.FromArgb(0, 0, 0, 0);

            // Adding 0.5 before truncating rounds to nearest. Example: R 201 times 0.5 is 100.5,
            // plus 0.5 gives 101.
            int r = (int)(color.R * rate + 0.5);
            int g = (int)(color.G * rate + 0.5);
            int b = (int)(color.B * rate + 0.5);
            if (r > 255) r = 255;
            if (g > 255) g = 255;
            if (b > 255) b = 255;

            return System.Drawing.Color.FromArgb(r, g, b);
        }
    }
}
