using System.Globalization;
using System.Windows.Media;

namespace LEDBarLibrary
{
    /// <summary>
    /// Colours are stored as "#AARRGGBB" strings, the form Color.ToString gives.
    /// </summary>
    public class HexStrHelper
    {
        public static string ToHex(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Takes "#AARRGGBB" or "#RRGGBB" (opaque), the "#" optional. Empty or malformed input
        /// returns false.
        /// </summary>
        public static bool ToColor(string hex, out Color color)
        {
            color = default(Color);
            if (string.IsNullOrEmpty(hex))
                return false;
            string digits = hex.TrimStart('#');
            uint argb;
            if ((digits.Length != 6 && digits.Length != 8)
                || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out argb))
                return false;
            if (digits.Length == 6)
                argb |= 0xFF000000;
            color = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            return true;
        }
    }
}
