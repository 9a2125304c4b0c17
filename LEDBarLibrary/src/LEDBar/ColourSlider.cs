using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace LEDBar
{
    /// <summary>
    /// A slider over a colour bar. Value, from Minimum to Maximum, runs once round the hues: red,
    /// yellow, green, cyan, blue, magenta and back to red.
    /// </summary>
    public class ColourSlider : Slider
    {
        private static readonly Color[] Bar = { Colors.Red, Colors.Yellow, Colors.Lime, Colors.Cyan, Colors.Blue, Colors.Magenta, Colors.Red };

        public ColourSlider()
        {
            Minimum = 0;
            Maximum = 100;
            Background = new LinearGradientBrush(new GradientStopCollection(
                Bar.Select((colour, i) => new GradientStop(colour, (double)i / (Bar.Length - 1)))), 0);
        }

        /// <summary>
        /// The colour under the thumb; setting it moves the thumb to that colour's hue.
        /// </summary>
        public Color SelectedColour
        {
            get
            {
                double position = (Value - Minimum) / (Maximum - Minimum) * (Bar.Length - 1);
                int i = Math.Min((int)position, Bar.Length - 2);
                double t = position - i;
                return Color.FromRgb(Mix(Bar[i].R, Bar[i + 1].R, t), Mix(Bar[i].G, Bar[i + 1].G, t), Mix(Bar[i].B, Bar[i + 1].B, t));
            }
            set
            {
                Value = Minimum + Hue(value) / 360 * (Maximum - Minimum);
            }
        }

        private static byte Mix(byte from, byte to, double t)
        {
            return (byte)Math.Round(from + (to - from) * t);
        }

        private static double Hue(Color colour)
        {
            double max = Math.Max(colour.R, Math.Max(colour.G, colour.B));
            double delta = max - Math.Min(colour.R, Math.Min(colour.G, colour.B));
            if (delta == 0)
                return 0;
            double hue;
            if (max == colour.R)
                hue = (colour.G - colour.B) / delta;
            else if (max == colour.G)
                hue = 2 + (colour.B - colour.R) / delta;
            else
                hue = 4 + (colour.R - colour.G) / delta;
            return (hue * 60 + 360) % 360;
        }
    }
}
