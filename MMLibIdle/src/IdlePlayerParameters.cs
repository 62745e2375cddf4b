/*
 * A modal dialog for choosing a music parameter in one of three ways: a playlist or a song from
 * lists fetched from a web service, or text typed by hand. After the first render, the two combo
 * boxes are filled from WebCall.MusicService, and each combo box has a keyword list kept in the
 * same order. The change handlers make sure only one source stays active. They use the started
 * flag to ignore changes made during loading and the clearing they do to each other. Save prefers
 * a playlist over a song, and a song over typed text. Only typed text goes through the quote
 * check.
 */
using System;

using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using Newtonsoft.Json;

using MMLibM;
using MMLibD;
using Variables = MMLibM.Variables;

namespace MMLibIdle
{
    /// <summary>
    /// Interaction logic for IdlePlayerParameters.xaml
    /// </summary>
    public partial class IdlePlayerParameters : WindowBase
    {
        Window inParent;
        const string myName = "IdlePlayerParameters";
        const string songsFailedMsg = "Could not list the music and songs!";
        const string playlistsFailedMsg = "Could not list the music and songs!";

        /// <summary>
        /// Stays false until Window_Rendered has filled both lists. Each handler also clears it for
        /// a moment while it resets the other controls.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// These run parallel to the combo box items: item i of comboboxPlaylists matches
        /// playlistKeywords[i]. Save relies on this, so an item and its keyword must always be
        /// added together.
        /// </summary>
        private List<string> playlistKeywords = new List<string>();
        private List<string> songKeywords = new List<string>();
        private WebCall webCall = new WebCall();

        public bool outChanged = false;
        public string outMessage = "";
        public string outCommand = "";

