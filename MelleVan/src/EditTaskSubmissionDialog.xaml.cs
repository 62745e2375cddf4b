/*
 * A WPF dialog that edits the name and short name of a UserAutomationTaskModel belonging to a
 * named workflow. The constructor works on a clone of the passed task, so the caller's object is
 * not touched by editing. Save prepares both names, skips writing when EditCompareTasks.Compare
 * reports no change against Variables.dialogTask, and otherwise validates and then inserts or
 * updates through UserAutomationTaskReadWrite. On success the saved task is copied into
 * Variables.dialogTask and DialogResult becomes true. Cancel sets DialogResult false and records a
 * message in BeldaTec.Variables.dialogMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BeldaTec;
using BeldaTecExt;
using MMLibD;
using MMLibM;

namespace MelleVan
{
  /// <summary>
  /// Interaction logic for EditTaskSubmissionDialog.xaml
  /// </summary>

  public partial class EditTaskSubmissionDialog : MMLibM.WindowBase
  {
    private Window inParent;
    private const string myClass = "EditTaskSubmissionDialog";

    string saveTraceLocale;
    bool started = false;

    UserAutomationTaskModel newTask = new UserAutomationTaskModel();

    public EditTaskSubmissionDialog( Window parent, UserAutomationTaskModel task, string workflowName )
    {
      InitializeComponent();

      // Instantiate common locale variable values
      MMLibM.Variables.traceLocale = myClass;
      saveTraceLocale = MMLibM.Variables.traceLocale;

      inParent = parent;
      newTask = (UserAutomationTaskModel) task.Clone();
      // ReportFiles is rebuilt as a new list, so newTask holds its own list instance with the same
      // entries as the caller's task.
      newTask.ReportFiles = new List<string>( task.ReportFiles );

      labelWorkflowName.Content = workflowName;
      // Update screen fields from task data.
      PopulateScreen();
      // An empty message hides the status label, so the dialog opens with no status shown.
      ShowMessage( "", true );

      textTaskName.Focus();
      started = true;
    }

    private void Window_Loaded( object sender, RoutedEventArgs e )
    {
      ShowInTaskbar = false;
    }

    private void ButtonSave_Click( object sender, RoutedEventArgs e )
    {
      ShowMessage( "", true );
      if ( !Save() )
      {
        return;
      }

      DialogResult = true;
      Close();

    }

    private void ButtonCancel_Click( object sender, RoutedEventArgs e )
    {
      BeldaTec.Variables.dialogMessage = "Input conditions editing cancelled";
      DialogResult = false;
      Close();
    }

    private void TextTaskName_LostFocus( object sender, RoutedEventArgs e )
    {
      ShowMessage( "", true );
      // Whichever name field is left first seeds the other when that one is blank, so typing only
      // "Backup" fills both fields.
      textTaskName.Text = Stringing.PrepNameString( textTaskName.Text.Trim() );
      if ( textTaskShortName.Text == "" )
      {
        textTaskShortName.Text = textTaskName.Text;
      }
    }

    private void TextTaskShortName_LostFocus( object sender, RoutedEventArgs e )
    {
      ShowMessage( "", true );
      textTaskShortName.Text = Stringing.PrepNameString( textTaskShortName.Text.Trim() );
      if ( textTaskName.Text == "" )
      {
        textTaskName.Text = textTaskShortName.Text;
      }
    }

    private void ButtonInstructions_Click( object sender, RoutedEventArgs e )
    {
      MMLibM.Instructions dispInstruc = new MMLibM.Instructions( this, "rentetor-edit-submission" );
      dispInstruc.Show();
    }

    private void PopulateScreen()
    {
      textTaskShortName.Text = newTask.TaskShortName;
      textTaskName.Text = newTask.TaskName;
    }

    private bool Save()
    {
      newTask.TaskName = Stringing.PrepNameString( textTaskName.Text.Trim() );
      newTask.TaskShortName = Stringing.PrepNameString( textTaskShortName.Text.Trim() );
      // A negative TaskId marks a task not yet stored; only stored tasks are checked for changes.
      if ( newTask.TaskId >= 0 )
      {
                if ( EditCompareTasks.Compare( Variables.dialogTask, newTask ) )
                {
                    // no changes were made, so just go on
                    return true;
                }
            }

            Variables.dialogUpdated = true;

      textTaskName.Text = Stringing.PrepNameString( textTaskName.Text.Trim() );
      textTaskShortName.Text = Stringing.PrepNameString( textTaskShortName.Text.Trim() );

      newTask.TaskName = textTaskName.Text;
      newTask.TaskShortName = textTaskShortName.Text;

      // The check runs after PrepNameString, so a name that preparation reduces to an empty string
      // is rejected.
      if ( newTask.TaskName == "" )
      {
                ShowMessage( "Task name is required", true );
        return false;
      }

      if ( newTask.TaskShortName == "" )
      {
        ShowMessage( "Task short name is required", true );
        return false;
      }
      
      bool saved;
      string messageReturned;

      // Insert receives this id by reference and can replace it with the new task's id; for an
      // update it stays the existing id, and it is written back to newTask once saving succeeds.
      int newTaskId = newTask.TaskId;
            UserAutomationTaskReadWrite taskRW = new UserAutomationTaskReadWrite();
      if ( newTask.TaskId < 0 )
      {
        saved = taskRW.Insert( newTask, ref newTaskId, out messageReturned );
      }
      else
      {
        saved = taskRW.Update( newTask, out messageReturned );
      }
      
      // The returned message uses the error background whether or not saving worked.
      ShowMessage( messageReturned, true );
      if ( saved )
      {
        BeldaTec.Variables.dialogMessage = messageReturned;

        newTask.TaskId = newTaskId;
        // A further clone is published, so later changes to newTask do not reach
        // Variables.dialogTask.
        Variables.dialogTask = (UserAutomationTaskModel) newTask.Clone();
                Variables.dialogTask.ReportFiles = new List<string>( newTask.ReportFiles );
      }

      return saved;
    }

    /// <summary>
    /// The error flag picks the background: Firebrick when true, CadetBlue when false. A message
    /// that is empty after trimming hides the label instead of showing a blank bar.
    /// </summary>
    private void ShowMessage( string message, bool error = true )
    {
      labelStatusMsg.Content = "";
      if ( !error )
      {
        labelStatusMsg.Background = System.Windows.Media.Brushes.CadetBlue;
      }
      else
      {
        labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
      }

      message = message.Trim();
      if ( message == "" )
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
