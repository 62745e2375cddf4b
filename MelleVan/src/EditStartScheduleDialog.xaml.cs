/*
 * Runs a WPF dialog that edits when an automation workflow starts, repeats and ends, and previews
 * its upcoming run times. On first render it loads enabled frequencies from the database and the
 * system time zones into lists kept in step with their combo boxes, then fills the fields from a
 * cloned workflow whose times are held in UTC and shown shifted by the chosen zone's offset. Field
 * edits revalidate the run date-time into the clone and ask ScheduleForecaster for pending dates,
 * which the grid lists in UTC or zone time. The Back and Save-Next handlers validate run time,
 * interval and end time in that order, write the clone through UserAutomationWorkflowReadWrite
 * only when it differs from Variables.dialogWorkflow, and then publish a copy there. The started
 * flag keeps change handlers idle until the first population is done.
 */
using MMLibD;
using BeldaTec;
using MMLibM;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;

namespace MelleVan
{
    
    public partial class EditStartScheduleDialog : WindowBase
    {

        //--------------------------------------------------------------------------
        // Class parameters

        private Window inParent;
        /// <summary>
        /// Id of the workflow being edited; a negative value makes SaveJob insert a new record, and
        /// the insert hands back the new id through this field so later saves update instead.
        /// </summary>
        private int inWorkflowId;
        /// <summary>
        /// Chooses between Back/Next buttons (wizard) and a single Save button; both paths save
        /// through the same validate-then-save sequence.
        /// </summary>
        private bool inWizardMode;

        // Local parameters

        private const string myClass = "EditStartScheduleDialog";
        private string saveTraceLocale;

        /// <summary>
        /// Holds the enabled frequency rows in the same order as comboBoxFrequency.Items, so a
        /// combo index is used directly as an index into this list.
        /// </summary>
        private List<SetupAutomationFrequencyModel> frequencyList = new List<SetupAutomationFrequencyModel>();
        /// <summary>
        /// Records the frequency index last handled by SetFrequencyVisibility; -1 means nothing is
        /// selected.
        /// </summary>
        private int selectedFrequencyIx = -1;
        /// <summary>
        /// Holds the system time zones in the same order as comboBoxTimeZone.Items, so the combo
        /// index picks the TimeZoneInfo whose Id and offset are stored.
        /// </summary>
        private List<TimeZoneInfo> timeZones = new List<TimeZoneInfo>();
        /// <summary>
        /// Stays false while Window_Rendered fills the controls, because setting SelectedIndex and
        /// Text raises the change handlers, which would otherwise validate and forecast half-filled
        /// fields.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Working copy that all validators write into; its RunDateTime and EndDateTime are kept in
        /// UTC.
        /// </summary>
        UserAutomationWorkflowModel newWorkflow = new UserAutomationWorkflowModel();
        /// <summary>
        /// Filled by ScheduleForecaster.Forecast through a ref argument and read by ShowOccurences
        /// to fill the grid.
        /// </summary>
        private List<DateTime> pendingDates = new List<DateTime>();
        public string action = "";

        //--------------------------------------------------------------------------

        //Constructor
        public EditStartScheduleDialog(Window parent, int workflowId, UserAutomationWorkflowModel newWIP, bool wizardMode)
        {

            // Must run before anything touches the named controls, since InitializeComponent
            // creates them.
            InitializeComponent();

            // Set global traceLocale
            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;

            // Save incoming parameters
            inParent = parent;
            // Kept so SaveJob can choose insert or update and so Cancel can call TidyUp for this
            // id.
            inWorkflowId = workflowId;
            inWizardMode = wizardMode;

            // Copy workflow object
            newWorkflow = (UserAutomationWorkflowModel)newWIP.Clone();

            // Wizard mode?
            if (inWizardMode == true)
            {
                // Wizard buttons on
                buttonBack.Visibility = System.Windows.Visibility.Visible;
                buttonNext.Visibility = System.Windows.Visibility.Visible;
                buttonSave.Visibility = System.Windows.Visibility.Hidden;
                // Shown with the default error flag of true, so the hint uses the red status
                // background.
                ShowMessage("Your changes will be saved when you click 'Back' or 'Next'", true);
            }
            else
            {
                // Wizard buttons off
                buttonBack.Visibility = System.Windows.Visibility.Hidden;
                buttonNext.Visibility = System.Windows.Visibility.Hidden;
                buttonSave.Visibility = System.Windows.Visibility.Visible;
            }

            // Setup screen
            labelWorkflowName.Content = newWIP.WorkflowName;
            // An empty message hides the status label, which clears it for the non-wizard case; in
            // wizard mode this follows the hint and hides it again.
            ShowMessage("");

        } // End - Constructor


        //Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the dialog off the taskbar while it is open over its parent.
            ShowInTaskbar = false;
        } // End - Window_Loaded


