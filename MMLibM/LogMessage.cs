using System;
using System.IO;
using System.Reflection;
using MMLibD;

namespace MMLibM;

/// <summary>
/// The suite's one log writer: one file a day per program in the Logs folder under the program's
/// folder, e.g. Logs\MelleVan-20250131.log.
/// </summary>
public static class LogMessage
{
    private static readonly object writing = new object();
    /// <summary>
    /// The program's name, which starts each of its log files' names.
    /// </summary>
    public static readonly string logName = Assembly.GetEntryAssembly()?.GetName().Name ?? "Application";

    /// <summary>
    /// Writes the message to the log, and shows it in a box too when it is not silent and a
    /// program's window is running.
    /// </summary>
    public static void Log(LogMessageModel model)
    {
        string where = model.SubLocation == "" ? model.Location : model.Location + "." + model.SubLocation;
        Write(where + ": " + model.Message + (model.Query == "" ? "" : "  Query: " + model.Query));
        if (!model.SilentInd && MMLibD.Variables.clientIsWindowsApp)
            MessageBox.Popup(model.Location, model.Message);
    }

    /// <summary>
    /// Appends one time-stamped line. A log that cannot be written is skipped, so logging never
    /// breaks the caller.
    /// </summary>
    public static void Write(string text)
    {
        string folder = Path.Combine(Constants.applicationPath, "Logs");
        lock (writing)
        {
            try
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, logName + DateTime.Now.ToString("-yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
