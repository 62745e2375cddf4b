namespace BeldaTecExt
{
    /// <summary>
    /// Base class for this project's windows; adds nothing to the suite's MMLibM.WindowBase.
    /// </summary>
    public class WindowBase : MMLibM.WindowBase
    {
    }
}