        private void Window_Rendered(object sender, EventArgs e)
        {

            // Show busy
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // DoEvents lets the wait cursor be drawn before the blocking database query and the
            // short sleep that follows.
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(300);

            // Must come before PopulateScreen, which searches frequencyList for the workflow's
            // FrequencyId, and before any forecast, which indexes frequencyList by the combo
            // selection.
            PopulateFrequencyCombobox();

            // Populate combobox
            foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
            {
                // Both the list and the combo get each zone in one loop, which keeps their indexes
                // aligned.
                timeZones.Add(tz);
                comboBoxTimeZone.Items.Add(tz.DisplayName);
            }

            // New?
            if (newWorkflow.FrequencyId < 0)
            {
                // Set time zone
                newWorkflow.TimeZone = TimeZoneInfo.Local.Id;
                // A negative FrequencyId is treated as a new workflow, so it starts in the
                // machine's local zone with that zone's current offset, for example +01:00 for a
                // zone one hour ahead of UTC.
                newWorkflow.TimeOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            }

            // Save current time values
            FindTimeZone(newWorkflow.TimeZone, newWorkflow.TimeOffset);

            // Populate screen
            PopulateScreen();

            // Populate occurences
            PopulateReportOccurences();

            // Setup frequency options
            if (newWorkflow.FrequencyId >= 0)
                SetFrequencyVisibility();

            // Restore cursor
            System.Windows.Input.Mouse.OverrideCursor = null;
            System.Windows.Forms.Application.DoEvents();
            // From here on, user edits to the fields trigger validation and a fresh forecast.
            started = true;

        } // End - Window_Rendered


        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {

            ShowMessage("");

            // Validation also writes the parsed values into newWorkflow, so SaveJob below stores
            // what the fields show.
            if (ValidateJob() == false)
                return;

            // Disabled while saving so a second click cannot start another save; both are
            // re-enabled if the save fails so the user can retry.
            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;

            if (SaveJob() == false)
            {
                buttonBack.IsEnabled = true;
                buttonNext.IsEnabled = true;
                return;
            }

            // Tells the caller which way the wizard should move; DialogResult true marks the step
            // as saved.
            BeldaTec.Variables.dialogAction = "Back";
            DialogResult = true;
            Close();

        } // End - Back button


        private void ButtonSaveNext_Click(object sender, RoutedEventArgs e)
        {

            ShowMessage("");

            if (ValidateJob() == false)
                return;

            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;

            if (SaveJob() == false)
            {
                buttonBack.IsEnabled = true;
                buttonNext.IsEnabled = true;
                return;
            }

            // Same sequence as Back, but reports Next so the caller advances instead of stepping
            // back.
            BeldaTec.Variables.dialogAction = "Next";
            DialogResult = true;
            Close();

        } // End - Save-Next button


        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {

            // Clean up if new workflow
            if (inWorkflowId > 0)
            {
                UserAutomationWorkflowReadWrite workflowRw = new UserAutomationWorkflowReadWrite();
                // TidyUp runs only when inWorkflowId is above zero; its error message is not
                // shown.
                workflowRw.TidyUp(inWorkflowId, out string dbErrorMessage);
            }

            // Read by the caller after the dialog closes with DialogResult false.
            BeldaTec.Variables.dialogMessage = "Workflow editing cancelled";
            DialogResult = false;
            Close();

        } // End - Cancel button


        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {

            Instructions instructionsWindow = new Instructions(this, "rentetor-edit-schedule");
            instructionsWindow.Show();

        } // End - Instructions button


        private void ButtonIntervalClear_Click(object sender, RoutedEventArgs e)
        {

            ShowMessage("");
            textIntervalMonths.Text = "";
            textIntervalWeeks.Text = "";
            textIntervalDays.Text = "";
            textIntervalHours.Text = "";
            textIntervalMinutes.Text = "";
            // The text boxes are blanked but the model values are zeroed, so a forecast before the
            // next edit sees no interval.
            newWorkflow.IntervalMonths = newWorkflow.IntervalWeeks = newWorkflow.IntervalDays = newWorkflow.IntervalHours = newWorkflow.IntervalMinutes = 0;

        } // End - Interval clear button


        private void ComboBoxFrequency_Changed(object sender, SelectionChangedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");
            // Both calls clear the status label; SetFrequencyVisibility then refreshes the
            // interval section and the forecast for the new choice.
            ShowMessage("");
            SetFrequencyVisibility();

        } // End - Frequency changed


        private void DatePickerRunDate_Changed(object sender, SelectionChangedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");
            // Each date change re-forecasts, which also revalidates and stores the run date-time
            // in UTC.
            PopulateReportOccurences();

        } // End - Date changed


