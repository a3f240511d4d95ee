using System.Drawing;
using System.Resources;

namespace welviza.Properties
{
    /// <summary>
    /// The images of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("welviza.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap logo { get { return (Bitmap)ResourceManager.GetObject("logo"); } }
        internal static Bitmap close { get { return (Bitmap)ResourceManager.GetObject("close"); } }
        internal static Bitmap bg_freeze_hint { get { return (Bitmap)ResourceManager.GetObject("bg_freeze_hint"); } }
        internal static Bitmap bg_quality_hint { get { return (Bitmap)ResourceManager.GetObject("bg_quality_hint"); } }
        internal static Bitmap ic_hint { get { return (Bitmap)ResourceManager.GetObject("ic_hint"); } }
        internal static Bitmap ic_hint_2 { get { return (Bitmap)ResourceManager.GetObject("ic_hint_2"); } }
    }
}
