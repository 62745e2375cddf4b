using System.Windows;

using MMLibM;

namespace MMLibIdle
{
    /// <summary>
    /// Opens the parameter dialog of an idle helper and hands back the parameters it builds.
    /// </summary>
    public class IdleAssistDriver
    {
        /// <summary>
        /// parameters goes in to the dialog and is replaced by its result only when it is saved.
        /// </summary>
        /// <returns>True->saved, false->cancelled or no assist for the keyword, message says why</returns>
        public bool Drive(Window parent, string executableKeyword, ref string parameters, out string message)
        {
            bool? saved;
            string command;
            switch (executableKeyword)
            {
                case "mmidlebird":
                case "mmidlecar":
                case "mmidletime":
                    IdlePopParameters pop = new IdlePopParameters(parent, executableKeyword, parameters);
                    Display.CenterDialogCoordinates(parent, pop);
                    saved = pop.ShowDialog();
                    command = pop.outCommand;
                    message = pop.outMessage;
                    break;
                case "mmidleplayer":
                    IdlePlayerParameters player = new IdlePlayerParameters(parent, executableKeyword, parameters);
                    Display.CenterDialogCoordinates(parent, player);
                    saved = player.ShowDialog();
                    command = player.outCommand;
                    message = player.outMessage;
                    break;
                case "mmidlebrowser":
                    IdleBrowserParameters browser = new IdleBrowserParameters(parent, executableKeyword, parameters);
                    Display.CenterDialogCoordinates(parent, browser);
                    saved = browser.ShowDialog();
                    command = browser.outCommand;
                    message = browser.outMessage;
                    break;
                default:
                    message = "There is no assist for this application";
                    return false;
            }

            if (saved != true) return false;
            parameters = command;
            return true;
        }
    }
}
