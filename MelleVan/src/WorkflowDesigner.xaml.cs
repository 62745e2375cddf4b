/*
 * Runs a WPF window for drawing a job workflow. Task buttons are dropped from a palette onto a
 * canvas, snapped to a grid of swimlanes (rows) and timelines (columns), and joined by arrow
 * connectors; connectors, moves and deletions are written through the read-write classes as they
 * happen. Window_Rendered measures the palette, builds the grid, and then either creates a first
 * Start task through the start wizard or loads an existing workflow, while DrawCanvas repaints
 * everything from taskList and connectList. Each task's position lives in its button's Margin,
 * whose Right and Bottom are kept as the absolute right and bottom edges so that hit tests can
 * read a rectangle directly. Mouse points arrive in window coordinates and pass through
 * RelativeToWorkspacePoint before any comparison. Option dialogs exchange data through shared
 * static dialog fields, so each Show...Options method resets them before opening a dialog and
 * reads them after.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using BeldaTec;
using MMLibD;
using MMLibIdle;
using MMLibM;

namespace MelleVan
  {
  public partial class WorkflowDesigner : WindowBase
    {
    /// <summary>
    /// Used as both the trace locale and the Location of log entries written by this window.
    /// </summary>
    private const string myClass = "WorkflowDesigner";

    /// <summary>
    /// Window shown again, placed at this window's coordinates, whenever the designer finishes,
    /// cancels or fails to load.
    /// </summary>
    private Window inParent;
    /// <summary>
    /// -1 means a new workflow. CallStartEditor replaces it with the WorkflowId of the model the
    /// start dialogs return, and tasks and connectors created afterwards carry that id.
    /// </summary>
    private int inWorkflowId = -1;
    private string workflowShowName;
    private bool isVisible = true;
    /// <summary>
    /// Set before any Close done by the code itself, so that Window_Closing does not treat that
    /// Close as a cancel. CancelMaint sets it too, so it never runs twice.
    /// </summary>
    private bool isClosing = false;
    /// <summary>
    /// False until Window_Rendered has built the grid lists and loaded the tasks. Resizes, grid
    /// toggles, mouse-down and mouse-move do nothing while it is false, because DrawCanvas indexes
    /// the grid lists.
    /// </summary>
    private bool started = false;
    /// <summary>
    /// Size of the area inside the designer border as computed by CalculateCanvas; canvasDesigner
    /// itself is kept 50 smaller in each direction.
    /// </summary>
    public double canvasWidth = 0.00;
    public double canvasHeight = 0.00;
    /// <summary>
    /// Copies of canvasDesigner's size, taken for the stats widget whenever the stats snapshot is
    /// refreshed.
    /// </summary>
    public double designWidth = 0.00;
    public double designHeight = 0.00;

    /// <summary>
    /// Window-coordinate edges of the drawing area; they hold -100 until CalculateCanvas first
    /// runs. IncreaseCanvas pushes canvasRight and canvasBottom outward as the canvas grows, and
    /// IsInsideCanvas and CreateTaskControl test mouse points against these edges.
    /// </summary>
    public double canvasLeft = -100.00;
    public double canvasRight = -100.00;
    public double canvasTop = -100.00;
    public double canvasBottom = -100.00;

    /// <summary>
    /// Grid spacing in workspace units. Rows start 35 down and repeat every 80; columns start 30
    /// across and repeat every 120. Window_Rendered offsets both by half of heightStart or
    /// widthStart, so a button snapped to an intersection has its centre on the lines.
    /// </summary>
    private const double swimlaneStart = 35.00;
    private const double swimlaneGap = 80.00;
    /// <summary>
    /// Y of each swimlane line. With heightStart 40 the values are 55, 135, 215 and so on,
    /// maxSwimlanes entries in all.
    /// </summary>
    public List<double> swimlanes = new List<double>();
    private const double timelineStart = 30.00;
    private const double timelineGap = 120.00;
    /// <summary>
    /// X of each timeline line. With widthStart 80 the values are 70, 190, 310 and so on,
    /// maxTimelines entries in all.
    /// </summary>
    public List<double> timelines = new List<double>();

    /// <summary>
    /// Length of the arrowhead back along the connector, and half its height; GetPointCollection
    /// uses both.
    /// </summary>
    private const double arrowWidth = 8.00;
    private const double arrowSide = 4.00;
    /// <summary>
    /// Number of grid lines built and drawn. AlignDropPoint can only snap to these lines, so a
    /// point beyond the last line snaps back onto it.
    /// </summary>
    private int maxSwimlanes = 200;
    private int maxTimelines = 500;
    /// <summary>
    /// Palette button sizes captured in Window_Rendered. EditDecision places value buttons from the
    /// Decision and Value sizes.
    /// </summary>
    private double widthStart = 0.00;
    private double widthProcess = 0.00;
    private double widthDecision = 0.00;
    private double widthValue = 0.00;
    private double widthNotify = 0.00;
    private double widthReport = 0.00;
    private double widthQuestion = 0.00;
    private double widthPause = 0.00;
    private double widthSubmission = 0.00;
    private double widthEnd = 0.00;

    private double heightStart = 0.00;
    private double heightProcess = 0.00;
    private double heightDecision = 0.00;
    private double heightValue = 0.00;
    private double heightNotify = 0.00;
    private double heightReport = 0.00;
    private double heightQuestion = 0.00;
    private double heightPause = 0.00;
    private double heightSubmission = 0.00;
    private double heightEnd = 0.00;

    /// <summary>
    /// The open stats window, or null. Every call to StatsCursorSet is guarded on this field,
    /// because that method calls Refresh on it.
    /// </summary>
    private WorkflowStatsWidget statsWidget;
    /// <summary>
    /// Text of the stats toggle button: the first when no widget is open, the second while one is.
    /// </summary>
    public const string statsPopWidget = "Pop Stats";
    public const string statsKillWidget = "Kill Stats";
    /// <summary>
    /// Public snapshot of the last cursor point and drag details. StatsCursorSet and
    /// ButtonStatsWidget_Click fill it before the widget refreshes; -1 coordinates mean no point
    /// has been recorded yet.
    /// </summary>
    public Point statsCursorAbsolute = new Point(0.00, 0.00);
    public Point statsWorkspace = new Point(0.00, 0.00);
    public string statsDragLocation = "";
    public string statsDragControl = "";
    public string statsDragStatus = "";
    public string statsInformation = "";

    /// <summary>
    /// taskList index of the control whose pop menu is showing, or -1.
    /// </summary>
    private int popControl = -1;
    /// <summary>
    /// connectList index whose delete button is showing, or -1.
    /// </summary>
    private int popConnect = -1;
    /// <summary>
    /// Set when the pop menu's move handle is pressed. It lets a drag move a control even in
    /// connect mode, and it stays set until RemovePopMenu runs.
    /// </summary>
    private bool popMoveMode = false;
    /// <summary>
    /// taskList index of the control being dragged, or of the connector source; -1 when idle.
    /// CreateConnector reads it as the source, so every caller sets it first.
    /// </summary>
    private int dragControl = -1;
    private int dragTaskId = -1;
    /// <summary>
    /// Last window-coordinate mouse point of a drag. -1, -1 means no drag, and Canvas_MouseMove
    /// checks for that.
    /// </summary>
    private Point dragFromPoint;

    // Value criteria
    private string valueShortName = "";
    /// <summary>
    /// These fields hand one decision value to CreateValueControl. The caller loads them before
    /// each call, and they are reset to empty, -1 and 0 before a new round.
    /// </summary>
    private int valueSeq = -1;
    private uint valueExitCode = 0;
    private string valueCriteria = "";

    // The job scheduling model
    private UserAutomationWorkflowModel workflowModel = new UserAutomationWorkflowModel();
    /// <summary>
    /// Every task on the canvas, in creation or load order. Index 0 is expected to be Start: moving
    /// skips it, FindConnector never returns it, and the notify, report and editors paths read it.
    /// Indexes shift when a task is deleted.
    /// </summary>
    private List<UserAutomationTaskModel> taskList = new List<UserAutomationTaskModel>();
    /// <summary>
    /// Connectors: TaskId is the source task and NextTaskId the target. polygon stays null when no
    /// route could be built, and such entries are never drawn or hit-tested.
    /// </summary>
    private List<UserAutomationConnectModel> connectList = new List<UserAutomationConnectModel>();
    /// <summary>
    /// Decision values being edited. Entry 0 is the 'Other' value and is laid out after all the
    /// others.
    /// </summary>
    private List<UserAutomationValueModel> valueList = new List<UserAutomationValueModel>();

    #region Startup
    /// <summary>
    /// Stores only the parent window and the workflow id. Layout, grid and data loading wait for
    /// Window_Rendered, because they need rendered sizes. ShowMessage("") hides the status label.
    /// </summary>
    public WorkflowDesigner(Window parent, int workflowId)
      {
      InitializeComponent();
      MMLibM.Variables.traceLocale = myClass;
      this.Title = "ELLEDEX Automation: Jobs Designer";

      inParent = parent;
      inWorkflowId = workflowId;
      ShowMessage("", true);
      }
    #endregion

    #region Event - Window Rendered
    private void Window_Rendered(object sender, EventArgs e)
      {
      // The canvas edges must be known before FirstWorkflow, because it builds the Start drop
      // point from canvasLeft and canvasTop.
      CalculateCanvas();

      // Sizes come from the palette buttons themselves; the grid offsets below use widthStart and
      // heightStart.
      widthStart = buttonEnd.Width;
      heightStart = buttonEnd.Height;

      widthProcess = buttonProcess.Width;
      heightProcess = buttonProcess.Height;

      widthDecision = buttonDecision.Width;
      heightDecision = buttonDecision.Height;

      widthValue = buttonValue.Width;
      heightValue = buttonValue.Height;

      widthNotify = buttonNotify.Width;
      heightNotify = buttonNotify.Height;

      widthReport = buttonReport.Width;
      heightReport = buttonReport.Height;

      widthQuestion = buttonQuestion.Width;
      heightQuestion = buttonQuestion.Height;

      widthPause = buttonPause.Width;
      heightPause = buttonPause.Height;

      widthSubmission = buttonSubmit.Width;
      heightSubmission = buttonSubmit.Height;

      widthEnd = buttonEnd.Width;
      heightEnd = buttonEnd.Height;

      // The lists are cleared first so that a repeated render rebuilds the grid instead of
      // appending to it.
      swimlanes.Clear();
      // First row centre is 35 plus half of heightStart, then a row every 80. For example, a
      // height of 40 gives 55, 135, 215.
      double swimlaneLocation = swimlaneStart + heightStart/2.00;
      for (int ix = 0; ix < maxSwimlanes; ix++)
        {
        swimlanes.Add(swimlaneLocation);
        swimlaneLocation += swimlaneGap;
        }

      timelines.Clear();
      double timelineLocation = timelineStart + widthStart/2.00;
      for (int ix = 0; ix < maxTimelines; ix++)
        {
        timelines.Add(timelineLocation);
        timelineLocation += timelineGap;
        }

      // A new workflow gets its Start task through FirstWorkflow; an existing one is read from the
      // store. If either fails, the window hides, the parent returns and the window closes, with
      // isClosing set so that Window_Closing does not also run CancelMaint.
      if (inWorkflowId < 0)
        {
        if (!FirstWorkflow())
          {
          isClosing = true;
          ReturnToParent();
          Close();
          return;
          }
        }
      else
        {
        if (!ReadWorkflow())
          {
          isClosing = true;
          ReturnToParent();
          Close();
          return;
          }
        }

      // started is set only after the first full draw, so events raised while loading cannot
      // redraw a half-built canvas.
      PopulateScreen();
      DrawCanvas();

      started = true;
      return;
      }

    /// <summary>
    /// Edges are recomputed on every size change, but the canvas is redrawn only after startup,
    /// because before then the grid lists are empty.
    /// </summary>
    private void Window_Resize(object sender, SizeChangedEventArgs e)
      {
      CalculateCanvas();
      if (started)
        DrawCanvas();
      }
    #endregion

    #region Routines - All
    /// <summary>
    /// The drawing area is the designer border's area, inset by 6 on each side. For example,
    /// margins of 10 on a window 1000 wide give canvasLeft 16, canvasRight 984, canvasWidth 968 and
    /// a canvasDesigner width of 918.
    /// </summary>
    private void CalculateCanvas()
      {
      Thickness designerMargin = borderDesigner.Margin;
      canvasLeft = designerMargin.Left + 3.00 + 3.00;
      canvasRight = this.ActualWidth - designerMargin.Right - 3.00 - 3.00;
      canvasTop = designerMargin.Top + 3.00 + 3.00;
      canvasBottom = this.ActualHeight - designerMargin.Bottom - 3.00 - 3.00;

      canvasWidth = canvasRight - canvasLeft;
      canvasHeight = canvasBottom - canvasTop;
      // IncreaseCanvas can grow the canvas past these values later, once controls come near its
      // right or bottom edge.
      canvasDesigner.Width = canvasWidth - 50.00;
      canvasDesigner.Height = canvasHeight - 50.00;
      return;
      }

    /// <summary>
    /// A title-bar close goes through CancelMaint, unless Finish, Cancel or a failed load has
    /// already set isClosing.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
      {
      if (!isClosing)
        CancelMaint();

      // The stats window is closed together with the designer.
      if (statsWidget != null)
        statsWidget.Close();
      return;
      }
    #endregion

    #region Event - Finish or Cancel
    /// <summary>
    /// Finish runs only when JobValidations accepts the workflow. After a successful save it
    /// returns to the parent and closes with isClosing set, so no cancel message is written.
    /// </summary>
    private void ButtonFinish_Click(object sender, RoutedEventArgs e)
      {
      ShowMessage("", true);
      if (!ValidateJob())
        return;
      
      // The button is disabled during the save so a second click cannot start another one. It is
      // re-enabled only when saving fails, because success closes the window.
      buttonFinish.IsEnabled = false;
      if (!SaveJob())
        {
        buttonFinish.IsEnabled = true;
        return;
        }

      isClosing = true;
      ReturnToParent();
      this.Close();
      }

    /// <summary>
    /// CancelMaint sets isClosing, so the Close that follows does not run it again from
    /// Window_Closing.
    /// </summary>
    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
      {
      CancelMaint();
      Close();
      }

    /// <summary>
    /// Both help buttons open a modeless help window for a topic key.
    /// </summary>
    private void ButtonControls_Click(object sender, RoutedEventArgs e)
      {
      Instructions x = new Instructions(this, "rentetor-workflow-controls");
      x.Show();
      }

    private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
      {
      Instructions x = new Instructions(this, "rentetor-workflow-designer");
      x.Show();
      return;
      }

    /// <summary>
    /// Leaves a message for the parent screen that depends on whether a workflow was being added
    /// (id -1) or edited, and then shows the parent. Closing the window is up to the caller.
    /// </summary>
    private void CancelMaint()
      {
      if (inWorkflowId < 0)
        MMLibM.Variables.homeReturningMessage = "Workflow adding cancelled";
      else
        MMLibM.Variables.homeReturningMessage = "Workflow editing cancelled";
      isClosing = true;
      ReturnToParent();
      }

    /// <summary>
    /// Resets the shared stats snapshot to "no position" and empty strings, then toggles on whether
    /// a widget is currently open.
    /// </summary>
    private void ButtonStatsWidget_Click(object sender, RoutedEventArgs e)
      {
      ShowMessage("", true);

      designWidth = canvasDesigner.Width;
      designHeight = canvasDesigner.Height;
      statsCursorAbsolute.X = -1.00; statsCursorAbsolute.Y = -1.00;
      statsWorkspace.X = -1.00; statsWorkspace.Y = -1.00;
      statsDragLocation = "";
      statsDragControl = "";
      statsDragStatus = "";
      statsInformation = "";

      if (statsWidget == null)
        ButtonShowStatsWidget();
      else
        ButtonKillStatsWidget();
      return;
      }

    private void ButtonShowStatsWidget()
      {
      return;
      }

    private void ButtonKillStatsWidget()
      {
      }

    /// <summary>
    /// Returns the toggle button to its first icon and text, and clears statsWidget so the mouse
    /// handlers stop calling StatsCursorSet. DoEvents repaints the button at once.
    /// </summary>
    public void StatsWidgetClosing()
      {
      Uri statsIcon = new Uri("pack://application:,,,/MMLibG;Component/Images/Buttons/Chart16.png", UriKind.RelativeOrAbsolute);
      imageStatsWidget.Source = new BitmapImage(statsIcon);
      textStatsWidget.Text = statsPopWidget;
      statsWidget = null;
      System.Windows.Forms.Application.DoEvents();
      return;
      }

    /// <summary>
    /// Records the open widget and switches the toggle button to its second icon and text. From
    /// then on every mouse handler feeds StatsCursorSet.
    /// </summary>
    public void StatsWidgetSwitch(WorkflowStatsWidget window)
      {
      Uri stopIcon = new Uri("pack://application:,,,/MMLibG;Component/Images/Buttons/Cancel16.png", UriKind.RelativeOrAbsolute);
      imageStatsWidget.Source = new BitmapImage(stopIcon);
      textStatsWidget.Text = statsKillWidget;
      statsWidget = window;
      System.Windows.Forms.Application.DoEvents();
      return;
      }

    /// <summary>
    /// Copies the cursor and drag details into the public stats fields, then refreshes the widget.
    /// If a location or control was given, it hit-tests the point against every task rectangle.
    /// Callers check statsWidget first, because this method calls Refresh on it.
    /// </summary>
    private void StatsCursorSet(Point cursorAbsolute, string dragLocation, string dragControl, string dragStatus, string information)
      {
      designWidth = canvasDesigner.Width;
      designHeight = canvasDesigner.Height;
      statsCursorAbsolute = cursorAbsolute;
      statsDragLocation = dragLocation;
      statsDragControl = dragControl;
      statsDragStatus = dragStatus;
      statsInformation = information;
      
      // With neither a location nor a control there is nothing to hit-test, so only the refresh
      // happens.
      if (dragLocation == "" && statsDragControl == "")
        {
        statsWidget.Refresh();
        return;
        }

      // The first task whose rectangle contains the workspace point replaces the control name that
      // was passed in.
      statsWorkspace = RelativeToWorkspacePoint(cursorAbsolute);
      for (int ix = 0; ix < taskList.Count; ix++)
        {
        if (taskList[ix].ButtonControl.Margin.Left > statsWorkspace.X)
          continue;
        if (taskList[ix].ButtonControl.Margin.Right < statsWorkspace.X)
          continue;
        if (taskList[ix].ButtonControl.Margin.Top > statsWorkspace.Y)
          continue;
        if (taskList[ix].ButtonControl.Margin.Bottom < statsWorkspace.Y)
          continue;

        statsDragControl = taskList[ix].TaskShortName;
        break;
        }

      statsWidget.Refresh();
      return;
      }

    /// <summary>
    /// Creates the Start task for a new workflow by running the start wizard through
    /// CreateTaskControl, makes sure that task is stored, and stores an entry connector pointing at
    /// it. Any failure leaves the message for the parent and returns false, and Window_Rendered
    /// then closes the window.
    /// </summary>
    private bool FirstWorkflow()
      {
      string messageLit;

      // The point is built in window coordinates, so CreateTaskControl's conversion and snapping
      // put Start on the first timeline and the first swimlane when the canvas is not scrolled.
      Point dropStart = new Point();
      dropStart.X = this.canvasLeft + timelineStart;
      dropStart.Y = this.canvasTop + swimlaneStart;
      workflowModel.SingleTaskInd = false;
      if (!CreateTaskControl("Start", "WorkflowStart", ref dropStart))
        return false;

      // If either id is still negative after the wizard, the Start task is inserted here under the
      // current workflow id and takes the id the insert returns.
      if (taskList[0].WorkflowId < 0 || taskList[0].TaskId < 0)
        {
        taskList[0].WorkflowId = inWorkflowId;
        int taskId = -1;
        if (!new UserAutomationTaskReadWrite().Insert(taskList[0], ref taskId, out messageLit))
          {
          MMLibM.Variables.homeReturningMessage = messageLit;
          ShowMessage(messageLit, true);
          return false;
          }
        taskList[0].TaskId = taskId;
        }

      // The entry connector has only its target set, which is the Start task. It is added without
      // a polygon, so DrawCanvas and FindClickedConnector skip it.
      UserAutomationConnectModel connect = new UserAutomationConnectModel();
      connect.WorkflowId = inWorkflowId;
      connect.NextTaskId = taskList[0].TaskId;
      int connectId = -1;
      if (!new UserAutomationConnectReadWrite().Insert(connect, ref connectId, out messageLit))
        {
        MMLibM.Variables.homeReturningMessage = messageLit;
        ShowMessage(messageLit, true);
        return false;
        }
      connect.ConnectId = connectId;
      connectList.Add(connect);
      return true;
      }
    #endregion

    #region Read Job Data
    /// <summary>
    /// Loads the workflow, its tasks and its connectors, and builds a button for each task at its
    /// stored position. It returns false, with a message for the parent, when any read fails or
    /// when the workflow or its tasks are missing.
    /// </summary>
    private bool ReadWorkflow()
      {
      List<UserAutomationWorkflowModel> workflows = new List<UserAutomationWorkflowModel>();
      if (!new UserAutomationWorkflowReadWrite().Read(inWorkflowId, false, false, false, ref workflows))
        {
        MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
        ShowMessage("An error was encountered; please see the error log", true);
        return false;
        }
      if (workflows.Count == 0)
        {
        MMLibM.Variables.homeReturningMessage = "Could not find the workflow";
        ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
        return false;
        }
      // A clone is kept, so edits made in the designer do not change the list entry that was read.
      this.workflowModel = (UserAutomationWorkflowModel)workflows[0].Clone();

      List<UserAutomationTaskModel> tasks = new List<UserAutomationTaskModel>();
      if (!new UserAutomationTaskReadWrite().ReadTasks(inWorkflowId, -1, ref tasks))
        {
        MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
        ShowMessage("An error was encountered; please see the error log", true);
        return false;
        }
      if (tasks.Count == 0)
        {
        MMLibM.Variables.homeReturningMessage = "Could not find the tasks";
        ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
        return false;
        }
      foreach(UserAutomationTaskModel task in tasks)
        {
        // ControlIx records the task's position in taskList at load time.
        task.ControlIx = taskList.Count;
        task.ButtonControl = new Button();
        // Style comes from the stored type; for example, TaskType "Decision" gives
        // "WorkflowDecision". It selects both the XAML style and the double-click handler, and
        // types with no case, such as Value, get no double-click handler.
        task.Style = "Workflow" + task.TaskType;
        task.ButtonControl.Style = this.Resources[task.Style] as Style;
        task.ButtonControl.Content = task.TaskShortName;

        // Right and Bottom are set to the absolute edges, Left plus Width and Top plus Height,
        // which is the convention every hit test relies on.
        Thickness buttonMargin = task.ButtonControl.Margin;
        buttonMargin.Left = task.ControlLeft;
        buttonMargin.Top = task.ControlTop;
        buttonMargin.Right = buttonMargin.Left + task.ButtonControl.Width;
        buttonMargin.Bottom = buttonMargin.Top + task.ButtonControl.Height;
        task.ButtonControl.Margin = buttonMargin;

        switch (task.Style)
          {
          case "WorkflowStart":
            task.ButtonControl.MouseDoubleClick += CanvasStart_DoubleClick;
            break;
          case "WorkflowProcess":
            task.ButtonControl.MouseDoubleClick += CanvasProcess_DoubleClick;
            break;
          case "WorkflowDecision":
            task.ButtonControl.MouseDoubleClick += CanvasDecision_DoubleClick;
            break;
          case "WorkflowNotify":
            task.ButtonControl.MouseDoubleClick += CanvasNotify_DoubleClick;
            break;
          case "WorkflowReport":
            task.ButtonControl.MouseDoubleClick += CanvasReport_DoubleClick;
            break;
          case "WorkflowQuestion":
            task.ButtonControl.MouseDoubleClick += CanvasQuestion_DoubleClick;
            break;
          case "WorkflowPause":
            task.ButtonControl.MouseDoubleClick += CanvasPause_DoubleClick;
            break;
          case "WorkflowSubmit":
            task.ButtonControl.MouseDoubleClick += CanvasSubmission_DoubleClick;
            break;
          case "WorkflowEnd":
            task.ButtonControl.MouseDoubleClick += CanvasEnd_DoubleClick;
            break;
          case "WorkflowFail":
            task.ButtonControl.MouseDoubleClick += CanvasFail_DoubleClick;
            break;
          default:
            break;
          }
        taskList.Add(task);
        }

      if (!new UserAutomationConnectReadWrite().Read(inWorkflowId, ref connectList))
        {
        MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
        ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
        return false;
        }
      if (tasks.Count == 0)
        {
        MMLibM.Variables.homeReturningMessage = "Could not find all tasks elements";
        ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
        return false;
        }
      // Connector routes can only be computed once every task button has its margin.
      BuildConnectorPoligons();
      return true;
      }

    /// <summary>
    /// For each connector, finds the source and target indexes by scanning all tasks (the last
    /// match wins) and builds its arrow polygon. When an end is missing or both ends are the same
    /// task, the connector keeps its current polygon, which is null for one just read.
    /// </summary>
    private void BuildConnectorPoligons()
      {
      for (int cx = 0; cx < connectList.Count; cx++)
        {
        int fromCx = -1;
        int toCx = -1;
        for (int tx = 0; tx < taskList.Count; tx++)
          {
          if (taskList[tx].TaskId == connectList[cx].TaskId)
            fromCx = tx;
          if (taskList[tx].TaskId == connectList[cx].NextTaskId)
            toCx = tx;
          }
        PointCollection pointCollection = new PointCollection();
        if (!GetPointCollection(fromCx, toCx, ref pointCollection))
          continue;
        connectList[cx].polygon = new Polygon();
        connectList[cx].polygon.Points = pointCollection;
        connectList[cx].polygon.Fill = Brushes.Gray;
        connectList[cx].polygon.Stroke = Brushes.Gray;
        connectList[cx].polygon.StrokeThickness = 2.00;
        connectList[cx].pointCollection = pointCollection;
        }
      return;
      }
    #endregion

    #region Updates - all
    /// <summary>
    /// Delegates every rule check to JobValidations by workflow id, and shows its message when the
    /// check fails.
    /// </summary>
    private bool ValidateJob()
      {
      string messageLit;

      if (!new JobValidations().Check(this.workflowModel.WorkflowId, out messageLit))
        {
        ShowMessage(messageLit, true);
        return false;
        }
      return true;
      }

    /// <summary>
    /// A workflow that is not a draft needs nothing, so it returns true at once. For a draft, the
    /// pending entries are deleted, regenerated from the model, and only then is the draft flag
    /// cleared. Any failure leaves it a draft, so Finish can be tried again.
    /// </summary>
    private bool SaveJob()
      {
      if (!workflowModel.DraftInd)
        return true;

      // DoEvents shows the wait cursor before the blocking store calls. Every exit path below
      // clears the cursor.
      Mouse.OverrideCursor = Cursors.Wait;
      System.Windows.Forms.Application.DoEvents();
      Thread.Sleep(300);

      string messageLit;
      // The -1 argument is passed with the workflow id so that the whole workflow's pending
      // entries are removed before they are regenerated.
      if (!new SysPendingReadWrite().Delete(this.workflowModel.WorkflowId, -1, out messageLit))
        {
        Mouse.OverrideCursor = null;
        ShowMessage(messageLit, true);
        return false;
        }

      if (!new JobPending().Generate(this.workflowModel, out messageLit))
        {
        Mouse.OverrideCursor = null;
        ShowMessage(messageLit, true);
        return false;
        }

      if (!new UserAutomationWorkflowReadWrite().Draft(this.workflowModel.WorkflowId, false))
        {
        Mouse.OverrideCursor = null;
        ShowMessage("Workflow update failed", true);
        return false;
        }

      Mouse.OverrideCursor = null;
      System.Windows.Forms.Application.DoEvents();

      return true;
      }
    #endregion

    #region Finish
    /// <summary>
    /// Hides this window first, then opens the parent at this window's position and size.
    /// </summary>
    private void ReturnToParent()
      {
      this.Hide();
      Display.RestoreWindowCoordinates(this, inParent);
      inParent.Show();
      }
    #endregion

    #region Events - Configuration
    /// <summary>
    /// Toggling either grid checkbox redraws the canvas, which adds or drops the dashed lines.
    /// Toggles before startup are ignored.
    /// </summary>
    private void CheckBoxGrids_Checked(object sender, RoutedEventArgs e)
      {
      if (!started)
        return;

      DrawCanvas();
      }

    #endregion

    #region Routines - Canvas Drawing
    /// <summary>
    /// Shows the workflow name on the screen label, followed by a derived status in parentheses
    /// whenever that status is not empty. workflowShowName is also the title passed to the task
    /// dialogs.
    /// </summary>
    private void PopulateScreen()
      {
      workflowShowName = workflowModel.WorkflowName;

      string jobStatus = BeldaTec.Functions.DeriveJobStatus(workflowModel.DraftInd,
                                                   workflowModel.BuildFailedInd,
                                                   workflowModel.CompletedInd,
                                                   workflowModel.SuspendedInd,
                                                   workflowModel.DisabledInd);
      if (jobStatus != "")
        workflowShowName = workflowShowName + " (" + jobStatus + ")";
      labelWorkflowName.Content = workflowShowName;
      }

    /// <summary>
    /// Rebuilds the whole canvas: it clears every child, then adds the grid lines, every task
    /// button and every drawable connector. Everything added directly elsewhere is therefore
    /// redrawn here from the lists.
    /// </summary>
    private void DrawCanvas()
      {
      ShowMessage("", true);
      canvasDesigner.Children.Clear();

      // Swimlanes
      if (checkBoxSwimLanes.IsChecked == true)
        {
        // Lines run across the window's full width, so they reach past the visible canvas at any
        // scroll position.
        for (int six = 0; six < maxSwimlanes; six++)
          {
          Line swimlane = new Line();
          swimlane.StrokeThickness = 1.00;
          swimlane.Stroke = Brushes.LightGray;
          swimlane.StrokeDashArray = new DoubleCollection() {3.00, 6.00};
          swimlane.X1 = 0.00;
          swimlane.X2 = this.ActualWidth;
          swimlane.Y1 = swimlanes[six];
          swimlane.Y2 = swimlanes[six];
          canvasDesigner.Children.Add(swimlane);
          }
        }

      // Timelines
      if (checkBoxTimeLines.IsChecked == true)
        {
        for (int six = 0; six < maxTimelines; six++)
          {
          Line timeline = new Line();
          timeline.StrokeThickness = 1.00;
          timeline.Stroke = Brushes.LightGray;
          timeline.StrokeDashArray = new DoubleCollection() {3.00, 6.00};
          timeline.X1 = timelines[six];
          timeline.X2 = timelines[six];
          timeline.Y1 = 0.00;
          timeline.Y2 = this.ActualHeight;
          canvasDesigner.Children.Add(timeline);
          }
        }

      //  Draw controls and connectors
      foreach (UserAutomationTaskModel taskModel in taskList)
        {
        // Every control is checked against the canvas edges, so a loaded workflow that reaches
        // past the initial size enlarges the canvas. The return value is not used here.
        canvasDesigner.Children.Add(taskModel.ButtonControl);
        IncreaseCanvas(taskModel.ButtonControl.Margin.Right, taskModel.ButtonControl.Margin.Bottom);
        }

      foreach (UserAutomationConnectModel connectModel in connectList)
        {
        // Connectors without a polygon and connectors from a task to itself are not drawn.
        if (connectModel.polygon == null)
          continue;
        if (connectModel.TaskId == connectModel.NextTaskId)
          continue;
        canvasDesigner.Children.Add(connectModel.polygon);
        }

      return;
      }

    private void DrawTestPoints()
      {
      Thickness canvasMargin = this.Margin;

      Button testControl1 = new Button();
      testControl1.Style = this.Resources["CircleRedButton"] as Style;
      canvasMargin = testControl1.Margin;
      canvasMargin.Left = 0.00;
      canvasMargin.Top = 0.00;
      testControl1.Margin = canvasMargin;
      canvasDesigner.Children.Add(testControl1);

      Button testControl2 = new Button();
      testControl2.Style = this.Resources["CircleRedButton"] as Style;
      canvasMargin = testControl2.Margin;
      canvasMargin.Left = this.canvasRight - testControl2.Width/2.00;
      canvasMargin.Top = 0.00;
      testControl2.Margin = canvasMargin;
      canvasDesigner.Children.Add(testControl2);

      Button testControl3 = new Button();
      testControl3.Style = this.Resources["CircleRedButton"] as Style;
      canvasMargin = testControl3.Margin;
      canvasMargin.Left = 0.00;
      canvasMargin.Top = this.canvasBottom - testControl3.Height;
      testControl3.Margin = canvasMargin;
      canvasDesigner.Children.Add(testControl3);

      Button testControl4 = new Button();
      testControl4.Style = this.Resources["CircleRedButton"] as Style;
      canvasMargin = testControl4.Margin;
      canvasMargin.Left = this.canvasRight - testControl2.Width/2.00;
      canvasMargin.Top = this.canvasBottom - testControl3.Height;
      testControl4.Margin = canvasMargin;
      canvasDesigner.Children.Add(testControl4);
      return;
      }
    #endregion
    
    #region Event - Draw Tasks Other Options
    /// <summary>
    /// Opens the editors list, then runs the editor the user picked for the chosen task. The start
    /// editors work on the workflow model through CallStartEditor, and the task editors replace the
    /// taskList entry only when they report a save. The label and canvas are refreshed at the end
    /// in every case.
    /// </summary>
    private void ButtonEditorsMenu_Click(object sender, RoutedEventArgs e)
      {
      ShowMessage("", true);
      // Any drag in progress is ended before the modal dialog takes the mouse.
      EndTrack();
      WholeDisable();
      WorkflowEditorsDialog editorsDialog = new WorkflowEditorsDialog(this, inWorkflowId);
      Display.CenterDialogCoordinates(this, editorsDialog);
      editorsDialog.ShowDialog();
      WholeEnable();
      // A negative selection means nothing was picked.
      if (editorsDialog.SelectedTaskId < 0)
        return;

      // Edit the Starting block
      if (taskList[0].TaskType != "Start")
        {
        // Without Start at index 0 the start editors would work on the wrong task, so the
        // selection is only logged and dropped.
        LogMessage.Log(new LogMessageModel {Location = myClass, Message = "Starter step for the job is missing", SilentInd = true});
        return;
        }

      // The chosen task is located by id; an id not in taskList is logged and ignored.
      int taskIx;
      for (taskIx = 0; taskIx < taskList.Count; taskIx++)
        {
        if (taskList[taskIx].TaskId == editorsDialog.SelectedTaskId)
          break;
        }
      if (taskIx >= taskList.Count)
        {
        LogMessage.Log(new LogMessageModel {Location = myClass, Message = "Selected task step is missing", SilentInd = true});
        return;
        }

      UserAutomationTaskModel task = taskList[taskIx];

      // The window is disabled again because WholeEnable above re-enabled it after the editors
      // list closed.
      WholeDisable();
      Window dialog = null;
      switch (editorsDialog.SelectedEditKeyword)
        {
        case "startinfo":
          dialog = new EditStartInfoDialog(this, inWorkflowId, workflowModel, false);
          CallStartEditor(dialog);
          break;
        case "startschedule":
          dialog = new EditStartScheduleDialog(this, inWorkflowId, workflowModel, false);
          CallStartEditor(dialog);
          break;
        case "startfiletrigger":
          dialog = new EditStartTriggerFileDialog(this, inWorkflowId, workflowModel, false);
          CallStartEditor(dialog);
          break;
        case "startstatus":
          dialog = new EditStartStatusDialog(this, inWorkflowId, workflowModel, false);
          CallStartEditor(dialog);
          break;
        case "startcontacts":
          // On a successful contacts edit, the dialog's task copy replaces Start, and ReportFiles
          // is copied into a new list.
          dialog = new EditStartContactDialog(this, taskList[0], workflowModel.WorkflowName, false);
          if (!CallStartEditor(dialog))
            break;
          taskList[0] = (UserAutomationTaskModel)Variables.dialogTask.Clone();
          taskList[0].ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
          break;
        case "startfailnotify":
          dialog = new EditStartFailNotifyDialog(this, inWorkflowId, workflowModel, false, taskList[0].TaskId);
          CallStartEditor(dialog);
          break;
        case "process":
          if (!ShowProcessOptions(ref task))
            break;
          taskList[taskIx] = task;
          break;
        case "decision":
          EditDecision(taskIx);
          break;
        case "notify":
          if (!ShowNotifyOptions(ref task))
            break;
          taskList[taskIx] = task;
          break;
        case "report":
          if (ShowReportOptions(ref task))
            taskList[taskIx] = task;
          break;
        // Pause, Submit, End and Fail have no editor here.
        case "pause":
          break;
        case "submit":
          break;
        case "end":
          break;
        case "fail":
          break;
        }
      WholeEnable();
      PopulateScreen();
      DrawCanvas();
      }
    #endregion

    #region Events - Draw Blocks - Mouse
    /// <summary>
    /// Only changes the cursor and records the click for the stats widget.
    /// </summary>
    private void Spine_MouseDown(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "Spine", "", "", "");
      Mouse.OverrideCursor = Cursors.ScrollE;
      System.Windows.Forms.Application.DoEvents();
      Thread.Sleep(100);
      }

    /// <summary>
    /// The palette handlers act on mouse release, with the point in window coordinates.
    /// CreateTaskControl ignores points outside the canvas, so a release over the palette adds
    /// nothing.
    /// </summary>
    private void ButtonProcess_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("Process", "WorkflowProcess", ref currentPoint);
      return;
      }

    /// <summary>
    /// Adds a Decision and then, one timeline to its right, a value button for each value the
    /// dialog marked to add, stacked one swimlane apart and each wired to the Decision. 'Other' is
    /// added last, and only when it is marked used.
    /// </summary>
    private void ButtonDecision_MouseUp(object sender, MouseButtonEventArgs e)
      {
      valueShortName = "";
      valueSeq = -1;
      valueExitCode = 0;
      valueCriteria = "";
      valueList.Clear();

      // A fresh set of decisionsCount empty values, numbered by sequence, is prepared for the
      // dialog.
      for (int ix = 0; ix < BeldaTec.Constants.decisionsCount; ix++)
        {
        UserAutomationValueModel value = new UserAutomationValueModel();
        value.ValueSeq = ix;
        valueList.Add(value);
        }

      // Entry 0 is fixed as the 'Other' value.
      valueList[0].TaskShortName = "Other";
      valueList[0].Criteria = "Other";

      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");
      // CreateTaskControl runs the decision dialog, which replaces valueList with the dialog's
      // values. On success it also replaces currentPoint with the snapped workspace centre of the
      // new Decision.
      if (!CreateTaskControl("Decision", "WorkflowDecision", ref currentPoint))
        return;

      // The new Decision is the last task added.
      int taskIx = taskList.Count - 1;

      // Values start one timeline (120) to the right of the Decision's centre, on its swimlane.
      currentPoint.X = currentPoint.X + timelineGap;
      for (int ix = 1; ix < valueList.Count; ix++)
        {
        // Index 0 ('Other') is skipped here and placed after the loop.
        if (!valueList[ix].Add)
          continue;

        valueShortName = valueList[ix].TaskShortName;
        valueSeq = valueList[ix].ValueSeq;
        valueExitCode = valueList[ix].ExitCode;
        valueCriteria = valueList[ix].Criteria;

        if (!CreateValueControl("Value", "WorkflowValue", currentPoint))
          return;

        // dragControl is pointed at the Decision because CreateConnector takes its source from
        // dragControl. The value just added is the last task in the list.
        dragControl = taskIx;
        int controlIx = taskList.Count - 1;
        CreateConnector(controlIx);
        currentPoint.Y = currentPoint.Y + swimlaneGap;
        }

      // 'Other' goes into the next free slot below the values added above.
      if (valueList[0].Used)
        {
        valueShortName = valueList[0].TaskShortName;
        valueSeq = valueList[0].ValueSeq;
        valueExitCode = valueList[0].ExitCode;
        valueCriteria = valueList[0].Criteria;

        if (!CreateValueControl("Value", "WorkflowValue", currentPoint))
          return;

        dragControl = taskIx;
        int controlIx = taskList.Count - 1;
        CreateConnector(controlIx);
        }

      return;
      }

    private void ButtonNotify_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("Notify", "WorkflowNotify", ref currentPoint);
      }

    private void ButtonReport_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("Report", "WorkflowReport", ref currentPoint);
      return;
      }

    private void ButtonQuestion_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("Question", "WorkflowQuestion", ref currentPoint);
      }

    private void ButtonPause_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("Pause", "WorkflowPause", ref currentPoint);
      }

    private void ButtonSubmit_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("Submit", "WorkflowSubmit", ref currentPoint);
      }

    private void ButtonEnd_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("End", "WorkflowEnd", ref currentPoint);
      }

    private void ButtonFail_MouseUp(object sender, MouseButtonEventArgs e)
      {
      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");

      CreateTaskControl("Fail", "WorkflowFail", ref currentPoint);
      }
    #endregion

    #region Event - Create Task Controls
    /// <summary>
    /// Builds a task button for a palette drop: it converts and snaps the point, positions the
    /// button by its centre, runs the dialog or store step for the style, and adds the task only
    /// when that step succeeds. On success dropPoint is left holding the snapped workspace centre.
    /// </summary>
    private bool CreateTaskControl(string taskType, string controlStyle, ref Point dropPoint)
      {
      // The cursor set during the drag is cleared first, before any early return.
      Mouse.OverrideCursor = null;
      System.Windows.Forms.Application.DoEvents();

      // Points on or outside the window-coordinate edges are rejected, including releases over the
      // palette.
      if (dropPoint.X < canvasLeft || dropPoint.X > canvasRight || dropPoint.Y < canvasTop || dropPoint.Y > canvasBottom)
        return false;

      UserAutomationTaskModel taskModel = new UserAutomationTaskModel();
      taskModel.ControlIx = taskList.Count;
      taskModel.ButtonControl = new Button();

      taskModel.Style = controlStyle;
      // The name is "Control" plus the current count. Deletion looks buttons up on the canvas by
      // this name.
      taskModel.ButtonControl.Name = "Control" + taskList.Count.ToString();
      taskModel.ButtonControl.Style = this.Resources[controlStyle] as Style;
      taskModel.ButtonControl.Content = taskType;

      // Each style gets its own double-click editor. Styles without a case, such as Value, get
      // none.
      switch (controlStyle)
        {
        case "WorkflowStart":
          taskModel.ButtonControl.MouseDoubleClick += CanvasStart_DoubleClick;
          break;
        case "WorkflowProcess":
          taskModel.ButtonControl.MouseDoubleClick += CanvasProcess_DoubleClick;
          break;
        case "WorkflowDecision":
          taskModel.ButtonControl.MouseDoubleClick += CanvasDecision_DoubleClick;
          break;
        case "WorkflowNotify":
          taskModel.ButtonControl.MouseDoubleClick += CanvasNotify_DoubleClick;
          break;
        case "WorkflowReport":
          taskModel.ButtonControl.MouseDoubleClick += CanvasReport_DoubleClick;
          break;
        case "WorkflowQuestion":
          taskModel.ButtonControl.MouseDoubleClick += CanvasQuestion_DoubleClick;
          break;
        case "WorkflowPause":
          taskModel.ButtonControl.MouseDoubleClick += CanvasPause_DoubleClick;
          break;
        case "WorkflowSubmit":
          taskModel.ButtonControl.MouseDoubleClick += CanvasSubmission_DoubleClick;
          break;
        case "WorkflowEnd":
          taskModel.ButtonControl.MouseDoubleClick += CanvasEnd_DoubleClick;
          break;
        case "WorkflowFail":
          taskModel.ButtonControl.MouseDoubleClick += CanvasFail_DoubleClick;
          break;
        }

      // Worked example: a release at window (300, 200) with canvasLeft 16, canvasTop 56 and no
      // scrolling gives workspace (284, 144). With 80x40 buttons this snaps to (310, 135), so the
      // button lands at Left 270, Top 115.
      dropPoint = RelativeToWorkspacePoint(dropPoint);
      dropPoint = AlignDropPoint(dropPoint);

      // Margins are clamped at 0 so a button never starts above or left of the canvas; Right and
      // Bottom follow from the clamped values.
      Thickness widgetMargin = taskModel.ButtonControl.Margin;
      widgetMargin.Left = dropPoint.X - taskModel.ButtonControl.Width/2.00;
      if (widgetMargin.Left < 0.00)
        widgetMargin.Left = 0.00;
      widgetMargin.Top = dropPoint.Y - taskModel.ButtonControl.Height/2.00;
      if (widgetMargin.Top < 0.00)
        widgetMargin.Top = 0.00;
      widgetMargin.Right = widgetMargin.Left + taskModel.ButtonControl.Width;
      widgetMargin.Bottom = widgetMargin.Top + taskModel.ButtonControl.Height;
      taskModel.ButtonControl.Margin = widgetMargin;

      taskModel.WorkflowId = inWorkflowId;
      taskModel.TaskShortName = taskType;
      taskModel.TaskName = taskType;
      taskModel.TaskType = taskType;
      // The stored position is the button's top-left corner.
      taskModel.ControlLeft = taskModel.ButtonControl.Margin.Left;
      taskModel.ControlTop = taskModel.ButtonControl.Margin.Top;

      // Start runs the wizard; Process, Decision, Notify, Report, Question, Pause and Submit open
      // dialogs; End and Fail are inserted at once. Process starts with an empty short name.
      bool saved = false;
      switch (controlStyle)
        {
        case "WorkflowStart":
          saved = ShowStartOptions(ref taskModel);
          break;
        case "WorkflowProcess":
          taskModel.TaskShortName = taskModel.TaskShortName = "";
          saved = ShowProcessOptions(ref taskModel);
          break;
        case "WorkflowDecision":
          saved = ShowDecisionOptions(ref taskModel);
          break;
        case "WorkflowNotify":
          saved = ShowNotifyOptions(ref taskModel);
          break;
        case "WorkflowReport":
          saved = ShowReportOptions(ref taskModel);
          break;
        case "WorkflowQuestion":
          saved = ShowQuestionOptions(ref taskModel);
          break;
        case "WorkflowPause":
          saved = ShowPauseOptions(ref taskModel);
          break;
        case "WorkflowSubmit":
          saved = ShowSubmissionOptions(ref taskModel);
          break;
        case "WorkflowEnd":
          saved = SaveEndOptions(ref taskModel);
          break;
        case "WorkflowFail":
          saved = SaveFailOptions(ref taskModel);
          break;
        }

      // On failure nothing is added to the canvas or to taskList.
      if (!saved)
        return false;

      // The button is added directly to avoid a full redraw. The redraw happens only when the
      // canvas grew, and it re-adds this button from taskList.
      canvasDesigner.Children.Add(taskModel.ButtonControl);
      taskList.Add(taskModel);
      if (IncreaseCanvas(widgetMargin.Right, widgetMargin.Bottom))
        DrawCanvas();
      return true;
      }

    /// <summary>
    /// Works like CreateTaskControl, except that the point is already in workspace coordinates and
    /// is neither range-checked nor snapped. The label and value data come from the value* hand-off
    /// fields, and the task is inserted at once through SaveValueOptions, with no dialog or
    /// double-click handler.
    /// </summary>
    private bool CreateValueControl(string taskType, string controlStyle, Point dropPoint)
      {
      UserAutomationTaskModel taskModel = new UserAutomationTaskModel();
      taskModel.ControlIx = taskList.Count;
      taskModel.ButtonControl = new Button();

      taskModel.Style = controlStyle;
      taskModel.ButtonControl.Name = "Control" + taskList.Count.ToString();
      taskModel.ButtonControl.Style = this.Resources[controlStyle] as Style;
      taskModel.ButtonControl.Content = taskType;

      // The point is the intended centre. For example, a centre of (430, 135) with an 80x40 button
      // gives Left 390, Top 115.
      Thickness widgetMargin = taskModel.ButtonControl.Margin;
      widgetMargin.Left = dropPoint.X - taskModel.ButtonControl.Width/2.00;
      if (widgetMargin.Left < 0.00)
        widgetMargin.Left = 0.00;
      widgetMargin.Top = dropPoint.Y - taskModel.ButtonControl.Height/2.00;
      if (widgetMargin.Top < 0.00)
        widgetMargin.Top = 0.00;
      widgetMargin.Right = widgetMargin.Left + taskModel.ButtonControl.Width;
      widgetMargin.Bottom = widgetMargin.Top + taskModel.ButtonControl.Height;
      taskModel.ButtonControl.Margin = widgetMargin;

      taskModel.WorkflowId = inWorkflowId;
      taskModel.TaskShortName = taskType;
      taskModel.TaskName = taskType;
      taskModel.TaskType = taskType;
      taskModel.ControlLeft = taskModel.ButtonControl.Margin.Left;
      taskModel.ControlTop = taskModel.ButtonControl.Margin.Top;

      taskModel.ButtonControl.Content = valueShortName;
      taskModel.TaskShortName = valueShortName;
      taskModel.ValueSeq = valueSeq;
      taskModel.ExitCode = valueExitCode;
      taskModel.Criteria = valueCriteria;
      if (!SaveValueOptions(ref taskModel))
        return false;

      canvasDesigner.Children.Add(taskModel.ButtonControl);
      taskList.Add(taskModel);
      if (IncreaseCanvas(widgetMargin.Right, widgetMargin.Bottom))
        DrawCanvas();
      return true;
      }

    /// <summary>
    /// Events with no scroll change are ignored. A real scroll ends any drag and closes the pop
    /// menus, because both hold window positions that no longer match the content.
    /// </summary>
    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
      if (e.HorizontalChange == 0 && e.VerticalChange == 0)
        return;

      this.EndTrack();
      if (popControl >= 0 || popConnect >= 0)
        RemovePopMenu();
      }
    #endregion

    #region Events - Left Button Actions
    /// <summary>
    /// Starts a drag: it finds the task under the cursor and records it in dragControl, dragTaskId
    /// and dragFromPoint. Release and movement are handled by CanvasLeftButton_MouseUp and
    /// Canvas_MouseMove.
    /// </summary>
    private void CanvasLeftButton_MouseDown(object sender, MouseButtonEventArgs e)
      {
      if (!started)
        return;

      if (popControl >= 0 || popConnect >= 0)
        RemovePopMenu();
      EndTrack();
      ShowMessage("", true);
      // The drag state is cleared before the hit test, so a click on empty canvas leaves no drag
      // active.
      dragFromPoint.X = dragFromPoint.Y = -1.00;
      dragControl = -1;

      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "Canvas", "", "", "");
      // Clicks outside the drawing area, such as on the toolbar, start nothing.
      if (!IsInsideCanvas(currentPoint))
        return;

      Point relativePoint = RelativeToWorkspacePoint(currentPoint);

      int fx;
      // In connect mode the search starts at index 0, so Start can be a connector source. In move
      // mode it starts at 1, so Start cannot be dragged.
      int startFx = (radioMouseConnect.IsChecked == true ? 0 : 1);
      for (fx = startFx; fx < taskList.Count; fx++)
        {
        if (taskList[fx].ButtonControl.Margin.Left > relativePoint.X)
          continue;
        if (taskList[fx].ButtonControl.Margin.Right < relativePoint.X)
          continue;
        if (taskList[fx].ButtonControl.Margin.Top > relativePoint.Y)
          continue;
        if (taskList[fx].ButtonControl.Margin.Bottom < relativePoint.Y)
          continue;
        break;
        }
      // No task under the cursor means no drag starts.
      if (fx >= taskList.Count)
        return;

      dragFromPoint = currentPoint;
      dragControl = fx;
      dragTaskId = taskList[fx].TaskId;
      // The cursor shows the mode: four-way arrows for moving, and horizontal arrows for
      // connecting.
      if (radioMouseMove.IsChecked == true)
        Mouse.OverrideCursor = Cursors.ScrollAll;
      else
        Mouse.OverrideCursor = Cursors.SizeWE;
      System.Windows.Forms.Application.DoEvents();
      Thread.Sleep(100);
      }

    /// <summary>
    /// Finishes a drag. In connect mode the task at the release point becomes the connector target;
    /// otherwise the dragged task is snapped to the nearest grid intersection, stored and
    /// re-routed. An open pop menu stays open during a pop-move, so popMoveMode keeps applying
    /// until the next press or scroll.
    /// </summary>
    private void CanvasLeftButton_MouseUp(object sender, MouseButtonEventArgs e)
      {
      ShowMessage("", true);
      if (popControl >= 0 && !popMoveMode)
        RemovePopMenu();
      if (popConnect >= 0)
        RemovePopMenu();

      Mouse.OverrideCursor = null;
      System.Windows.Forms.Application.DoEvents();

      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "", "", "", "");
      if (!IsInsideCanvas(currentPoint))
        return;
      // A release without a drag started on a task does nothing beyond clearing the cursor.
      if (dragControl < 0)
        return;

      Point relativePoint = RelativeToWorkspacePoint(currentPoint);
      // The release point is snapped before use, so in connect mode the target is the control
      // containing the nearest grid intersection.
      relativePoint = AlignDropPoint(relativePoint);

      // popMoveMode forces the move branch even when the connect radio button is checked.
      if (radioMouseConnect.IsChecked == true && !popMoveMode)
        {
        int connectControl = FindConnector(relativePoint, dragControl);
        if (connectControl < 0)
          return;
        if (!ValidateConnector(connectControl))
          {
          ShowMessage("Invalid connection", true);
          return;
          }
        CreateConnector(connectControl);
        }
      else
        {
        // The control's centre is moved onto the snapped point. For example, Left 30 and Right 110
        // give a centre of 70; a snapped X of 310 gives a delta of 240, so the control spans 270
        // to 350.
        double originLeft = (taskList[dragControl].ButtonControl.Margin.Left + taskList[dragControl].ButtonControl.Margin.Right)/2.00;
        double originTop = (taskList[dragControl].ButtonControl.Margin.Top + taskList[dragControl].ButtonControl.Margin.Bottom)/2.00;
        double deltaLeft = (relativePoint.X - originLeft);
        double deltaTop = (relativePoint.Y - originTop);

        Thickness controlMargin = taskList[dragControl].ButtonControl.Margin;
        controlMargin.Left += deltaLeft;
        controlMargin.Right += deltaLeft;
        controlMargin.Top += deltaTop;
        controlMargin.Bottom += deltaTop;
        taskList[dragControl].ButtonControl.Margin = controlMargin;

        taskList[dragControl].ControlLeft = taskList[dragControl].ButtonControl.Margin.Left;
        taskList[dragControl].ControlTop = taskList[dragControl].ButtonControl.Margin.Top;

        string messageLit;
        // Only the new position is stored. The store's message is shown even on success; an empty
        // message hides the status label.
        new UserAutomationTaskReadWrite().Move(taskList[dragControl], out messageLit);
        ShowMessage(messageLit, true);

        MoveConnector();
        }
      }

    /// <summary>
    /// Moves the dragged control live by the raw mouse delta, with no snapping until release. It
    /// does nothing in plain connect mode, when no drag is active, or when the cursor leaves the
    /// drawing area.
    /// </summary>
    private void Canvas_MouseMove(object sender, MouseEventArgs e)
      {
      if (!started)
        return;

      // Once the button is no longer pressed, EndTrack clears the drag, and the check below then
      // returns.
      if (e.LeftButton != MouseButtonState.Pressed)
        EndTrack();
      if (dragControl < 0 || dragFromPoint.X < 0.00 || dragFromPoint.Y < 0.00)
        return;
      if (radioMouseConnect.IsChecked == true && !popMoveMode)
        return;

      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "Canvas", "", "", "");
      if (!IsInsideCanvas(currentPoint))
        return;

      // The delta is taken from the previous event's point, which is then replaced, so the moves
      // add up step by step.
      double deltaX = currentPoint.X - dragFromPoint.X;
      double deltaY = currentPoint.Y - dragFromPoint.Y;
      if (deltaX == 0.00 && deltaY == 0.00)
        return;
      dragFromPoint = currentPoint;
      if (dragControl < 0)
        return;

      Thickness controlMargin = taskList[dragControl].ButtonControl.Margin;
      controlMargin.Left += deltaX;
      controlMargin.Right += deltaX;
      controlMargin.Top += deltaY;
      controlMargin.Bottom += deltaY;
      taskList[dragControl].ButtonControl.Margin = controlMargin;

      // The canvas grows, and is redrawn, only when the dragged control comes within the margin
      // kept by IncreaseCanvas.
      if (IncreaseCanvas(controlMargin.Right, controlMargin.Bottom))
        DrawCanvas();
      return;
      }

    /// <summary>
    /// Strict test against the window-coordinate edges: a point exactly on an edge counts as
    /// outside.
    /// </summary>
    private bool IsInsideCanvas(Point testPoint)
      {
      if (testPoint.X <= canvasLeft)
        return false;
      if (testPoint.X >= canvasRight)
        return false;
      if (testPoint.Y <= canvasTop)
        return false;
      if (testPoint.Y >= canvasBottom)
        return false;
      return true;
      }

    /// <summary>
    /// Clears every drag field and the override cursor. Many handlers call it first so that no
    /// stale drag survives a dialog, a scroll or a click.
    /// </summary>
    private void EndTrack()
      {
      dragFromPoint.X = dragFromPoint.Y = -1.00;
      dragControl = -1;
      Mouse.OverrideCursor = null;
      System.Windows.Forms.Application.DoEvents();
      return;
      }

    /// <summary>
    /// Returns the first task after index 0 whose rectangle contains the workspace point, skipping
    /// exceptControl, or -1. Because index 0 is excluded, Start is never a target.
    /// </summary>
    private int FindConnector(Point relativePoint, int exceptControl = -1)
      {
      int fx;
      for (fx = 1; fx < taskList.Count; fx++)
        {
        if (fx == exceptControl)
          continue;
        if (taskList[fx].ButtonControl.Margin.Left > relativePoint.X)
          continue;
        if (taskList[fx].ButtonControl.Margin.Right < relativePoint.X)
          continue;
        if (taskList[fx].ButtonControl.Margin.Top > relativePoint.Y)
          continue;
        if (taskList[fx].ButtonControl.Margin.Bottom < relativePoint.Y)
          continue;
        break;
        }
      if (fx >= taskList.Count)
        return -1;

      return fx;
      }

    /// <summary>
    /// Checks whether the dragged task may be connected to the dropped-on task. Each source may
    /// have only one outgoing connector; connectors may not go into Start or Value, may not leave
    /// End, Fail or Decision, and only Process may lead into Decision.
    /// </summary>
    private bool ValidateConnector(int dropControl)
      {
      string dragStyle = taskList[dragControl].Style;
      string dropStyle = taskList[dropControl].Style;

      // Any existing connector from the dragged task rejects a new one. Entry 0 is exempt only
      // when it connects a task to itself.
      for (int cx = 0; cx < connectList.Count; cx++)
        {
        if (cx == 0 && connectList[cx].TaskId == connectList[cx].NextTaskId)
          continue;
        if (connectList[cx].TaskId == taskList[dragControl].TaskId)
          return false;    // graph only- check for existing connect
        }

      if (dropStyle == "WorkflowStart")
        return false;      // cannot connect to Start
      if (dragStyle == "WorkflowEnd")
        return false;      // cannot connect from End
      if (dragStyle == "WorkflowFail")
        return false;      // cannot connect from Fail
      if (dropStyle == "WorkflowDecision" && dragStyle != "WorkflowProcess")
        return false;      // cannot connect anything other than Process to Decision
      if (dragStyle == "WorkflowDecision")
        return false;      // Decision cannot be the dragging element
      if (dropStyle == "WorkflowValue")
        return false;      // cannot connect to Value
      // Decision can be the dropping element because Value and Decision follow above
      return true;
      }

    /// <summary>
    /// Creates a connector from dragControl to dropControl. The route is built first, then the
    /// connector is stored, and only after a successful insert is it added to connectList and the
    /// canvas. If the route fails or the insert fails, nothing is kept.
    /// </summary>
    private void CreateConnector(int dropControl)
      {
      UserAutomationConnectModel connectModel = new UserAutomationConnectModel();
      connectModel.WorkflowId = inWorkflowId;
      connectModel.TaskId = taskList[dragControl].TaskId;
      connectModel.NextTaskId = taskList[dropControl].TaskId;
      // The name joins the two ids with no separator; for example, ids 12 and 5 give
      // "Connector125".
      connectModel.ConnectorName = "Connector" + connectModel.TaskId.ToString() + connectModel.NextTaskId.ToString();
      PointCollection pointCollection = new PointCollection();
      if (!GetPointCollection(dragControl, dropControl, ref pointCollection))
        return;

      connectModel.polygon = new Polygon();
      connectModel.polygon.Points = pointCollection;
      connectModel.polygon.Fill = Brushes.Gray;
      connectModel.polygon.Stroke = Brushes.Gray;
      connectModel.polygon.StrokeThickness = 2.00;
      connectModel.pointCollection = pointCollection;

      string messageLit = "";
      int connectId = -1;
      if (!new UserAutomationConnectReadWrite().Insert(connectModel, ref connectId, out messageLit))
        {
        MMLibM.Variables.homeReturningMessage = messageLit;
        ShowMessage(messageLit, true);
        return;
        }
      connectModel.ConnectId = connectId;
      connectList.Add(connectModel);

      canvasDesigner.Children.Add(connectModel.polygon);
      return;
      }

    /// <summary>
    /// Re-routes every drawn connector that starts or ends at the dragged task, using the tasks'
    /// current margins, and then redraws the canvas.
    /// </summary>
    private void MoveConnector()
      {
      int cx;
      int taskId = taskList[dragControl].TaskId;
      for (cx = 0; cx < connectList.Count; cx++)
        {
        if (connectList[cx].polygon == null)
          continue;

        if (connectList[cx].TaskId != taskId && connectList[cx].NextTaskId != taskId)
          continue;

        int fromControl = -1;
        int toControl = -1;
        for (int ix = 0; ix < taskList.Count; ix++)
          {
          if (taskList[ix].TaskId == connectList[cx].TaskId)
            fromControl = ix;
          if (taskList[ix].TaskId == connectList[cx].NextTaskId)
            toControl = ix;
          }

        PointCollection pointCollection = new PointCollection();
        if (!GetPointCollection(fromControl, toControl, ref pointCollection))
          return;
        connectList[cx].polygon.Points = pointCollection;
        connectList[cx].pointCollection = pointCollection;
        }
      DrawCanvas();
      return;
      }

    /// <summary>
    /// Builds a connector as a closed polygon with no area: it walks forward from the source's
    /// right side to the target's left side, adds the arrowhead triangle, and walks back along the
    /// same points. This way both Fill and Stroke draw a line with an arrowhead. It returns false
    /// when either index is missing or both are the same.
    /// </summary>
    private bool GetPointCollection(int fromControl, int toControl, ref PointCollection pointCollection)
      {
      if (fromControl < 0 || toControl < 0)
        return false;
      if (fromControl == toControl)
        return false;

      Point dragArrow = new Point(0.00, 0.00);
      // The line starts 9 right of the source's right edge and ends 3 left of the target's left
      // edge, at each control's vertical centre.
      dragArrow.X = taskList[fromControl].ButtonControl.Margin.Right + 9.00;
      dragArrow.Y = (taskList[fromControl].ButtonControl.Margin.Top + taskList[fromControl].ButtonControl.Margin.Bottom)/2.00;
      double fromCenterX = (taskList[fromControl].ButtonControl.Margin.Left + taskList[fromControl].ButtonControl.Margin.Right)/2.00;

      Point dropArrow = new Point(0.00, 0.00);
      dropArrow.X = taskList[toControl].ButtonControl.Margin.Left - 3.00;
      dropArrow.Y = (taskList[toControl].ButtonControl.Margin.Top + taskList[toControl].ButtonControl.Margin.Bottom)/2.00;
      double toCenterX = (taskList[toControl].ButtonControl.Margin.Left + taskList[toControl].ButtonControl.Margin.Right)/2.00;

      // Report controls have their connector ends pulled 10 towards the control on both sides.
      if (taskList[fromControl].Style == "WorkflowReport")
        dragArrow.X = dragArrow.X - 10.00;
      if (taskList[toControl].Style == "WorkflowReport")
        dropArrow.X = dropArrow.X + 10.00;

      Point fromControlInner = new Point(0.00, 0.00);
      // Worked example: a source spanning 30..110 by 40..80 and a target spanning 270..350 by
      // 120..160 give a start of (119, 60), inner points at x 130 and x 250, turns at y 100, and
      // an end of (267, 140).
      fromControlInner.X = fromCenterX + swimlaneGap*0.75;
      fromControlInner.Y = dragArrow.Y;

      Point toControlInner = new Point(0.00, 0.00);
      toControlInner.X = toCenterX - swimlaneGap*0.75;
      toControlInner.Y = dropArrow.Y;

      Point rightTurnPoint = new Point(0.00, 0.00);
      rightTurnPoint.X = fromControlInner.X;
      rightTurnPoint.Y = fromControlInner.Y;
      // The horizontal run sits half a swimlane (40) above or below the source row, towards the
      // target, so it passes between rows rather than through controls.
      if (fromControlInner.Y > toControlInner.Y)
        rightTurnPoint.Y = rightTurnPoint.Y - swimlaneGap*0.50;
      else if (fromControlInner.Y < toControlInner.Y)
        rightTurnPoint.Y = rightTurnPoint.Y + swimlaneGap*0.50;

      Point leftTurnPoint = new Point(0.00, 0.00);
      leftTurnPoint.X = toControlInner.X;
      leftTurnPoint.Y = rightTurnPoint.Y;

      // Controls on the same row get a straight two-point line; otherwise the six-point path from
      // the example is used.
      if (dragArrow.Y == dropArrow.Y)
        {
        pointCollection.Add(new Point(dragArrow.X, dragArrow.Y));
        pointCollection.Add(new Point(dropArrow.X, dropArrow.Y));
        }
      else
        {
        pointCollection.Add(new Point(dragArrow.X, dragArrow.Y));
        pointCollection.Add(new Point(fromControlInner.X, fromControlInner.Y));
        pointCollection.Add(new Point(rightTurnPoint.X, rightTurnPoint.Y));
        pointCollection.Add(new Point(leftTurnPoint.X, leftTurnPoint.Y));
        pointCollection.Add(new Point(toControlInner.X, toControlInner.Y));
        pointCollection.Add(new Point(dropArrow.X, dropArrow.Y));
        }

      // The forward points are saved in reverse before the arrowhead is added, so that the walk
      // back retraces the line exactly.
      PointCollection reverseTraverse = new PointCollection();
      for (int px = pointCollection.Count - 1; px >= 0; px = px - 1)
        reverseTraverse.Add(pointCollection[px]);

      // Arrowhead: two points 8 back from the tip and 4 to either side, then the tip again.
      pointCollection.Add(new Point(dropArrow.X - arrowWidth, dropArrow.Y - arrowSide));
      pointCollection.Add(new Point(dropArrow.X - arrowWidth, dropArrow.Y + arrowSide));
      pointCollection.Add(new Point(dropArrow.X, dropArrow.Y));

      for (int px = 0; px < reverseTraverse.Count; px++)
        pointCollection.Add(reverseTraverse[px]);

      return true;
      }

    /// <summary>
    /// Grows the canvas, and the matching edge, so that at least 180 (1.5 timeline gaps) remains
    /// right of marginRight and 120 remains below marginBottom. It returns true only when something
    /// grew. For example, a width of 800 with a control whose right edge is 700 grows by 80 to 880.
    /// </summary>
    private bool IncreaseCanvas(double marginRight, double marginBottom)
      {
      double deltaWidth = 0.00;
      double checkWidth = marginRight + timelineGap*1.50;
      if (checkWidth > canvasDesigner.Width)
        deltaWidth = checkWidth - canvasDesigner.Width;
      canvasRight = canvasRight + deltaWidth;
      canvasDesigner.Width = canvasDesigner.Width + deltaWidth;

      double deltaHeight = 0.00;
      double checkHeight = marginBottom + timelineGap;
      if (checkHeight > canvasDesigner.Height)
        deltaHeight = checkHeight - canvasDesigner.Height;
      canvasBottom = canvasBottom + deltaHeight;
      canvasDesigner.Height = canvasDesigner.Height + deltaHeight;

      if (deltaWidth == 0.00 && deltaHeight == 0.00)
        return false;
      return true;
      }

    /// <summary>
    /// Snaps a workspace point to the nearest swimlane and the nearest timeline. On a tie the later
    /// line wins, because only a strictly larger distance is skipped; for example, Y 95 between
    /// rows at 55 and 135 snaps to 135.
    /// </summary>
    private Point AlignDropPoint(Point dropPoint)
      {
      int tx = 0;
      double delta;
      double minDelta = 99999.00;
      for (int ix = 0; ix < swimlanes.Count; ix++)
        {
        delta = Math.Abs(swimlanes[ix] - dropPoint.Y);
        if (delta > minDelta)
          continue;
        minDelta = delta;
        tx = ix;
        }
      double swimlaneLocation = swimlanes[tx];

      tx = 0;
      minDelta = 99999.00;
      for (int ix = 0; ix < timelines.Count; ix++)
        {
        delta = Math.Abs(timelines[ix] - dropPoint.X);
        if (delta > minDelta)
          continue;
        minDelta = delta;
        tx = ix;
        }
      double timelineLocation = timelines[tx];

      dropPoint = new Point(timelineLocation, swimlaneLocation);
      return dropPoint;
      }
    #endregion

    #region Events - Right Button Actions
    /// <summary>
    /// On a right press over a control, opens the control pop menu at the cursor. On a connector,
    /// moves the connector delete button to the cursor instead. Clicks on neither only close the
    /// pop menus already open.
    /// </summary>
    private void CanvasRightButton_MouseDown(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      if (popControl >= 0 || popConnect >= 0)
        RemovePopMenu();

      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "Canvas", "", "", "");

      // Controls take priority over connectors that pass under them.
      int foundControl = FindClickedControl(e);
      if (foundControl >= 0)
        {
        PopMenu(foundControl, currentPoint);
        return;
        }

      int foundConnect = FindClickedConnector(e);
      if (foundConnect < 0)
        return;

      popConnect = foundConnect;
      // The delete button is placed in window coordinates, at the raw cursor point.
      Thickness baseMargin = buttonPopConnectorDelete.Margin;
      baseMargin.Left = currentPoint.X;
      baseMargin.Top = currentPoint.Y;
      buttonPopConnectorDelete.Margin = baseMargin;
      return;
      }

    /// <summary>
    /// Opens the control menu at the click point and disables the actions that do not apply. Start
    /// cannot be moved or deleted, and Value cannot be edited or deleted here. HidePopMenu
    /// re-enables all of them.
    /// </summary>
    private void PopMenu(int foundControl, Point clickPoint)
      {
      popControl = foundControl;
      switch (taskList[popControl].Style)
        {
        case "WorkflowStart":
          buttonPopMove.IsEnabled = false;
          buttonPopDelete.IsEnabled = false;
          break;
        case "WorkflowValue":
          buttonPopEdit.IsEnabled = false;
          buttonPopDelete.IsEnabled = false;
          break;
        case "WorkflowNotify":
          break;
        case "WorkflowReport":
          break;
        case "WorkflowQuestion":
          break;
        case "WorkflowPause":
          break;
        case "WorkflowSubmit":
          break;
        case "WorkflowEnd":
          break;
        case "WorkflowFail":
          break;
        }

      Thickness baseMargin = borderPopMenu.Margin;
      baseMargin.Left = clickPoint.X;
      baseMargin.Top = clickPoint.Y;
      borderPopMenu.Margin = baseMargin;
      return;
      }

    /// <summary>
    /// Edits the pop-menu control with its style's dialog, replacing the taskList entry when the
    /// dialog reports a save. The menu closes and the canvas redraws only after a save; a cancelled
    /// edit leaves the menu open.
    /// </summary>
    private void ButtonPopEdit_Click(object sender, RoutedEventArgs e)
      {
      if (popControl < 0)
        return;
      bool saved = false;
      UserAutomationTaskModel taskModel = taskList[popControl];
      switch (taskList[popControl].Style)
        {
        case "WorkflowStart":
          saved = ShowStartOptions(ref taskModel);
          break;
        case "WorkflowProcess":
          saved = ShowProcessOptions(ref taskModel);
          if (!saved)
            break;
          taskList[popControl] = taskModel;
          break;
        case "WorkflowDecision":
          // Decision edits go through EditDecision, which also adds, removes and re-lays the value
          // buttons.
          saved = EditDecision(popControl);
          break;
        case "WorkflowNotify":
          saved = ShowNotifyOptions(ref taskModel);
          if (!saved)
            break;
          taskList[popControl] = taskModel;
          break;
        case "WorkflowReport":
          saved = ShowReportOptions(ref taskModel);
          if (!saved)
            break;
          taskList[popControl] = taskModel;
          break;
        case "WorkflowQuestion":
          saved = ShowQuestionOptions(ref taskModel);
          if (!saved)
            break;
          taskList[popControl] = taskModel;
          break;
        case "WorkflowPause":
          saved = ShowPauseOptions(ref taskModel);
          if (!saved)
            break;
          taskList[popControl] = taskModel;
          break;
        case "WorkflowSubmit":
          saved = ShowSubmissionOptions(ref taskModel);
          if (saved)
            taskList[popControl] = taskModel;
          break;
        case "WorkflowEnd":
          break;
        case "WorkflowFail":
          break;
        }

      if (!saved)
        return;
      DrawCanvas();
      RemovePopMenu();
      return;
      }

    /// <summary>
    /// Replaces the menu with a move handle centred on the control. The control's workspace centre
    /// is converted back to window coordinates, where the handle lives.
    /// </summary>
    private void ButtonPopMove_Click(object sender, RoutedEventArgs e)
      {
      HidePopMenu();
      Point clickPoint = new Point(0.00, 0.00);
      clickPoint.X = taskList[popControl].ButtonControl.Margin.Left + taskList[popControl].ButtonControl.ActualWidth/2.00;
      clickPoint.Y = taskList[popControl].ButtonControl.Margin.Top + taskList[popControl].ButtonControl.ActualHeight/2.00;
      clickPoint = RelativeToCanvasPoint(clickPoint);
      Thickness baseMargin = buttonPopMoveStart.Margin;
      baseMargin.Left = clickPoint.X - buttonPopMoveStart.ActualWidth/2.00;
      baseMargin.Top = clickPoint.Y - buttonPopMoveStart.ActualHeight/2.00;
      buttonPopMoveStart.Margin = baseMargin;
      }

    /// <summary>
    /// Pressing the handle starts a pop-move drag of the menu's control, in either mouse mode.
    /// Canvas_MouseMove and CanvasLeftButton_MouseUp carry it out because popMoveMode is set.
    /// </summary>
    private void ButtonPopMoveStart_MouseDown(object sender, MouseButtonEventArgs e)
      {
      popMoveMode = true;
      HidePopMenu();
      dragFromPoint.X = dragFromPoint.Y = -1;
      dragControl = -1;

      Point currentPoint = e.GetPosition(null);
      if (statsWidget != null)
        StatsCursorSet(currentPoint, "Pop", "", "", "");

      dragFromPoint = currentPoint;
      dragControl = popControl;
      dragTaskId = taskList[popControl].TaskId;
      Mouse.OverrideCursor = Cursors.ScrollAll;
      System.Windows.Forms.Application.DoEvents();
      Thread.Sleep(100);
      }

    /// <summary>
    /// After confirmation, deletes the pop-menu task. A Decision's values go first; then every
    /// connector touching the task is deleted from the store, then the task itself; finally the
    /// lists and the canvas are cleaned up. A failed store step stops the deletion with nothing
    /// removed from the lists.
    /// </summary>
    private void ButtonPopDelete_Click(object sender, RoutedEventArgs e)
      {
      if (!MMLibM.MessageBox.Show(this, "Confirm", "Are you sure you want to delete this '" + taskList[popControl].TaskShortName + "'?", true))
        return;

      int deleteTaskId = taskList[popControl].TaskId;
      string deleteMessage = "";

      UserAutomationTaskReadWrite taskFunc = new UserAutomationTaskReadWrite();
      UserAutomationConnectReadWrite connectFunc = new UserAutomationConnectReadWrite();
      if (taskList[popControl].Style == "WorkflowDecision")
        {
        if (!PopDeleteValues(taskFunc, connectFunc, deleteTaskId))
          return;
        }

      if (!connectFunc.DeleteTask(inWorkflowId, deleteTaskId, out deleteMessage))
        return;
      if (!taskFunc.Delete(inWorkflowId, deleteTaskId, out deleteMessage))
        return;
      string removeName = taskList[popControl].ButtonControl.Name;
      taskList.RemoveAt(popControl);
      // The connector list is walked backwards so that RemoveAt does not skip the entry after a
      // removed one.
      for (int ix = connectList.Count-1; ix >= 0; ix--)
        {
        if (deleteTaskId != connectList[ix].TaskId && deleteTaskId != connectList[ix].NextTaskId)
          continue;
        connectList.RemoveAt(ix);
        }

      // First throws when no button on the canvas has the name; that case is swallowed, and
      // DrawCanvas below rebuilds the canvas from the lists anyway.
      try
        {
        var uiElement = (from Button x in canvasDesigner.Children.OfType<Button>() where x.Name == removeName select x).First();
        canvasDesigner.Children.Remove(uiElement);
        }
      catch (Exception) {}

      DrawCanvas();
      RemovePopMenu();
      return;
      }

    /// <summary>
    /// Reads the Decision's stored values and deletes each used value's task and connectors through
    /// ValueDelete. It stops at the first failure so that the Decision is not deleted with values
    /// still attached.
    /// </summary>
    private bool PopDeleteValues(UserAutomationTaskReadWrite taskFunc, UserAutomationConnectReadWrite connectFunc, int taskId)
      {
      string message = "";
      valueList.Clear();

      if (!new UserAutomationTaskReadWrite().ReadDecisionValues(inWorkflowId, taskId, ref valueList))
        return false;

      for (int ix = 0; ix < valueList.Count; ix++)
        {
        if (!valueList[ix].Used)
          continue;
        bool deleted = ValueDelete(taskFunc, connectFunc, valueList[ix].ValueTaskId, out message);
        ShowMessage(message, true);
        if (!deleted)
          return false;
        }
      return true;
      }

    /// <summary>
    /// OK only closes the menu.
    /// </summary>
    private void ButtonPopOK_Click(object sender, RoutedEventArgs e)
      {
      RemovePopMenu();
      return;
      }

    /// <summary>
    /// Deletes the chosen connector from the store, then from connectList, and redraws. If the
    /// store call fails, the list and canvas stay unchanged.
    /// </summary>
    private void ButtonPopConnectorDelete_Click(object sender, RoutedEventArgs e)
      {
      int deleteConnectId = connectList[popConnect].ConnectId;
      string deleteMessage = "";
      if (!new UserAutomationConnectReadWrite().DeleteConnect(inWorkflowId, deleteConnectId, out deleteMessage))
        return;

      connectList.RemoveAt(popConnect);
      DrawCanvas();
      RemovePopMenu();
      return;
      }

    /// <summary>
    /// Clears every pop state, including popMoveMode, and hides all pop buttons.
    /// </summary>
    private void RemovePopMenu()
      {
      popControl = -1;
      popConnect = -1;
      popMoveMode = false;
      HidePopMenu();
      }

    /// <summary>
    /// The pop elements are hidden by moving them 200 off the top-left of the window rather than by
    /// changing their visibility. The menu actions are re-enabled for the next PopMenu.
    /// </summary>
    private void HidePopMenu()
      {
      Thickness popMargin = borderPopMenu.Margin;
      popMargin.Left = -200.00;
      popMargin.Top = -200.00;
      borderPopMenu.Margin = popMargin;

      popMargin = buttonPopMoveStart.Margin;
      popMargin.Left = -200.00;
      popMargin.Top = -200.00;
      buttonPopMoveStart.Margin = popMargin;

      popMargin = buttonPopConnectorDelete.Margin;
      popMargin.Left = -200.00;
      popMargin.Top = -200.00;
      buttonPopConnectorDelete.Margin = popMargin;

      buttonPopEdit.IsEnabled = true;
      buttonPopMove.IsEnabled = true;
      buttonPopDelete.IsEnabled = true;
      buttonPopOK.IsEnabled = true;
      return;
      }
    #endregion

    #region Event - Edit Tasks - Start
    /// <summary>
    /// Start is edited through the start wizard on taskList[0]. The label is refreshed because the
    /// wizard can change the workflow's name and status.
    /// </summary>
    private void CanvasStart_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      UserAutomationTaskModel taskModel = taskList[0];

      ShowStartOptions(ref taskModel);
      PopulateScreen();
      }
    #endregion

    #region Event - Edit Tasks - Process
    /// <summary>
    /// The handler locates the task under the cursor by style; the sender is not used. taskList is
    /// replaced only after a save, but the canvas is redrawn either way.
    /// </summary>
    private void CanvasProcess_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      int foundControl = FindClickedControl("WorkflowProcess", e);
      if (foundControl < 0)
        return;

      UserAutomationTaskModel taskModel = taskList[foundControl];

      if (ShowProcessOptions(ref taskModel))
        taskList[foundControl] = taskModel;

      DrawCanvas();
      }
    #endregion

    #region Event - Edit Tasks - Decision
    private void CanvasDecision_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      int foundControl = FindClickedControl("WorkflowDecision", e);
      if (foundControl < 0)
        return;
      EditDecision(foundControl);
      }

    /// <summary>
    /// Reloads the Decision's stored values, runs the decision dialog, and then applies each
    /// value's flags. Removed values are deleted, added ones are created, and changed or moved ones
    /// are updated. Kept values are re-stacked in sequence order one swimlane apart, with 'Other'
    /// placed last, and every route is rebuilt and drawn at the end.
    /// </summary>
    private bool EditDecision(int decisionIx)
      {
      valueShortName = "";
      valueSeq = -1;
      valueExitCode = 0;
      valueCriteria = "";

      int taskId = taskList[decisionIx].TaskId;
      // A Decision with no stored values is not edited.
      valueList.Clear();
      if (!new UserAutomationTaskReadWrite().ReadDecisionValues(inWorkflowId, taskId, ref valueList))
        return false;
      if (valueList.Count == 0)
        return false;

      UserAutomationTaskModel taskModel = taskList[decisionIx];

      if (!ShowDecisionOptions(ref taskModel))
        return false;
      taskList[decisionIx] = taskModel;

      bool completed = false;
      string message = "";
      UserAutomationTaskReadWrite taskFunc = new UserAutomationTaskReadWrite();
      UserAutomationConnectReadWrite connectFunc = new UserAutomationConnectReadWrite();
      // valueLeft and valueTop hold where the values go, in canvas positions. Example:
      // a decision at Left 270, Top 115 has centre (310, 135), so values sit at Left 390 (310 +
      // 120 - 40) starting from Top 115.
      double valueLeft = taskList[decisionIx].ControlLeft + widthDecision/2.00;
      double valueTop = taskList[decisionIx].ControlTop + heightDecision/2.00;
      valueLeft = valueLeft + timelineGap;
      valueLeft = valueLeft - widthValue/2.00;
      valueTop = valueTop - heightValue/2.00;

      // Each value is handled by its first true flag, Remove, Add, Change or Used, in that order;
      // values with no flag set need no work.
      for (int ix = 1; ix < valueList.Count; ix++)
        {
        if (valueList[ix].Remove)
          completed = ValueDelete(taskFunc, connectFunc, valueList[ix].ValueTaskId, out message);
        else if (valueList[ix].Add)
          {
          valueList[ix].ControlLeft = valueLeft;
          valueList[ix].ControlTop = valueTop;
          completed = ValueInsert(taskFunc, connectFunc, ix, decisionIx, out message);
          }
        else if (valueList[ix].Change)
          {
          valueList[ix].ControlTop = valueTop;
          completed = ValueUpdate(taskFunc, ix, decisionIx, out message);
          }
        else if (valueList[ix].Used)
          {
          // A used value is written only when its slot has moved. This keeps the stack packed
          // after an earlier value is removed.
          if (valueList[ix].ControlTop != valueTop)
            {
            valueList[ix].ControlTop = valueTop;
            completed = ValueUpdate(taskFunc, ix, decisionIx, out message);
            }
          else
            completed = true;
          }
        else
          completed = true;
        ShowMessage(message, true);
        if (!completed)
          return false;
        // Only used values that are not being removed take up a slot, so a removed value's gap
        // closes.
        if (valueList[ix].Used && !valueList[ix].Remove)
          valueTop += swimlaneGap;
        }

      // 'Other' gets the same treatment in the slot after the last kept value.
      if (valueList[0].Remove)
        completed = ValueDelete(taskFunc, connectFunc, valueList[0].ValueTaskId, out message);
      else if (valueList[0].Add)
        {
        valueList[0].ControlLeft = valueLeft;
        valueList[0].ControlTop = valueTop;
        completed = ValueInsert(taskFunc, connectFunc, 0, decisionIx, out message);
        }
      else if (valueList[0].Change)
        {
        valueList[0].ControlTop = valueTop;
        completed = ValueUpdate(taskFunc, 0, decisionIx, out message);
        }
      else if (valueList[0].Used)
        {
        if (valueList[0].ControlTop != valueTop)
          {
          valueList[0].ControlTop = valueTop;
          completed = ValueUpdate(taskFunc, 0, decisionIx, out message);
          }
        else
          completed = true;
        }
      else
        completed = true;
      ShowMessage(message, true);
      if (!completed)
        return false;

      // Every connector is re-routed from the final positions, which covers values that moved.
      BuildConnectorPoligons();
      DrawCanvas();
      return true;
      }

    /// <summary>
    /// Deletes one value task: its connectors are removed from the store first, then the task, and
    /// then both lists and its canvas button. It returns false without touching the store when the
    /// value is not in taskList.
    /// </summary>
    private bool ValueDelete(UserAutomationTaskReadWrite taskFunc, UserAutomationConnectReadWrite connectFunc, int valueTaskId, out string message)
      {
      message = "";
      int taskIx;
      for (taskIx = 0; taskIx < taskList.Count; taskIx++)
        {
        if (taskList[taskIx].TaskId == valueTaskId)
          break;
        }
      if (taskIx >= taskList.Count)
        return false;

      if (!connectFunc.DeleteTask(inWorkflowId, valueTaskId, out message))
        return false;
      if (!taskFunc.Delete(inWorkflowId, valueTaskId, out message))
        return false;
      string removeName = taskList[taskIx].ButtonControl.Name;
      // Any connectors still listed for the value are removed from connectList, walking backwards.
      taskList.RemoveAt(taskIx);
      for (int ix = connectList.Count-1; ix >= 0; ix--)
        {
        if (valueTaskId != connectList[ix].TaskId && valueTaskId != connectList[ix].NextTaskId)
          continue;
        connectList.RemoveAt(ix);
        }

      try
        {
        var uiElement = (from Button x in canvasDesigner.Children.OfType<Button>() where x.Name == removeName select x).First();
        canvasDesigner.Children.Remove(uiElement);
        }
      catch (Exception) {}
      return true;
      }

    /// <summary>
    /// Creates one value button from valueList[ix] at its ControlLeft and ControlTop and connects
    /// it from the Decision. The taskFunc and connectFunc arguments are not used.
    /// </summary>
    private bool ValueInsert(UserAutomationTaskReadWrite taskFunc, UserAutomationConnectReadWrite connectFunc, int ix, int decisionControl, out string message)
      {
      message = "";

      valueShortName = valueList[ix].TaskShortName;
      valueSeq = valueList[ix].ValueSeq;
      valueExitCode = valueList[ix].ExitCode;
      valueCriteria = valueList[ix].Criteria;

      Point dropPoint;
      dropPoint = new Point();
      // CreateValueControl expects a centre point, so half the value size is added here and
      // subtracted there. For example, ControlLeft 390 with width 80 gives a centre of 430 and a
      // Left of 390 again.
      dropPoint.X = valueList[ix].ControlLeft + widthValue/2.00;
      dropPoint.Y = valueList[ix].ControlTop + heightValue/2.00;
      if (!CreateValueControl("Value", "WorkflowValue", dropPoint))
        return false;

      // CreateConnector takes its source from dragControl, so the Decision index is put there
      // first.
      dragControl = decisionControl;
      int controlIx = taskList.Count - 1;
      CreateConnector(controlIx);
      return true;
      }

    /// <summary>
    /// Moves and relabels one existing value button to match valueList[ix], stores the task, and
    /// re-routes the connector that leads into it. It returns false when the value is missing or
    /// the store update fails.
    /// </summary>
    private bool ValueUpdate(UserAutomationTaskReadWrite taskFunc, int ix, int decisionControl, out string message)
      {
      message = "";
      int valueControl;
      for (valueControl = 0; valueControl < taskList.Count; valueControl++)
        {
        if (taskList[valueControl].TaskId == valueList[ix].ValueTaskId)
          break;
        }
      if (valueControl >= taskList.Count)
        return false;
      taskList[valueControl].ButtonControl.Content = valueList[ix].TaskShortName;

      Thickness buttonMargin = taskList[valueControl].ButtonControl.Margin;
      // The margin is shifted by the difference, so Right and Bottom move with Left and Top.
      double changeLeft = valueList[ix].ControlLeft - buttonMargin.Left;
      double changeTop = valueList[ix].ControlTop - buttonMargin.Top;
      buttonMargin.Left += changeLeft;
      buttonMargin.Right += changeLeft;
      buttonMargin.Top += changeTop;
      buttonMargin.Bottom += changeTop;
      taskList[valueControl].ButtonControl.Margin = buttonMargin;

      taskList[valueControl].TaskShortName = valueList[ix].TaskShortName;
      taskList[valueControl].Criteria = valueList[ix].Criteria;
      taskList[valueControl].ExitCode = valueList[ix].ExitCode;
      taskList[valueControl].ControlLeft = valueList[ix].ControlLeft;
      taskList[valueControl].ControlTop = valueList[ix].ControlTop;

      if (!taskFunc.Update(taskList[valueControl], out message))
        return false;

      int valueConnect;
      // The first connector whose target is the value is re-routed from the Decision. A value with
      // no such connector keeps no route.
      for (valueConnect = 0; valueConnect < connectList.Count; valueConnect++)
        {
        if (connectList[valueConnect].NextTaskId == valueList[ix].ValueTaskId)
          break;
        }
      PointCollection pointCollection = new PointCollection();
      if (valueConnect < connectList.Count && GetPointCollection(decisionControl, valueControl, ref pointCollection))
        {
        connectList[valueConnect].polygon.Points = pointCollection;
        connectList[valueConnect].pointCollection = pointCollection;
        }
      return true;
      }
    #endregion

    #region Event - Edit Tasks - Notify
    /// <summary>
    /// Same pattern as the Process double-click: replace the entry on save, and always redraw.
    /// </summary>
    private void CanvasNotify_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      int foundControl = FindClickedControl("WorkflowNotify", e);
      if (foundControl < 0)
        return;

      UserAutomationTaskModel taskModel = taskList[foundControl];

      if (ShowNotifyOptions(ref taskModel))
        taskList[foundControl] = taskModel;

      DrawCanvas();
      return;
      }
    #endregion

    #region Event - Edit Tasks - Report
    /// <summary>
    /// Same pattern as the Process double-click, for Report tasks.
    /// </summary>
    private void CanvasReport_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      int foundControl = FindClickedControl("WorkflowReport", e);
      if (foundControl < 0)
        return;

      UserAutomationTaskModel taskModel = taskList[foundControl];

      if (ShowReportOptions(ref taskModel))
        taskList[foundControl] = taskModel;

      DrawCanvas();
      }
    #endregion

    #region Event - Edit Tasks - Question
    private void CanvasQuestion_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      FindClickedControl("WorkflowQuestion", e);
      return;
      }
    #endregion

    #region Event - Edit Tasks - Pause
    private void CanvasPause_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      FindClickedControl("WorkflowPause", e);
      return;
      }
    #endregion

    #region Event - Edit Tasks - Connector
    private void CanvasConnector_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      }
    #endregion

    #region Event - Edit Tasks - Submission
    private void CanvasSubmission_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      FindClickedControl("WorkflowSubmit", e);
      }
    #endregion

    #region Event - Edit Tasks - End
    private void CanvasEnd_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      FindClickedControl("WorkflowEnd", e);
      }
    #endregion

    #region Event - Edit Tasks - Fail
    private void CanvasFail_DoubleClick(object sender, MouseButtonEventArgs e)
      {
      EndTrack();
      FindClickedControl("WorkflowFail", e);
      }
    #endregion

    #region Show Options
    /// <summary>
    /// Runs the start wizard as a sequence of dialogs: 1 info, 2 schedule or file trigger, 3
    /// status, 4 contacts. Next and Back move between them, and any other action ends the wizard.
    /// It returns false when a dialog fails; after the contacts step, task is replaced by the
    /// dialog's copy.
    /// </summary>
    private bool ShowStartOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      int mode = 1;
      bool saved = true;
      BeldaTec.Variables.dialogAction = BeldaTec.Variables.dialogMessage = "";
      // Back from step 1 gives 0 and Next from step 4 gives 5; both leave the loop.
      while (mode >= 1 && mode <= 4)
        {
        Window dialog = null;
        switch (mode)
          {
          case 1:
            dialog = new EditStartInfoDialog(this, inWorkflowId, workflowModel, true);
            break;
          // A workflow triggered neither by schedule nor by file has no step 2 dialog.
          // dialogAction still holds the previous dialog's Next or Back, so the step is passed
          // over in the direction of travel.
          case 2:
            if (workflowModel.TriggerBy == "schedule")
              dialog = new EditStartScheduleDialog(this, inWorkflowId, workflowModel, true);
            else if (workflowModel.TriggerBy == "file")
              dialog = new EditStartTriggerFileDialog(this, inWorkflowId, workflowModel, true);
            break;
          case 3:
            dialog = new EditStartStatusDialog(this, inWorkflowId, workflowModel, true);
            break;
          case 4:
            task.WorkflowId = inWorkflowId;
            dialog = new EditStartContactDialog(this, task, workflowModel.WorkflowName, true);
            break;
          case 5:
            dialog = new EditStartFailNotifyDialog(this, inWorkflowId, workflowModel, true, task.TaskId);
            break;
          default:
            mode = 99;
            break;
          }

        if (mode == 99)
          break;

        // A dialog that returns false stops the wizard with saved false.
        if (dialog != null)
          {
          saved = CallStartEditor(dialog);
          if (saved == false)
            break;
          }
        // The contacts dialog leaves its edited task in dialogTask, and its ReportFiles are copied
        // into a new list.
        if (mode == 4)
          {
          task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
          task.ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
          }

        if (BeldaTec.Variables.dialogAction == "Next")
          mode++;
        else if (BeldaTec.Variables.dialogAction == "Back")
          mode--;
        else
          mode = 99;
        }
      PopulateScreen();
      WholeEnable();
      return saved;
      }

    /// <summary>
    /// Shows one start dialog on a copy of the workflow model and returns false when it is
    /// cancelled. If the dialog marks an update, its copy becomes workflowModel and inWorkflowId
    /// follows that copy's WorkflowId, so later inserts use it.
    /// </summary>
    private bool CallStartEditor(Window dialog)
      {
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      Variables.dialogWorkflow = (UserAutomationWorkflowModel)workflowModel.Clone();
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      // When a new workflow is cancelled, the dialog's message is also left for the parent screen,
      // because the caller then closes the designer.
      if (result == false && inWorkflowId < 0)
        {
        MMLibM.Variables.homeReturningMessage = BeldaTec.Variables.dialogMessage;
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      ShowMessage(BeldaTec.Variables.dialogMessage, true);
      if (result == false)
        return false;
      // An accepted dialog that changed nothing leaves the model as it is.
      if (!Variables.dialogUpdated)
        return true;

      workflowModel = (UserAutomationWorkflowModel)Variables.dialogWorkflow.Clone();
      inWorkflowId = workflowModel.WorkflowId;
      PopulateScreen();
      return true;
      }

    /// <summary>
    /// Opens the process dialog on a copy of the task and returns true only when the dialog was
    /// accepted and reported an update. The first such edit turns a finished workflow back into a
    /// draft, in memory and in the store, and then task is replaced by the dialog's copy. The
    /// notify, report, question, pause and submission methods follow the same steps.
    /// </summary>
    private bool ShowProcessOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      // ReportFiles is given a new list so that edits in the dialog do not change the caller's
      // list.
      Variables.dialogTask = (UserAutomationTaskModel)task.Clone();
      Variables.dialogTask.ReportFiles = new List<string>(task.ReportFiles);

      Window dialog = new EditTaskProcessDialog(this, task, workflowShowName, false);
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      WholeEnable();

      // Cancel and "accepted without changes" both return false and show the dialog's message.
      if (result == false)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }
      if (!Variables.dialogUpdated)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      // Editing a finished workflow makes it a draft again, so Finish regenerates its pending
      // entries.
      if (!workflowModel.DraftInd)
        {
        workflowModel.DraftInd = true;
        PopulateScreen();
        if (!new UserAutomationWorkflowReadWrite().Draft(workflowModel.WorkflowId, workflowModel.DraftInd))
          {
          ShowMessage("workflow update failed", true);
          return false;
          }
        }

      task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
      task.ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
      task.ButtonControl.Content = task.TaskShortName;
      return true;
      }

    /// <summary>
    /// Like ShowProcessOptions, but the dialog also edits valueList. Afterwards valueList is
    /// reloaded from the shared decisions array, and this method stores the Decision itself: an
    /// insert when TaskId is negative, otherwise an update. On success task carries the id.
    /// </summary>
    private bool ShowDecisionOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      Variables.dialogTask = (UserAutomationTaskModel)task.Clone();
      Variables.dialogTask.ReportFiles = new List<string>(task.ReportFiles);

      Window dialog = new EditTaskDecisionDialog(this, Variables.dialogTask, valueList, workflowShowName);
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      WholeEnable();

      if (result == false)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }
      if (!Variables.dialogUpdated)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      if (!workflowModel.DraftInd)
        {
        workflowModel.DraftInd = true;
        PopulateScreen();
        if (!new UserAutomationWorkflowReadWrite().Draft(workflowModel.WorkflowId, workflowModel.DraftInd))
          {
          ShowMessage("Workflow update failed", true);
          return false;
          }
        }

      task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
      task.ButtonControl.Content = task.TaskShortName;
      // The dialog's values, with their Add, Remove, Change and Used flags, replace the list;
      // EditDecision and ButtonDecision_MouseUp act on those flags.
      valueList.Clear();
      for (int ix = 0; ix < BeldaTec.Constants.decisionsCount; ix++)
        valueList.Add(Variables.decisions[ix]);

      string messageLit;
      int taskId = task.TaskId;
      bool completed = false;
      UserAutomationTaskReadWrite taskFunc = new UserAutomationTaskReadWrite();
      if (task.TaskId < 0)
        completed = taskFunc.Insert(task, ref taskId, out messageLit);
      else
        completed = taskFunc.Update(task, out messageLit);
      if (!completed)
        {
        MMLibM.Variables.homeReturningMessage = messageLit;
        ShowMessage(messageLit, true);
        return false;
        }

      task.TaskId = taskId;
      return true;
      }

    /// <summary>
    /// Stores a value task immediately, with no dialog, and gives it the id the insert returns. On
    /// failure the message is left for the parent and shown.
    /// </summary>
    private bool SaveValueOptions(ref UserAutomationTaskModel task)
      {
      string messageLit;
      int taskId = -1;
      if (!new UserAutomationTaskReadWrite().Insert(task, ref taskId, out messageLit))
        {
        MMLibM.Variables.homeReturningMessage = messageLit;
        ShowMessage(messageLit, true);
        return false;
        }
      task.TaskId = taskId;
      return true;
      }

    /// <summary>
    /// Follows ShowProcessOptions, but also passes the Start task's id to the dialog. When index 0
    /// is not Start, -1 is passed and the mismatch is logged silently.
    /// </summary>
    private bool ShowNotifyOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      Variables.dialogTask = (UserAutomationTaskModel)task.Clone();
      Variables.dialogTask.ReportFiles = new List<string>(task.ReportFiles);
      int startTaskId = -1;
      if (taskList[0].TaskType == "Start")
        startTaskId = taskList[0].TaskId;
      else
        LogMessage.Log(new LogMessageModel {Location = myClass, Message = "Start is not the first entry", SilentInd = true});
      Window dialog = new EditTaskNotifyDialog(this, task, workflowShowName, startTaskId);
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      WholeEnable();

      if (result == false)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }
      if (!Variables.dialogUpdated)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      if (!workflowModel.DraftInd)
        {
        workflowModel.DraftInd = true;
        PopulateScreen();
        if (!new UserAutomationWorkflowReadWrite().Draft(workflowModel.WorkflowId, workflowModel.DraftInd))
          {
          ShowMessage("workflow update failed", true);
          return false;
          }
        }

      task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
      task.ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
      task.ButtonControl.Content = task.TaskShortName;
      return true;
      }

    /// <summary>
    /// Follows ShowNotifyOptions: the Start task's id, or -1 with a silent log entry.
    /// </summary>
    private bool ShowReportOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      Variables.dialogTask = (UserAutomationTaskModel)task.Clone();
      Variables.dialogTask.ReportFiles = new List<string>(task.ReportFiles);
      int startTaskId = -1;
      if (taskList[0].TaskType == "Start")
        startTaskId = taskList[0].TaskId;
      else
        LogMessage.Log(new LogMessageModel {Location = myClass, Message = "Start is not the first entry", SilentInd = true});
      Window dialog = new EditTaskReportDialog(this, task, workflowShowName, startTaskId);
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      WholeEnable();

      if (result == false)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }
      if (!Variables.dialogUpdated)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      if (!workflowModel.DraftInd)
        {
        workflowModel.DraftInd = true;
        PopulateScreen();
        if (!new UserAutomationWorkflowReadWrite().Draft(workflowModel.WorkflowId, workflowModel.DraftInd))
          {
          ShowMessage("workflow update failed", true);
          return false;
          }
        }

      task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
      task.ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
      task.ButtonControl.Content = task.TaskShortName;
      return true;
      }

    /// <summary>
    /// Follows ShowProcessOptions for Question tasks.
    /// </summary>
    private bool ShowQuestionOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      Variables.dialogTask = (UserAutomationTaskModel)task.Clone();
      Variables.dialogTask.ReportFiles = new List<string>(task.ReportFiles);

      Window dialog = new EditTaskQuestionDialog(this, task, workflowShowName);
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      WholeEnable();

      if (result == false)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }
      if (!Variables.dialogUpdated)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      if (!workflowModel.DraftInd)
        {
        workflowModel.DraftInd = true;
        PopulateScreen();
        if (!new UserAutomationWorkflowReadWrite().Draft(workflowModel.WorkflowId, workflowModel.DraftInd))
          {
          ShowMessage("workflow update failed", true);
          return false;
          }
        }

      task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
      task.ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
      task.ButtonControl.Content = task.TaskShortName;
      return true;
      }

    /// <summary>
    /// Follows ShowProcessOptions for Pause tasks.
    /// </summary>
    private bool ShowPauseOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      Variables.dialogTask = (UserAutomationTaskModel)task.Clone();
      Variables.dialogTask.ReportFiles = new List<string>(task.ReportFiles);

      Window dialog = new EditTaskPauseDialog(this, task, workflowShowName);
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      WholeEnable();

      if (result == false)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }
      if (!Variables.dialogUpdated)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      if (!workflowModel.DraftInd)
        {
        workflowModel.DraftInd = true;
        PopulateScreen();
        if (!new UserAutomationWorkflowReadWrite().Draft(workflowModel.WorkflowId, workflowModel.DraftInd))
          {
          ShowMessage("workflow update failed", true);
          return false;
          }
        }

      task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
      task.ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
      task.ButtonControl.Content = task.TaskShortName;
      return true;
      }

    /// <summary>
    /// Follows ShowProcessOptions for Submit tasks.
    /// </summary>
    private bool ShowSubmissionOptions(ref UserAutomationTaskModel task)
      {
      WholeDisable();
      BeldaTec.Variables.dialogAction = "";
      BeldaTec.Variables.dialogMessage = "";
      Variables.dialogUpdated = false;

      Variables.dialogTask = (UserAutomationTaskModel)task.Clone();
      Variables.dialogTask.ReportFiles = new List<string>(task.ReportFiles);

      Window dialog = new EditTaskSubmissionDialog(this, task, workflowShowName);
      Display.CenterDialogCoordinates(this, dialog);
      bool? result = dialog.ShowDialog();
      WholeEnable();

      if (result == false)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }
      if (!Variables.dialogUpdated)
        {
        ShowMessage(BeldaTec.Variables.dialogMessage, true);
        return false;
        }

      if (!workflowModel.DraftInd)
        {
        workflowModel.DraftInd = true;
        PopulateScreen();
        if (!new UserAutomationWorkflowReadWrite().Draft(workflowModel.WorkflowId, workflowModel.DraftInd))
          {
          ShowMessage("workflow update failed", true);
          return false;
          }
        }

      task = (UserAutomationTaskModel)Variables.dialogTask.Clone();
      task.ReportFiles = new List<string>(Variables.dialogTask.ReportFiles);
      task.ButtonControl.Content = task.TaskShortName;
      return true;
      }

    /// <summary>
    /// End tasks have no options and are inserted at once, in the same way as SaveValueOptions.
    /// </summary>
    private bool SaveEndOptions(ref UserAutomationTaskModel task)
      {
      string messageLit;
      int taskId = -1;
      if (!new UserAutomationTaskReadWrite().Insert(task, ref taskId, out messageLit))
        {
        MMLibM.Variables.homeReturningMessage = messageLit;
        ShowMessage(messageLit, true);
        return false;
        }
      task.TaskId = taskId;
      return true;
      }

    /// <summary>
    /// Fail tasks have no options and are inserted at once, in the same way as SaveEndOptions.
    /// </summary>
    private bool SaveFailOptions(ref UserAutomationTaskModel task)
      {
      string messageLit;
      int taskId = -1;
      if (!new UserAutomationTaskReadWrite().Insert(task, ref taskId, out messageLit))
        {
        MMLibM.Variables.homeReturningMessage = messageLit;
        ShowMessage(messageLit, true);
        return false;
        }
      task.TaskId = taskId;
      return true;
      }
    #endregion
    
    #region Clicked Control Identification
    /// <summary>
    /// Any style matches.
    /// </summary>
    private int FindClickedControl(MouseButtonEventArgs e)
      {
      return FindClickedControl("", e);
      }

    /// <summary>
    /// Returns the first task whose rectangle contains the mouse point, converted to workspace
    /// coordinates, or -1. With a style given, tasks of other styles are passed over, so a click
    /// still finds the wanted task beneath an overlapping one.
    /// </summary>
    private int FindClickedControl(string style, MouseButtonEventArgs e)
      {
      Point clickPoint = RelativeToWorkspacePoint(e.GetPosition(null));
      int fx;
      for (fx = 0; fx < taskList.Count; fx++)
        {
        if (taskList[fx].ButtonControl.Margin.Left > clickPoint.X)
          continue;
        if (taskList[fx].ButtonControl.Margin.Right < clickPoint.X)
          continue;
        if (taskList[fx].ButtonControl.Margin.Top > clickPoint.Y)
          continue;
        if (taskList[fx].ButtonControl.Margin.Bottom < clickPoint.Y)
          continue;
        if (style != "" && taskList[fx].Style != style)
          continue;
        break;
        }
      if (fx >= taskList.Count)
        return -1;

      return fx;
      }

    /// <summary>
    /// Returns the index of the first drawn connector that has a horizontal or vertical segment
    /// within 2 units of the click, or -1. Connectors leading into a Value button are passed over,
    /// so the decision-to-value links cannot be deleted from here.
    /// </summary>
    private int FindClickedConnector(MouseButtonEventArgs e)
      {
      Point clickPoint = RelativeToWorkspacePoint(e.GetPosition(null));
      // Half-width of the hit band. The click must also lie at least this far inside both ends of
      // the segment; for example, on (130,100)-(250,100), the click (200,101) hits and (129,100)
      // misses.
      double delta = 2.00;
      int cx;
      for (cx = 0; cx < connectList.Count; cx++)
        {
        if (connectList[cx].pointCollection == null)
          continue;

        int px;
        for (px = 1; px < connectList[cx].pointCollection.Count; px++)
          {
          // Horizontal segment. The polygon walks each line in both directions, so both the
          // left-to-right and the right-to-left cases are tested.
          if (connectList[cx].pointCollection[px].Y == connectList[cx].pointCollection[px - 1].Y)
            {
            if (connectList[cx].pointCollection[px].Y < clickPoint.Y - delta)
              continue;
            if (connectList[cx].pointCollection[px].Y > clickPoint.Y + delta)
              continue;
            if (connectList[cx].pointCollection[px].X > connectList[cx].pointCollection[px - 1].X)
              {
              if (connectList[cx].pointCollection[px].X < clickPoint.X + delta)
                continue;
              if (connectList[cx].pointCollection[px - 1].X > clickPoint.X - delta)
                continue;
              }
            else if (connectList[cx].pointCollection[px - 1].X >= clickPoint.X + delta)
              {
              if (connectList[cx].pointCollection[px].X > clickPoint.X - delta)
                continue;
              }
            else
              continue;
            break;
            }
          else if (connectList[cx].pointCollection[px].X == connectList[cx].pointCollection[px - 1].X)
            {
            // Vertical segment, tested the same way on the other axis.
            if (connectList[cx].pointCollection[px].X < clickPoint.X - delta)
              continue;
            if (connectList[cx].pointCollection[px].X > clickPoint.X + delta)
              continue;
            if (connectList[cx].pointCollection[px].Y > connectList[cx].pointCollection[px - 1].Y)
              {
              if (connectList[cx].pointCollection[px].Y < clickPoint.Y + delta)
                continue;
              if (connectList[cx].pointCollection[px - 1].Y > clickPoint.Y - delta)
                continue;
              }
            else if (connectList[cx].pointCollection[px - 1].Y >= clickPoint.Y + delta)
              {
              if (connectList[cx].pointCollection[px].Y > clickPoint.Y - delta)
                continue;
              }
            else
              continue;
            break;
            }
          }
        // On a hit, the connector's target is looked up. A Value target breaks the inner loop
        // early, and the search moves on to the next connector; any other target ends the search
        // with this connector.
        if (px < connectList[cx].pointCollection.Count)
          {
          int tx;
          for (tx = 0; tx < taskList.Count; tx++)
            {
            if (taskList[tx].TaskId == connectList[cx].NextTaskId)
              {
              if (taskList[tx].Style == "WorkflowValue")
                break;
              }
            }
          if (tx >= taskList.Count)
            break;
          }
        }

      if (cx >= connectList.Count)
        return -1;
      return cx;
      }

    /// <summary>
    /// Converts a window point to canvas content coordinates: it subtracts the drawing area's
    /// origin and adds the scroll offsets. For example, (216, 106) with canvasLeft 16, canvasTop 6
    /// and a horizontal offset of 100 gives (300, 100).
    /// </summary>
    private Point RelativeToWorkspacePoint(Point point)
      {
      Point workspacePoint = point;

      workspacePoint.X = workspacePoint.X - canvasLeft;
      workspacePoint.Y = workspacePoint.Y - canvasTop;

      // Layout is updated first so that the offsets are current after a scroll.
      scrollViewerDesigner.UpdateLayout();
      double horzOffset = scrollViewerDesigner.HorizontalOffset;
      double vertOffset = scrollViewerDesigner.VerticalOffset;

      workspacePoint.X = workspacePoint.X + horzOffset;
      workspacePoint.Y = workspacePoint.Y + vertOffset;
      return workspacePoint;
      }

    /// <summary>
    /// Inverse of RelativeToWorkspacePoint. It turns a content point back into window coordinates
    /// for placing the pop buttons.
    /// </summary>
    private Point RelativeToCanvasPoint(Point point)
      {
      Point canvasPoint = point;

      scrollViewerDesigner.UpdateLayout();
      double horzOffset = scrollViewerDesigner.HorizontalOffset;
      double vertOffset = scrollViewerDesigner.VerticalOffset;

      canvasPoint.X = canvasPoint.X - horzOffset;
      canvasPoint.Y = canvasPoint.Y - vertOffset;

      canvasPoint.X = canvasPoint.X + canvasLeft;
      canvasPoint.Y = canvasPoint.Y + canvasTop;
      return canvasPoint;
      }
    #endregion

    #region Message Display
    /// <summary>
    /// Greys out and disables the whole window while a modal dialog is open; WholeEnable restores
    /// it.
    /// </summary>
    private void WholeDisable()
      {
      this.gridWhole.IsEnabled = false;
      this.gridWhole.Background = Brushes.LightGray;
      return;
      }

    private void WholeEnable()
      {
      this.gridWhole.IsEnabled = true;
      this.gridWhole.Background = Brushes.Transparent;
      return;
      }

    /// <summary>
    /// Shows a trimmed message in the status label: red when error is true, blue when it is false.
    /// An empty message hides the label. Because of the Trim call, message must not be null.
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
      return;
      }

    #endregion
    }
  }
