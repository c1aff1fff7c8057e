namespace PELRILOR.Management.Properties
{
    /// <summary>
    /// Strongly typed access to the snap-in's images (src/Properties/Resources.resx). Each image
    /// is a blank placeholder of the same name.
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("PELRILOR.Management.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap _money
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("_money", resourceCulture); }
        }

        internal static System.Drawing.Bitmap databases
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("databases", resourceCulture); }
        }

        internal static System.Drawing.Bitmap db
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("db", resourceCulture); }
        }

        internal static System.Drawing.Bitmap user
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("user", resourceCulture); }
        }

        internal static System.Drawing.Bitmap group
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("group", resourceCulture); }
        }
    }
}
