using System;
using System.Globalization;

namespace MMLibM;

public static class Functions
{
    /// <summary>
    /// Version and release come from the build date: the version is the year's last two digits
    /// with the month as hundredths, the release the day of the month. 31 Jan 2025 gives version
    /// 25.01, release 31 and "Version 25.01 Release 31".
    /// </summary>
    public static string VersionReleaseString(DateTime buildDate, out decimal version, out decimal release)
    {
        version = buildDate.Year % 100 + buildDate.Month / 100m;
        release = buildDate.Day;
        return "Version " + version.ToString("0.00", CultureInfo.InvariantCulture) + " Release " + release.ToString(CultureInfo.InvariantCulture);
    }
}
