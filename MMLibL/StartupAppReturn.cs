namespace MMLibL;

/// <summary>
/// What a start driver returns; on failure, where it failed and why.
/// </summary>
public class StartupAppReturn
{
    public bool ReturnStatus { get; set; } = false;
    public string FailedLocation { get; set; } = "";
    public string FailedMessage { get; set; } = "";
}
