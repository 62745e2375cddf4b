using System;
using System.Windows;

namespace MMLibM;

public static class MessageBox
{
    /// <summary>
    /// Shows the message in a program; elsewhere it only goes to the log.
    /// </summary>
    public static void Show(string message)
    {
        if (MMLibD.Variables.clientIsWindowsApp)
            Popup(AppDomain.CurrentDomain.FriendlyName, message);
        else
            LogMessage.Write(message);
    }

    public static void Show(Window owner, string message)
    {
        Ask(owner, owner.Title, message, false);
    }

    /// <summary>
    /// With askYesNo, asks Yes or No and returns true for Yes; otherwise shows OK and returns true.
    /// </summary>
    public static bool Show(Window owner, string title, string message, bool askYesNo)
    {
        return Ask(owner, title, message, askYesNo);
    }

    internal static void Popup(string title, string message)
    {
        System.Windows.MessageBox.Show(message, title);
    }

    private static bool Ask(Window owner, string title, string message, bool askYesNo)
    {
        if (askYesNo)
            return System.Windows.MessageBox.Show(owner, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        System.Windows.MessageBox.Show(owner, message, title);
        return true;
    }
}
