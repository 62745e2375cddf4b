/*
 * Drives the creation and editing of a three-task job (Start, Process, End) through a chain of
 * modal dialogs, storing tasks and the connectors between them through the ReadWrite classes.
 * Window_Rendered either builds a new job with FirstWorkflow or loads an existing one with
 * ReadWorkflow. If JobValidations still reports the job incomplete, it resumes the wizard through
 * FirstWorkflowContinue. Each Show...Options method seeds MelleVan.Variables.dialogWorkflow or
 * dialogTask with a clone, opens a dialog and copies the result back, while RunWizard moves
 * between them by reading BeldaTec.Variables.dialogAction. Finish validates and, for a draft job,
 * rebuilds its pending run list before handing control back to the parent window.
 */
using BeldaTec;
using MMLibM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using WindowsForms = System.Windows.Forms;

namespace MelleVan
{
    public partial class TaskDesigner : WindowBase
    {
        /// <summary>
        /// Window that ReturnToParent shows again when this designer is left by any route.
        /// </summary>
        Window inParent;
        /// <summary>
        /// Negative for a new job; ShowInformationOptions replaces it with the WorkflowId of the
        /// model the dialog returns, so after the first dialog it holds the stored id.
        /// </summary>
        int inWorkflowId;
        bool isVisible = true;
        const string myClass = "TaskDesigner";

        /// <summary>
        /// Set before every Close issued by this class, so Window_Closing does not run CancelMaint
        /// and overwrite homeReturningMessage with a cancel text.
        /// </summary>
        bool isClosing;
        /// <summary>
        /// Index of the last entry in taskList; starting at -1 makes the first ++workIx give 0, and
        /// ReadWorkflow sets it to Count - 1 so the next task added gets the index it is appended
        /// at.
        /// </summary>
        int workIx = -1;

        /// <summary>
        /// Working copy of the job; dialogs receive clones of it and their results replace it.
        /// </summary>
        UserAutomationWorkflowModel workflowModel = new UserAutomationWorkflowModel();
        List<UserAutomationTaskModel> taskList = new List<UserAutomationTaskModel>();
        /// <summary>
        /// Connectors already stored for this job; CreateTaskConnector checks it to avoid inserting
        /// the same pair twice.
        /// </summary>
        List<UserAutomationConnectModel> connectList = new List<UserAutomationConnectModel>();
        bool started;
        /// <summary>
        /// Each task control is centred on the swimlane line at y = 50, with Start at x = 60 and
        /// each following task a further 120 to the right.
        /// </summary>
        const double swimlaneStart = 50;
        const double timelineStart = 60;
        const double timelineGap = 120;
        /// <summary>
        /// Button sizes read in Window_Rendered; callers of CreateTaskControl subtract half of them
        /// to centre each control, so they must be read before any task is placed.
        /// </summary>
        double widthStart = 0;
        double widthProcess = 0;
        double widthEnd = 0;
        double heightStart = 0;
        double heightProcess = 0;
        double heightEnd = 0;

        /// <summary>
        /// Positions of the Start, Process and End tasks within taskList.
        /// </summary>
        int startIx = 0;
        int processIx = 0;
        int endIx = 0;

        /// <summary>
        /// A negative workflowId opens the designer on a new job. Loading and the wizard wait for
        /// Window_Rendered, so PopulateScreen here labels the window from workflowModel as the
        /// field initializer left it.
        /// </summary>
        public TaskDesigner(Window parent, int workflowId)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myClass;

            Title = "RenteTor: Jobs Designer";
            inParent = parent;
            inWorkflowId = workflowId;

            PopulateScreen();
            ShowMessage("", true);

