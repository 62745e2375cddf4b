-- RenteTor automation database (SQL Server). Run inside the database that the
-- "automation" connection string names. Ids: sequences AS int where the code runs
-- NEXT VALUE FOR, IDENTITY where it reads MAX(id) back. No foreign keys: restore renumbers keys.
CREATE SEQUENCE [dbo].[SEQ_UserAutomationWorkflowId] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[SEQ_UserAutomationTaskId] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[SEQ_UserAutomationConnectId] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[SEQ_UserAutomationContactId] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[SEQ_UserAutomationNotifyId] AS int START WITH 1 INCREMENT BY 1;
GO

CREATE TABLE [dbo].[UserAutomationWorkflow] (
  [CompanyId] int NOT NULL, [WorkflowId] int NOT NULL, [WorkflowName] nvarchar(200) NOT NULL,
  [ViaLauncherInd] bit NOT NULL, [ViaWinServiceInd] bit NOT NULL, [Description] nvarchar(1000) NOT NULL,
  [SingleTaskInd] bit NOT NULL, [TriggerBy] nvarchar(20) NOT NULL, [TriggerFolder] nvarchar(260) NOT NULL,
  [TriggerFile] nvarchar(260) NOT NULL, [TriggerFileDeleteInd] bit NOT NULL, [TriggerDeleteAtEndInd] bit NOT NULL,
  [TriggerArchive] nvarchar(260) NOT NULL, [TriggerWorkflowId] int NOT NULL, [FrequencyId] smallint NOT NULL,
  [RunDateTime] datetime NOT NULL, [TimeZone] nvarchar(100) NOT NULL, [TimeOffset] time NOT NULL,
  [CurrentDateTime] datetime NOT NULL, [EndDateTime] datetime NOT NULL,
  [IntervalMonths] smallint NOT NULL, [IntervalWeeks] smallint NOT NULL, [IntervalDays] smallint NOT NULL,
  [IntervalHours] smallint NOT NULL, [IntervalMinutes] smallint NOT NULL, [ConcurrentRunInd] bit NOT NULL,
  [OverrunWarningAfter] time NOT NULL, [OverrunTerminateAfter] time NOT NULL,
  [MissedIgnoreInd] bit NOT NULL, [MissedRunCatchUpInd] bit NOT NULL, [FailIgnoreInd] bit NOT NULL, [FailSuspendInd] bit NOT NULL,
  [FailNotifyByTextInd] bit NOT NULL, [FailNotifyByEmailInd] bit NOT NULL, [FailNotifyBySoundInd] bit NOT NULL,
  [FailSoundId] smallint NOT NULL, [FailSoundFile] nvarchar(260) NOT NULL, [FailUseDefaultContactsInd] bit NOT NULL,
  [BuildFailedInd] bit NOT NULL, [DraftInd] bit NOT NULL, [CompletedInd] bit NOT NULL, [SuspendedInd] bit NOT NULL,
  [DisabledInd] bit NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL,
  CONSTRAINT [PK_UserAutomationWorkflow] PRIMARY KEY ([CompanyId], [WorkflowId]));

CREATE TABLE [dbo].[UserAutomationTask] (
  [CompanyId] int NOT NULL, [WorkflowId] int NOT NULL, [TaskId] int NOT NULL,
  [TaskName] nvarchar(200) NOT NULL, [TaskShortName] nvarchar(100) NOT NULL, [Description] nvarchar(1000) NOT NULL,
  [TaskType] nvarchar(20) NOT NULL, [ControlLeft] float NOT NULL, [ControlTop] float NOT NULL, [ParentTaskId] int NOT NULL,
  [AutomationAppId] smallint NOT NULL, [CommandFolder] nvarchar(260) NOT NULL, [CommandExec] nvarchar(260) NOT NULL,
  [CommandParameters] nvarchar(1000) NOT NULL, [ValueSeq] smallint NOT NULL, [ExitCode] bigint NOT NULL,
  [Criteria] nvarchar(200) NOT NULL, [NotifyByTextInd] bit NOT NULL, [NotifyByEmailInd] bit NOT NULL, [NotifyBySoundInd] bit NOT NULL,
  [SoundId] smallint NOT NULL, [SoundFile] nvarchar(260) NOT NULL, [UseDefaultContactsInd] bit NOT NULL,
  [ReportFolder] nvarchar(260) NOT NULL, [MessageSubject] nvarchar(200) NOT NULL, [MessageBody] nvarchar(max) NOT NULL,
  [SubmitWorkflowId] int NOT NULL, [PauseHours] smallint NOT NULL, [PauseMinutes] smallint NOT NULL, [PauseSeconds] smallint NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL,
  CONSTRAINT [PK_UserAutomationTask] PRIMARY KEY ([CompanyId], [WorkflowId], [TaskId]));

