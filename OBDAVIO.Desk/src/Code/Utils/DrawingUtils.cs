/*
 * Parses a color string into an opaque Color: a leading # means hexadecimal RRGGBB, otherwise a
 * decimal integer whose lowest byte is red.
 */
using System;
using System.Drawing;

namespace OBDAVIO.Desk.Code.Utils
{
    public static class DrawingUtils
    {
        public static Color ConvertToColor(String clrs)
        {
            int b;
            int g;
            int r;
            int rgb;

            if (clrs.StartsWith("#"))
            {
                // Example: #FF8000 gives r 255, g 128, b 0.
                rgb = Convert.ToInt32(clrs.Substring(1), 16);
                r = (rgb >> 16) & 0xff;
                g = (rgb >> 8) & 0xff;
                b = rgb & 0xff;
            }
            else
            {
                // Decimal 255 yields pure red; malformed text makes Convert.ToInt32 throw.
                rgb = Convert.ToInt32(clrs);
                r = rgb & 0xff;
                g = (rgb >> 8) & 0xff;
                b = (rgb >> 16) & 0xff;
            }

            return System.Drawing.Color.FromArgb(r, g, b);
        }
    }
}
