using System;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using MMLibD;

namespace MMLibM
{
    public static class SoundSongs
    {
        [DllImport("winmm.dll")]
        private static extern int waveOutGetNumDevs();

        /// <summary>
        /// Plays Sounds\keyword.wav from the program's folder. Without the file, a sound device or
        /// Windows it only logs, silently, and goes on.
        /// </summary>
        public static void Play(string keyword)
        {
            try
            {
                PlayFile(Path.Combine(Constants.applicationPath, "Sounds", keyword + ".wav"));
            }
            catch (Exception ex)
            {
                LogMessage.Log(new LogMessageModel { Location = "SoundSongs", Message = "Sound " + keyword + " not played: " + ex.Message, SilentInd = true });
            }
        }

        private static void PlayFile(string file)
        {
            if (waveOutGetNumDevs() == 0)
                throw new IOException("no sound device");
            new SoundPlayer(file).Play();
        }
    }
}
