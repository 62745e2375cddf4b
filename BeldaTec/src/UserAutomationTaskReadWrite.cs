/*
 * Loads and saves automation workflow steps, along with the report file lists attached to
 * Report-type steps. Read paths build SQL text and fill caller-supplied lists row by row. For each
 * Report row they fetch its file names through a second connection, opened while the outer reader
 * is still open. One read resolves each step for execution by merging in the linked app's command,
 * the next task's criteria and exit code, and a branch sort order; another lays decision branches
 * into fixed slots by their sequence number. Inserts and updates bind the same parameter set, then
 * run the task statement and a delete-and-reinsert of report rows through one command and one
 * transaction, so the task row and its report list commit or roll back together.
 */
using System;
using System.Collections.Generic;

using System.Data.SqlClient;

using MMLibD;
using MMLibM;

namespace BeldaTec
{
    /// <summary>
    /// Reads and writes workflow steps in the UserAutomationTask table, together with their report
    /// file rows. Every statement is scoped to MMLibM.Variables.companyId, so that value must be set
    /// before any call. Each method opens and disposes its own connection. Failures inside the try
    /// blocks are logged and returned as false rather than thrown.
    /// </summary>
    public class UserAutomationTaskReadWrite
    {
        /// <summary>
        /// Fills taskList with the task rows of one workflow, ordered by TaskId; a negative taskId
        /// returns every task, while zero or more selects just that id. The list is cleared first,
        /// so on failure it holds whatever rows were read before the error. Report tasks also get
        /// their file names via ReadReportFiles; a failed file read is logged there and leaves that
        /// task with an empty or partial list while this read carries on.
        /// </summary>
        public bool ReadTasks(int workflowId, int taskId, ref List<UserAutomationTaskModel> taskList)
        {
            taskList.Clear();

            string execString = 
                "SELECT [CompanyId], [WorkflowId], [TaskId], [TaskName], [TaskShortName], [Description], [TaskType], "
                + "[ControlLeft], [ControlTop], [ParentTaskId], [AutomationAppId], [CommandFolder], [CommandExec], "
                + "[CommandParameters], [ValueSeq], [ExitCode], [Criteria], [NotifyByTextInd], [NotifyByEmailInd], "
                + "[NotifyBySoundInd], [SoundId], [SoundFile], [UseDefaultContactsInd], [ReportFolder], "
                + "[MessageSubject], [MessageBody], [SubmitWorkflowId], [PauseHours], [PauseMinutes], [PauseSeconds], "
                + "[CreateId], [CreateDate], [UpdateId], [UpdateDate] "
                + "FROM [dbo].[UserAutomationTask] "
                + "WHERE [CompanyId] = @CompanyId "
                + "AND [WorkflowId] = @WorkflowId ";

            // The TaskId filter is appended only for a non-negative id, but @TaskId is still bound
            // below; SQL Server ignores a declared parameter that the text never references.
            if (taskId >= 0)
                execString += "AND [TaskId] = @TaskId ";
                
            // ORDER BY is appended after any optional filter so the clauses stay in valid SQL
            // order.
            execString += "ORDER BY [TaskId]; ";

            // The connection is disposed at the end of this using block on every path, including
            // the returns inside the try and catch.
            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {

                SqlCommand cmd = new SqlCommand(execString, conn);

                cmd.Parameters.AddWithValue("@CompanyId",  MMLibM.Variables.companyId);
                cmd.Parameters.AddWithValue("@WorkflowId", workflowId);
                cmd.Parameters.AddWithValue("@TaskId",     taskId);

                try {
                
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                // Each typed getter requires the column's SQL type to match and throws on a NULL
                // value; either lands in the catch and makes the whole read return false.
                while (reader.Read())
                {   
                    UserAutomationTaskModel model = new UserAutomationTaskModel();

                    // GetOrdinal looks each column up by name on every row, so only the column
                    // names in the SELECT matter, not their order.
                    model.CompanyId             = reader.GetInt32(reader.GetOrdinal("CompanyId"));
                    model.WorkflowId            = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                    model.TaskId                = reader.GetInt32(reader.GetOrdinal("TaskId"));
                    model.TaskName              = reader.GetString(reader.GetOrdinal("TaskName"));
                    model.TaskShortName         = reader.GetString(reader.GetOrdinal("TaskShortName"));
                    model.Description           = reader.GetString(reader.GetOrdinal("Description"));
                    model.TaskType              = reader.GetString(reader.GetOrdinal("TaskType"));
                    model.ControlLeft           = reader.GetDouble(reader.GetOrdinal("ControlLeft"));
                    model.ControlTop            = reader.GetDouble(reader.GetOrdinal("ControlTop"));
                    model.ParentTaskId          = reader.GetInt32(reader.GetOrdinal("ParentTaskId"));
                    model.AutomationAppId       = reader.GetInt16(reader.GetOrdinal("AutomationAppId"));
                    model.CommandFolder         = reader.GetString(reader.GetOrdinal("CommandFolder"));
                    model.CommandExec           = reader.GetString(reader.GetOrdinal("CommandExec"));
                    model.CommandParameters     = reader.GetString(reader.GetOrdinal("CommandParameters"));
                    model.ValueSeq              = reader.GetInt16(reader.GetOrdinal("ValueSeq"));
                    // ExitCode is held in a 64-bit column and narrowed to uint here; SetParameters
                    // widens it back to long, so values 0 through 4294967295 round-trip unchanged.
                    model.ExitCode              = (uint) reader.GetInt64(reader.GetOrdinal("ExitCode"));
                    model.Criteria              = reader.GetString(reader.GetOrdinal("Criteria"));
                    model.NotifyByTextInd       = reader.GetBoolean(reader.GetOrdinal("NotifyByTextInd"));
                    model.NotifyByEmailInd      = reader.GetBoolean(reader.GetOrdinal("NotifyByEmailInd"));
                    model.NotifyBySoundInd      = reader.GetBoolean(reader.GetOrdinal("NotifyBySoundInd"));
                    model.SoundId               = reader.GetInt16(reader.GetOrdinal("SoundId"));
                    model.SoundFile             = reader.GetString(reader.GetOrdinal("SoundFile"));
                    model.UseDefaultContactsInd = reader.GetBoolean(reader.GetOrdinal("UseDefaultContactsInd"));
                    model.ReportFolder          = reader.GetString(reader.GetOrdinal("ReportFolder"));
                    model.MessageSubject        = reader.GetString(reader.GetOrdinal("MessageSubject"));
                    model.MessageBody           = reader.GetString(reader.GetOrdinal("MessageBody"));
                    model.SubmitWorkflowId      = reader.GetInt32(reader.GetOrdinal("SubmitWorkflowId"));
                    model.PauseHours            = reader.GetInt16(reader.GetOrdinal("PauseHours"));
                    model.PauseMinutes          = reader.GetInt16(reader.GetOrdinal("PauseMinutes"));
                    model.PauseSeconds          = reader.GetInt16(reader.GetOrdinal("PauseSeconds"));

                    model.CreateId              = reader.GetInt32(reader.GetOrdinal("CreateId"));
                    model.CreateDate            = reader.GetDateTime(reader.GetOrdinal("CreateDate"));
                    model.UpdateId              = reader.GetInt32(reader.GetOrdinal("UpdateId"));
                    model.UpdateDate            = reader.GetDateTime(reader.GetOrdinal("UpdateDate"));

                    // Only the exact string Report, compared case-sensitively, triggers loading of
                    // report files; other task types leave ReportFiles as the model provides it.
                    if (model.TaskType == "Report")
                    {
                        List<string> reportfiles = new List<string>();
                        ReadReportFiles(model.WorkflowId, model.TaskId, ref reportfiles);
                        model.ReportFiles = reportfiles;
                    }

                    taskList.Add(model);
                }
                
                reader.Close();
                conn.Close();

                return true;

                }
                catch (Exception exc)
                {
                    // Only the exception message is logged, with myClass as the location; the
                    // caller learns of the failure only through the false return.
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.Message     = exc.Message;
                    logModel.SilentInd   = false;

                    LogMessage.Log(logModel);
                    
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a fixed list of decision branches for one workflow. First come
        /// Constants.decisionsCount placeholder entries whose ValueSeq equals their index, with
        /// slot 0 labelled Other; then each joined value task overwrites the slot named by its
        /// ValueSeq. A negative taskId reads every decision task of the workflow into the same
        /// slots, so later tasks overwrite earlier ones at equal sequence numbers.
        /// </summary>
        public bool ReadDecisionValues(int workflowId, int taskId, ref List<UserAutomationValueModel> valueList)
        {
            valueList.Clear();
            // Example: if decisionsCount were 6, the list would get entries with ValueSeq 0 to 5.
            // A value task with ValueSeq 3 would then replace entry 3 and mark it Used, while
            // entries never matched stay as these placeholders.
            for (int i = 0; i < Constants.decisionsCount; i++)
            {
                UserAutomationValueModel valueModel = new UserAutomationValueModel();
                valueModel.ValueSeq = i;
                valueList.Add(valueModel);
            }
                // Slot 0 is the default branch. Indexing it requires decisionsCount to be at least
                // one, and because this runs before the try, an empty list would throw straight to
                // the caller.
                valueList[0].TaskShortName = "Other";
                valueList[0].Criteria      = "Other";


            // Joins each decision task T through its UserAutomationConnect links to the target
            // tasks V, which carry the branch criteria, exit code and sequence number; every join
            // also matches CompanyId so that links stay within one company.
            string execString = 
                "SELECT T.[WorkflowId], T.[TaskId] AS [DecisionTaskId], V.[TaskId] AS [ValueTaskId], "
                + "V.[TaskName], V.[TaskShortName], V.[Description], V.[TaskType], V.[ControlLeft], "
                + "V.[ControlTop], V.[ValueSeq], V.[ExitCode], V.[Criteria] "
                + "FROM [dbo].[UserAutomationTask] T "
                + "INNER JOIN [dbo].[UserAutomationConnect] C "
                + "      ON C.[WorkflowId] = T.[WorkflowId] "
                + "\t   AND C.[TaskId] = T.[TaskId] "
                + "\t   AND C.[CompanyId] = T.[CompanyId] "
                + "INNER JOIN [dbo].[UserAutomationTask] V "
                + "      ON V.[WorkflowId] = C.[WorkflowId] "
                + "\t   AND V.[TaskId] = C.[NextTaskId] "
                + "\t   AND V.[CompanyId] = C.[CompanyId] "
                + "WHERE T.[WorkflowId] = @WorkflowId "
                + "AND T.[CompanyId] = @CompanyId ";

            if (taskId >= 0)
                execString += "AND T.[TaskId] = @TaskId ";

            // Sorting by ValueSeq within each decision task means that when one sequence number
            // appears twice, the later row's model is the one left in the slot.
            execString += "ORDER BY T.[WorkflowId], T.[TaskId], V.[ValueSeq]; ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {

                SqlCommand cmd = new SqlCommand(execString, conn);

                cmd.Parameters.AddWithValue("@CompanyId",  MMLibM.Variables.companyId);
                cmd.Parameters.AddWithValue("@WorkflowId", workflowId);
                cmd.Parameters.AddWithValue("@TaskId",     taskId);

                try {
                
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {   
                    UserAutomationValueModel model = new UserAutomationValueModel();

                    model.WorkflowId            = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                    model.DecisionTaskId        = reader.GetInt32(reader.GetOrdinal("DecisionTaskId"));
                    model.ValueTaskId           = reader.GetInt32(reader.GetOrdinal("ValueTaskId"));
                    model.TaskName              = reader.GetString(reader.GetOrdinal("TaskName"));
                    model.TaskShortName         = reader.GetString(reader.GetOrdinal("TaskShortName"));
                    model.Description           = reader.GetString(reader.GetOrdinal("Description"));
                    model.TaskType              = reader.GetString(reader.GetOrdinal("TaskType"));
                    model.ControlLeft           = reader.GetDouble(reader.GetOrdinal("ControlLeft"));
                    model.ControlTop            = reader.GetDouble(reader.GetOrdinal("ControlTop"));
                    model.ValueSeq              = reader.GetInt16(reader.GetOrdinal("ValueSeq"));
                    model.ExitCode              = (uint) reader.GetInt64(reader.GetOrdinal("ExitCode"));
                    model.Criteria              = reader.GetString(reader.GetOrdinal("Criteria"));
                    // Used distinguishes slots filled from the database from the placeholders
                    // created before the query.
                    model.Used                  = true;

                    // Insert at the correct place
                    if (model.ValueSeq < 0 || model.ValueSeq > 5)
                        throw new ArgumentException("Unexpected value sequence");
                    else
                        valueList[model.ValueSeq] = model;
                }
                
                reader.Close();
                conn.Close();

                return true;

                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.Message     = exc.Message;
                    logModel.SilentInd   = false;

                    LogMessage.Log(logModel);
                    
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the whole workflow resolved for execution, one row per outgoing connection of
        /// each task, with no task filter. A task without outgoing links still appears once with
        /// NextTaskId -1, because the connection join is outer and ISNULL replaces the missing id.
        /// </summary>
        public bool ReadSteps(int workflowId, ref List<UserAutomationStepModel> stepsList)
        {
            stepsList.Clear();

            // Command fields follow AutomationAppId: below zero, the task's own folder, exec and
            // parameters are used; otherwise the linked app's are used, except that non-empty task
            // parameters override the app's. An empty task Criteria takes criteria and exit code
            // from the next task N. SortSeq turns a missing or zero ValueSeq into 9999, so targets
            // with ValueSeq 2, 0 and 1 come back as 1, 2, 0. Self-links are excluded, rows with a
            // disabled app or executable are dropped, and tasks with no app pass the filter
            // through ISNULL.
            string execString = 
                "SELECT [WorkflowId], [TaskId], [NextTaskId], [TaskShortName], [TaskType], [ParentTaskId], "
                + "[AutomationAppId], [CommandFolder], [CommandExec], [CommandParameters], [ExitCode], "
                + "[Criteria], [NotifyByTextInd], [NotifyByEmailInd], [NotifyBySoundInd], [SoundId], "
                + "[SoundFile], [UseDefaultContactsInd], [ReportFolder], [MessageSubject], [MessageBody], "
                + "[SubmitWorkflowId], [PauseHours], [PauseMinutes], [PauseSeconds], [SortSeq] "
                + "FROM ( "
                + "SELECT T.[WorkflowId], T.[TaskId], ISNULL(C.[NextTaskId],-1) [NextTaskId], T.[TaskShortName], T.[TaskType], "
                + "T.[ParentTaskId], T.[AutomationAppId], "
                + "CASE WHEN T.[AutomationAppId] < 0 THEN T.[CommandFolder] "
                + "     ELSE ISNULL(A.[CommandFolder],'') END [CommandFolder], "
                + "CASE WHEN T.[AutomationAppId] < 0 THEN T.[CommandExec] "
                + "     ELSE ISNULL(A.[CommandExec],'') END [CommandExec], "
                + "CASE WHEN T.[AutomationAppId] < 0 THEN T.[CommandParameters] "
                + "     WHEN T.[CommandParameters] != '' THEN T.[CommandParameters] "
                + "     ELSE ISNULL(A.[CommandParameters],'') END [CommandParameters], "
                + "CASE WHEN T.[Criteria] = '' THEN ISNULL(N.[Criteria],'') "
                + "     ELSE T.[Criteria] END [Criteria], "
                + "CASE WHEN T.[Criteria] = '' THEN ISNULL(N.[ExitCode],0) "
                + "     ELSE T.[ExitCode] END [ExitCode], "
                + "T.[NotifyByTextInd], T.[NotifyByEmailInd], T.[NotifyBySoundInd], T.[SoundId], T.[SoundFile], "
                + "T.[UseDefaultContactsInd], T.[ReportFolder], T.[MessageSubject], T.[MessageBody], "
                + "T.[SubmitWorkflowId], T.[PauseHours], T.[PauseMinutes], T.[PauseSeconds], "
                + "CASE WHEN ISNULL(N.[ValueSeq],0) = 0 THEN 9999 "
                + "     ELSE N.[ValueSeq] END AS [SortSeq] "
                + "FROM [dbo].[UserAutomationTask] T "
                + "LEFT OUTER JOIN [dbo].[UserAutomationConnect] C "
                + "      ON C.[WorkflowId] = T.[WorkflowId] "
                + "     AND C.[TaskId] = T.[TaskId] "
                + "     AND C.[CompanyId] = T.[CompanyId] "
                + "     AND C.[TaskId] != C.[NextTaskId] "
                + "LEFT OUTER JOIN [dbo].[UserAutomationTask] N "
                + "      ON N.[WorkflowId] = C.[WorkflowId] "
                + "     AND N.[TaskId] = C.[NextTaskId] "
                + "     AND N.[CompanyId] = C.[CompanyId] "
                + "LEFT OUTER JOIN [dbo].[UserAutomationApps] A "
                + "\t    ON A.[AutomationAppId] = T.[AutomationAppId] "
                + "\t   AND A.[CompanyId] = T.[CompanyId] "
                + "LEFT OUTER JOIN [MMMain].[dbo].[RefApplicationExecutable] E "
                + "\t    ON E.[ApplicationId] = A.[ApplicationId] "
                + "     AND E.[ExecutableId] = A.[ExecutableId] "
                + "WHERE T.[WorkflowId] = @WorkflowId "
                + "AND T.[CompanyId] = @CompanyId "
                + "AND ISNULL(A.[DisabledInd],0) = 0 "
                + "AND ISNULL(E.[DisabledInd],0) = 0 "
                + ") Z "
                + "ORDER BY [WorkflowId], [TaskId], [SortSeq]; ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand cmd = new SqlCommand(execString, conn);

                cmd.Parameters.AddWithValue("@CompanyId",  MMLibM.Variables.companyId);
                // No @TaskId is bound, since this query always covers the whole workflow.
                cmd.Parameters.AddWithValue("@WorkflowId", workflowId);

                try {
                
                    conn.Open();

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {   
                        UserAutomationStepModel model = new UserAutomationStepModel();

                        model.WorkflowId            = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                        model.TaskId                = reader.GetInt32(reader.GetOrdinal("TaskId"));
                        // NextTaskId is -1 for a step with no outgoing link; a task with several
                        // links repeats its TaskId once per target, in SortSeq order.
                        model.NextTaskId            = reader.GetInt32(reader.GetOrdinal("NextTaskId"));
                        model.TaskShortName         = reader.GetString(reader.GetOrdinal("TaskShortName"));
                        model.TaskType              = reader.GetString(reader.GetOrdinal("TaskType"));
                        model.ParentTaskId          = reader.GetInt32(reader.GetOrdinal("ParentTaskId"));
                        model.AutomationAppId       = reader.GetInt16(reader.GetOrdinal("AutomationAppId"));
                        model.CommandFolder         = reader.GetString(reader.GetOrdinal("CommandFolder"));
                        model.CommandExec           = reader.GetString(reader.GetOrdinal("CommandExec"));
                        model.CommandParameters     = reader.GetString(reader.GetOrdinal("CommandParameters"));
                        model.ExitCode              = (uint) reader.GetInt64(reader.GetOrdinal("ExitCode"));
                        model.Criteria              = reader.GetString(reader.GetOrdinal("Criteria"));
                        model.NotifyByTextInd       = reader.GetBoolean(reader.GetOrdinal("NotifyByTextInd"));
                        model.NotifyByEmailInd      = reader.GetBoolean(reader.GetOrdinal("NotifyByEmailInd"));
                        model.NotifyBySoundInd      = reader.GetBoolean(reader.GetOrdinal("NotifyBySoundInd"));
                        model.SoundId               = reader.GetInt16(reader.GetOrdinal("SoundId"));
                        model.SoundFile             = reader.GetString(reader.GetOrdinal("SoundFile"));
                        model.UseDefaultContactsInd = reader.GetBoolean(reader.GetOrdinal("UseDefaultContactsInd"));
                        model.ReportFolder          = reader.GetString(reader.GetOrdinal("ReportFolder"));
                        model.MessageSubject        = reader.GetString(reader.GetOrdinal("MessageSubject"));
                        model.MessageBody           = reader.GetString(reader.GetOrdinal("MessageBody"));
                        model.SubmitWorkflowId      = reader.GetInt32(reader.GetOrdinal("SubmitWorkflowId"));
                        model.PauseHours            = reader.GetInt16(reader.GetOrdinal("PauseHours"));
                        model.PauseMinutes          = reader.GetInt16(reader.GetOrdinal("PauseMinutes"));
                        model.PauseSeconds          = reader.GetInt16(reader.GetOrdinal("PauseSeconds"));

                        // The file list is loaded per row, so a Report task with several outgoing
                        // links has its files read once for each of those rows.
                        if (model.TaskType == "Report")
                        {
                            List<string> reportfiles = new List<string>();
                            ReadReportFiles(model.WorkflowId, model.TaskId, ref reportfiles);
                            model.ReportFiles = reportfiles;
                        }

                        stepsList.Add(model);
                    }
                
                    reader.Close();
                    conn.Close();

                    return true;

                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.Message     = exc.Message;
                    logModel.SilentInd   = false;

                    LogMessage.Log(logModel);
                    conn.Close();
                    
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends the report file names of one task, in ReportId order, to reportFiles without
        /// clearing it first, so callers pass a fresh list. On failure it logs and returns false,
        /// and any names read before the error remain appended.
        /// </summary>
        public bool ReadReportFiles(int workflowId, int taskId, ref List<string> reportFiles)
        {
            string execString = "SELECT [ReportFile] FROM [dbo].[UserAutomationReport] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId "
                + "AND [TaskId] = @TaskId ORDER BY [ReportId]; ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand cmd = new SqlCommand(execString, conn);

                cmd.Parameters.AddWithValue("@CompanyId",  MMLibM.Variables.companyId);
                cmd.Parameters.AddWithValue("@WorkflowId", workflowId);
                cmd.Parameters.AddWithValue("@TaskId",     taskId);

                try {
                
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {   
                    string reportFile = reader.GetString(reader.GetOrdinal("ReportFile"));

                    reportFiles.Add(reportFile);
                }
                
                reader.Close();
                conn.Close();

                return true;

                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.Message     = exc.Message;
                    logModel.SilentInd   = false;

                    LogMessage.Log(logModel);
                    conn.Close();
                    
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists the tasks of the company's workflows, or of one workflow when workflowId is zero
        /// or more, each paired with the editor row whose TaskType matches. A task type with
        /// several editor rows yields one result row per editor.
        /// </summary>
        public bool ReadEditors(int workflowId, ref List<UserAutomationEditorsModel> editorsList)
        {
            editorsList.Clear();

            string execString = "SELECT W.[WorkflowId], W.[WorkflowName], T.[TaskId], T.[TaskName], T.[TaskShortName], "
                + "T.[Description] [TaskDescription], T.[TaskType], E.[EditKeyword], E.[EditName], E.[Description] [EditorDescription]"
                + ", W.[DraftInd], W.[BuildFailedInd], W.[CompletedInd], W.[SuspendedInd], W.[DisabledInd] "
                + "FROM [dbo].[UserAutomationWorkflow] W "
                + "INNER JOIN [dbo].[UserAutomationTask] T "
                + "      ON T.[CompanyId] = W.[CompanyId] "
                + "     AND T.[WorkflowId] = W.[WorkflowId] "
                + "LEFT OUTER JOIN [dbo].[SetupAutomationEdit] E "
                + "ON E.[TaskType] = T.[TaskType] "
                + "WHERE W.[CompanyId] = @CompanyId ";

            if (workflowId >= 0)
                execString += "AND W.[WorkflowId] = @WorkflowId ";
                
            // Within each workflow, rows follow canvas position, ordered by ControlLeft and then
            // ControlTop; WorkflowId separates workflows that share a name.
            execString += "ORDER BY W.[WorkflowName], W.[WorkflowId], T.[ControlLeft], T.[ControlTop], [SortSeq]; ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {

                SqlCommand cmd = new SqlCommand(execString, conn);

                cmd.Parameters.AddWithValue("@CompanyId",  MMLibM.Variables.companyId);
                cmd.Parameters.AddWithValue("@WorkflowId", workflowId);

                try {
                
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {   
                    UserAutomationEditorsModel model = new UserAutomationEditorsModel();

                    model.WorkflowId          = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                    model.WorkflowName        = reader.GetString(reader.GetOrdinal("WorkflowName"));
                    model.TaskId              = reader.GetInt32(reader.GetOrdinal("TaskId"));
                    model.TaskName            = reader.GetString(reader.GetOrdinal("TaskName"));
                    model.TaskShortName       = reader.GetString(reader.GetOrdinal("TaskShortName"));
                    model.TaskDescription     = reader.GetString(reader.GetOrdinal("TaskDescription"));
                    model.TaskType            = reader.GetString(reader.GetOrdinal("TaskType"));
                    model.EditKeyword         = reader.GetString(reader.GetOrdinal("EditKeyword"));
                    model.EditName            = reader.GetString(reader.GetOrdinal("EditName"));
                    model.EditorDescription   = reader.GetString(reader.GetOrdinal("EditorDescription"));
                    // ShowName is the task's own name for the process keyword and the editor's
                    // name for every other keyword; the comparison is case-sensitive.
                    if (model.EditKeyword == "process")
                        model.ShowName        = model.TaskName;
                    else
                        model.ShowName        = model.EditName;
                    // These state flags come from the workflow row, so they repeat unchanged on
                    // every task row of the same workflow.
                    model.DraftInd            = reader.GetBoolean(reader.GetOrdinal("DraftInd"));
                    model.BuildFailedInd      = reader.GetBoolean(reader.GetOrdinal("BuildFailedInd"));
                    model.CompletedInd        = reader.GetBoolean(reader.GetOrdinal("CompletedInd"));
                    model.SuspendedInd        = reader.GetBoolean(reader.GetOrdinal("SuspendedInd"));
                    model.DisabledInd         = reader.GetBoolean(reader.GetOrdinal("DisabledInd"));

                    editorsList.Add(model);
                }
                
                reader.Close();
                conn.Close();

                return true;

                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.Message     = exc.Message;
                    logModel.SilentInd   = false;

                    LogMessage.Log(logModel);
                    
                    return false;
                }
            }
        }

        /// <summary>
        /// Allocates a new TaskId from the database sequence, then inserts the task and replaces
        /// its report rows in one transaction. model.TaskId is overwritten with the new id, and
        /// outTaskId receives it only after commit, so on failure outTaskId keeps the caller's
        /// value. The connection opens before the try, so a failure to open throws to the caller
        /// instead of returning false.
        /// </summary>
        public bool Insert(UserAutomationTaskModel model, ref int outTaskId, out string message)
        {
            message = "";
            string execString =
                "INSERT INTO [dbo].[UserAutomationTask] ( "
                + "[WorkflowId], [TaskId], [CompanyId], [TaskName], [TaskShortName], [Description], [TaskType], "
                + "[ControlLeft], [ControlTop], [ParentTaskId], [AutomationAppId], [CommandFolder], [CommandExec], "
                + "[CommandParameters], [ValueSeq], [ExitCode], [Criteria], [NotifyByTextInd], [NotifyByEmailInd], "
                + "[NotifyBySoundInd], [SoundId], [SoundFile], [UseDefaultContactsInd], [ReportFolder], "
                + "[MessageSubject], [MessageBody], [SubmitWorkflowId], [PauseHours], [PauseMinutes], [PauseSeconds], "
                + "[CreateId], [CreateDate], [UpdateId], [UpdateDate] "
                + ") VALUES ( "
                + "@WorkflowId, @TaskId, @CompanyId, @TaskName, @TaskShortName, @Description, @TaskType, "
                + "@ControlLeft, @ControlTop, @ParentTaskId, @AutomationAppId, @CommandFolder, @CommandExec, "
                + "@CommandParameters, @ValueSeq, @ExitCode, @Criteria, @NotifyByTextInd, @NotifyByEmailInd, "
                + "@NotifyBySoundInd, @SoundId, @SoundFile, @UseDefaultContactsInd, @ReportFolder, "
                + "@MessageSubject, @MessageBody, @SubmitWorkflowId, @PauseHours, @PauseMinutes, @PauseSeconds, "
                + "@UserId, GETUTCDATE(), @UserId, GETUTCDATE() "
                + "); ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.Connection  = conn;
                SqlTransaction transaction = conn.BeginTransaction("InsertTask");
                // The command must be enlisted because SqlClient will not run a command on a
                // connection with a pending local transaction unless the command carries that
                // transaction.
                cmd.Transaction = transaction;

                try
                {
                    // A rolled-back insert still consumes this number, since SQL Server sequences
                    // are not undone by rollback; ids can therefore have gaps.
                    cmd.CommandText = "SELECT NEXT VALUE FOR [dbo].[SEQ_UserAutomationTaskId]; ";
                    SqlDataReader reader = cmd.ExecuteReader();

                    // The SELECT yields one row, so TaskId is assigned once; if no row came back,
                    // TaskId would keep the caller's value.
                    while (reader.Read())
                        model.TaskId = reader.GetInt32(0);

                    // The reader must be closed before the same command and connection run the
                    // next statement, since by default a connection allows only one open reader.
                    reader.Close();

                    cmd.CommandText = execString;
                    // Parameters are added to this command, which has none up to this point, and
                    // they remain attached when the command is handed to
                    // UserAutomationReportReadWrite below.
                    SetParameters(cmd, model);
                    int affrows = cmd.ExecuteNonQuery();
                    
                    List<UserAutomationReportModel> reportlist = new List<UserAutomationReportModel>();
                    // ReportId is the list index, so files are renumbered in their current order;
                    // for example, files [a, b] become ReportId 0 and 1. ReportFiles must not be
                    // null, or Count throws inside the try and the transaction rolls back.
                    for(int i = 0; i < model.ReportFiles.Count; i++)
                    {
                        UserAutomationReportModel reportModel = new UserAutomationReportModel();
                        reportModel.CompanyId  = MMLibM.Variables.companyId;
                        reportModel.WorkflowId = model.WorkflowId;
                        reportModel.TaskId     = model.TaskId;
                        reportModel.ReportId   = i;
                        reportModel.ReportFile = model.ReportFiles[i];
                        reportlist.Add(reportModel);
                    }
                    UserAutomationReportReadWrite readWrite = new UserAutomationReportReadWrite();
                    // Passing cmd keeps the report delete and insert inside this transaction. A
                    // false result is turned into an exception so that the catch rolls everything
                    // back, including the task insert.
                    if(!readWrite.Delete(cmd, model.WorkflowId, out message, model.TaskId)) throw new System.Exception(message);
                    if(!readWrite.Insert(cmd, ref reportlist, out message, model.TaskId))   throw new System.Exception(message);
                    
                    transaction.Commit();
                    conn.Close();
                    outTaskId = model.TaskId;
                    // homeReturningMessage is shared state for other code to read, separate from
                    // the message returned to this caller.
                    MMLibM.Variables.homeReturningMessage = "The step is added";
                    message = "The task is added";
                    return true;
                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.SilentInd   = false;

                    // Attempt to roll back the transaction. 
                    try {
                        // If the rollback itself fails, that error is logged first, followed by
                        // the original error below, both through the same log model.
                        transaction.Rollback();
                    } catch (Exception ex2) {
                        logModel.Message     = ex2.Message;
                        LogMessage.Log(logModel);
                    }
                    conn.Close();

                    logModel.Message     = exc.Message;
                    // Query records the INSERT text even when the failure came from the sequence
                    // read or the report rows.
                    logModel.Query       = execString;

                    LogMessage.Log(logModel);
                    
                    // This replaces any message set by the report calls, so the caller sees one
                    // fixed failure text.
                    message = "The step insert failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Rewrites every editable column of one task and replaces its report rows in one
        /// transaction, matching on company, workflow and TaskId. ParentTaskId and the create audit
        /// fields are not in the SET list, so they keep their stored values. When no row matches,
        /// the report rows are still rewritten and the method returns true.
        /// </summary>
        public bool Update(UserAutomationTaskModel model, out string message)
        {
            message = "";
            string execString = 
                "UPDATE [dbo].[UserAutomationTask] "
                + "SET [TaskName] = @TaskName, [TaskShortName] = @TaskShortName, "
                + "[Description] = @Description, [TaskType] = @TaskType, "
                + "[ControlLeft] = @ControlLeft, [ControlTop] = @ControlTop, [TaskId] = @TaskId, "
                + "[AutomationAppId] = @AutomationAppId, [CommandFolder] = @CommandFolder, [CommandExec] = @CommandExec, "
                + "[CommandParameters] = @CommandParameters, [ValueSeq] = @ValueSeq, "
                + "[NotifyByTextInd] = @NotifyByTextInd, [NotifyByEmailInd] = @NotifyByEmailInd, "
                + "[NotifyBySoundInd] = @NotifyBySoundInd, [SoundId] = @SoundId, [MessageSubject] = @MessageSubject, "
                + "[MessageBody] = @MessageBody, [SoundFile] = @SoundFile, [UseDefaultContactsInd] = @UseDefaultContactsInd, "
                + "[ReportFolder] = @ReportFolder, [SubmitWorkflowId] = @SubmitWorkflowId, [PauseHours] = @PauseHours, "
                + "[PauseMinutes] = @PauseMinutes, [PauseSeconds] = @PauseSeconds, "
                + "[ExitCode] = @ExitCode, [Criteria] = @Criteria, "
                + "[UpdateId] = @UserId, [UpdateDate] = GETUTCDATE() "
                + "WHERE [CompanyId] = @CompanyId "
                + "AND [WorkflowId] = @WorkflowId "
                + "AND [TaskId] = @TaskId; ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(execString, conn);
                SqlTransaction transaction = conn.BeginTransaction("UpdateTask");
                // Enlisting the command puts the report delete and insert below in the same
                // transaction as the UPDATE.
                cmd.Transaction = transaction;

                try
                {
                    SetParameters(cmd, model);
                    int affrows = cmd.ExecuteNonQuery();

                    if (affrows > 0)
                        message = "The task is updated";
                    else
                        message = "The task did not update";

                    List<UserAutomationReportModel> reportlist = new List<UserAutomationReportModel>();
                    for(int i = 0; i < model.ReportFiles.Count; i++)
                    {
                        UserAutomationReportModel reportModel = new UserAutomationReportModel();
                        reportModel.CompanyId  = MMLibM.Variables.companyId;
                        reportModel.WorkflowId = model.WorkflowId;
                        reportModel.TaskId     = model.TaskId;
                        reportModel.ReportId   = i;
                        reportModel.ReportFile = model.ReportFiles[i];
                        reportlist.Add(reportModel);
                    }
                    UserAutomationReportReadWrite readWrite = new UserAutomationReportReadWrite();
                    // These calls set message through their out parameter, so the row-count
                    // message from above does not survive to the return.
                    if(!readWrite.Delete(cmd, model.WorkflowId, out message, model.TaskId)) throw new System.Exception(message);
                    if(!readWrite.Insert(cmd, ref reportlist, out message, model.TaskId))   throw new System.Exception(message);
                    
                    transaction.Commit();
                    conn.Close();
                    MMLibM.Variables.homeReturningMessage = "The step is updated";
                    message = "The task is updated";
                    return true;
                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.SilentInd   = false;

                    // Attempt to roll back the transaction.
                    try {
                        transaction.Rollback();
                    } catch (Exception ex2) {
                        logModel.Message     = ex2.Message;
                        LogMessage.Log(logModel);
                    }
                    conn.Close();

                    logModel.Message     = exc.Message;
                    logModel.Query       = execString;

                    LogMessage.Log(logModel);
                    
                    message = "The task update failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Updates only ControlLeft, ControlTop and the update audit fields of one task, outside
        /// any transaction. SetParameters binds its full set, although only a few of those names
        /// appear in this text. Returns true whether or not a row matched; message tells the two
        /// cases apart.
        /// </summary>
        public bool Move(UserAutomationTaskModel model, out string message)
        {
            message = "";
            string execString = 
                "UPDATE [dbo].[UserAutomationTask] "
                + "SET [ControlLeft] = @ControlLeft, [ControlTop] = @ControlTop, "
                + "[UpdateId] = @UserId, [UpdateDate] = GETUTCDATE() "
                + "WHERE [CompanyId] = @CompanyId "
                + "AND [WorkflowId] = @WorkflowId "
                + "AND [TaskId] = @TaskId; ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {

                try {
                
                    conn.Open();

                    SqlCommand cmd = new SqlCommand(execString, conn);

                    SetParameters(cmd, model);

                    int affrows = cmd.ExecuteNonQuery();

                    if (affrows > 0)
                        message = "The task is updated";
                    else
                        message = "The task did not update";

                    return true;

                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.Message     = exc.Message;
                    logModel.SilentInd   = false;

                    LogMessage.Log(logModel);
                    
                    message = "The task update failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Delegates to the id-based overload, using only the model's WorkflowId and TaskId.
        /// </summary>
        public bool Delete(UserAutomationTaskModel model, out string message)
        {
            return Delete(model.WorkflowId, model.TaskId, out message);
        }

        /// <summary>
        /// Deletes the task row by company, workflow and id without a transaction; this code
        /// removes no report or connection rows. Like Move, it returns true when nothing matched
        /// and reports that only in message.
        /// </summary>
        public bool Delete(int inWorkflowId, int inTaskId, out string message)
        {
            message = "";
            string execString = 
                "DELETE FROM [dbo].[UserAutomationTask] "
                + "WHERE [CompanyId] = @CompanyId "
                + "AND [WorkflowId] = @WorkflowId "
                + "AND [TaskId] = @TaskId; ";

            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {

                try {
                
                    conn.Open();

                    SqlCommand cmd = new SqlCommand(execString, conn);

                    cmd.Parameters.AddWithValue("@CompanyId",  MMLibM.Variables.companyId);
                    cmd.Parameters.AddWithValue("@WorkflowId", inWorkflowId);
                    cmd.Parameters.AddWithValue("@TaskId",     inTaskId);

                    int affrows = cmd.ExecuteNonQuery();

                    if (affrows > 0)
                        message = "The task is deleted";
                    else
                        message = "The task did not deleted";

                    return true;

                }
                catch (Exception exc)
                {
                    LogMessageModel logModel = new LogMessageModel();
                    logModel.Location    = myClass;
                    logModel.Message     = exc.Message;
                    logModel.SilentInd   = false;

                    LogMessage.Log(logModel);
                    
                    message = "The task delete failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Binds every named parameter used by the insert, update and move statements, always with
        /// the current companyId and userId; the user id feeds both the create and update audit
        /// columns. AddWithValue infers SQL types from the CLR types of the model properties.
        /// String properties must be non-null, because a null value is treated as an unsupplied
        /// parameter and the statement fails.
        /// </summary>
        private void SetParameters(SqlCommand command, UserAutomationTaskModel model)
        {
            command.Parameters.AddWithValue("@CompanyId",             MMLibM.Variables.companyId);
            command.Parameters.AddWithValue("@WorkflowId",            model.WorkflowId);
            command.Parameters.AddWithValue("@TaskId",                model.TaskId);
            command.Parameters.AddWithValue("@TaskName",              model.TaskName);
            command.Parameters.AddWithValue("@TaskShortName",         model.TaskShortName);
            command.Parameters.AddWithValue("@Description",           model.Description);
            command.Parameters.AddWithValue("@TaskType",              model.TaskType);
            command.Parameters.AddWithValue("@ControlLeft",           model.ControlLeft);
            command.Parameters.AddWithValue("@ControlTop",            model.ControlTop);
            command.Parameters.AddWithValue("@ParentTaskId",          model.ParentTaskId);
            command.Parameters.AddWithValue("@AutomationAppId",       model.AutomationAppId);
            command.Parameters.AddWithValue("@CommandFolder",         model.CommandFolder);
            command.Parameters.AddWithValue("@CommandExec",           model.CommandExec);
            command.Parameters.AddWithValue("@CommandParameters",     model.CommandParameters);
            command.Parameters.AddWithValue("@ValueSeq",              model.ValueSeq);
            // SqlClient has no SQL type for uint, so ExitCode is widened to long here; ReadTasks
            // and ReadSteps narrow it back.
            command.Parameters.AddWithValue("@ExitCode",              (long) model.ExitCode);
            command.Parameters.AddWithValue("@Criteria",              model.Criteria);
            command.Parameters.AddWithValue("@NotifyByTextInd",       model.NotifyByTextInd);
            command.Parameters.AddWithValue("@NotifyByEmailInd",      model.NotifyByEmailInd);
            command.Parameters.AddWithValue("@NotifyBySoundInd",      model.NotifyBySoundInd);
            command.Parameters.AddWithValue("@SoundId",               model.SoundId);
            command.Parameters.AddWithValue("@SoundFile",             model.SoundFile);
            command.Parameters.AddWithValue("@UseDefaultContactsInd", model.UseDefaultContactsInd);
            command.Parameters.AddWithValue("@ReportFolder",          model.ReportFolder);
            command.Parameters.AddWithValue("@MessageSubject",        model.MessageSubject);
            command.Parameters.AddWithValue("@MessageBody",           model.MessageBody);
            command.Parameters.AddWithValue("@SubmitWorkflowId",      model.SubmitWorkflowId);
            command.Parameters.AddWithValue("@PauseHours",            model.PauseHours);
            command.Parameters.AddWithValue("@PauseMinutes",          model.PauseMinutes);
            command.Parameters.AddWithValue("@PauseSeconds",          model.PauseSeconds);
            command.Parameters.AddWithValue("@UserId",                MMLibM.Variables.userId);
        }

        #region Private variables
        /// <summary>
        /// Location label written to every log entry raised by this class.
        /// </summary>
        private string myClass = "UserAutomationTaskReadWrite";
        #endregion
    }
}
