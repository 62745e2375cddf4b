using System;
using System.Net.Http;
using MMLibD;
using Newtonsoft.Json;

namespace MMLibM;

/// <summary>
/// Calls to the music web service at Variables.musicServiceUrl.
/// </summary>
public class WebCall
{
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// Fetches the service's list of kind ("Playlists" or "Songs") into pack.MusicList.
    /// </summary>
    /// <returns>True->listed, false->the service could not be reached or sent no list; logged</returns>
    public bool MusicService(string kind, ref WebServiceMusicReturnModel pack)
    {
        try
        {
            string json = client.GetStringAsync(Variables.musicServiceUrl.TrimEnd('/') + "/" + kind).GetAwaiter().GetResult();
            pack = JsonConvert.DeserializeObject<WebServiceMusicReturnModel>(json);
            return pack != null && pack.MusicList != null;
        }
        catch (Exception ex)
        {
            LogMessage.Log(new LogMessageModel() { Location = "WebCall", SubLocation = kind, Message = ex.Message, SilentInd = true });
            return false;
        }
    }
}
