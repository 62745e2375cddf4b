using System;

namespace MMLibD;

public static class Constants
{
    /// <summary>
    /// Sentinels for "no date" and "no end". Both lie inside SQL Server's datetime range
    /// (1753-01-01 to 9999-12-31) on whole days, so they bind as parameters and compare equal after
    /// a round trip.
    /// </summary>
    public static readonly DateTime emptyDate = new DateTime(1900, 1, 1);
    public static readonly DateTime ultimateDate = new DateTime(9999, 12, 31);
    /// <summary>
    /// One day: the shift UserAutomationWorkflowReadWrite adds to a stored time offset.
    /// </summary>
    public static readonly TimeSpan span24Hours = new TimeSpan(24, 0, 0);
}
