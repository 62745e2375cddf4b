namespace MMLibW;

/// <summary>
/// The running program's ids and name as the start driver finds them.
/// </summary>
public static class Variables
{
    public static int applicationId = -1;
    public static int executableId = -1;
    public static string executableName = "";
}
