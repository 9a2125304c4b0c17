/*
 * Maps numbers to colours by sampling a bitmap gradient. The mode given to the constructor picks
 * one of three bitmap resources. GetColor reads the pixel in the middle row at a column, either
 * given directly or scaled from an offset over a length. Both overloads return false with Red when
 * no bitmap is loaded; Close disposes the bitmap.
 */
using System.Drawing;

namespace LEDBarController
{
    public class Colormap
    {
        public enum Mode
        {
            Audio,
            GradientColor,
            CPUTemp
        };

        private Bitmap CurrentColormap;

        public Mode CurMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Width of the loaded bitmap in pixels, or 0 when none is loaded.
        /// </summary>
        public int Size
        {
            get
            {
                if (CurrentColormap != null)
                {
                    return CurrentColormap.Width;
                }

                return 0;
            }
        }

        public Colormap(Mode mode)
        {
            CurMode = mode;
            Init(mode);
        }

        /// <summary>
        /// x_pos is used directly as the column. Values past the right edge clamp to the last
        /// column: 150 on a 100-pixel map reads column 99.
        /// </summary>
        public bool GetColor(int x_pos, out System.Windows.Media.Color color)
        {
            color = System.Windows.Media.Colors.Red;

            Bitmap bitmap = CurrentColormap;
            if (bitmap == null)
            {
                return false;
            }

            double width = bitmap.Width;
            if (width != double.NegativeInfinity)
            {
                color = GetColor(bitmap, x_pos);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scales the offset over the length to the width: offset 50, length 100 and width 256 give
        /// column 128. An offset below 0, or equal to or above the length, returns false with Red.
        /// </summary>
        public bool GetColor(double scale_offset, double scale_Length, out System.Windows.Media.Color color)
        {
            color = System.Windows.Media.Colors.Red;

            if (scale_offset < 0 || scale_offset >= scale_Length)
            {
                return false;
            }

            Bitmap bitmap = CurrentColormap;
            if (bitmap == null)
            {
                return false;
            }

            double width = bitmap.Width;
            if (width != double.NegativeInfinity)
            {
                int x_pos = (int)(scale_offset / scale_Length * width);
                color = GetColor(bitmap, x_pos);
                return true;
            }

            return false;
        }

        public void Close()
        {
            if (CurrentColormap != null)
            {
                CurrentColormap.Dispose();
            }
        }

        /// <summary>
        /// A mode outside the three cases leaves the bitmap null, so every GetColor call returns
        /// false.
        /// </summary>
        private void Init(Mode mode)
        {
            switch (mode)
            {
                case Mode.Audio:
                    CurrentColormap = new Bitmap(Properties.Resources.led__1);
                    break;
                case Mode.GradientColor:
                    CurrentColormap = new Bitmap(Properties.Resources.gradientColor);
                    break;
                case Mode.CPUTemp:
                    CurrentColormap = new Bitmap(Properties.Resources.gree);
                    break;
            }
        }

        /// <summary>
        /// Only the right edge is clamped. The pixel from row Height / 2 is converted to a WPF
        /// colour with full alpha.
        /// </summary>
        private System.Windows.Media.Color GetColor(Bitmap bitmap, int x_pos)
        {
            if (x_pos >= bitmap.Width)
            {
                x_pos = bitmap.Width - 1;
            }

            Color pixel = bitmap.GetPixel(x_pos, bitmap.Height / 2);
            return System.Windows.Media.Color.FromRgb(pixel.R, pixel.G, pixel.B);
        }
    }
}
