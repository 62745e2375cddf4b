using System.Diagnostics;

namespace MMLibM;

public static class Browser
{
    /// <summary>
    /// Opens the address in the user's default browser.
    /// </summary>
    public static void Start(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