CREATE TABLE [dbo].[UserAutomationConnect] (
  [CompanyId] int NOT NULL, [WorkflowId] int NOT NULL, [ConnectId] int NOT NULL, [TaskId] int NOT NULL, [NextTaskId] int NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL,
  CONSTRAINT [PK_UserAutomationConnect] PRIMARY KEY ([CompanyId], [WorkflowId], [ConnectId]));

CREATE TABLE [dbo].[UserAutomationNotify] (
  [CompanyId] int NOT NULL, [WorkflowId] int NOT NULL, [NotifyId] int NOT NULL, [ContactId] int NOT NULL, [TaskId] int NOT NULL,
  [DisabledInd] bit NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL,
  CONSTRAINT [PK_UserAutomationNotify] PRIMARY KEY ([CompanyId], [WorkflowId], [NotifyId]));

CREATE TABLE [dbo].[UserAutomationReport] (
  [CompanyId] int NOT NULL, [WorkflowId] int NOT NULL, [TaskId] int NOT NULL, [ReportId] int NOT NULL,
  [ReportFile] nvarchar(260) NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL,
  CONSTRAINT [PK_UserAutomationReport] PRIMARY KEY ([CompanyId], [WorkflowId], [TaskId], [ReportId]));

CREATE TABLE [dbo].[UserAutomationContact] (
  [CompanyId] int NOT NULL, [ContactId] int NOT NULL, [ContactName] nvarchar(100) NOT NULL,
  [MobilePhone] nvarchar(20) NULL, [MobileCarrierId] smallint NULL, [EmailAddress] nvarchar(200) NULL, [DisabledInd] bit NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL,
  CONSTRAINT [PK_UserAutomationContact] PRIMARY KEY ([CompanyId], [ContactId]));

CREATE TABLE [dbo].[UserAutomationApps] (
  [CompanyId] int NOT NULL, [AutomationAppId] smallint NOT NULL, [ApplicationId] smallint NOT NULL, [ExecutableId] smallint NOT NULL,
  [AutomationAppName] nvarchar(200) NOT NULL, [ShortName] nvarchar(100) NOT NULL, [CommandFolder] nvarchar(260) NOT NULL,
  [CommandExec] nvarchar(260) NOT NULL, [CommandParameters] nvarchar(1000) NOT NULL, [Description] nvarchar(1000) NOT NULL,
  [Instructions] nvarchar(4000) NOT NULL, [DisabledInd] bit NOT NULL,
  CONSTRAINT [PK_UserAutomationApps] PRIMARY KEY ([CompanyId], [AutomationAppId]));

-- The idle helpers ([MMMain] RefApplicationExecutable 2/1-5), whose parameters the Process dialog's Assist fills.
INSERT INTO [dbo].[UserAutomationApps] ([CompanyId], [AutomationAppId], [ApplicationId], [ExecutableId], [AutomationAppName], [ShortName], [CommandFolder], [CommandExec], [CommandParameters], [Description], [Instructions], [DisabledInd]) VALUES
  (1, 1, 2, 1, N'Idle Bird', N'Bird', N'', N'MMIdleBird.exe', N'', N'Idle helper', N'', 0),
  (1, 2, 2, 2, N'Idle Car', N'Car', N'', N'MMIdleCar.exe', N'', N'Idle helper', N'', 0),
  (1, 3, 2, 3, N'Idle Time', N'Time', N'', N'MMIdleTime.exe', N'', N'Idle helper', N'', 0),
  (1, 4, 2, 4, N'Idle Player', N'Player', N'', N'MMIdlePlayer.exe', N'', N'Idle helper', N'', 0),
  (1, 5, 2, 5, N'Idle Browser', N'Browser', N'', N'MMIdleBrowser.exe', N'', N'Idle helper', N'', 0);

