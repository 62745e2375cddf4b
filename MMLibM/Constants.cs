using System;

namespace MMLibM;

public static class Constants
{
    /// <summary>
    /// The program's folder, ending in a separator, so names can be appended to it.
    /// </summary>
    public static readonly string applicationPath = AppContext.BaseDirectory;
    /// <summary>
    /// How many log files the start drivers keep.
    /// </summary>
    public static int logFileCountLimit = 30;
}
