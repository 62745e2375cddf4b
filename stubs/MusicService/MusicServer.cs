// Stand-in for the music web service that MMLibM.WebCall.MusicService calls (the real service
// cannot be had). On 127.0.0.1 it answers GET /Playlists with the sub-folders of a folder and
// GET /Songs with the files under it, as {"MusicList":[{"MusicKeyword":..,"MusicName":..}]}.
// Usage: MusicService <port> <folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MusicService
{
    public static class MusicServer
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Music service stand-in on http://127.0.0.1:" + args[0] + "/ for " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string folder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    try { Answer(listener.GetContext(), folder); } catch (Exception) { }
                }
            });
            return listener;
        }

        // A playlist's keyword is its folder name, a song's its path under the folder.
        static void Answer(HttpListenerContext context, string folder)
        {
            try
            {
                string kind = context.Request.Url.AbsolutePath.Trim('/').ToLower();
                bool songs = kind == "songs";
                if (!songs && kind != "playlists")
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                string[] paths = songs ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : Directory.GetDirectories(folder);
                var list = paths.Select(p => new { MusicKeyword = Path.GetRelativePath(folder, p), MusicName = songs ? Path.GetFileNameWithoutExtension(p) : Path.GetFileName(p) }).OrderBy(m => m.MusicKeyword);
                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { MusicList = list }));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
