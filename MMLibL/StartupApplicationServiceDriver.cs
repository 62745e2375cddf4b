namespace MMLibL
{
    /// <summary>
    /// The start driver that takes no window (RenteTor's); it does what the main driver does.
    /// </summary>
    public class StartupApplicationServiceDriver
    {
        public StartupAppReturn LetsGo(string directoryName, string executableKeyword, int unused3, int unused4)
        {
            return new StartupApplicationMainDriver().LetsGo(null, directoryName, executableKeyword);
        }
    }
}
