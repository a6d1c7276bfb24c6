namespace SolarEasySettingTool.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// The status lights that the rows of the PV tool show: CRIMSON for a unit that does not
    /// answer, GREEN for one that does. Both are read from Resources.resx.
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
                    resourceMan = new ResourceManager("SolarEasySettingTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap CRIMSON
        {
            get { return (Bitmap)ResourceManager.GetObject("CRIMSON"); }
        }

        internal static Bitmap GREEN
        {
            get { return (Bitmap)ResourceManager.GetObject("GREEN"); }
        }
    }
}
