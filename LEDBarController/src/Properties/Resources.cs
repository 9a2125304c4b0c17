using System.Drawing;

namespace LEDBarController.Properties
{
    /// <summary>
    /// The colour strips that Colormap reads, embedded from src/Resources. CPU temperature reads
    /// one column per degree up to 100, so gree is 101 columns wide.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap led__1
        {
            get { return Load("led__1"); }
        }

        internal static Bitmap gradientColor
        {
            get { return Load("gradientColor"); }
        }

        internal static Bitmap gree
        {
            get { return Load("gree"); }
        }

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("LEDBarController.Properties." + name + ".png"));
        }
    }
}
