namespace PELRILOR.Client.Properties
{
    /// <summary>
    /// Strongly typed access to the client's images (src/Properties/Resources.resx). Each image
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
                    resourceMan = new System.Resources.ResourceManager("PELRILOR.Client.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap icon_up
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_up", resourceCulture); }
        }

        internal static System.Drawing.Bitmap icon_dn
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("icon_dn", resourceCulture); }
        }

        internal static System.Drawing.Bitmap расходы
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("расходы", resourceCulture); }
        }

        internal static System.Drawing.Bitmap доходы
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("доходы", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Untitled_1
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Untitled_1", resourceCulture); }
        }

        internal static System.Drawing.Bitmap сейф
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("сейф", resourceCulture); }
        }

        internal static System.Drawing.Bitmap обязательства
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("обязательства", resourceCulture); }
        }

        internal static System.Drawing.Bitmap Book_StackOfReportsHS
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Book_StackOfReportsHS", resourceCulture); }
        }

        internal static System.Drawing.Bitmap FindHS
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("FindHS", resourceCulture); }
        }

        /// <summary>
        /// The program's icon, shared by the dialogs.
        /// </summary>
        internal static System.Drawing.Icon HB
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("HB", resourceCulture); }
        }
    }
}
