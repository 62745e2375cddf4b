using System.Windows;
using MMLibD;

namespace MMLibM;

public static class Menu
{
    public static void About(Window parent, AboutBoxModel about)
    {
        MessageBox.Show(parent, "About", parent.Title + "\n" + about.VersionRelease + "\n\n" + about.Trademark1Prefix + " is a trademark.", false);
    }

    /// <summary>
    /// Shows the agreement kept with the instructions, under the keyword "license-agreement".
    /// </summary>
    public static void LicenseAgreement(Window parent)
    {
        new Instructions(parent, "license-agreement", "License Agreement", Instructions.Read("license-agreement")).Show();
    }
}