        private void ComboBoxTimeZone_Changed(object sender, SelectionChangedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");
            // Changing the zone changes the offset that ValidateRunDateTime subtracts, so the same
            // typed time maps to a different UTC run time and new occurrences.
            PopulateReportOccurences();

        } // End - Time zone changed


        private void ButtonJumpLocal_Click(object sender, RoutedEventArgs e)
        {

            // Find the users time zone
            ShowMessage("");
            string timeZone = TimeZoneInfo.Local.Id;
            TimeSpan timeOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            // Selects the local zone by Id, falling back to the first zone with the same current
            // offset; setting the selection raises ComboBoxTimeZone_Changed, which re-forecasts.
            FindTimeZone(timeZone, timeOffset);

        } // End - Jump to local time button


        private void ButtonJumpUTC_Click(object sender, RoutedEventArgs e)
        {

            // Find the UTC time zone
            ShowMessage("");
            string timeZone = TimeZoneInfo.Utc.Id;
            // A zero offset is the fallback match if the UTC Id is not among the system zones.
            TimeSpan timeOffset = BeldaTec.Constants.zeroTimeSpan;
            FindTimeZone(timeZone, timeOffset);

        } // End - Jump to UTC button


        private void TextRunTime_Changed(object sender, TextChangedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");
            // Runs on every keystroke; a partly typed time fails validation inside
            // PopulateReportOccurences, which then leaves the grid empty without showing a
            // message.
            PopulateReportOccurences();

        } // End - Time changed


        private void TextRunTime_LostFocus(object sender, RoutedEventArgs e)
        {

            // Validate the run date-time
            ShowMessage("");

            // Without a frequency there is no keyword to validate against.
            if (comboBoxFrequency.SelectedIndex < 0)
                return;

            // Create the workflow object to pass
            newWorkflow.FrequencyId = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyId;
            string frequencyKeyword = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyKeyword;
            // The validation message is dropped here; errors surface later through ValidateJob
            // when saving.
            if (ValidateRunDateTime(frequencyKeyword, out string message) == false)
                return;

            // Update the time
            DateTime updateRunDateTime = newWorkflow.RunDateTime + newWorkflow.TimeOffset;
            // Writes the stored UTC time back in zone time, which normalises what was typed, for
            // example "7" becomes "07" after 07:00 is stored as 05:00 UTC with a +02:00 offset and
            // shifted back.
            textRunTimeHH.Text = updateRunDateTime.ToString("HH");
            textRunTimeMM.Text = updateRunDateTime.ToString("mm");
            textRunTimeSS.Text = updateRunDateTime.ToString("ss");

            // Change
            PopulateReportOccurences();

        } // End - Time changed


        private void TextInterval_Changed(object sender, TextChangedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");
            PopulateReportOccurences();

        } // End - Interval changed


        private void TextInterval_LostFocus(object sender, RoutedEventArgs e)
        {

            // Validate the interval
            ShowMessage("");

            if (comboBoxFrequency.SelectedIndex < 0)
                return;

            // Create the workflow object to pass
            newWorkflow.FrequencyId = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyId;

            // Only for 'on interval'
            string frequencyKeyword = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyKeyword;
            // Interval text only matters for 'oninterval' frequencies; other kinds have their
            // intervals zeroed by SetFrequencyVisibility.
            if (frequencyKeyword != "oninterval")
                return;

            // On success newWorkflow holds the parsed intervals, with blank boxes counted as zero.
            if (ValidateInterval(frequencyKeyword, out string message) == false)
                return;

            // Change
            PopulateReportOccurences();

        } // End - Interval changed


        private void DatePickerEndDate_Changed(object sender, SelectionChangedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");

            // Check for empty end time fields
            if ((datePickerEndDate.SelectedDate.HasValue == true) && (textEndTimeHH.Text == "") && (textEndTimeMM.Text == "") && (textEndTimeSS.Text == ""))
            {
                textEndTimeHH.Text = "00";
                textEndTimeMM.Text = "00";
                textEndTimeSS.Text = "00";
            }

            // Change
            PopulateReportOccurences();

        } // End - Date changed

        private void TextEndTime_Changed(object sender, TextChangedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");
            PopulateReportOccurences();

        } // End - Time changed


        private void TextEndTime_LostFocus(object sender, RoutedEventArgs e)
        {

            // Validate the end date-time
            ShowMessage("");

            if (comboBoxFrequency.SelectedIndex < 0)
                return;

            // Create the workflow object to pass
            newWorkflow.FrequencyId = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyId;
            string frequencyKeyword = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyKeyword;
            // Needs RunDateTime and TimeOffset already set by an earlier run-time validation,
            // because the end time is converted with that offset and compared against the run
            // time.
            if (ValidateEndDateTime(frequencyKeyword, out string message) == false)
                return;

            // Update the time
            if (newWorkflow.EndDateTime == MMLibD.Constants.emptyDate || newWorkflow.EndDateTime == MMLibD.Constants.ultimateDate)
                return;

            // Redisplays the UTC end time in zone time, normalising the typed digits the same way
            // as the run time.
            DateTime updateEndDateTime = newWorkflow.EndDateTime + newWorkflow.TimeOffset;
            textEndTimeHH.Text = updateEndDateTime.ToString("HH");
            textEndTimeMM.Text = updateEndDateTime.ToString("mm");
            textEndTimeSS.Text = updateEndDateTime.ToString("ss");

            // Change
            PopulateReportOccurences();

        } // End - Time changed


