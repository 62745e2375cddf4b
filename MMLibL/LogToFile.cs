namespace MMLibL;

public static class LogToFile
{
    /// <summary>
    /// One line in the program's log, through the suite's one writer.
    /// </summary>
    public static void LogActivity(string message)
    {
        MMLibM.LogMessage.Write(message);
    }
}
