/*
 * A small floating window that shows live layout and cursor figures for one WorkflowDesigner:
 * canvas bounds, design size, cursor positions and drag state. The designer pushes updates by
 * calling Refresh, and Switch can point the same widget at another designer. The window's position
 * and size are kept in shared BeldaTec.Variables fields when it closes and restored when it is
 * next created. This lets the widget reopen where it was left.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using BeldaTec;

namespace MelleVan
{
    /// <summary>
    /// Interaction logic for WorkflowStatsWidget.xaml
    /// </summary>
    public partial class WorkflowStatsWidget : WindowBase
    {
        private WorkflowDesigner inWorkflowParent;
        public WorkflowStatsWidget(WorkflowDesigner parent)
        {
            InitializeComponent();
            inWorkflowParent = parent;

            // coming from a task
            if (BeldaTec.Variables.statsWidgetTop != 0 && BeldaTec.Variables.statsWidgetLeft != 0 && BeldaTec.Variables.statsWidgetWidth != 0 && BeldaTec.Variables.statsWidgetHeight != 0)
            {
                Top = BeldaTec.Variables.statsWidgetTop;
                Left = BeldaTec.Variables.statsWidgetLeft;
                Width = BeldaTec.Variables.statsWidgetWidth;
                Height = BeldaTec.Variables.statsWidgetHeight;
            }

            // fill swimlanes list, if any
            comboBoxSwimlanes.Items.Clear();
            for (int i = 0; i < inWorkflowParent.swimlanes.Count; i++)
            {
                // The combo boxes are filled once here, so later changes to the designer's lists
                // appear only in a new widget.
                comboBoxSwimlanes.Items.Add(inWorkflowParent.swimlanes[i]);
            }

            // fill timelines list, if any
            comboBoxTimelines.Items.Clear();
            for (int i = 0; i < inWorkflowParent.timelines.Count; i++)
            {
                comboBoxTimelines.Items.Add(inWorkflowParent.timelines[i]);
            }
        }

        private void Window_Rendered(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            if (inWorkflowParent != null)
            {
                // Hands focus back to the designer as soon as the pointer leaves the widget.
                inWorkflowParent.Activate();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (inWorkflowParent != null)
            {
                // Tells the designer first, then records the state and geometry that the
                // constructor reads back.
                inWorkflowParent.StatsWidgetClosing();
            }

            BeldaTec.Variables.statsWidgetState = WindowState.ToString();
            BeldaTec.Variables.statsWidgetTop = Top;
            BeldaTec.Variables.statsWidgetLeft = Left;
            BeldaTec.Variables.statsWidgetWidth = Width;
            BeldaTec.Variables.statsWidgetHeight = Height;
        }
        public void Switch(WorkflowDesigner parent)
        {
            ClearParents();
            inWorkflowParent = parent;
            // Rebinds to the new designer and lets it register this widget, then redraws from the
            // new designer's values.
            parent.StatsWidgetSwitch(this);
            Refresh();
        }
        public void ClearParents()
        {
            // Refresh uses inWorkflowParent without a null check, so it must not be called after
            // this until a parent is set again.
            inWorkflowParent = null;
        }

        private void checkBoxOnTop_Checked(object sender, RoutedEventArgs e)
        {
            // A topmost widget also drops its taskbar button, and unchecking brings the button
            // back.
            Topmost = true;
            ShowInTaskbar = false;
        }

        private void checkBoxOnTop_Unchecked(object sender, RoutedEventArgs e)
        {
            Topmost = false;
            ShowInTaskbar = true;
        }

        public void Refresh()
        {
            // canvas info
            textCanvasLeft.Text = inWorkflowParent.canvasLeft.ToString();
            textCanvasRight.Text = inWorkflowParent.canvasRight.ToString();
            textCanvasWidth.Text = inWorkflowParent.canvasWidth.ToString();
            textDesignWidth.Text = inWorkflowParent.designWidth.ToString();
            textCanvasTop.Text = inWorkflowParent.canvasTop.ToString();
            textCanvasBottom.Text = inWorkflowParent.canvasBottom.ToString();
            textCanvasHeight.Text = inWorkflowParent.canvasHeight.ToString();
            textDesignHeight.Text = inWorkflowParent.designHeight.ToString();

            // cursor info
            if (inWorkflowParent.statsCursorAbsolute.X <= 0.0d && inWorkflowParent.statsCursorAbsolute.Y <= 0.0d)
            {
                textWindowX.Text = "";
                textWindowY.Text = "";
                textCanvasX.Text = "";
                textCanvasY.Text = "";
            }
            else
            {
                // A cursor with both coordinates at or below zero is treated as absent. The
                // "#####" format prints a rounded 0 as an empty string.
                textWindowX.Text = Math.Round(inWorkflowParent.statsCursorAbsolute.X).ToString("#####");
                textWindowY.Text = Math.Round(inWorkflowParent.statsCursorAbsolute.Y).ToString();
                // Canvas coordinates are window coordinates minus the canvas offset. For example,
                // X 350.4 with canvasLeft 100 shows 250.
                textCanvasX.Text = Math.Round(inWorkflowParent.statsCursorAbsolute.X - inWorkflowParent.canvasLeft).ToString();
                textCanvasY.Text = Math.Round(inWorkflowParent.statsCursorAbsolute.Y - inWorkflowParent.canvasTop).ToString();
            }

            // workspace cursor info
            if (inWorkflowParent.statsWorkspace.X <= 0.0d && inWorkflowParent.statsWorkspace.Y <= 0.0d)
            {
                textWorkspaceX.Text = "";
                textWorkspaceY.Text = "";
            }
            else
            {
                textWorkspaceX.Text = Math.Round(inWorkflowParent.statsWorkspace.X).ToString(); 
                textWorkspaceY.Text = Math.Round(inWorkflowParent.statsWorkspace.Y).ToString();
            }

            // timeline info
            textDragLocation.Text = inWorkflowParent.statsDragLocation;

            // drag info
            textDragControl.Text = inWorkflowParent.statsDragControl;
            textDragStatus.Text = inWorkflowParent.statsDragStatus;
            textInformation.Text = inWorkflowParent.statsInformation;

            // allow windows to update
            System.Windows.Forms.Application.DoEvents();
            // Processes pending Windows Forms messages so the new text draws, then blocks the
            // calling thread for 100 ms.
            Thread.Sleep(100);
        }
    }
}