            started = true;
        }

/* window events */
        private void Window_Rendered(object sender, EventArgs e)
        {
            // Sizes are taken first because FirstWorkflow and FirstWorkflowContinue use them to
            // place the task controls.
            widthStart = buttonStart.Width;
            heightStart = buttonStart.Height;

            widthProcess = buttonProcess.Width;
            heightProcess = buttonProcess.Height;

            widthEnd = buttonEnd.Width;
            heightEnd = buttonEnd.Height;

        // create first workflow

            if(inWorkflowId < 0)
            {
                // A new job whose first dialog fails or is refused ends the designer: the parent
                // is shown again and this window closes, with isClosing set so no cancel message
                // replaces the one already set.
                if(!FirstWorkflow())
                {
                    isClosing = true;
                    ReturnToParent();
                    Close();
                    return;
                }
            }
            else
            {
                // A load failure leaves its message in homeReturningMessage for the parent and
                // closes the designer the same way.
                if(!ReadWorkflow())
                {
                    isClosing = true;
                    ReturnToParent();
                    Close();
                    return;
                }
            }

            // does the user need to finish?

            string detail;
            // Even a job just built by FirstWorkflow is checked here; if it is still incomplete
            // the wizard resumes. With three tasks present FirstWorkflowContinue adds none and
            // starts at step 4 (3 + 1).
            JobValidations v = new JobValidations();

            if(!v.Check(workflowModel.WorkflowId, out detail))
            {
                if(!FirstWorkflowContinue())
                {
                    isClosing = true;
                    ReturnToParent();
                    Close();
                    return;
                }
            }

            // Shows whatever message the last dialog left, as an error-coloured line.
            ShowMessage(BeldaTec.Variables.dialogMessage, true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A close from the title bar goes through CancelMaint; isClosing keeps the Finish,
            // Cancel and failure paths from running it a second time.
            if(!isClosing) CancelMaint();
        }

/* application user events */

        private void ButtonFinish_Click(object sender, RoutedEventArgs e)
        {
            // Clears the status line so only messages from this attempt are shown.
            ShowMessage("", true);

            if(!ValidateJob())
            {
                return;
            }

            // The save button stays disabled while SaveJob runs to block a second click, and is
            // enabled again only if saving fails.
            buttonSave.IsEnabled = false;

            if(!SaveJob())
            {
                buttonSave.IsEnabled = true;
                return;
            }

            // Set before Close so Window_Closing does not run CancelMaint and report a saved job
            // as cancelled.
            isClosing = true;

            ReturnToParent();
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // CancelMaint sets isClosing, so the Close that follows does not run it a second time
            // from Window_Closing.
            CancelMaint();
            Close();
        }

        /// <summary>
        /// Sets the cancelled message and shows the parent; closing is left to the caller, so it
        /// also serves Window_Closing.
        /// </summary>
        private void CancelMaint()
        {
            // Chosen by the sign of inWorkflowId; since ShowInformationOptions replaces that id
            // with the stored one, a new job cancelled after its first dialog reports editing
            // rather than adding.
            if(inWorkflowId < 0)
            {
                MMLibM.Variables.homeReturningMessage = "Task adding cancelled";
            }
            else
            {
                MMLibM.Variables.homeReturningMessage = "Task editing cancelled";
            }

            isClosing = true;

            ReturnToParent();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            // Show rather than ShowDialog, so the instructions stay open beside the designer
            // without blocking it.
            Instructions w = new Instructions(this, "rentetor-task-designer");
            w.Show();
        }

        /// <summary>
        /// Builds the Start task, asks for the job information, stores Start with a connector
        /// leading into it, then hands over to FirstWorkflowContinue for Process, End and the
        /// remaining wizard steps. Every failure returns false with homeReturningMessage set for
        /// the parent.
        /// </summary>
        private bool FirstWorkflow()
        {
            // Set before the information dialog receives its clone of the model, so the dialog
            // starts from a single-task job.
            workflowModel.SingleTaskInd = true;

            string errmsg;

        // add start

            double left = timelineStart - (widthStart / 2);
            // Centres Start on (60, 50): with a button 40 wide and 30 high, left = 60 - 20 = 40
            // and top = 50 - 15 = 35.
            double top = swimlaneStart - (heightStart / 2);

            CreateTaskControl("Start", left, top);

            // workIx goes from -1 to 0, so Start sits at index 0.
            startIx = ++workIx;

            // The designer grid is disabled while the modal dialog is open and enabled again on
            // both outcomes.
            gridWhole.IsEnabled = false;

            if(!ShowInformationOptions(true))
            {
                MMLibM.Variables.homeReturningMessage = BeldaTec.Variables.dialogMessage;
                ShowMessage(BeldaTec.Variables.dialogMessage, true);

                gridWhole.IsEnabled = true;

                return false;
            }

            gridWhole.IsEnabled = true;
            ShowMessage(BeldaTec.Variables.dialogMessage, true);

            // Start was built while inWorkflowId was still negative; ShowInformationOptions has
            // since set it to the stored workflow's id, so the task takes that id before it is
            // inserted.
            taskList[startIx].WorkflowId = inWorkflowId;

            int taskId = -1;
            UserAutomationTaskReadWrite t = new UserAutomationTaskReadWrite();

            // Insert returns the new key in taskId, which is copied into the model so the
            // connectors can refer to Start.
            if(!t.Insert(taskList[startIx], ref taskId, out errmsg))
            {
                MMLibM.Variables.homeReturningMessage = errmsg;
                ShowMessage(errmsg, true);
                return false;
            }

            taskList[startIx].TaskId = taskId;

        // add connection between start and end

            if(!CreateTaskConnector(-1, taskId)) return false;

            // At this point Start is stored together with a connector whose TaskId is -1 and whose
            // NextTaskId is Start.
            return FirstWorkflowContinue();
        }

        /// <summary>
        /// Adds whichever of Process and End is missing, judged only by taskList.Count, and runs
        /// the wizard from the step after the tasks present on entry. With only Start (count 1) it
        /// adds both and starts at step 2, the process dialog, since FirstWorkflow has already
        /// shown step 1. The tasks added here exist only in memory until the dialogs or
        /// ShowEndOptions store them.
        /// </summary>
        private bool FirstWorkflowContinue()
        {
            double left = 0;
            double top = 0;

            // Taken before any task is added, so it reflects the tasks that existed on entry.
            int step = taskList.Count + 1;

        // add process

            if(taskList.Count < 2)
            {
                // Process is centred 120 to the right of Start, at x = 180; a button 80 wide gives
                // left = 60 - 40 + 120 = 140.
                left = timelineStart - (widthProcess / 2) + timelineGap;
                top = swimlaneStart - (heightProcess / 2);

                CreateTaskControl("Process", left, top);
                processIx = ++workIx;
            }

        // add end

            if(taskList.Count < 3)
            {
                // End is centred at x = 300, two gaps to the right of Start.
                left = timelineStart - (widthEnd / 2) + (timelineGap * 2);
                top = swimlaneStart - (heightEnd / 2);

                CreateTaskControl("End", left, top);
                endIx = ++workIx;
            }

        // run the wizard

            if(!RunWizard(step)) return false;

            return true;
        }

        /// <summary>
        /// Appends an unstored task model at the given position and leaves the index to the caller,
        /// which takes it from ++workIx.
        /// </summary>
        private void CreateTaskControl(string taskType, double left, double top)
        {
            ShowMessage("", true);

            UserAutomationTaskModel task = new UserAutomationTaskModel();

            task.WorkflowId = inWorkflowId;
            task.TaskType = taskType;

            if(task.TaskType == "Process")
            {
                // Process starts with empty names, while Start and End take their type as both the
                // short and the full name.
                task.TaskShortName = task.TaskName = "";
            }
            else
            {
                task.TaskShortName = task.TaskName = taskType;
            }

            task.ControlLeft = left;
            task.ControlTop = top;

            taskList.Add(task);
        }

        /// <summary>
        /// Stores a connector from taskId to nextTaskId and adds it to connectList under the key
        /// returned by Insert. On failure it sets homeReturningMessage, shows the error and returns
        /// false.
        /// </summary>
        private bool CreateTaskConnector(int taskId, int nextTaskId)
        {
            ShowMessage("", true);

            // A connector already stored, as on a second pass through the wizard, is not added again.
            if(connectList.Exists(c => c.TaskId == taskId && c.NextTaskId == nextTaskId)) return true;

            string errmsg;

        // update queue

            UserAutomationConnectModel connect = new UserAutomationConnectModel();

            connect.WorkflowId = inWorkflowId;
            connect.TaskId = taskId;
            connect.NextTaskId = nextTaskId;

            int connectId = -1;

            if(!new UserAutomationConnectReadWrite().Insert(connect, ref connectId, out errmsg))
            {
                MMLibM.Variables.homeReturningMessage = errmsg;
                ShowMessage(errmsg);
                return false;
            }

            // Recorded only after a successful insert, so the duplicate check above sees only
            // stored connectors.
            connect.ConnectId = connectId;
            connectList.Add(connect);

            return true;
        }

        /// <summary>
        /// Loads the workflow, its tasks and its connectors for inWorkflowId. A failed read reports
        /// the error log; an empty result reports that the task could not be loaded. Either way
        /// homeReturningMessage is set and false is returned.
        /// </summary>
        private bool ReadWorkflow()
        {
            List<UserAutomationWorkflowModel> workList = new List<UserAutomationWorkflowModel>();

            if(!new UserAutomationWorkflowReadWrite().Read(inWorkflowId, false, false, false, ref workList))
            {
                MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
                ShowMessage("An error was encountered; please see the error log", true);

                return false;
            }

            if(workList.Count == 0)
            {
                MMLibM.Variables.homeReturningMessage = "Could not load the task";
                ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
                return false;
            }

            workflowModel = (UserAutomationWorkflowModel)workList[0].Clone();

            if(!new UserAutomationTaskReadWrite().ReadTasks(inWorkflowId, -1, ref taskList))
            {
                MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
                ShowMessage("An error was encountered; please see the error log", true);
                return false;
            }

            if(taskList.Count == 0)
            {
                MMLibM.Variables.homeReturningMessage = "Could not load the task";
                ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
                return false;
            }

            // Indexes are fixed at 0, 1 and 2, matching the order FirstWorkflow and
            // FirstWorkflowContinue add tasks in. With one stored task, workIx = 0, so
            // FirstWorkflowContinue adds Process at 1 and End at 2.
            startIx = 0;
            processIx = 1;
            endIx = 2;
            workIx = taskList.Count - 1;

            if(!new UserAutomationConnectReadWrite().Read(inWorkflowId, ref connectList))
            {
                MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
                ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
                return false;
            }

            // A job with no connectors is not loaded; FirstWorkflow stores the entry connector
            // into Start as soon as Start itself is stored.
            if(connectList.Count == 0)
            {
                MMLibM.Variables.homeReturningMessage = "Could not load the task";
                ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
                return false;
            }

            return true;
        }

/* validate */

        private bool ValidateJob()
        {
            // Runs the same JobValidations check as Window_Rendered, but here shows the detail
            // text and stops the finish.
            string detail;
            JobValidations v = new JobValidations();

            if(!v.Check(workflowModel.WorkflowId, out detail))
            {
                ShowMessage(detail, true);
                return false;
            }

            return true;
        }

/* save job */

        private bool SaveJob()
        {
            // Only a draft job gets its run list built; a job already out of draft finishes
            // without touching the database.
            if(!workflowModel.DraftInd) return true;

            // Sets the wait cursor, calls the Windows Forms DoEvents and pauses 300 ms before the
            // database work; every failure path below clears OverrideCursor again.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            WindowsForms.Application.DoEvents();
            System.Threading.Thread.Sleep(300);

        // build the run list

            string errmsg;
            SysPendingReadWrite p = new SysPendingReadWrite();

            // Deletes the pending rows stored for this workflow, passing -1 as the second
            // argument, before Generate writes new ones from the current model.
            if(!p.Delete(workflowModel.WorkflowId, -1, out errmsg))
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                ShowMessage(errmsg, true);
                return false;
            }

            JobPending j = new JobPending();

            if(!j.Generate(workflowModel, out errmsg))
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                ShowMessage(errmsg, true);
                return false;
            }

