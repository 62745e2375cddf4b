/*
 * Edits a task's name and short name and up to five exit-code conditions, each an exit code plus a
 * comparison criterion, on working clones, and publishes the result to shared Variables only when
 * Save passes. The constructor clones the task and each incoming decision and keeps the originals
 * in oldDecisions for comparison. Index 0 of both decision lists is the "Other" entry and indices
 * 1 to 5 match the five screen rows. PopulateScreen fills the controls from the clones, and the
 * change handlers and Clear buttons call RefreshScreen to restyle the rows. Save validates the
 * screen, turns each row into a code range to decide whether "Other" is still needed, and flags
 * each decision as added, changed or removed. The started flag keeps the change handlers quiet
 * until construction ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BeldaTec;
using MMLibD;
using MMLibM;

namespace MelleVan
{
    public partial class EditTaskDecisionDialog : WindowBase
    {
        private Window inParent;

        /// <summary>
        /// Name written to MMLibM.Variables.traceLocale when the dialog is built.
        /// </summary>
        private const string myClass = "EditTaskDecisionDialog";

        private string saveTraceLocale;

        /// <summary>
        /// Stays false while the constructor fills the controls, so TextExitCode_Changed and
        /// ComboBoxCriteria_Changed ignore the events raised by PopulateScreen. It is set true as
        /// the constructor's last step.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// Display labels for the criteria combo boxes. Their positions match criteriaCodes, so a
        /// combo's SelectedIndex indexes both lists, and index 0 means the row is unused.
        /// </summary>
        private List<string> criteriaList = new List<string>();

        /// <summary>
        /// Stored criterion codes, aligned by index with criteriaList. Entry 0 is the empty code
        /// that marks an unused row; for example, SelectedIndex 4 maps to "GE".
        /// </summary>
        private List<string> criteriaCodes = new List<string>();

        /// <summary>
        /// Working clone of the task being edited. Save writes the names into it and publishes a
        /// clone of it to Variables.dialogTask.
        /// </summary>
        private UserAutomationTaskModel newTask = new UserAutomationTaskModel();

        /// <summary>
        /// The caller's decisions as passed in. They are not edited here and serve as the baseline
        /// for the Add, Change and Remove flags and for whether "Other" was used before.
        /// </summary>
        private List<UserAutomationValueModel> oldDecisions = new List<UserAutomationValueModel>();

        /// <summary>
        /// Clones of the incoming decisions that the dialog edits, with index 0 for "Other" and 1
        /// to 5 for the screen rows. Save hands this list to Variables.decisions.
        /// </summary>
        private List<UserAutomationValueModel> newDecisions = new List<UserAutomationValueModel>();

        /// <summary>
        /// Precondition: inDecisions needs at least six entries, indices 0 to 5, because the screen
        /// code and Save index both lists directly up to 5. Because editing happens on clones,
        /// Cancel leaves the caller's task and decision objects untouched.
        /// </summary>
        public EditTaskDecisionDialog(Window parent, UserAutomationTaskModel task, List<UserAutomationValueModel> inDecisions, string workflowName)
        {
            InitializeComponent();

            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;

            inParent = parent;

            newTask = (UserAutomationTaskModel)task.Clone();

            // Each original goes to oldDecisions and its clone to newDecisions at the same index,
            // so the two lists stay aligned for ReviewDecisionValue and the "Other" check.
            foreach (UserAutomationValueModel row in inDecisions)
            {
                oldDecisions.Add(row);

                UserAutomationValueModel newRow = (UserAutomationValueModel)row.Clone();

                newDecisions.Add(newRow);
            }

            labelWorkflowName.Content = workflowName;

            // 0=not-used ~ 1=equal, 2=le-less-than-or-equal, 3=lt-less-than, 4=ge-greater-than-or-equal, 5=gt-greater-than
            criteriaList.Add("Not Used");
            criteriaList.Add("Equal");
            criteriaList.Add("Less Than or Equal");
            criteriaList.Add("Less Than");
            criteriaList.Add("Greater Than or Equal");
            criteriaList.Add("Greater Than");

            // The codes must follow the label order above, because Save and PopulateScreen
            // translate between label and code by their shared index.
            criteriaCodes.Add("");
            criteriaCodes.Add("EQ");
            criteriaCodes.Add("LE");
            criteriaCodes.Add("LT");
            criteriaCodes.Add("GE");
            criteriaCodes.Add("GT");

            // All five combo boxes get the same six items, so a given index means the same
            // criterion in every row.
            for (int ix = 0; ix < criteriaList.Count; ix++)
            {
                comboBoxCriteria1.Items.Add(criteriaList[ix]);
                comboBoxCriteria2.Items.Add(criteriaList[ix]);
                comboBoxCriteria3.Items.Add(criteriaList[ix]);
                comboBoxCriteria4.Items.Add(criteriaList[ix]);
                comboBoxCriteria5.Items.Add(criteriaList[ix]);
            }

            // Runs while started is still false, so the Text and SelectedIndex changes it makes do
            // not trigger RefreshScreen.
            PopulateScreen();

            ShowMessage("Exit codes will be checked in the order shown", true);
            ShowMessage("");
            textTaskName.Focus();

            // From this point on, edits to exit codes and criteria refresh the row styling.
            started = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }

        // click events
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier error, so the only message shown is one from this Save attempt.
            ShowMessage("");

            // On a validation failure, Save has already shown the reason, and the dialog stays
            // open for correction.
            if (!Save())
            {
                return;
            }

            // A true DialogResult tells the caller that Variables.dialogTask and
            // Variables.decisions now hold the edited values.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves a message in BeldaTec.Variables.dialogMessage for the caller. Nothing is
            // published to Variables.dialogTask or Variables.decisions.
            BeldaTec.Variables.dialogMessage = "Decision conditions editing cancelled";
            DialogResult = false;
            Close();
        }

        // instructions
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions ins = new Instructions(this, "rentetor-edit-decision");
            ins.Show();
        }

        // TaskName
        private void TextTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // The name is trimmed and then normalised by Stringing.PrepNameString. If the short
            // name is still blank, it takes the name, so filling one field fills the other.
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());

            if (textTaskShortName.Text == "")
            { textTaskShortName.Text = textTaskName.Text; }
        }

        // Task ShortName
        private void TextTaskShortName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // Mirror of TextTaskName_LostFocus: a blank full name is filled from the normalised
            // short name.
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());

            if (textTaskName.Text == "")
            { textTaskName.Text = textTaskShortName.Text; }
        }

        /// <summary>
        /// Resets row 1 to unused: the code box is blanked, the combo goes to "Not Used", and the
        /// matching clone gets code 0 and empty criteria. Save reads the screen again anyway, so
        /// the screen state is what counts.
        /// </summary>
        private void ButtonClear1_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            textExitCode1.Text = "";
            comboBoxCriteria1.SelectedIndex = 0;

            // Clone index 1 belongs to screen row 1, and the same offset holds for the Clear
            // buttons of rows 2 to 5 below.
            newDecisions[1].ExitCode = 0;
            newDecisions[1].Criteria = "";

            RefreshScreen();
        }

        /// <summary>
        /// Same steps as ButtonClear1_Click, applied to row 2 and clone index 2.
        /// </summary>
        private void ButtonClear2_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            textExitCode2.Text = "";
            comboBoxCriteria2.SelectedIndex = 0;

            newDecisions[2].ExitCode = 0;
            newDecisions[2].Criteria = "";

            RefreshScreen();
        }

        private void ButtonClear3_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            textExitCode3.Text = "";
            comboBoxCriteria3.SelectedIndex = 0;

            newDecisions[3].ExitCode = 0;
            newDecisions[3].Criteria = "";

            RefreshScreen();
        }

        private void ButtonClear4_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            textExitCode4.Text = "";
            comboBoxCriteria4.SelectedIndex = 0;

            newDecisions[4].ExitCode = 0;
            newDecisions[4].Criteria = "";

            RefreshScreen();
        }

        private void ButtonClear5_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            textExitCode5.Text = "";
            comboBoxCriteria5.SelectedIndex = 0;

            newDecisions[5].ExitCode = 0;
            newDecisions[5].Criteria = "";

            RefreshScreen();
        }

        /// <summary>
        /// Shared handler for the five exit-code boxes. It returns at once until the constructor
        /// has set started.
        /// </summary>
        private void TextExitCode_Changed(object sender, TextChangedEventArgs e)
        {
            if (!started)
            { return; }

            ShowMessage("");
            RefreshScreen();
        }

        /// <summary>
        /// Shared handler for the five criteria combos, guarded by started in the same way.
        /// </summary>
        private void ComboBoxCriteria_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (!started)
            { return; }

            ShowMessage("");
            RefreshScreen();
        }

        /// <summary>
        /// Only restyles the rows and changes no decision data. In each row the combo text is black
        /// when a criterion is chosen and gray at "Not Used". Clear is enabled when the code box
        /// has non-blank text or a criterion is chosen, so code "3" with "Not Used" still enables
        /// it.
        /// </summary>
        private void RefreshScreen()
        {
            // Any shown error is hidden on every refresh, so a message stays up only until the
            // next edit.
            ShowMessage("");

            // combo boxes
            if (comboBoxCriteria1.SelectedIndex > 0)
            { comboBoxCriteria1.Foreground = Brushes.Black; }
            else
            { comboBoxCriteria1.Foreground = Brushes.Gray; }

            if (textExitCode1.Text.Trim() != "" || comboBoxCriteria1.SelectedIndex > 0)
            { buttonClear1.IsEnabled = true; }
            else
            { buttonClear1.IsEnabled = false; }

            if (comboBoxCriteria2.SelectedIndex > 0)
            { comboBoxCriteria2.Foreground = Brushes.Black; }
            else
            { comboBoxCriteria2.Foreground = Brushes.Gray; }

            if (textExitCode2.Text.Trim() != "" || comboBoxCriteria2.SelectedIndex > 0)
            { buttonClear2.IsEnabled = true; }
            else
            { buttonClear2.IsEnabled = false; }

            if (comboBoxCriteria3.SelectedIndex > 0)
            { comboBoxCriteria3.Foreground = Brushes.Black; }
            else
            { comboBoxCriteria3.Foreground = Brushes.Gray; }

            if (textExitCode3.Text.Trim() != "" || comboBoxCriteria3.SelectedIndex > 0)
            { buttonClear3.IsEnabled = true; }
            else
            { buttonClear3.IsEnabled = false; }

            if (comboBoxCriteria4.SelectedIndex > 0)
            { comboBoxCriteria4.Foreground = Brushes.Black; }
            else
            { comboBoxCriteria4.Foreground = Brushes.Gray; }

            if (textExitCode4.Text.Trim() != "" || comboBoxCriteria4.SelectedIndex > 0)
            { buttonClear4.IsEnabled = true; }
            else
            { buttonClear4.IsEnabled = false; }

            if (comboBoxCriteria5.SelectedIndex > 0)
            { comboBoxCriteria5.Foreground = Brushes.Black; }
            else
            { comboBoxCriteria5.Foreground = Brushes.Gray; }

            if (textExitCode5.Text.Trim() != "" || comboBoxCriteria5.SelectedIndex > 0)
            { buttonClear5.IsEnabled = true; }
            else
            { buttonClear5.IsEnabled = false; }
        }

        /// <summary>
        /// Fills the controls from newTask and the decision clones. A row's exit code is shown only
        /// when its Criteria is non-empty, so an unused row keeps a blank code box whatever its
        /// ExitCode holds.
        /// </summary>
        private void PopulateScreen()
        {
            textTaskShortName.Text = newTask.TaskShortName;
            textTaskName.Text = newTask.TaskName;

            if (newDecisions[1].Criteria == "")
            {
                buttonClear1.IsEnabled = false;
            }
            else
            {
                textExitCode1.Text = newDecisions[1].ExitCode.ToString();
            }

            // The combo starts at "Not Used" and then moves to the index whose code equals the
            // row's Criteria. A code not in criteriaCodes leaves it at index 0.
            comboBoxCriteria1.SelectedIndex = 0;
            comboBoxCriteria1.Foreground = Brushes.Gray;

            // Example: Criteria "LT" matches criteriaCodes[3], so the combo shows "Less Than".
            for (int ix = 0; ix < criteriaCodes.Count; ix++)
            {
                if (criteriaCodes[ix] == newDecisions[1].Criteria)
                {
                    comboBoxCriteria1.SelectedIndex = ix;
                    comboBoxCriteria1.Foreground = Brushes.Black;
                    break;
                }
            }

            // Rows 2 to 5 repeat the row 1 steps with their own controls and clone index.
            if (newDecisions[2].Criteria == "")
            {
                buttonClear2.IsEnabled = false;
            }
            else
            {
                textExitCode2.Text = newDecisions[2].ExitCode.ToString();
            }

            comboBoxCriteria2.SelectedIndex = 0;
            comboBoxCriteria2.Foreground = Brushes.Gray;

            for (int ix = 0; ix < criteriaCodes.Count; ix++)
            {
                if (criteriaCodes[ix] == newDecisions[2].Criteria)
                {
                    comboBoxCriteria2.SelectedIndex = ix;
                    comboBoxCriteria2.Foreground = Brushes.Black;
                    break;
                }
            }

            if (newDecisions[3].Criteria == "")
            {
                buttonClear3.IsEnabled = false;
            }
            else
            {
                textExitCode3.Text = newDecisions[3].ExitCode.ToString();
            }

            comboBoxCriteria3.SelectedIndex = 0;
            comboBoxCriteria3.Foreground = Brushes.Gray;

            for (int ix = 0; ix < criteriaCodes.Count; ix++)
            {
                if (criteriaCodes[ix] == newDecisions[3].Criteria)
                {
                    comboBoxCriteria3.SelectedIndex = ix;
                    comboBoxCriteria3.Foreground = Brushes.Black;
                    break;
                }
            }

            if (newDecisions[4].Criteria == "")
            {
                buttonClear4.IsEnabled = false;
            }
            else
            {
                textExitCode4.Text = newDecisions[4].ExitCode.ToString();
            }

            comboBoxCriteria4.SelectedIndex = 0;
            comboBoxCriteria4.Foreground = Brushes.Gray;

            for (int ix = 0; ix < criteriaCodes.Count; ix++)
            {
                if (criteriaCodes[ix] == newDecisions[4].Criteria)
                {
                    comboBoxCriteria4.SelectedIndex = ix;
                    comboBoxCriteria4.Foreground = Brushes.Black;
                    break;
                }
            }

            if (newDecisions[5].Criteria == "")
            {
                buttonClear5.IsEnabled = false;
            }
            else
            {
                textExitCode5.Text = newDecisions[5].ExitCode.ToString();
            }

            comboBoxCriteria5.SelectedIndex = 0;
            comboBoxCriteria5.Foreground = Brushes.Gray;

            for (int ix = 0; ix < criteriaCodes.Count; ix++)
            {
                if (criteriaCodes[ix] == newDecisions[5].Criteria)
                {
                    comboBoxCriteria5.SelectedIndex = ix;
                    comboBoxCriteria5.Foreground = Brushes.Black;
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the checks in this order: names, exit codes, code and criterion agreement, criteria
        /// codes, per-row flags, range coverage for "Other", change detection, and publishing. At
        /// the first failed check it shows the reason and returns false. Values already written
        /// into newTask or newDecisions before that point stay changed.
        /// </summary>
        private bool Save()
        {
            // save screen data into buffer

            // task name & short name

            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());
            // Trim runs before PrepNameString, and the normalised text is written back to the
            // boxes, so the required checks below test what the user now sees.
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());

            // newTask is updated before the required checks, so a failed Save still leaves the
            // edited names in the clone.
            newTask.TaskName = textTaskName.Text;
            newTask.TaskShortName = textTaskShortName.Text;

            if (newTask.TaskName == "")
            {
                ShowMessage("Task name is required");
                return false;
            }

            if (newTask.TaskShortName == "")
            {
                ShowMessage("Task short name is required");
                return false;
            }

            // decisions

            textExitCode1.Text = textExitCode1.Text.Trim();
            // The codes are trimmed into the boxes, so the blank tests here and the agreement
            // checks later see the same text.
            textExitCode2.Text = textExitCode2.Text.Trim();
            textExitCode3.Text = textExitCode3.Text.Trim();
            textExitCode4.Text = textExitCode4.Text.Trim();
            textExitCode5.Text = textExitCode5.Text.Trim();

            // A blank box gives 0. Otherwise uint.TryParse must succeed, which rejects negative
            // values, letters, decimals and values above uint.MaxValue.
            uint exitCode;

            // validate numbers
            if (textExitCode1.Text == "")
            {
                exitCode = 0;
            }
            else
            {
                if (!uint.TryParse(textExitCode1.Text, out exitCode) || exitCode < 0)
                {
                    ShowMessage("Exit code 1 must be a non-negative number!");
                    return false;
                }
            }
            // The parsed code is stored even for a row whose criterion is "Not Used".
            newDecisions[1].ExitCode = exitCode;

            if (textExitCode2.Text == "")
            {
                exitCode = 0;
            }
            else
            {
                if (!uint.TryParse(textExitCode2.Text, out exitCode) || exitCode < 0)
                {
                    ShowMessage("Exit code 2 must be a non-negative number!");
                    return false;
                }
            }
            newDecisions[2].ExitCode = exitCode;

            if (textExitCode3.Text == "")
            {
                exitCode = 0;
            }
            else
            {
                if (!uint.TryParse(textExitCode3.Text, out exitCode) || exitCode < 0)
                {
                    ShowMessage("Exit code 3 must be a non-negative number!");
                    return false;
                }
            }
            newDecisions[3].ExitCode = exitCode;

            if (textExitCode4.Text == "")
            {
                exitCode = 0;
            }
            else
            {
                if (!uint.TryParse(textExitCode4.Text, out exitCode) || exitCode < 0)
                {
                    ShowMessage("Exit code 4 must be a non-negative number!");
                    return false;
                }
            }
            newDecisions[4].ExitCode = exitCode;

            if (textExitCode5.Text == "")
            {
                exitCode = 0;
            }
            else
            {
                if (!uint.TryParse(textExitCode5.Text, out exitCode) || exitCode < 0)
                {
                    ShowMessage("Exit code 5 must be a non-negative number!");
                    return false;
                }
            }
            newDecisions[5].ExitCode = exitCode;

            // validate combos and criteria
            if (textExitCode1.Text == "" && comboBoxCriteria1.SelectedIndex > 0 || textExitCode1.Text != "" && comboBoxCriteria1.SelectedIndex <= 0)
            {
                // Reached when a row has a code but no criterion, such as "7" with "Not Used", or
                // a criterion but no code, such as a blank box with "Equal". A row must have both
                // or neither.
                ShowMessage("For condition 1, inconsistent exit code and criteria!");
                return false;
            }

            if (textExitCode2.Text == "" && comboBoxCriteria2.SelectedIndex > 0 || textExitCode2.Text != "" && comboBoxCriteria2.SelectedIndex <= 0)
            {
                ShowMessage("For condition 2, inconsistent exit code and criteria!");
                return false;
            }

            if (textExitCode3.Text == "" && comboBoxCriteria3.SelectedIndex > 0 || textExitCode3.Text != "" && comboBoxCriteria3.SelectedIndex <= 0)
            {
                ShowMessage("For condition 3, inconsistent exit code and criteria!");
                return false;
            }

            if (textExitCode4.Text == "" && comboBoxCriteria4.SelectedIndex > 0 || textExitCode4.Text != "" && comboBoxCriteria4.SelectedIndex <= 0)
            {
                ShowMessage("For condition 4, inconsistent exit code and criteria!");
                return false;
            }

            if (textExitCode5.Text == "" && comboBoxCriteria5.SelectedIndex > 0 || textExitCode5.Text != "" && comboBoxCriteria5.SelectedIndex <= 0)
            {
                ShowMessage("For condition 5, inconsistent exit code and criteria!");
                return false;
            }

            // Criteria are rebuilt from the combos: index 0 gives the empty code, and any other
            // index gives its entry in criteriaCodes.
            newDecisions[1].Criteria = "";
            if (comboBoxCriteria1.SelectedIndex > 0)
            { newDecisions[1].Criteria = criteriaCodes[comboBoxCriteria1.SelectedIndex]; }
            newDecisions[2].Criteria = "";
            if (comboBoxCriteria2.SelectedIndex > 0)
            { newDecisions[2].Criteria = criteriaCodes[comboBoxCriteria2.SelectedIndex]; }
            newDecisions[3].Criteria = "";
            if (comboBoxCriteria3.SelectedIndex > 0)
            { newDecisions[3].Criteria = criteriaCodes[comboBoxCriteria3.SelectedIndex]; }
            newDecisions[4].Criteria = "";
            if (comboBoxCriteria4.SelectedIndex > 0)
            { newDecisions[4].Criteria = criteriaCodes[comboBoxCriteria4.SelectedIndex]; }
            newDecisions[5].Criteria = "";
            if (comboBoxCriteria5.SelectedIndex > 0)
            { newDecisions[5].Criteria = criteriaCodes[comboBoxCriteria5.SelectedIndex]; }

            // Emptied here and refilled at the end. No check after this point returns false, so
            // the list always ends up refilled.
            Variables.decisions.Clear();
            // validate decision ranges

            // 0=not-used ~ 1=equal, 2=le-less-than-or-equal, 3=lt-less-than, 4=ge-greater-than-or-equal, 5=gt-greater-than

            for (int ix = 1; ix < newDecisions.Count; ix++)
            {
                // Sets each row's Used, Add, Change, Remove and TaskShortName from its final
                // Criteria and ExitCode. Index 0 is skipped here and handled after the range scan.
                ReviewDecisionValue(ix);
            }

            // lowRange and highRange track the smallest FromCode and the largest ToCode over all
            // used rows. They start inverted, so the first range sets both.
            uint lowRange = BeldaTec.Constants.maxExitCode;
            uint highRange = 0;
            // Each used row becomes one inclusive code range in this list.
            List<FromToModel> myRanges = new List<FromToModel>();

            // Starts at 1 to skip the "Other" entry and is bounded by
            // BeldaTec.Constants.decisionsCount.
            for (int ix = 1; ix < BeldaTec.Constants.decisionsCount; ix++)
            {
                FromToModel myRow = new FromToModel();

                // Examples with code 7: EQ gives 7 to 7, LE gives minExitCode to 7, LT gives
                // minExitCode to 6, GE gives 7 to maxExitCode, and GT gives 8 to maxExitCode.
                switch (newDecisions[ix].Criteria)
                {
                    case "EQ":
                        myRow.FromCode = newDecisions[ix].ExitCode;
                        myRow.ToCode = newDecisions[ix].ExitCode;
                        break;
                    case "LE":
                        myRow.FromCode = BeldaTec.Constants.minExitCode;
                        myRow.ToCode = newDecisions[ix].ExitCode;
                        break;
                    case "LT":
                        myRow.FromCode = BeldaTec.Constants.minExitCode;
                        myRow.ToCode = newDecisions[ix].ExitCode - 1;
                        break;
                    case "GE":
                        myRow.FromCode = newDecisions[ix].ExitCode;
                        myRow.ToCode = BeldaTec.Constants.maxExitCode;
                        break;
                    case "GT":
                        myRow.FromCode = newDecisions[ix].ExitCode + 1;
                        myRow.ToCode = BeldaTec.Constants.maxExitCode;
                        break;
                    // An unused row has empty criteria, adds no range and leaves lowRange and
                    // highRange unchanged.
                    default:
                        continue;
                }

                myRanges.Add(myRow);

                if (lowRange > myRow.FromCode)
                { lowRange = myRow.FromCode; }
                if (highRange < myRow.ToCode)
                { highRange = myRow.ToCode; }
            }

            // Sorting by start lets the scan below sweep from low to high codes while tracking the
            // highest code covered so far.
            List<FromToModel> orderedRanges = myRanges.OrderBy(s => s.FromCode).ThenBy(s => s.ToCode).ToList();

            // short circuit out if nothing was entered
            newDecisions[0].Used = false;

            // Whether "Other" is needed is decided from the range ends, not from the raw exit
            // codes. With no conditions, lowRange stays at 2^31, so Other is needed. With only "LE
            // 5", highRange is 5, so Other is needed. The gap scan below only matters when some
            // range reaches code 0 and some reaches 2^31 or above.
            if (lowRange > BeldaTec.Constants.minExitCode || highRange < BeldaTec.Constants.maxExitCode)
            { newDecisions[0].Used = true; }

            // nextCode is the highest code covered by the ranges seen so far. The sweep stops as
            // soon as "Other" is known to be needed.
            uint nextCode = 0;
            foreach (FromToModel row in orderedRanges)
            {
                if (newDecisions[0].Used)
                { break; }

                // A range that starts more than one past nextCode leaves codes uncovered. With LE
                // 3 and GE 5, the sorted ranges are (minExitCode, 3) and (5, maxExitCode). After
                // the first, nextCode is 3, and 3 + 1 < 5 holds, so code 4 is uncovered and
                // "Other" is used. With GE 4 instead, 4 < 4 fails and coverage is continuous.
                if (nextCode + 1 < row.FromCode)
                {
                    newDecisions[0].Used = true;
                    break;
                }
                // Overlapping or nested ranges can only raise nextCode, never lower it.
                if (nextCode < row.ToCode)
                { nextCode = row.ToCode; }
            }

            // For "Other", only Add or Remove can be set, and only when Used differs from the
            // original entry; Change stays false.
            newDecisions[0].Add = false;
            newDecisions[0].Change = false;
            newDecisions[0].Remove = false;

            if (oldDecisions[0].Used && !newDecisions[0].Used)
            { newDecisions[0].Remove = true; }
            else if (!oldDecisions[0].Used && newDecisions[0].Used)
            { newDecisions[0].Add = true; }

            // The "Other" entry gets the short name and criterion "Other" whether it is used or
            // not.
            newDecisions[0].TaskShortName = "Other";
            newDecisions[0].Criteria = "Other";

            // dialogUpdated is set when EditCompareTasks.Compare reports a task difference or when
            // any decision is flagged. It is only ever set true here, never cleared.
            if (!EditCompareTasks.Compare(Variables.dialogTask, newTask))
            {
                Variables.dialogUpdated = true;
            }

            for (int ix = 0; ix < newDecisions.Count; ix++)
            {
                if (newDecisions[ix].Add || newDecisions[ix].Change || newDecisions[ix].Remove)
                {
                    Variables.dialogUpdated = true;
                }
            }

            // The published task is a fresh clone, so later edits to newTask do not reach
            // Variables.dialogTask.
            Variables.dialogTask = (UserAutomationTaskModel)newTask.Clone();

            // Replaces the shared decisions with the working list in the same order, "Other"
            // first.
            Variables.decisions.Clear();
            for (int ix = 0; ix < newDecisions.Count; ix++)
            { Variables.decisions.Add(newDecisions[ix]); }

            return true;
        }

        /// <summary>
        /// Resets one row's flags and derives them again from its old and new values. Used is true
        /// exactly when the new Criteria is non-empty. A used row's short name becomes its
        /// criterion and code, such as "GE 5"; an unused row falls back to its TaskName.
        /// </summary>
        private void ReviewDecisionValue(int ix)
        {
            newDecisions[ix].Used = false;
            newDecisions[ix].Add = false;
            newDecisions[ix].Change = false;
            newDecisions[ix].Remove = false;

            // The mode is chosen in this order: a criterion that was present and is now empty
            // gives Remove, and an empty criterion that is now set gives Add. Otherwise, any
            // difference in criterion or code gives Change; for example, old "EQ 3" and new "EQ 4"
            // gives Change.
            if (newDecisions[ix].Criteria != "")
            {
                newDecisions[ix].Used = true;
            }

            // set mode
            if (oldDecisions[ix].Criteria != "" && newDecisions[ix].Criteria == "")
            { newDecisions[ix].Remove = true; }
            else if (oldDecisions[ix].Criteria == "" && newDecisions[ix].Criteria != "")
            { newDecisions[ix].Add = true; }
            else if (oldDecisions[ix].Criteria != newDecisions[ix].Criteria || oldDecisions[ix].ExitCode != newDecisions[ix].ExitCode)
            { newDecisions[ix].Change = true; }
            else
            { newDecisions[ix].Change = false; }

            // setup short name
            if (newDecisions[ix].Used)
            { newDecisions[ix].TaskShortName = newDecisions[ix].Criteria + " " + newDecisions[ix].ExitCode.ToString(); }
            else
            { newDecisions[ix].TaskShortName = newDecisions[ix].TaskName; }
        }

        // status & error messages

        private void ShowMessage(string message, bool error = true)
        {
            // Content is cleared first. The error flag picks the background: Firebrick for errors,
            // CadetBlue otherwise. Because error defaults to true, calls that omit it get the
            // error color.
            labelStatusMsg.Content = "";

            if (!error)
            { labelStatusMsg.Background = Brushes.CadetBlue; }
            else
            { labelStatusMsg.Background = Brushes.Firebrick; }

            // Trimming means a message of only spaces hides the label like an empty one.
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

        // internal utilities

        /// <summary>Internal class holding the from and to range for a specific criteria & exit code</summary>
        private class FromToModel
        {
            /// <summary>
            /// FromCode and ToCode are both inclusive, as the EQ case shows with from and to set to
            /// the same code.
            /// </summary>
            public uint FromCode { get; set; }
            public uint ToCode { get; set; }
        }
    }
}
