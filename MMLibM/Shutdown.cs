using System.Windows;

namespace MMLibM;

public static class Shutdown
{
    public static void ExitApplication(Window window)
    {
        ExitApplication(window, 0);
    }

    /// <summary>
    /// Called while the program's home window is closing: keeps its place for the next start
    /// (UserRunConfig.Restore), then ends the program, closing its other windows, with the exit
    /// code.
    /// </summary>
    public static void ExitApplication(Window window, int exitCode)
    {
        UserRunConfig.Save(window);
        LogMessage.Write(window.Title + " closed, exit code " + exitCode);
        Application.Current.Shutdown(exitCode);
    }
}
