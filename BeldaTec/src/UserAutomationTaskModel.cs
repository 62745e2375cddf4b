using System;
using System.Collections.Generic;
using System.Windows.Controls;

using MMLibD;

/*!
 * \file
 * \brief
 * This class defines a single task and holds the data of a row of the UserAutomationTask database table.
 */

namespace BeldaTec {

  /*!
   * \brief
   * This class defines a single task and holds the data of a row of the UserAutomationTask database table.
   */
  public class UserAutomationTaskModel {

    /// <summary>
    /// Shallow copy: the clone shares the same ReportFiles list and ButtonControl with the
    /// original, so adding a report file to one adds it to both.
    /// </summary>
    public object Clone() {
      return MemberwiseClone();
    }

    /// <summary>
    /// -1 marks an id that is not set yet; ParentTaskId and AutomationAppId also use it to mean
    /// none.
    /// </summary>
    public int CompanyId { get; set; } = -1;
    public int WorkflowId { get; set; } = -1;
    public int TaskId { get; set; } = -1;
    public string TaskName { get; set; } = "";
    public string TaskShortName { get; set; } = "";
    public string Description { get; set; } = "";
    public string TaskType { get; set; } = ""; // pc | chart | automation | email | sound | pause | workflow
    public double ControlLeft { get; set; } = -1;
    public double ControlTop { get; set; } = -1;
    public int ParentTaskId { get; set; } = -1; // -1 = none
    public int AutomationAppId { get; set; } = -1; // -1 = none
    public string CommandFolder { get; set; } = "";
    public string CommandExec { get; set; } = "";
    public string CommandParameters { get; set; } = "";
    public int ValueSeq { get; set; } = -1;
    public uint ExitCode { get; set; } = 0; // 0 = none
    public string Criteria { get; set; } = "";
    public bool NotifyByTextInd { get; set; } = false;
    public bool NotifyByEmailInd { get; set; } = false;
    public bool NotifyBySoundInd { get; set; } = false;
    public int SoundId { get; set; } = -1;
    public string SoundFile { get; set; } = "";
    public bool UseDefaultContactsInd { get; set; } = true;
    public string ReportFolder { get; set; } = "";
    public List<string> ReportFiles { get; set; } = new();
    public string MessageSubject { get; set; } = "";
    public string MessageBody { get; set; } = "";
    public int SubmitWorkflowId { get; set; } = -1;
    public int PauseHours { get; set; } = 0;
    public int PauseMinutes { get; set; } = 0;
    public int PauseSeconds { get; set; } = 0;
    public int CreateId { get; set; } = -1;
    /// <summary>
    /// Both date defaults are midnight of the local date on which the object is created, not the
    /// moment of creation.
    /// </summary>
    public DateTime CreateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
    public int UpdateId { get; set; } = -1;
    public DateTime UpdateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
    public int ControlIx { get; set; } = -1;
    public Button ButtonControl { get; set; } = null;
    public string Style { get; set; } = "";
  }
}
