using System;
using System.Windows;

namespace MMLibM;

/// <summary>
/// Window placement: a child window that replaces its parent takes the parent's place and size,
/// and hands them back when it returns.
/// </summary>
public static class Display
{
    /// <summary>
    /// Centres the dialog on its parent (the dialogs' XAML asks for CenterOwner).
    /// </summary>
    public static void CenterDialogCoordinates(Window parent, Window dialog)
    {
        dialog.Owner = parent;
        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    public static void CloneWindowCoordinates(Window from, Window to)
    {
        Rect place = from.WindowState == WindowState.Normal ? Place(from) : from.RestoreBounds;
        to.WindowStartupLocation = WindowStartupLocation.Manual;
        to.Left = place.Left;
        to.Top = place.Top;
        to.Width = place.Width;
        to.Height = place.Height;
        to.WindowState = from.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
    }

    /// <summary>
    /// The parent takes back the place and size of the child that is returning to it.
    /// </summary>
    public static void RestoreWindowCoordinates(Window child, Window parent)
    {
        CloneWindowCoordinates(child, parent);
    }

    /// <summary>
    /// Places a pop-out window down and to the right of its parent instead of on top of it.
    /// </summary>
    public static void OffsetWindowCoordinates(Window parent, Window child)
    {
        child.WindowStartupLocation = WindowStartupLocation.Manual;
        child.Left = parent.Left + 40;
        child.Top = parent.Top + 40;
    }

    /// <summary>
    /// Brings a window that lies partly off the screens back onto them, shrinking it if it is
    /// larger than they are.
    /// </summary>
    public static void NormalizeCoordinates(Window window)
    {
        Rect place = Place(window);
        double left = SystemParameters.VirtualScreenLeft, top = SystemParameters.VirtualScreenTop;
        double width = SystemParameters.VirtualScreenWidth, height = SystemParameters.VirtualScreenHeight;
        if (place.Width > width) window.Width = place.Width = width;
        if (place.Height > height) window.Height = place.Height = height;
        window.Left = Math.Max(left, Math.Min(place.Left, left + width - place.Width));
        window.Top = Math.Max(top, Math.Min(place.Top, top + height - place.Height));
    }

    /// <summary>
    /// Where the window is and its size as drawn, or as designed before it has been drawn.
    /// </summary>
    internal static Rect Place(Window window)
    {
        return new Rect(window.Left, window.Top,
            window.ActualWidth > 0 ? window.ActualWidth : window.Width,
            window.ActualHeight > 0 ? window.ActualHeight : window.Height);
    }
}
