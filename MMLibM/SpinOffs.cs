using System;
using System.Diagnostics;
using System.IO;
using MMLibD;

namespace MMLibM
{
    public class SpinOffs
    {
        public bool SpinMine(string keyword, out string message, out string information)
        {
            return SpinMine(keyword, "", out message, out information);
        }

        /// <summary>
        /// Starts the suite's program named by the keyword (mellevan, selnotec, ...), which the
        /// build puts in this program's folder as keyword.exe. message is the short answer,
        /// information the program file and arguments, or why it did not start.
        /// </summary>
        public bool SpinMine(string keyword, string arguments, out string message, out string information)
        {
            string file = Path.Combine(Constants.applicationPath, keyword + ".exe");
            information = (file + " " + arguments).Trim();
            if (!File.Exists(file))
            {
                message = "The program '" + keyword + "' is not installed";
                return false;
            }
            try
            {
                Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = Constants.applicationPath });
                message = "The program '" + keyword + "' is starting";
                return true;
            }
            catch (Exception ex)
            {
                message = "The program '" + keyword + "' did not start";
                information = ex.Message;
                LogMessage.Log(new LogMessageModel { Location = "SpinOffs", Message = message + ": " + ex.Message, SilentInd = true });
                return false;
            }
        }
    }
}
