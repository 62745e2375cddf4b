using System.Collections.Generic;
using System.IO;
using System.Windows;
using Newtonsoft.Json;

namespace MMLibM;

/// <summary>
/// Keeps each home window's place and size, by window class, in UserRunConfig.json in the
/// program's folder.
/// </summary>
public class UserRunConfig
{
    private static readonly string file = Path.Combine(Constants.applicationPath, "UserRunConfig.json");

    private class Place
    {
        public double Left, Top, Width, Height;
        public bool Maximized;
    }

    /// <summary>
    /// Puts the window where it was when the program last closed, kept on the screens.
    /// </summary>
    public void Restore(Window window)
    {
        if (!Read().TryGetValue(window.GetType().FullName, out Place place))
            return;
        window.Left = place.Left;
        window.Top = place.Top;
        window.Width = place.Width;
        window.Height = place.Height;
        Display.NormalizeCoordinates(window);
        if (place.Maximized)
            window.WindowState = WindowState.Maximized;
    }

    /// <summary>
    /// A window that was never drawn has no place to keep.
    /// </summary>
    internal static void Save(Window window)
    {
        if (window.ActualWidth <= 0)
            return;
        Rect bounds = window.WindowState == WindowState.Normal ? Display.Place(window) : window.RestoreBounds;
        Dictionary<string, Place> all = Read();
        all[window.GetType().FullName] = new Place { Left = bounds.Left, Top = bounds.Top, Width = bounds.Width, Height = bounds.Height, Maximized = window.WindowState == WindowState.Maximized };
        try { File.WriteAllText(file, JsonConvert.SerializeObject(all, Formatting.Indented)); }
        catch (IOException) { }
        catch (System.UnauthorizedAccessException) { }
    }

    private static Dictionary<string, Place> Read()
    {
        return File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, Place>>(File.ReadAllText(file)) : new Dictionary<string, Place>();
    }
}