CREATE TABLE [dbo].[SysAutomationJobLog] (
  [AutomationJobLogId] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [CompanyId] int NOT NULL, [WorkflowId] int NOT NULL,
  [ViaLauncherInd] bit NOT NULL, [ViaWinServiceInd] bit NOT NULL, [StartTime] datetime NOT NULL, [EndTime] datetime NOT NULL,
  [JobEndedInd] bit NOT NULL, [JobFailedInd] bit NOT NULL, [JobClosedInd] bit NOT NULL,
  [Message] nvarchar(1000) NOT NULL, [MessageTrimmedInd] bit NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL);

CREATE TABLE [dbo].[SysAutomationStepLog] (
  [AutomationStepLogId] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [CompanyId] int NOT NULL, [AutomationJobLogId] int NOT NULL,
  [WorkflowId] int NOT NULL, [TaskId] int NOT NULL, [StartTime] datetime NOT NULL, [EndTime] datetime NOT NULL,
  [SubmitFailedInd] bit NOT NULL, [RespondingInd] bit NOT NULL, [HasExitedInd] bit NOT NULL, [ExitCode] bigint NOT NULL,
  [Message] nvarchar(1000) NOT NULL, [MessageTrimmedInd] bit NOT NULL,
  [CreateId] int NOT NULL, [CreateDate] datetime NOT NULL, [UpdateId] int NOT NULL, [UpdateDate] datetime NOT NULL);

CREATE TABLE [dbo].[SysAutomationPending] (
  [PendingId] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [CompanyId] int NOT NULL, [WorkflowId] int NOT NULL,
  [RunDateTime] datetime NOT NULL, [CreateDate] datetime NOT NULL);

CREATE TABLE [dbo].[SetupAutomationFrequency] (
  [FrequencyId] smallint NOT NULL PRIMARY KEY, [FrequencyName] nvarchar(100) NOT NULL, [FrequencyKeyword] nvarchar(20) NOT NULL,
  [Description] nvarchar(500) NOT NULL, [DisabledInd] bit NOT NULL, [SortSeq] smallint NOT NULL);

CREATE TABLE [dbo].[SetupAutomationEdit] (
  [TaskType] nvarchar(20) NOT NULL, [EditKeyword] nvarchar(30) NOT NULL, [EditName] nvarchar(100) NOT NULL,
  [Description] nvarchar(500) NOT NULL, [SortSeq] smallint NOT NULL,
  CONSTRAINT [PK_SetupAutomationEdit] PRIMARY KEY ([TaskType], [SortSeq]));
GO

INSERT INTO [dbo].[SetupAutomationFrequency] ([FrequencyId], [FrequencyName], [FrequencyKeyword], [Description], [DisabledInd], [SortSeq]) VALUES
  (1, N'One Time', N'onetime', N'Runs once at the start time', 0, 1),
  (2, N'On Interval', N'oninterval', N'Runs every interval from the start time', 0, 2),
  (3, N'Hourly', N'hourly', N'Runs every hour', 0, 3),
  (4, N'Daily', N'daily', N'Runs every day', 0, 4),
  (5, N'Weekly', N'weekly', N'Runs every week', 0, 5),
  (6, N'Monthly', N'monthly', N'Runs every month', 0, 6),
  (7, N'Quarterly', N'quarterly', N'Runs every three months', 0, 7),
  (8, N'Annually', N'annually', N'Runs every year', 0, 8);

INSERT INTO [dbo].[SetupAutomationEdit] ([TaskType], [EditKeyword], [EditName], [Description], [SortSeq]) VALUES
  (N'Start', N'startinfo', N'Job Information', N'Name, description and how the job runs', 1),
  (N'Start', N'startschedule', N'Schedule', N'When the job runs', 2),
  (N'Start', N'startfiletrigger', N'File Trigger', N'The file whose arrival starts the job', 3),
  (N'Start', N'startstatus', N'Status', N'Overrun, missed run and status settings', 4),
  (N'Start', N'startcontacts', N'Default Contacts', N'Contacts notified by default', 5),
  (N'Start', N'startfailnotify', N'Fail Notification', N'Who is told when the job fails', 6),
  (N'Process', N'process', N'Process', N'The program the step runs', 1),
  (N'Decision', N'decision', N'Decision', N'The exit code values the step branches on', 1),
  (N'Value', N'', N'Value', N'Edited through its decision', 1),
  (N'Notify', N'notify', N'Notify', N'The message and its contacts', 1),
  (N'Report', N'report', N'Report', N'The report files and their contacts', 1),
  (N'Question', N'', N'Question', N'No editor', 1),
  (N'Pause', N'pause', N'Pause', N'How long the job waits', 1),
  (N'Submit', N'submit', N'Submit', N'The job this step submits', 1),
  (N'End', N'end', N'End', N'The end of the job', 1),
  (N'Fail', N'fail', N'Fail', N'The job ends as failed', 1);
