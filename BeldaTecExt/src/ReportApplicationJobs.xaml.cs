/*
 * Shows the automation jobs linked to one application in a grid, filtered by the text in the
 * search box. The constructor stores the parent window and the application keyword. Once the
 * window has rendered, the keyword is resolved to an application id through the main connection,
 * and only a positive id triggers the first RebuildReport. Pressing Enter, the search button or
 * the clear button trims or resets the filter and calls RebuildReport, which refills the grid from
 * ReadExternal. Closing hides this window, restores its coordinates against the parent and shows
 * the parent again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MMLibM;

namespace BeldaTecExt {
    public partial class ReportApplicationJobs : WindowBase {

        private const string myClass = "ReportApplicationJobs";

        private Window inParent;
        private string inApplicationKeyword = "";
        /// <summary>
        /// Stays -1 until Window_Rendered resolves the keyword, and RebuildReport passes it to
        /// ReadExternal unchanged.
        /// </summary>
        private int inApplicationId = -1;

        #region Initialization

        public ReportApplicationJobs(Window parent, string applicationKeyword) {
            InitializeComponent();
            // The trace locale is set before sourceName reads it, so that label shows this class
            // name.
            Variables.traceLocale = myClass;
            inParent = parent;
            inApplicationKeyword = applicationKeyword;

            sourceData.Content = "";
            sourceName.Content = Variables.traceLocale;
            // Starts with the status label hidden, because an empty message hides it.
            ShowMessage("", true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            ShowInTaskbar = false;
        }

        private void Window_Rendered(object sender, EventArgs e) {

            String connectionString = DBFunctions.GetConnectionString("main", "");
            RefApplicationRead apps = new RefApplicationRead();
            int rows;
            // A false return only shows an error, and the id check below still decides whether
            // anything loads.
            if (!apps.GetApplicationId(connectionString, inApplicationKeyword, "", out inApplicationId, out rows)) {
                ShowMessage("Could not find the applications due to an error!", true);
            }

            // Zero or the initial -1 leaves the grid empty instead of querying for no application.
            if (inApplicationId > 0) {
                RebuildReport();
            }
        }
        #endregion

        #region Actions

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The close is not cancelled: this window is hidden, its coordinates are restored
            // against the parent, and the parent is shown again.
            Hide();
            Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e) {
            MMLibM.Instructions ins = new MMLibM.Instructions(this, "report-external-jobs");
            ins.Show();
        }

        private void AppEdit_Click(object sender, RoutedEventArgs e) {
            
        }
        #endregion

        #region Search

        private void textSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // search critiera was changed

            ShowMessage("", true);

            if (e.Key == Key.Return) {
                // execute search

                textSearch.Text = textSearch.Text.Trim();

                this.RebuildReport();
                textSearch.Focus();
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e) {
            // press button to execute the search

            ShowMessage("", true);

            textSearch.Text = textSearch.Text.Trim();

            RebuildReport();
            textSearch.Focus();
        }

        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e) {
            // press button to clear the screen

            ShowMessage("", true);

            textSearch.Text = "";

            RebuildReport();
            textSearch.Focus();
        }

        public void RebuildReport() {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            // Processes pending messages so the wait cursor appears before the read holds the UI
            // thread.
            System.Windows.Forms.Application.DoEvents();

            // build the screen entries

            List<UserAutomationAppModel> modelList = new List<UserAutomationAppModel>();
            UserAutomationApp automationApps = new UserAutomationApp();
            // Even when the read fails, the grid below is still refilled with whatever rows
            // modelList holds.
            if (!automationApps.ReadExternal(inApplicationId, ref modelList, textSearch.Text)) {
                ShowMessage("Could not display all the jobs due to an error!", true);
            }

            // Clearing first makes each rebuild replace the rows rather than append to them.
            dataGridReport.Items.Clear();
            foreach (UserAutomationAppModel model in modelList) {
                dataGridReport.Items.Add(model);
            }

            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        #endregion

        #region Support

        private void ShowMessage(string message, bool error = true) {

            labelStatusMsg.Content = "";
            // Every call in this window passes true, so the label turns firebrick whenever it is
            // shown.
            if (!error) {
                labelStatusMsg.Background = System.Windows.Media.Brushes.Gray;
            } else {
                labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
            }

            // Text that is blank or only whitespace hides the label, for example "  " trims to ""
            // and hides it.
            message = message.Trim();
            if (message == "") {
                labelStatusMsg.Visibility = Visibility.Hidden;
            } else {
                labelStatusMsg.Visibility = Visibility.Visible;
            }
            labelStatusMsg.Content = message;
        }

        #endregion

    }
}
