using System.Collections.Generic;
using MMLibD;

namespace MMLibM;

/// <summary>
/// Process-wide state; the start drivers fill the company, user and database values.
/// </summary>
public static class Variables
{
    public static List<DatabaseModel> databases = new List<DatabaseModel>();
    public static int companyId = 0;
    public static int userId = 0;
    /// <summary>
    /// Nothing reads it from a file or setting, and nothing sets it.
    /// </summary>
    public static int licenseId = 0;
    public static string mainConnectionString = "";
    public static string mainDatabaseServer = "";
    public static string mainDatabaseName = "";
    public static string mainDatabasePurpose = "";
    /// <summary>
    /// The music web service's address, from the start file (MMLibM.WebCall).
    /// </summary>
    public static string musicServiceUrl = "";
    /// <summary>
    /// What a home window shows when a child window returns to it; the error flag starts and
    /// resets to true.
    /// </summary>
    public static string homeReturningMessage = "";
    public static bool homeReturningError = true;
    public static bool GoHome = false;
    /// <summary>
    /// The window or class at work, for the log.
    /// </summary>
    public static string traceLocale = "";
}