        private void ButtonEndDateClear_Click(object sender, RoutedEventArgs e)
        {

            ShowMessage("");

            datePickerEndDate.SelectedDate = null;
            // With EndDateTime empty again, PopulateReportOccurences falls back to a window of
            // twenty days after the run time.
            newWorkflow.EndDateTime = MMLibD.Constants.emptyDate;
            textEndTimeHH.Text = "";
            textEndTimeMM.Text = "";
            textEndTimeSS.Text = "";

            PopulateReportOccurences();

        } // End - End date clear button


        private void RadioOccurencesZone_Checked(object sender, RoutedEventArgs e)
        {

            if (started == false)
                return;

            ShowMessage("");
            // Only the display changes between UTC and zone time, so the stored pendingDates are
            // reused without calling the forecaster again.
            ShowOccurences();

        } // End - UTC/Zone changed



        // Hide/Show options given the frequency
        private void SetFrequencyVisibility()
        {

            // Current selected index
            selectedFrequencyIx = comboBoxFrequency.SelectedIndex;
            // Without a selection the interval section keeps its previous state.
            if (selectedFrequencyIx < 0)
                return;

            // Repopulate occurences
            PopulateReportOccurences();

            // 'On interval' jobs need intervals set
            if (frequencyList[selectedFrequencyIx].FrequencyKeyword == "oninterval")
            {
                // Enables and colours the interval inputs only for 'oninterval'; for every other
                // frequency they are greyed, disabled and set to zero in both the text boxes and
                // newWorkflow.
                gridSelectInterval.IsEnabled = true;

                labelSelectInterval.Foreground = Brushes.Navy;
                labelIntervalRequired.Foreground = Brushes.DarkRed;
                labelIntervalMonths.Foreground = Brushes.Navy;
                labelIntervalWeeks.Foreground = Brushes.Navy;
                labelIntervalDays.Foreground = Brushes.Navy;
                labelIntervalHours.Foreground = Brushes.Navy;
                labelIntervalMinutes.Foreground = Brushes.Navy;
            }
            else
            {
                gridSelectInterval.IsEnabled = false;

                labelSelectInterval.Foreground = Brushes.Gray;
                labelIntervalRequired.Foreground = Brushes.Gray;
                labelIntervalMonths.Foreground = Brushes.Gray;
                labelIntervalWeeks.Foreground = Brushes.Gray;
                labelIntervalDays.Foreground = Brushes.Gray;
                labelIntervalHours.Foreground = Brushes.Gray;
                labelIntervalMinutes.Foreground = Brushes.Gray;
                textIntervalMonths.Text = "0";
                textIntervalWeeks.Text = "0";
                textIntervalDays.Text = "0";
                textIntervalHours.Text = "0";
                textIntervalMinutes.Text = "0";
                newWorkflow.IntervalMonths = newWorkflow.IntervalWeeks = newWorkflow.IntervalDays = newWorkflow.IntervalHours = newWorkflow.IntervalMinutes = 0;
            }


        } // End - SetFrequencyVisibility


        // Find time zone option
        private void FindTimeZone(string timeZone, TimeSpan timeOffset)
        {

            // Cleared first so that the check below can tell whether the Id search found anything.
            comboBoxTimeZone.SelectedIndex = -1;

            // Find the time zone
            for (int tix = 0; tix < timeZones.Count; ++tix)
            {
                // An exact Id match wins over the offset match below.
                if (timeZones[tix].Id == timeZone)
                {
                    comboBoxTimeZone.SelectedIndex = tix;
                    break;
                }
            }

            // Use the offset if zone was not specified or found
            if (comboBoxTimeZone.SelectedIndex < 0)
            {
                // Search by offset
                for (int tix = 0; tix < timeZones.Count; ++tix)
                {
                    // Offsets are compared as they stand now; the first zone in system order with
                    // an equal offset is chosen, and if none matches the selection stays at -1,
                    // which ValidateRunDateTime then rejects.
                    if (timeZones[tix].GetUtcOffset(DateTime.UtcNow) == timeOffset)
                    {
                        comboBoxTimeZone.SelectedIndex = tix;
                        break;
                    }
                }
            }
            
            return;

        } // End - FindTimeZone


