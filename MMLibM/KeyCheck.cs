using System.Windows;
using System.Windows.Input;

namespace MMLibM;

public static class KeyCheck
{
    /// <summary>
    /// Sees every key pressed on a home window; Ctrl+Shift+V shows the build's version, release
    /// and date, plus any extra text.
    /// </summary>
    public static void DalraDor(string versionRelease, string applicationDate, string extra, KeyEventArgs e)
    {
        if (e.Key != Key.V || Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift))
            return;
        e.Handled = true;
        string text = versionRelease + "\n" + "Built " + applicationDate + (extra == "" ? "" : "\n" + extra);
        MessageBox.Show(Window.GetWindow((DependencyObject)e.Source), "Version", text, false);
    }
}
