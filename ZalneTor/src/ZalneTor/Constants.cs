/*
 * Compile-time string constants for this program; HomeWindow passes executableKeyword to the
 * startup driver.
 */
namespace ZalneTor
{
    public static class Constants
    {
        /// <summary>
        /// HomeWindow passes this to StartupApplicationMainDriver.LetsGo as the executable keyword.
        /// </summary>
        public const string executableKeyword = "ZalneTor";
        public const string pageTitle = "RenteTor: Administraction";
        public const string debugOrRelease = "Release";
        public const string debugDisplay = "";
    }
}