        public IdlePlayerParameters(Window parent, string keyword, string parameters)
        {
            InitializeComponent();

            Variables.traceLocale = myName;
            ShowMessage("", true);
            inParent = parent;

            sourceData.Content = "";
            sourceName.Content = Variables.traceLocale;

            parameters = parameters.Trim();
            if (parameters == "") return;

            bool addQuotes = false;
            if(parameters.IndexOf(" ") >= 0) addQuotes = true;

            if (parameters.Length >= 2)
            {
                // This is the same unbalanced-quote check as in Save. An error here does not stop
                // the text from being shown.
                if((parameters.Substring(0, 1) == "\"" && parameters.Substring(parameters.Length - 1, 1) != "\"") || (parameters.Substring(0, 1) != "\"" && parameters.Substring(parameters.Length - 1, 1) == "\""))
                {
                    ShowMessage("Parameter quotes are inbalanced", true);
                } else
                {
                    if(addQuotes && parameters.Substring(0, 1) != "\"" && parameters.Substring(parameters.Length - 1, 1) != "\"")
                    {
                        parameters = "\"" + parameters + "\"";
                        ShowMessage("Parameter quotes were added", false);
                    }
                }
            }
            textParameters.Text = parameters;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ShowInTaskbar = false;
        }
        private void Window_Rendered(object sender, EventArgs e)
        {
            // The lists are filled after rendering, not in the constructor. Setting SelectedIndex
            // to -1 leaves nothing selected, so Save uses the typed text unless the user picks an
            // entry.
            PopulatePlaylists();
            comboboxPlaylists.SelectedIndex = -1;

            PopulateSongs();
            comboboxSongs.SelectedIndex = -1;

            // Only from this point do the change handlers react to the user.
            started = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            outMessage = "Assist cancelled";
            DialogResult = false;
            this.Close();
        }
        private void ButtonClearParameters_Click(object sender, RoutedEventArgs e)
        {
            textParameters.Text = "";
        }
        private void ButtonLookupParameters_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonPasteParameters_Click(object sender, RoutedEventArgs e)
        {
            textParameters.Text = Clipboard.GetText();
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Songs or playlists?

            if (comboboxPlaylists.SelectedIndex >= 0)
            {
                // The selected index is used directly in the parallel keyword list, so the result
                // is the keyword behind the name shown, not the name itself.
                outCommand = playlistKeywords[comboboxPlaylists.SelectedIndex];
            }
            else if(comboboxSongs.SelectedIndex >= 0)
            {
                outCommand = songKeywords[comboboxSongs.SelectedIndex];
            }
            else
            {
                // value by hand
                if (!ValidateText()) return;
                // Reached only if ValidateText passed. The text may have been wrapped in quotes by
                // that check.
                outCommand = textParameters.Text;
            }

            outChanged = true;
            outMessage = "";
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Trims the text box and applies the quote rule in place. It returns false after showing
        /// the unbalanced-quote error, which keeps the dialog open. For example, a b becomes "a b"
        /// and returns true.
        /// </summary>
        private bool ValidateText()
        {
            textParameters.Text = textParameters.Text.Trim();
            bool addQuotes = false;
            if(textParameters.Text.IndexOf(" ") >= 0) addQuotes = true;

            if (textParameters.Text.Length >= 2)
            {
                // A pair of quotes on its own counts as empty. Text already quoted at both ends is
                // accepted before the space rule gets a chance to wrap it again.
                if (textParameters.Text == "\"\"") textParameters.Text = "";
                else if(textParameters.Text.Substring(0, 1) == "\"" && textParameters.Text.Substring(textParameters.Text.Length - 1, 1) == "\"")
                {
                    // no problem
                }
                else if(addQuotes && textParameters.Text.Substring(0, 1) != "\"" && textParameters.Text.Substring(textParameters.Text.Length - 1, 1) != "\"")
                {
                    textParameters.Text = "\"" + textParameters.Text + "\"";
                }
                else if(textParameters.Text.Substring(0, 1) == "\"" || textParameters.Text.Substring(textParameters.Text.Length - 1, 1) == "\"")
                {
                    ShowMessage("Parameter quotes are inbalanced", true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An empty message hides the label. The error flag picks Firebrick, otherwise CadetBlue is
        /// used.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            labelStatusMsg.Content = "";
            if (!error)
                labelStatusMsg.Background = Brushes.CadetBlue;
            else
                labelStatusMsg.Background = Brushes.Firebrick;

            message = message.Trim();
            if (message == "")
                labelStatusMsg.Visibility = Visibility.Hidden;
            else
                labelStatusMsg.Visibility = Visibility.Visible;
            labelStatusMsg.Content = message;
        }

        private void ComboboxPlaylists_Changed(object sender, SelectionChangedEventArgs e)
        {
            // If the value is changed from code, it doesn't reach here.
            if (!started) return;
            // Clearing started makes the ComboboxSongs_Changed and TextBoxParameters_Changed
            // events raised by the next two lines return at once. Without this, they would clear
            // the playlist the user has just picked.
            started = false;

            comboboxSongs.SelectedIndex = -1;
            // Picking a playlist clears the song and the text, so Save sees only one source.
            textParameters.Text = "";

            started = true;
        }
        private void ComboboxSongs_Changed(object sender, SelectionChangedEventArgs e)
        {
            // If the value is changed from code, it doesn't reach here.
            if (!started) return;
            started = false;

            // In the same way, picking a song clears the playlist and the text.
            comboboxPlaylists.SelectedIndex = -1;
            textParameters.Text = "";

            started = true;
        }
        private void TextBoxParameters_Changed(object sender, TextChangedEventArgs e)
        {
            // If the value is changed from code, it doesn't reach here.
            if (!started) return;
            started = false;

            // Typing clears both combo boxes, so Save falls through to the typed text.
            comboboxPlaylists.SelectedIndex = -1;
            comboboxSongs.SelectedIndex = -1;

            started = true;
        }

        private void PopulatePlaylists()
        {
            // MusicService fills musicPack through ref. If it returns false, the combo box stays
            // empty and an error is shown, but the user can still type a value.
            WebServiceMusicReturnModel musicPack = new WebServiceMusicReturnModel();

            // fail saftly if server is down
            if (!webCall.MusicService("Playlists", ref musicPack))
            {
                ShowMessage(playlistsFailedMsg, true);
                return;
            }

            // Each entry adds its display name to the combo box and its keyword to the list at the
            // same position.
            foreach (SetupMusicModel music in musicPack.MusicList)
            {
                comboboxPlaylists.Items.Add(music.MusicName);
                playlistKeywords.Add(music.MusicKeyword);
            }
        }
        private void PopulateSongs()
        {
            // Works like PopulatePlaylists, but asks for "Songs" and fills comboboxSongs and
            // songKeywords.
            WebServiceMusicReturnModel musicPack = new WebServiceMusicReturnModel();

            // fail saftly if server is down
            if (!webCall.MusicService("Songs", ref musicPack))
            {
                ShowMessage(songsFailedMsg, true);
                return;
            }

            foreach (SetupMusicModel music in musicPack.MusicList)
            {
                comboboxSongs.Items.Add(music.MusicName);
                songKeywords.Add(music.MusicKeyword);
            }
        }
    }
}