        // Create report schedule list
        private void PopulateReportOccurences()
        {

            // Clear screen
            reportOccurences.Items.Clear();

            // The grid stays empty until a frequency is chosen.
            if (comboBoxFrequency.SelectedIndex < 0)
                return;

            // Create the workflow object to pass
            newWorkflow.FrequencyId = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyId;
            newWorkflow.FrequencyKeyword = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyKeyword;
            // Also stores the zone, offset and UTC RunDateTime in newWorkflow; if the fields are
            // invalid the grid simply stays empty.
            if (ValidateRunDateTime(newWorkflow.FrequencyKeyword, out string message) == false)
                return;

            // Get the start and end dates to search
            DateTime startDate = newWorkflow.RunDateTime;
            DateTime endDate = newWorkflow.EndDateTime;
            // An empty end date means open-ended, so the forecast window is capped at twenty days
            // after the run time; for a run on the 1st at 09:00 UTC the window ends on the 21st at
            // 09:00 UTC.
            if (endDate == MMLibD.Constants.emptyDate)
                endDate = newWorkflow.RunDateTime.AddDays(20);

            // Get the next pending report run dates
            ScheduleForecaster scheduleForecaster = new ScheduleForecaster();
            // The forecaster receives the current UTC time, the window and the list to fill by
            // reference, plus two limits of 20.
            scheduleForecaster.Forecast(newWorkflow, DateTime.UtcNow, startDate, endDate, ref pendingDates, 20, 20);

            // Show the dates
            ShowOccurences();
            
        } // End - PopulateReportOccurences


        // Show the calculated dates
        private void ShowOccurences()
        {

            // Clear screen
            reportOccurences.Items.Clear();

            // Add to datagrid
            for (int ocix = 0; ocix < pendingDates.Count; ++ocix)
            {
                // The UTC option shows the stored values; otherwise each date gets the workflow's
                // current offset added, so with +02:00 a pending 12:30 UTC appears as 14:30.
                if (radioOccurencesUTC.IsChecked == true)
                    reportOccurences.Items.Add(new OccurenceFields { Occurence = pendingDates[ocix].ToString() });
                else
                    reportOccurences.Items.Add(new OccurenceFields { Occurence = (pendingDates[ocix] + newWorkflow.TimeOffset).ToString() });
            }

        } // End - ShowOccurences



