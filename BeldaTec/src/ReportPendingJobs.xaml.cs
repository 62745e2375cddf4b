using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using Forms = System.Windows.Forms;

using MMLibM;
using MMLibD;


/*!
 * \file
 * \brief
 * This class is used to report and monitor pending jobs; it offers filters for jobs, a day range and
 * from & to dates, and provides refresh and reset buttons.
 */

namespace BeldaTec {

  /*!
   * \brief
   * This class is used to report and monitor pending jobs; it offers filters for jobs, a day range and
   * from & to dates, and provides refresh and reset buttons.
   *
   * This class reports pending jobs.
   */
  public partial class ReportPendingJobs : WindowBase {

    private const string myClass = "ReportPendingJobs";
    private Window inParent = null;
    private bool isVisible = true;
    /// <summary>
    /// Guard for the radio and combo box handlers: while false they return at once, so setting
    /// those controls from code does not start another rebuild.
    /// </summary>
    private bool started = false;
    public bool closing = false;
    private bool buildStatus = false;
    private DateTime fromDate = MMLibD.Constants.emptyDate;
    private DateTime toDate = MMLibD.Constants.ultimateDate;
    private List<int> workflowList = new();
    private List<JobCompiledModel> jobsList = new();
    private List<SysAutomationPendingModel> pendingList = new();


    /*!
     * \brief
     * The constructor
     *
     * \param parent
     * A reference to the parent window
     */
    public ReportPendingJobs(Window parent) {
      InitializeComponent();
      MMLibM.Variables.traceLocale = myClass;
      Title = Constants.pageTitle;
      inParent = parent;

      sourceData.Content = "";
      sourceName.Content = MMLibM.Variables.traceLocale;
      ShowMessage("");

      // Set last so the radio that the XAML checks during InitializeComponent does not build the
      // report before the window is shown.
      started = true;
    } //end constructor


    private void Window_Loaded(object sender, RoutedEventArgs e) {
      ShowInTaskbar = false; //we don't want a taskbar thumbnail
    } //end windowLoaded


    // after the page is rendered, build the report
    private void Window_Rendered(object sender, EventArgs e) {
      #pragma warning disable CS1587 // XML comment is not placed on a valid language element
      ///<summary>call a reusable method</summary>
      #pragma warning restore CS1587 // XML comment is not placed on a valid language element
      RebuildReport();
    } //end Window_Rendered


    private void Window_Closing(object sender, CancelEventArgs e) {
      closing = true;
      inParent.Focus();
    } //end windowClosing


    // handle the exit button click event
    private void ButtonExit_Click(object sender, RoutedEventArgs e) {
      Close();
    } //end ButtonExit_Click


    // handle the instructions button click event
    private void ButtonInstructions_Click(object sender, RoutedEventArgs e) {
      Instructions win = new(this, "rentetor-report-pending");
      win.Show();
    } //end ButtonInstructions_Click


    // handle refresh button click event
    private void ButtonRefresh_Click(object sender, RoutedEventArgs e) {
      ShowMessage("");

      #pragma warning disable CS1587 // XML comment is not placed on a valid language element
      ///<summary>call a reusable method</summary>
      #pragma warning restore CS1587 // XML comment is not placed on a valid language element
      RebuildReport();
    } //end refreshButton_Click


    // handle reset button click event
    private void ButtonReset_Click(object sender, RoutedEventArgs e) {
      ShowMessage("");
      // Stops RadioDays_Checked from rebuilding when 2 Days is checked. The date-picker handlers
      // have no such guard and still rebuild when a set date is cleared. In those rebuilds the job
      // combo box is left unchanged because started is false.
      started = false;
      radioDays2Days.IsChecked = true;
      fromDate = MMLibD.Constants.emptyDate;
      toDate = MMLibD.Constants.ultimateDate;
      datePickerFromDate.SelectedDate = null;
      datePickerToDate.SelectedDate = null;
      started = true;

      #pragma warning disable CS1587 // XML comment is not placed on a valid language element
      ///<summary>call a reusable method</summary>
      #pragma warning restore CS1587 // XML comment is not placed on a valid language element
      RebuildReport();
    } //end ButtonReset_Click


    // handle a change in show records stacked button group
    private void RadioDays_Checked(object sender, RoutedEventArgs e) {
      if (!started) return;
      ShowMessage("");
      // Same guard while the date pickers are cleared, so choosing a day range always drops any
      // date range.
      started = false;
      fromDate = MMLibD.Constants.emptyDate;
      toDate = MMLibD.Constants.ultimateDate;
      datePickerFromDate.SelectedDate = null;
      datePickerToDate.SelectedDate = null;
      started = true;

      #pragma warning disable CS1587 // XML comment is not placed on a valid language element
      ///<summary>call a reusable method</summary>
      #pragma warning restore CS1587 // XML comment is not placed on a valid language element
      RebuildReport();
    } //end range days radio_Checked


