using System.Drawing;
using System.Resources;

namespace dive.Properties
{
    /// <summary>
    /// The images of Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager _manager = new ResourceManager("dive.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap TL
        {
            get { return (Bitmap)_manager.GetObject("TL"); }
        }

        internal static Bitmap TLLoading
        {
            get { return (Bitmap)_manager.GetObject("TLLoading"); }
        }
    }
}