        // set workflow as not in draft mode

            UserAutomationWorkflowReadWrite w = new UserAutomationWorkflowReadWrite();

            // The draft flag is cleared only after the run list has been generated; if this step
            // fails the job stays a draft.
            if(!w.Draft(workflowModel.WorkflowId, false))
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                ShowMessage("Job update failed", true);
                return false;
            }

            System.Windows.Input.Mouse.OverrideCursor = null;
            WindowsForms.Application.DoEvents();

            return true;
        }

/* screen functions */

        private void ReturnToParent()
        {
            // Hides rather than closes; every caller closes the window itself afterwards, or is
            // already closing.
            this.Hide();
            Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

/* wizard screen functions */

        private void ButtonInformation_Click(object sender, RoutedEventArgs e)
        {
            // Each toolbar button opens one dialog outside the wizard (wizardMode false), ignores
            // its result and shows the message it leaves.
            ShowMessage("", true);
            ShowInformationOptions(false);
            ShowMessage(BeldaTec.Variables.dialogMessage, true);
        }

        private void ButtonApplication_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ShowProcessOptions(false);
            ShowMessage(BeldaTec.Variables.dialogMessage, true);
        }

        private void ButtonSchedule_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ShowScheduleOptions(false);
            ShowMessage(BeldaTec.Variables.dialogMessage, true);
        }

        private void ButtonStatus_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ShowStatusOptions(false);
            ShowMessage(BeldaTec.Variables.dialogMessage, true);
        }

        private void ButtonContacts_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ShowMainContactsOptions(false);
            ShowMessage(BeldaTec.Variables.dialogMessage, true);
        }

        private void ButtonWizard_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            // Runs the whole wizard from step 1; a false result only leaves its message on the
            // status line.
            RunWizard(1);
            ShowMessage(BeldaTec.Variables.dialogMessage, true);
        }

        private void PopulateScreen()
        {
            // The derived state is appended in brackets when not empty: a name "N" with state "S"
            // shows as "N (S)".
            string wfn = workflowModel.WorkflowName;
            string stateRes = BeldaTec.Functions.DeriveJobStatus(workflowModel.DraftInd, workflowModel.BuildFailedInd, workflowModel.CompletedInd, workflowModel.SuspendedInd, workflowModel.DisabledInd);

            if(stateRes != "")
            {
                wfn = wfn + " (" + stateRes + ")";
            }

            labelWorkflowName.Content = wfn;
        }

        /// <summary>
        /// Runs the dialogs as steps 1 to 6, moving by the dialogAction each leaves. It returns
        /// false as soon as a step fails, and true once the step leaves that range.
        /// </summary>
        private bool RunWizard(int startStep)
        {
            int step = startStep;
            gridWhole.IsEnabled = false;

            // Any start below 1 is raised to step 1.
            if(step < 1) step = 1;

            while(step >= 1 && step <= 6)
            {
                bool res = false;

                switch(step)
                {
                    case 1:
                        res = ShowInformationOptions(true);
                        break;

                    case 2:
                        res = ShowProcessOptions(true);
                        break;

                    case 3:
                        // For a trigger other than schedule or file no dialog opens and
                        // dialogAction keeps the previous step's value, so the loop carries on in
                        // the same direction: Next from 2 goes to 4, Back from 4 goes to 2.
                        if(workflowModel.TriggerBy == "schedule")
                        {
                            res = ShowScheduleOptions(true);
                        }
                        else if(workflowModel.TriggerBy == "file")
                        {
                            res = ShowFileTriggerOptions(true);
                        }
                        else
                        {
                            res = true;
                        }
                        break;

                    case 4:
                        res = ShowStatusOptions(true);
                        break;

                    case 5:
                        res = ShowMainContactsOptions(true);
                        break;

                    case 6:
                        res = ShowEndOptions(true);
                        break;

                    default:
                        step = 99;
                        break;
                }

                // errored?

                if(!res)
                {
                    // The failing step's message goes to homeReturningMessage so the parent can
                    // show it if the designer closes.
                    MMLibM.Variables.homeReturningMessage = BeldaTec.Variables.dialogMessage;
                    ShowMessage(BeldaTec.Variables.dialogMessage, true);

                    gridWhole.IsEnabled = true;
                    return false;
                }

                if(step == 99) break;

                ShowMessage(BeldaTec.Variables.dialogMessage, true);

                // Any action other than Next or Back, including an empty one, ends the loop. Back
                // from step 1 gives 0 and Next from step 6 gives 7, both ending it with true.
                if(BeldaTec.Variables.dialogAction == "Next")
                {
                    step = step + 1;
                }
                else if(BeldaTec.Variables.dialogAction == "Back")
                {
                    step = step - 1;
                }
                else
                {
                    step = 99;
                }
            }

            gridWhole.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// A refused dialog is a failure only for a new job (negative id); for an existing job the
        /// model is copied back either way and true is returned. A null dialog result is not equal
        /// to false, so it also proceeds.
        /// </summary>
        private bool ShowInformationOptions(bool wizardMode)
        {
            BeldaTec.Variables.dialogAction = "";
            BeldaTec.Variables.dialogMessage = "";
            Variables.dialogUpdated = false;

            // The dialog exchanges the job through dialogWorkflow; it is seeded here and read back
            // after the dialog closes.
            MelleVan.Variables.dialogWorkflow = (UserAutomationWorkflowModel)workflowModel.Clone();

            EditStartInfoDialog w = new EditStartInfoDialog(this, inWorkflowId, workflowModel, wizardMode);

            Display.CenterDialogCoordinates(this, w);

            bool? res = w.ShowDialog();

            if(res == false && inWorkflowId < 0)
            {
                return false;
            }

            workflowModel = (UserAutomationWorkflowModel)MelleVan.Variables.dialogWorkflow.Clone();
            // Takes up the WorkflowId the dialog returned, which for a new job replaces the
            // negative id.
            inWorkflowId = workflowModel.WorkflowId;

            return true;
        }

        private bool ShowProcessOptions(bool wizardMode)
        {
            BeldaTec.Variables.dialogAction = "";
            BeldaTec.Variables.dialogMessage = "";
            Variables.dialogUpdated = false;

            // The process dialog exchanges the task through dialogTask; it is seeded from the
            // Process entry and read back into taskList after the dialog.
            MelleVan.Variables.dialogTask = (UserAutomationTaskModel)taskList[processIx].Clone();

            EditTaskProcessDialog w = new EditTaskProcessDialog(this, taskList[processIx], workflowModel.WorkflowName, wizardMode);

            Display.CenterDialogCoordinates(this, w);

            bool? res = w.ShowDialog();

            if(res == false)
            {
                return false;
            }

            // The Start-to-Process connector uses the TaskId in the copy the dialog returned;
            // repeated visits to this step add no second connector, thanks to the duplicate check
            // in CreateTaskConnector.
            taskList[processIx] = (UserAutomationTaskModel)MelleVan.Variables.dialogTask.Clone();

        // add connection between start and process

            if(!CreateTaskConnector(taskList[startIx].TaskId, taskList[processIx].TaskId)) return false;

            return true;
        }

        private bool ShowScheduleOptions(bool wizardMode)
        {
            BeldaTec.Variables.dialogAction = "";
            BeldaTec.Variables.dialogMessage = "";
            Variables.dialogUpdated = false;

            MelleVan.Variables.dialogWorkflow = (UserAutomationWorkflowModel)workflowModel.Clone();

            EditStartScheduleDialog w = new EditStartScheduleDialog(this, inWorkflowId, workflowModel, wizardMode);

            Display.CenterDialogCoordinates(this, w);

            bool? res = w.ShowDialog();

            if(res == false)
            {
                return false;
            }

            workflowModel = (UserAutomationWorkflowModel)MelleVan.Variables.dialogWorkflow.Clone();
            return true;
        }

        private bool ShowFileTriggerOptions(bool wizardMode)
        {
            BeldaTec.Variables.dialogAction = "";
            BeldaTec.Variables.dialogMessage = "";
            Variables.dialogUpdated = false;

            MelleVan.Variables.dialogWorkflow = (UserAutomationWorkflowModel)workflowModel.Clone();

            EditStartTriggerFileDialog w = new EditStartTriggerFileDialog(this, inWorkflowId, workflowModel, wizardMode);

            Display.CenterDialogCoordinates(this, w);

            bool? res = w.ShowDialog();

            if(res == false)
            {
                return false;
            }

            workflowModel = (UserAutomationWorkflowModel)MelleVan.Variables.dialogWorkflow.Clone();
            return true;
        }

        private bool ShowStatusOptions(bool wizardMode)
        {
            BeldaTec.Variables.dialogAction = "";
            BeldaTec.Variables.dialogMessage = "";
            Variables.dialogUpdated = false;

            MelleVan.Variables.dialogWorkflow = (UserAutomationWorkflowModel)workflowModel.Clone();

            EditStartStatusDialog w = new EditStartStatusDialog(this, inWorkflowId, workflowModel, wizardMode);

            Display.CenterDialogCoordinates(this, w);

            bool? res = w.ShowDialog();

            if(res == false)
            {
                return false;
            }

            workflowModel = (UserAutomationWorkflowModel)MelleVan.Variables.dialogWorkflow.Clone();
            return true;
        }

        private bool ShowMainContactsOptions(bool wizardMode)
        {
            BeldaTec.Variables.dialogAction = "";
            BeldaTec.Variables.dialogMessage = "";
            Variables.dialogUpdated = false;

            MelleVan.Variables.dialogWorkflow = (UserAutomationWorkflowModel)workflowModel.Clone();
            // The contacts dialog receives the task at index 0, which is Start in both the new and
            // the loaded path, together with the job name.
            EditStartContactDialog w = new EditStartContactDialog(this, taskList[0], workflowModel.WorkflowName, wizardMode);

            Display.CenterDialogCoordinates(this, w);

            bool? res = w.ShowDialog();

            if(res == false)
            {
                return false;
            }

            workflowModel = (UserAutomationWorkflowModel)MelleVan.Variables.dialogWorkflow.Clone();
            return true;
        }

        /// <summary>
        /// Opens no dialog: it stores End if needed, sets dialogAction so RunWizard moves past step
        /// 6 and stops, and adds the Process-to-End connector.
        /// </summary>
        private bool ShowEndOptions(bool wizardMode)
        {
            BeldaTec.Variables.dialogAction = "";
            BeldaTec.Variables.dialogMessage = "";
            Variables.dialogUpdated = false;

            // the end task need not be modified but it must be inserted into the database

            MelleVan.Variables.dialogTask = (UserAutomationTaskModel)taskList[endIx].Clone();

            string errmsg;
            int taskId = -1;

            // An end task not yet stored is inserted and its id kept before the process-to-end
            // connector is created, since that connector needs the id.
            if(taskList[endIx].TaskId < 0)
            {
                if(!new UserAutomationTaskReadWrite().Insert(taskList[endIx], ref taskId, out errmsg))
                {
                    return false;
                }

                taskList[endIx].TaskId = taskId;
            }

            // Step 6 shows no dialog, so this action is what moves RunWizard to step 7 and out of
            // the loop.
            BeldaTec.Variables.dialogAction = "Next";

        // add connection between process and end

            if(!CreateTaskConnector(taskList[processIx].TaskId, taskList[endIx].TaskId)) return false;

            return true;
        }

/* shared functions */

        private void ShowMessage(string message, bool error = true)
        {
            // The error flag picks Firebrick or CadetBlue as the background; a message that is
            // blank after trimming hides the label, which is how ShowMessage("") clears it.
            labelStatusMsg.Content = "";

            if(!error)
            {
                labelStatusMsg.Background = System.Windows.Media.Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
            }

            // message must not be null, since Trim is called on it.
            message = message.Trim();

            if(message == "")
            {
                labelStatusMsg.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                labelStatusMsg.Visibility = System.Windows.Visibility.Visible;
            }

            labelStatusMsg.Content = message;
        }
    }
}