    // when date FROM changes value, call rebuildReport
    private void DatePickerFromDate_Changed(object sender, SelectionChangedEventArgs e) {
      ShowMessage("");
      // No From date means no lower bound.
      if (!datePickerFromDate.SelectedDate.HasValue)
        fromDate = MMLibD.Constants.emptyDate;
      else {
        fromDate = datePickerFromDate.SelectedDate.Value;
        // A picked date replaces the day range; with no radio checked, RebuildReport passes 0
        // days.
        ClearRadio();
      }

      #pragma warning disable CS1587 // XML comment is not placed on a valid language element
      ///<summary>call a reusable method</summary>
      #pragma warning restore CS1587 // XML comment is not placed on a valid language element
      RebuildReport();
    } //end date picker changed


    // when date TO changes value, call rebuildReport
    private void DatePickerToDate_Changed(object sender, SelectionChangedEventArgs e) {
      ShowMessage("");
      if (!datePickerToDate.SelectedDate.HasValue)
        toDate = MMLibD.Constants.ultimateDate;
      else {
        // DatePicker returns midnight, so this makes the To day inclusive. For example, 5 March
        // becomes 5 March 23:59:59.059.
        toDate = datePickerToDate.SelectedDate.Value + new TimeSpan(0, 23, 59, 59, 59);
        ClearRadio();
      }

      #pragma warning disable CS1587 // XML comment is not placed on a valid language element
      ///<summary>call a reusable method</summary>
      #pragma warning restore CS1587 // XML comment is not placed on a valid language element
      RebuildReport();
    } //end date picker changed


    // clear the radio buttons
    private void ClearRadio() {
      started = false;
      radioDays1Day.IsChecked = false;
      radioDays2Days.IsChecked = false;
      radioDays7Days.IsChecked = false;
      radioDaysAll.IsChecked = false;
      started = true;
    }

    // when job combobox changes value, call rebuildReport
    private void ComboBoxJobs_Changed(object sender, SelectionChangedEventArgs e) {
      if (!started) return;
      ShowMessage("");

      #pragma warning disable CS1587 // XML comment is not placed on a valid language element
      ///<summary>call a reusable method</summary>
      #pragma warning restore CS1587 // XML comment is not placed on a valid language element
      RebuildReport();
    } //end comboBoxJobs_Changed


    //rebuild the report
    public void RebuildReport() {
      ShowMessage("");
      // Emptied first so the non-schedule rows and the read results start from an empty list.
      pendingList.Clear();
      buildStatus = false;

      // Checked before the wait cursor is set, so the early return leaves no cursor to reset; the
      // grid keeps its previous rows.
      if (fromDate > toDate) {
        ShowMessage("'From Date' must be earlier than 'To Date'; please fix the dates");
        return;
      } //endif

      Mouse.OverrideCursor = Cursors.Wait; //show hourglass cursor
      // Pumps pending messages so the wait cursor appears before the blocking build and read.
      Forms.Application.DoEvents(); //allow cursor to change

      // build job list
      JobListCompiler jobListCompiler = new();
      // This one build fills jobsList for both the job combo box and the non-schedule rows.
      buildStatus = jobListCompiler.Build(-1, true, true, true, ref jobsList);

      // The selection is read before the combo box is rebuilt, because the rebuild resets it to
      // All. Index 0 is All, which maps to -1.
      int workflowId = -1;
      if (comboBoxJobs.SelectedIndex > 0)
        workflowId = workflowList[comboBoxJobs.SelectedIndex];
      BuildJobsCombobox(workflowId);
      workflowId = comboBoxJobs.SelectedIndex > 0 ? workflowList[comboBoxJobs.SelectedIndex] : -1;

      // add jobs triggered by file arrival or ending job; there are no records for these in the pending
      //   delayed jobs queue
      BuildNonSchedulePendingJobs(workflowId);

      // get the pending jobs
      int days = 0;
      // days stays 0 for All, and also when a picked date has cleared every radio.
      if (radioDays1Day.IsChecked == true) days = 1;
      if (radioDays2Days.IsChecked == true) days = 2;
      if (radioDays7Days.IsChecked == true) days = 7;
      SysPendingReadWrite readWrite = new();
      // buildStatus now holds the result of this read, and DisplayReport chooses its message from
      // it.
      buildStatus = readWrite.Read(workflowId, true, false, days, fromDate, toDate, ref pendingList);

      DisplayReport();

      Mouse.OverrideCursor = null; //reset cursor
    } //end RebuildReport


