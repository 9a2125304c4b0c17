// Stand-in for the parts of PresentationCore (WPF) that the library and the controller call and
// Mono lacks: System.Windows.Media Color, Colors and ColorConverter. Used only at run time under
// Mono; the projects build against the real reference assemblies. Named colours are handed on to
// System.Drawing.
using System.Globalization;

namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }

        public bool Equals(Color color)
        {
            return A == color.A && R == color.R && G == color.G && B == color.B;
        }

        public override bool Equals(object o)
        {
            return o is Color && Equals((Color)o);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color color1, Color color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !color1.Equals(color2);
        }

        /// <summary>
        /// "#AARRGGBB", as WPF writes it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public sealed class Colors
    {
        public static Color Red { get { return Color.FromRgb(255, 0, 0); } }
    }

    public sealed class ColorConverter
    {
        /// <summary>
        /// Takes "#AARRGGBB", "#RRGGBB" or a colour name; anything else throws FormatException.
        /// </summary>
        public static object ConvertFromString(string value)
        {
            if (value == null)
                return null;
            string text = value.Trim();
            uint argb;
            if (text.StartsWith("#") && (text.Length == 7 || text.Length == 9)
                && uint.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out argb))
            {
                if (text.Length == 7)
                    argb |= 0xFF000000;
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            System.Drawing.Color named = System.Drawing.Color.FromName(text);
            if (!named.IsKnownColor)
                throw new FormatException("Token is not valid: " + value);
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }
}