GO

-- Preferences (MMLibM.UserPreferencesReadWrite); ExecutableId 0 holds for every executable of the application.
CREATE TABLE [dbo].[UserPreferences] (
  [CompanyId] int NOT NULL, [ApplicationId] smallint NOT NULL, [ExecutableId] smallint NOT NULL,
  [Keyword] nvarchar(50) NOT NULL, [Value] nvarchar(500) NOT NULL, [PreferenceSubjectId] smallint NOT NULL,
  [DisabledInd] bit NOT NULL,
  CONSTRAINT [PK_UserPreferences] PRIMARY KEY ([CompanyId], [ApplicationId], [ExecutableId], [Keyword]));
GO

INSERT INTO [dbo].[UserPreferences] ([CompanyId], [ApplicationId], [ExecutableId], [Keyword], [Value], [PreferenceSubjectId], [DisabledInd]) VALUES
  (1, 1, 0, N'LauncherPollingHours', N'0', 1, 0),
  (1, 1, 0, N'LauncherPollingMinutes', N'0', 1, 0),
  (1, 1, 0, N'LauncherPollingSeconds', N'10', 1, 0),
  (1, 1, 0, N'LauncherRefreshHours', N'1', 1, 0),
  (1, 1, 0, N'LauncherRefreshMinutes', N'0', 1, 0),
  (1, 1, 0, N'LauncherRefreshSeconds', N'0', 1, 0),
  (1, 1, 0, N'ServicePollingHours', N'0', 2, 0),
  (1, 1, 0, N'ServicePollingMinutes', N'0', 2, 0),
  (1, 1, 0, N'ServicePollingSeconds', N'10', 2, 0),
  (1, 1, 0, N'ServiceRefreshHours', N'1', 2, 0),
  (1, 1, 0, N'ServiceRefreshMinutes', N'0', 2, 0),
  (1, 1, 0, N'ServiceRefreshSeconds', N'0', 2, 0),
  (1, 1, 0, N'SenderSMTPHost', N'', 3, 0),
  (1, 1, 0, N'SenderSMTPPort', N'587', 3, 0),
  (1, 1, 0, N'SenderSMTPTimeout', N'30', 3, 0),
  (1, 1, 0, N'SenderEnableSSL', N'true', 3, 0),
  (1, 1, 0, N'SenderDefaultCredentials', N'false', 3, 0),
  (1, 1, 0, N'SenderEmailAddress', N'', 3, 0),
  (1, 1, 0, N'SenderEmailPassword', N'', 3, 0),
  (1, 1, 0, N'ReportingFolder', N'', 4, 0),
  (1, 1, 0, N'ReportingCSVDelimeter', N'', 4, 0),
  (1, 1, 0, N'ReportingCSVQualifier', N'', 4, 0),
  (1, 1, 0, N'JobsSubmissionFile', N'', 4, 0),
  (1, 1, 0, N'JobsSubmissionTime', N'false', 4, 0),
  (1, 1, 0, N'JobsSubmissionType', N'xlsx', 4, 0),
  (1, 1, 0, N'JobsPendingFile', N'', 4, 0),
  (1, 1, 0, N'JobsPendingTime', N'false', 4, 0),
  (1, 1, 0, N'JobsPendingType', N'xlsx', 4, 0),
  (1, 1, 0, N'JobsSummaryFile', N'', 4, 0),
  (1, 1, 0, N'JobsSummaryTime', N'false', 4, 0),
  (1, 1, 0, N'JobsSummaryType', N'xlsx', 4, 0);
GO
