/*
 * Presents a modal menu of workflow actions and reports the chosen one back to the caller. Each
 * action button stores a fixed key such as "WorkflowEdit" in selection, sets DialogResult to true
 * and closes, so the opener reads selection after ShowDialog returns true. The constructor
 * switches the shared trace locale to this dialog's name and greys out the actions that need an
 * existing workflow when there are none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Win32;


namespace MelleVan
{
    /// <summary>
    /// Interaction logic for WorkflowMenuDialog.xaml
    /// </summary>
    public partial class WorkflowMenuDialog : WindowBase, IComponentConnector
    {
        #region constructor

        /// <summary>
        /// Owner window whose Resources supply the "ButtonClear" style. The constructor reads those
        /// resources, so it must not be null.
        /// </summary>
        Window inParent;
        const string myName = nameof(WorkflowMenuDialog);
        /// <summary>
        /// Trace locale in effect before the dialog opened; ButtonClose_Click puts it back.
        /// </summary>
        string saveTraceLocale = string.Empty;

        public WorkflowMenuDialog(Window parent)
        {
            InitializeComponent();
            saveTraceLocale = MMLibM.Variables.traceLocale;
            MMLibM.Variables.traceLocale = myName;
            inParent = parent;

            sourceData.Content = string.Empty;
            // Shows the class name, because traceLocale was set to myName just above.
            sourceName.Content = MMLibM.Variables.traceLocale;

            // With zero workflows, edit, export and clone have nothing to act on, so their buttons
            // and labels are disabled and greyed. New, import, restore and run once stay
            // available.
            if (Variables.workflowCount == 0)
            {
                // The "as Style" cast gives null if the resource entry is not a Style, and the
                // button then keeps its default look.
                buttonEditWorkflow.Style = inParent.Resources["ButtonClear"] as Style;
                buttonEditWorkflow.IsEnabled = false;

                buttonWorkflowExport.Style = inParent.Resources["ButtonClear"] as Style;
                buttonWorkflowExport.IsEnabled = false;

                buttonWorkflowClone.Style = inParent.Resources["ButtonClear"] as Style;
                buttonWorkflowClone.IsEnabled = false;

                labelEditWorkflow.Foreground = System.Windows.Media.Brushes.LightGray;
                labelEditWorkflow.IsEnabled = false;

                labelWorkflowExport.Foreground = System.Windows.Media.Brushes.LightGray;
                labelWorkflowExport.IsEnabled = false;

                labelWorkflowClone.Foreground = System.Windows.Media.Brushes.LightGray;
                labelWorkflowClone.IsEnabled = false;
            }
        }

        /// <summary>
        /// Action key set by the button handlers. It stays empty when the dialog is closed through
        /// ButtonClose_Click.
        /// </summary>
        public string selection = "";

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            MMLibM.Variables.homeReturningMessage = "";
            MMLibM.Variables.traceLocale = saveTraceLocale;
            // False makes ShowDialog return false, which marks that no action was chosen.
            DialogResult = false;
            Close();
        }
        private void ButtonNewWorkflow_Click(object sender, RoutedEventArgs e)
        {
            selection = "WorkflowNew";
            DialogResult = true;
            Close();
        }
        private void ButtonEditWorkflow_Click(object sender, RoutedEventArgs e)
        {
            selection = "WorkflowEdit";
            DialogResult = true;
            Close();
        }
        private void ButtonWorkflowExport_Click(object sender, RoutedEventArgs e)
        {
            selection = "WorkflowExport";
            DialogResult = true;
            Close();
        }
        private void ButtonWorkflowImport_Click(object sender, RoutedEventArgs e)
        {
            selection = "WorkflowImport";
            DialogResult = true;
            Close();
        }
        private void ButtonWorkflowRestore_Click(object sender, RoutedEventArgs e)
        {
            selection = "WorkflowRestore";
            DialogResult = true;
            Close();
        }
        private void ButtonWorkflowClone_Click(object sender, RoutedEventArgs e)
        {
            selection = "WorkflowClone";
            DialogResult = true;
            Close();
        }
        private void ButtonWorkflowRunOnce_Click(object sender, RoutedEventArgs e)
        {
            selection = "WorkflowRunOnce";
            DialogResult = true;
            Close();
        }
        #endregion constructor
    }
}
