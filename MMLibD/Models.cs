using System.Collections.Generic;

namespace MMLibD;

public class AboutBoxModel
{
    public string VersionRelease { get; set; } = "";
    public string Trademark1Prefix { get; set; } = "";
}

/// <summary>
/// One database of the start file. Keyword is "main" or "automation", AccessMethod "sqlserver",
/// and DatabasePurpose a label such as DEV, UAT, PROD or ADMIN.
/// </summary>
public class DatabaseModel
{
    public string Keyword { get; set; } = "";
    public string AccessMethod { get; set; } = "";
    public string DatabasePurpose { get; set; } = "";
    public string DatabaseServer { get; set; } = "";
    public string DatabaseName { get; set; } = "";
    public string ConnectionString { get; set; } = "";
}

/// <summary>
/// A message for MMLibM.LogMessage.Log; a silent one is only written to the log.
/// </summary>
public class LogMessageModel
{
    public string Location { get; set; } = "";
    public string SubLocation { get; set; } = "";
    public string Message { get; set; } = "";
    public string Query { get; set; } = "";
    public bool SilentInd { get; set; } = false;
}

public class RefSoundModel
{
    public int SoundId { get; set; } = -1;
    public string SoundKeyword { get; set; } = "";
    public string SoundName { get; set; } = "";
}

public class SetupAutomationFrequencyModel
{
    public int FrequencyId { get; set; } = -1;
    public string FrequencyName { get; set; } = "";
    public string FrequencyKeyword { get; set; } = "";
    public string Description { get; set; } = "";
}

public class SetupMusicModel
{
    public string MusicKeyword { get; set; } = "";
    public string MusicName { get; set; } = "";
}

public class WebServiceMusicReturnModel
{
    public List<SetupMusicModel> MusicList { get; set; } = new List<SetupMusicModel>();
}
