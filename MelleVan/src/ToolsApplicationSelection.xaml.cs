/*
 * Lists the automation applications, filtered by search text and by a client/non-client radio
 * choice, and opens an edit dialog to change an existing entry or add a new one. While a dialog is
 * open, this window is disabled and flagged as not visible. The next activation then reloads the
 * list, and a dialog that returns true also triggers a reload. Leaving, either by the exit button
 * or by closing, hides this window and shows the parent window again. ShowMessage drives the
 * single status label used by every path.
 */
using BeldaTec;
using BeldaTecExt;
using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static BeldaTec.Constants;

namespace MelleVan
{
    public partial class ToolsApplicationSelection : WindowBase
    {
        private const string myClass = "ToolsApplicationSelection";
        private readonly Window inParent;
        /// <summary>
        /// Set only after the first render, so radio events raised while the window is being built
        /// do not query before the first load.
        /// </summary>
        private bool started;
        /// <summary>
        /// Cleared when an edit dialog opens. Window_Activated uses it to reload once when focus
        /// returns.
        /// </summary>
        private bool isVisible = true;
        private List<UserAutomationAppModel> appList = new List<UserAutomationAppModel>();

        public ToolsApplicationSelection(Window parent)
        {
            InitializeComponent();

            MMLibM.Variables.traceLocale = myClass;
            Title = "RenteTor: Jobs Designer";
            inParent = parent;
            // Hides the status label from the start, because an empty message collapses it.
            ShowMessage("", true);
        }

        private void Window_Rendered(object sender, EventArgs e)
        {
            PopulateSelectionList();
            textSearch.Focus();
            started = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (!isVisible)
            {
                isVisible = true;
                MMLibM.Variables.traceLocale = myClass;
                ShowMessage("", true);
                PopulateSelectionList();
                textSearch.Focus();
            }
        }

        /// <summary>
        /// Closing by any means returns control to the parent. ButtonExit_Click's Close raises this
        /// event too, so ReturnToParent runs a second time on that path.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ReturnToParent();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            ReturnToParent();
            Close();
        }

        private void ReturnToParent()
        {
            // Hides this window first, then passes it and the parent to
            // Display.RestoreWindowCoordinates before showing the parent.
            Hide();
            Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            // The row's DataContext is the UserAutomationAppModel that PopulateSelectionList
            // added.
            int appId = ((UserAutomationAppModel)((FrameworkElement)sender).DataContext).AutomationAppId;
            // Disabling the grid blocks clicks here while the dialog is up. It is re-enabled
            // whatever the dialog returns.
            gridWhole.IsEnabled = false;
            isVisible = false;
            ToolsApplicationEditDialog dialog = new ToolsApplicationEditDialog(this, appId);
            Display.CenterDialogCoordinates(this, dialog);

            if (dialog.ShowDialog() == true)
            {
                PopulateSelectionList();
            }

            gridWhole.IsEnabled = true;
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            gridWhole.IsEnabled = false;
            isVisible = false;
            // An id of -1 opens the dialog for a new application rather than an existing one.
            ToolsApplicationEditDialog dialog = new ToolsApplicationEditDialog(this, -1);
            Display.CenterDialogCoordinates(this, dialog);

            if (dialog.ShowDialog() == true)
            {
                PopulateSelectionList();
            }

            gridWhole.IsEnabled = true;
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions dialog = new Instructions(this, "rentetor-tools-application");
            dialog.Show();
        }

        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PopulateSelectionList();
                textSearch.Focus();
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateSelectionList();
            textSearch.Focus();
        }

        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateSelectionList();
            textSearch.Focus();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!started)
            {
                return;
            }

            PopulateSelectionList();
            textSearch.Focus();
        }

        private void PopulateSelectionList()
        {
            ShowMessage("", true);
            // The trimmed text is written back to the box, so the user sees exactly what was
            // searched.
            textSearch.Text = textSearch.Text.Trim();
            UserAutomationApp appAccess = new UserAutomationApp();
            appList.Clear();

            // -1 is passed together with the search text. On failure the method shows an error and
            // returns before clearing the list, so the previous rows stay on screen.
            if (!appAccess.Read(-1, ref appList, textSearch.Text))
            {
                ShowMessage("Could not list the Applications");
                return;
            }

            ApplicationSelections.Items.Clear();

            foreach (UserAutomationAppModel appRec in appList)
            {
                // An app counts as client-linked when either ApplicationId or ExecutableId is
                // above 0. Non-client view skips these, and client view skips apps with both ids
                // below 0. An app with ApplicationId 0 and ExecutableId -1 passes both tests, so
                // it appears in either view and gets the edit button.
                if ((appRec.ApplicationId > 0 || appRec.ExecutableId > 0) && radioShowNonClient.IsChecked == true)
                {
                    continue;
                }

                if ((appRec.ApplicationId < 0 && appRec.ExecutableId < 0) && radioShowClient.IsChecked == true)
                {
                    continue;
                }

                // Only one of the two buttons takes space: the hidden one gets width 0 and the
                // shown one gets 45, so the row layout does not leave a gap.
                if (appRec.ApplicationId > 0 || appRec.ExecutableId > 0)
                {
                    appRec.ButtonEditVisibility = Visibility.Hidden;
                    appRec.ButtonNotAvailVisibility = Visibility.Visible;
                    appRec.ButtonEditWidth = 0;
                    appRec.ButtonNotAvailWidth = 45;
                }
                else
                {
                    appRec.ButtonEditVisibility = Visibility.Visible;
                    appRec.ButtonNotAvailVisibility = Visibility.Hidden;
                    appRec.ButtonEditWidth = 45;
                    appRec.ButtonNotAvailWidth = 0;
                }

                ApplicationSelections.Items.Add(appRec);
            }
        }

        /// <summary>
        /// error defaults to true, giving a Firebrick background; false gives CadetBlue. A message
        /// that is empty after trimming hides the label.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            labelStatusMsg.Content = "";

            if (!error)
            {
                labelStatusMsg.Background = Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }

            message = message.Trim();

            if (message == "")
            {
                labelStatusMsg.Visibility = Visibility.Hidden;
            }
            else
            {
                labelStatusMsg.Visibility = Visibility.Visible;
            }

            labelStatusMsg.Content = message;
        }
    }
}
