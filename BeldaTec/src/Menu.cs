using MMLibM;
using System.Windows;

namespace BeldaTec
{
    /// <summary>
    /// Each handler takes the parent window, and only About and License pass it on.
    /// </summary>
    public static class Menu
    {
        #region Methods

        /// <summary>
        /// This routine displays about box
        /// </summary>
        /// <param name="parent">Parent window</param>
        public static void About(Window parent)
        {
            // Read configuration properties
            MMLibD.AboutBoxModel about = new MMLibD.AboutBoxModel();
            about.VersionRelease = Constants.versionRelease;
            // The single quotes are part of the string and are shown as written.
            about.Trademark1Prefix = "'DalraDor Automation'";
            // MMLibM.Menu is fully qualified because this class is also named Menu. Here the name
            // would resolve to BeldaTec.Menu.
            MMLibM.Menu.About(parent, about);
        }

        /// <summary>
        /// Contact page
        /// </summary>
        /// <param name="parent">Parent window</param>
        public static void ContactDalraDor(Window parent)
        {
            // The link opens through Browser.Start and does not use the parent window.
            Browser.Start("https://vendor.example/Home/Contact");
        }

        /// <summary>
        /// DalraDor website
        /// </summary>
        /// <param name="parent">Parent window</param>
        public static void DalraDorWebsite(Window parent)
        {
            Browser.Start("https://vendor.example");
        }

        /// <summary>
        /// Terms of service
        /// </summary>
        /// <param name="parent">Parent window</param>
        public static void Legal(Window parent)
        {
        }

        /// <summary>
        /// License agreement
        /// </summary>
        /// <param name="parent">Parent window</param>
        public static void License(Window parent)
        {
            // Display the license agreement
            MMLibM.Menu.LicenseAgreement(parent);
        }

        /// <summary>
        /// Privacy report
        /// </summary>
        /// <param name="parent">Parent window</param>
        public static void Privacy(Window parent)
        {
        }

        #endregion
    }
}
