namespace MMLibD;

public static class Variables
{
    /// <summary>
    /// Set only by the programs' home windows; message and log helpers show a box only when true.
    /// </summary>
    public static bool clientIsWindowsApp = false;
}