        // Get frequency list
        private void PopulateFrequencyCombobox()
        {

            // Clear screen
            comboBoxFrequency.Items.Clear();
            // The list and combo are cleared together so their indexes stay in step when the query
            // refills them.
            frequencyList.Clear();
            comboBoxFrequency.SelectedIndex = -1;

            //Define and create the SELECT command
            string selectString = "SELECT " +
                "[FrequencyId], " +
                "[FrequencyName], " +
                "[FrequencyKeyword], " +
                "[Description] " +
                "FROM [dbo].[SetupAutomationFrequency] " +
                "WHERE [DisabledInd] = 0 " +
                "ORDER BY [SortSeq]; ";

            // Only rows with DisabledInd 0 are read, in SortSeq order, which becomes the order of
            // the combo.
            using (SqlConnection conn = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {

                //Define the SqlCommand object
                SqlCommand comm = new SqlCommand(selectString, conn);

                try
                {

                    // Open the connection
                    conn.Open();

                    //Get the rowset
                    SqlDataReader reader = comm.ExecuteReader();

                    //Decode the rowset
                    while (reader.Read())
                    {
                        SetupAutomationFrequencyModel frequency = new SetupAutomationFrequencyModel();
                        // FrequencyId is read as a 16-bit integer; the four GetXxx calls throw if
                        // a column holds NULL or a different type, which ends the loop in the
                        // catch below with the rows read so far kept.
                        frequency.FrequencyId = reader.GetInt16(reader.GetOrdinal("FrequencyId"));
                        frequency.FrequencyName = reader.GetString(reader.GetOrdinal("FrequencyName"));
                        frequency.FrequencyKeyword = reader.GetString(reader.GetOrdinal("FrequencyKeyword"));
                        frequency.Description = reader.GetString(reader.GetOrdinal("Description"));
                        frequencyList.Add(frequency);
                        comboBoxFrequency.Items.Add(frequency.FrequencyName);
                    }

                    //Close the reader and the connection
                    reader.Close();
                    conn.Close();

                }
                // Log the error
                catch (Exception ex)
                {
                    // A failure is logged and reported on the status label; the dialog stays open
                    // with whatever frequencies were loaded.
                    LogMessage.Log(new LogMessageModel { Location = myClass, Message = ex.Message, SilentInd = false });
                    ShowMessage("An error was encountered; please see the error log");
                }

            }

        } // End - PopulateFrequencyCombobox


        // Populate screen fields
        private void PopulateScreen()
        {

            labelWorkflowName.Content = newWorkflow.WorkflowName;

            // Frequency index
            int freqIx;
            for (freqIx = 0; freqIx < frequencyList.Count; ++freqIx)
            {
                // The frequency is matched by id; if none matches, the combo keeps the -1 set by
                // PopulateFrequencyCombobox.
                if (frequencyList[freqIx].FrequencyId == newWorkflow.FrequencyId)
                {
                    comboBoxFrequency.SelectedIndex = freqIx;
                    break;
                }
            }

            // Run date-time
            DateTime updateRunDateTime = newWorkflow.RunDateTime + newWorkflow.TimeOffset;
            // RunDateTime is stored in UTC, so adding the offset shows it in the selected zone,
            // for example 12:30 UTC with +02:00 shows as 14:30.
            datePickerRunDate.SelectedDate = updateRunDateTime;
            textRunTimeHH.Text = updateRunDateTime.ToString("HH");
            textRunTimeMM.Text = updateRunDateTime.ToString("mm");
            textRunTimeSS.Text = updateRunDateTime.ToString("ss");

            // Intervals
            if (comboBoxFrequency.SelectedIndex >= 0 && frequencyList[comboBoxFrequency.SelectedIndex].FrequencyKeyword == "oninterval") 
            {                
                // Stored intervals are shown only for 'oninterval'; otherwise
                // SetFrequencyVisibility fills the boxes with zeros afterwards.
                textIntervalMonths.Text = newWorkflow.IntervalMonths.ToString();
                textIntervalWeeks.Text = newWorkflow.IntervalWeeks.ToString();
                textIntervalDays.Text = newWorkflow.IntervalDays.ToString();
                textIntervalHours.Text = newWorkflow.IntervalHours.ToString();
                textIntervalMinutes.Text = newWorkflow.IntervalMinutes.ToString();
            }

            // End date-time
            if (newWorkflow.EndDateTime != MMLibD.Constants.emptyDate && newWorkflow.EndDateTime != MMLibD.Constants.ultimateDate)
            {
                // Either sentinel date leaves the end date picker and time boxes blank, which
                // ValidateEndDateTime treats as no end.
                DateTime updateEndDateTime = newWorkflow.EndDateTime + newWorkflow.TimeOffset;
                datePickerEndDate.SelectedDate = updateEndDateTime;
                textEndTimeHH.Text = updateEndDateTime.ToString("HH");
                textEndTimeMM.Text = updateEndDateTime.ToString("mm");
                textEndTimeSS.Text = updateEndDateTime.ToString("ss");
            }

        } // End - PopulateScreen
        

        // Show status message
        private void ShowMessage(string message, bool error = true)
        {

            // The error flag only picks the background: Firebrick for true, the default, and
            // CadetBlue for false.
            labelStatusMsg.Content = "";

            if (error == false)
                labelStatusMsg.Background = Brushes.CadetBlue;
            else
                labelStatusMsg.Background = Brushes.Firebrick;

            message = message.Trim();
            // A blank or whitespace-only message hides the label rather than showing an empty
            // coloured bar.
            if (message == "")
                labelStatusMsg.Visibility = Visibility.Hidden;
            else
                labelStatusMsg.Visibility = Visibility.Visible;

            labelStatusMsg.Content = message;

        } // End - ShowMessage
        

        // Save job
        private bool SaveJob()
        {

            // Has anything changed?
            if (EditCompareWorkflows.Compare(Variables.dialogWorkflow, newWorkflow) == true)
                return true;

            // Set draft flag
            newWorkflow.DraftInd = true;
            // Tells the caller that something was written during this dialog.
            Variables.dialogUpdated = true;

            // Update job record
            UserAutomationWorkflowReadWrite workflowRw = new UserAutomationWorkflowReadWrite();
            bool success;
            string dbErrorMessage;
            // A negative id inserts and receives the new id through the ref argument; any other id
            // updates the existing record.
            if (inWorkflowId < 0)
                success = workflowRw.Insert(newWorkflow, ref inWorkflowId, out dbErrorMessage, 0);
            else
                success = workflowRw.Update(newWorkflow, out dbErrorMessage);

            // Show warning message and exit
            ShowMessage(dbErrorMessage);
            if (success == false)
                return false;

            // Oversight message
            BeldaTec.Variables.dialogMessage = dbErrorMessage;

            // Save job time and zone
            newWorkflow.WorkflowId = inWorkflowId;

            // Save newWIP
            Variables.dialogWorkflow = (UserAutomationWorkflowModel)newWorkflow.Clone();

            return true;

        } // End - SaveJob


        // Validate data
        private bool ValidateJob()
        {

            // Remove leading and trailing spaces
            textRunTimeHH.Text = textRunTimeHH.Text.Trim();
            // Trimmed up front so that blank checks and integer parsing in the validators see
            // clean text.
            textRunTimeMM.Text = textRunTimeMM.Text.Trim();
            textRunTimeSS.Text = textRunTimeSS.Text.Trim();
            textIntervalMonths.Text = textIntervalMonths.Text.Trim();
            textIntervalWeeks.Text = textIntervalWeeks.Text.Trim();
            textIntervalDays.Text = textIntervalDays.Text.Trim();
            textIntervalHours.Text = textIntervalHours.Text.Trim();
            textIntervalMinutes.Text = textIntervalMinutes.Text.Trim();

            // Select frequency
            if (comboBoxFrequency.SelectedIndex < 0)
            {
                ShowMessage("Job frequency must be selected");
                return false;
            }
            // The validators below read the frequency keyword, and SaveJob stores the FrequencyId
            // set here.
            newWorkflow.FrequencyId = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyId;

            // Validate final screen data
            string frequencyKeyword = frequencyList[comboBoxFrequency.SelectedIndex].FrequencyKeyword;
            // The run time must be validated first because it sets TimeOffset and RunDateTime,
            // which ValidateEndDateTime uses for its conversion and comparison.
            if (ValidateRunDateTime(frequencyKeyword, out string message) == false)
            {
                ShowMessage(message);
                return false;
            }

            // Reuses the same message variable; the first failing check stops validation and its
            // message is shown.
            if (ValidateInterval(frequencyKeyword, out message) == false)
            {
                ShowMessage(message);
                return false;
            }

            if (ValidateEndDateTime(frequencyKeyword, out message) == false)
            {
                ShowMessage(message);
                return false;
            }

            return true;

        } // End - ValidateJob


        // Validate run date
        private bool ValidateRunDateTime(string frequencyKeyword, out string message)
        {

            // Besides validating, this method stores the zone, offset and UTC run time in
            // newWorkflow, so every caller updates the model as a side effect.
            message = "";

            // Remove leading and trailing spaces
            textRunTimeHH.Text = textRunTimeHH.Text.Trim();
            textRunTimeMM.Text = textRunTimeMM.Text.Trim();
            textRunTimeSS.Text = textRunTimeSS.Text.Trim();

            // Check run date-time
            if (datePickerRunDate.SelectedDate.HasValue == false)
            {
                message = "Date must be selected";
                return false;
            }
            // An empty box is reported separately from an out-of-range one so the user sees which
            // kind of fix is needed.
            if (textRunTimeHH.Text == "" || textRunTimeMM.Text == "" || textRunTimeSS.Text == "")
            {
                message = "Time must be selected";
                return false;
            }

            // Validate the time
            DateTime runDate = (DateTime)datePickerRunDate.SelectedDate;
            // TryParse fails on non-digits, and the range check rejects values such as 24 or -1
            // that would make the DateTime constructor below throw.
            if (int.TryParse(textRunTimeHH.Text, out int hour) == false || hour < 0 || hour > 23)
            {
                message = "Invalid hour, must be between 0 and 23";
                return false;
            }
            if (int.TryParse(textRunTimeMM.Text, out int minute) == false || minute < 0 || minute > 59)
            {
                message = "Invalid minute, must be between 0 and 59";
                return false;
            }
            if (int.TryParse(textRunTimeSS.Text, out int seconds) == false || seconds < 0 || seconds > 59)
            {
                message = "Invalid seconds, must be between 0 and 59";
                return false;
            }

            // Validate time zone
            if (comboBoxTimeZone.SelectedIndex < 0)
            {
                message = "Time zone must be selected";
                return false;
            }
            newWorkflow.TimeZone = timeZones[comboBoxTimeZone.SelectedIndex].Id;
            // The offset is the zone's offset now, not on the chosen run date, so it stays fixed
            // for this workflow until the zone is chosen again.
            newWorkflow.TimeOffset = timeZones[comboBoxTimeZone.SelectedIndex].GetUtcOffset(DateTime.UtcNow);

            // Save incoming time values
            newWorkflow.RunDateTime = new DateTime(runDate.Year, runDate.Month, runDate.Day, hour, minute, seconds);

            // Convert to UTC
            newWorkflow.RunDateTime -= newWorkflow.TimeOffset;

            // Future for 'onetime' jobs
            if (frequencyKeyword == "onetime" && newWorkflow.RunDateTime < DateTime.UtcNow)
            {
                message = "Start date and time must be in the future";
                return false;
            }

            return true;

        } // End - ValidateRunDateTime


        // Validate interval
        private bool ValidateInterval(string frequencyKeyword, out string message)
        {

            // All five intervals are reset first, so a non-interval frequency or an early failure
            // leaves zeros in newWorkflow instead of stale values.
            int intValue = 0;
            message = "";
            newWorkflow.IntervalMonths = 0;
            newWorkflow.IntervalWeeks = 0;
            newWorkflow.IntervalDays = 0;
            newWorkflow.IntervalHours = 0;
            newWorkflow.IntervalMinutes = 0;

            // Only for 'on interval' jobs
            if (frequencyKeyword != "oninterval")
                return true;

            // At least one interval must be filled
            if (textIntervalMonths.Text != "")
            {
                if (int.TryParse(textIntervalMonths.Text, out intValue) == false || intValue < 0)
                {
                    message = "Invalid interval";
                    return false;
                }
                else
                    newWorkflow.IntervalMonths = intValue;
            }

            if (textIntervalWeeks.Text != "")
            {
                if (int.TryParse(textIntervalWeeks.Text, out intValue) == false || intValue < 0)
                {
                    message = "Invalid interval";
                    return false;
                }
                else
                    newWorkflow.IntervalWeeks = intValue;
            }

            if (textIntervalDays.Text != "")
            {
                if (int.TryParse(textIntervalDays.Text, out intValue) == false || intValue < 0)
                {
                    message = "Invalid interval";
                    return false;
                }
                else
                    newWorkflow.IntervalDays = intValue;
            }

            if (textIntervalHours.Text != "")
            {
                if (int.TryParse(textIntervalHours.Text, out intValue) == false || intValue < 0)
                {
                    message = "Invalid interval";
                    return false;
                }
                else
                    newWorkflow.IntervalHours = intValue;
            }

            if (textIntervalMinutes.Text != "")
            {
                if (int.TryParse(textIntervalMinutes.Text, out intValue) == false || intValue < 0)
                {
                    message = "Invalid interval";
                    return false;
                }
                else
                    newWorkflow.IntervalMinutes = intValue;
            }

            // At least one interval must be positive, for example weeks "2" with the rest blank
            // passes with IntervalWeeks 2, while all blank or all "0" fails.
            if (newWorkflow.IntervalMonths == 0 &&
                    newWorkflow.IntervalWeeks == 0 &&
                    newWorkflow.IntervalDays == 0 &&
                    newWorkflow.IntervalHours == 0 &&
                    newWorkflow.IntervalMinutes == 0)
            {
                message = "Interval is missing";
                return false;
            }

            return true;

        } // End - ValidateInterval


        // Validate end date
        private bool ValidateEndDateTime(string frequencyKeyword, out string message)
        {

            message = "";

            // Remove leading and trailing spaces
            textEndTimeHH.Text = textEndTimeHH.Text.Trim();
            textEndTimeMM.Text = textEndTimeMM.Text.Trim();
            textEndTimeSS.Text = textEndTimeSS.Text.Trim();

            // Check end date-time
            if (datePickerEndDate.SelectedDate.HasValue == false && textEndTimeHH.Text == "" && textEndTimeMM.Text == "" && textEndTimeSS.Text == "")
                return true;
            if (datePickerEndDate.SelectedDate.HasValue == false)
            {
                message = "End date is incomplete";
                return false;
            }
            if (textEndTimeHH.Text == "" || textEndTimeMM.Text == "" || textEndTimeSS.Text == "")
            {
                message = "End time is incomplete";
                return false;
            }

            // Validate the time
            DateTime endDate = (DateTime)datePickerEndDate.SelectedDate;
            if (int.TryParse(textEndTimeHH.Text, out int hour) == false || hour < 0 || hour > 23)
            {
                message = "Invalid end hour, must be between 0 and 23";
                return false;
            }
            if (int.TryParse(textEndTimeMM.Text, out int minute) == false || minute < 0 || minute > 59)
            {
                message = "Invalid end minute, must be between 0 and 59";
                return false;
            }
            if (int.TryParse(textEndTimeSS.Text, out int seconds) == false || seconds < 0 || seconds > 59)
            {
                message = "Invalid end seconds, must be between 0 and 59";
                return false;
            }

            // Save date
            newWorkflow.EndDateTime = new DateTime(endDate.Year, endDate.Month, endDate.Day, hour, minute, seconds);

            // Convert to UTC
            newWorkflow.EndDateTime -= newWorkflow.TimeOffset;

            // If end date-time is filled, the end value must be greater than the run date-time and in the future
            if (newWorkflow.EndDateTime < newWorkflow.RunDateTime)
            {
                message = "End time must be later than start time";
                return false;
            }
            // An end time that has already passed is rejected even when it is later than the
            // start.
            if (newWorkflow.EndDateTime < DateTime.UtcNow)
            {
                message = "End time must be in the future";
                return false;
            }

            return true;

        } // End - ValidateEndDateTime


        // Occurence grid row
        public struct OccurenceFields
        {
            /// <summary>
            /// Bound as the single column of the occurrences grid, holding one formatted date per
            /// row.
            /// </summary>
            public string Occurence { get; set; }
        }

    } // End - EditStartScheduleDialog class

} // End - MelleVan namespace