    //build the jobs combobox
    private void BuildJobsCombobox(int workflowId) {
      // Returns while another handler has suppressed events; the combo box then keeps its earlier
      // entries.
      if (!started) return;
      // Stops ComboBoxJobs_Changed from rebuilding while the items are cleared and the selection
      // is set from code.
      started = false;

      workflowList.Clear();
      comboBoxJobs.Items.Clear();
      // workflowList runs parallel to the combo box items: entry n holds the workflow id for item
      // n, with -1 for All.
      workflowList.Add(-1);
      comboBoxJobs.Items.Add("All");
      comboBoxJobs.SelectedIndex = 0;

      for (int i = 0; i < jobsList.Count; i++) { //always 1 or more
        // if not a usable job, skip it
        if (jobsList[i].workflow.DraftInd == true ||
            jobsList[i].workflow.CompletedInd == true ||
            jobsList[i].workflow.SuspendedInd == true ||
            jobsList[i].workflow.DisabledInd == true)
          continue;

        // save and print the entry
        workflowList.Add(jobsList[i].workflow.WorkflowId);
        comboBoxJobs.Items.Add(jobsList[i].workflow.WorkflowName);
        // Restores the earlier choice when that job is still usable; otherwise the selection stays
        // on All.
        if (workflowId == jobsList[i].workflow.WorkflowId) comboBoxJobs.SelectedIndex = workflowList.Count - 1;
      } //end for  

      started = true;
    }


    //build non schedule pending jobs to add to the pending list; these are pending jobs that have not yet
    //been launched - jobs that are trigger by file or ending job; this is different from the job list
    //that are newer had a launch attempt made
    private void BuildNonSchedulePendingJobs(int workflowId) {
      for (int i = 0; i < jobsList.Count; i++) { //always 1 or more
        // if not a usable job, skip it
        if (jobsList[i].workflow.DraftInd == true || //its not ready to use yet
            jobsList[i].workflow.CompletedInd == true || //its all done
            jobsList[i].workflow.SuspendedInd == true || //its suspended by the operator
            jobsList[i].workflow.DisabledInd == true) //it has been turned off
          continue;
        if (workflowId != -1 && workflowId != jobsList[i].workflow.WorkflowId)
          continue;

        // process non-schedule jobs
        if (jobsList[i].workflow.TriggerBy != "schedule") {
          // These jobs have no scheduled run, so RunDateTime is the empty date. TriggerBy values
          // other than file, job and manual leave TriggerByName unset.
          SysAutomationPendingModel row = new();
          if (jobsList[i].workflow.TriggerBy == "file")
            row.TriggerByName = "File Arrival";
          else
            if (jobsList[i].workflow.TriggerBy == "job")
            row.TriggerByName = "Ending Job";
          else
            if (jobsList[i].workflow.TriggerBy == "manual")
            row.TriggerByName = "Manual or Job";
          row.RunDateTime = MMLibD.Constants.emptyDate;
          row.TimeOffset = jobsList[i].workflow.TimeOffset;
          row.WorkflowId = jobsList[i].workflow.WorkflowId;
          row.WorkflowName = jobsList[i].workflow.WorkflowName;
          pendingList.Add(row);
        } //endif

      } //end loop
    } //end BuildNonSchedulePendingJobs


    //display the report
    private void DisplayReport() {
      // add the rows to the grid
      dataGridReport.Items.Clear();
      int count = 0;
      for (int i = 0; i < pendingList.Count; i++) { //always 1 or more
        // Grid rows are new objects that carry only the four bound fields.
        dataGridReport.Items.Add(new SysAutomationPendingModel {
          TriggerByName = pendingList[i].TriggerByName,
          UTCDateTime = pendingList[i].UTCDateTime,
          LocalDateTime = pendingList[i].LocalDateTime,
          WorkflowName = pendingList[i].WorkflowName
        });
        count++;
      } //end for

      // handle errors
      if (!buildStatus)
        ShowMessage("An error was encountered; please see the error log");
      else
        ShowMessage("Showing " + count.ToString("##,,##0") + " jobs");
    } //end DisplayReport


    // view pending job tasks details
    private void ButtonPendingDetails_Click(object sender, RoutedEventArgs e) {
      ShowMessage("");
    } //end span pending click


    #pragma warning disable CS1587 // XML comment is not placed on a valid language element
    ///<summary>show a message to the user</summary>
    #pragma warning restore CS1587 // XML comment is not placed on a valid language element
    private void ShowMessage(string message, bool error = true) {
      // error defaults to true, so every message, including the job count, shows on the Firebrick
      // background.
      labelStatusMsg.Content = "";
      if (!error) labelStatusMsg.Background = Brushes.Gray;
      else labelStatusMsg.Background = Brushes.Firebrick;
      message = message.Trim();
      // An empty or whitespace-only message hides the label instead of showing a blank bar.
      if (message == "") labelStatusMsg.Visibility = Visibility.Collapsed;
      else labelStatusMsg.Visibility = Visibility.Visible;
      labelStatusMsg.Content = message;
    } //end showMessage 

  } //end class

} //end namespace
