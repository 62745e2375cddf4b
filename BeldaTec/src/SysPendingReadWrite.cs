/*
 * Reads, inserts, deletes and summarizes pending automation run times in SysAutomationPending,
 * each method opening its own connection on Constants.automationConnectionString. Read and Summary
 * join UserAutomationWorkflow to add each workflow's name, submission channel and time offset.
 * They also turn UTC run times into display strings, with a local version made by adding the
 * workflow offset. Analyze and Summary aggregate pending rows per workflow, and Insert and Delete
 * change the pending rows for one workflow. No state is shared between calls apart from the class
 * name used as the log location.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using MMLibD;
using MMLibM;

namespace BeldaTec
{
	/// <summary>
	/// Reads and writes SysAutomationPending rows for MMLibM.Variables.companyId only. Every method logs
	/// failures through LogMessage and returns false instead of throwing.
	/// </summary>
	public class SysPendingReadWrite
	{
		/// <summary>
		/// Sent as the Location of every logged failure.
		/// </summary>
		private string myClass = "SysPendingReadWrite";

		public SysPendingReadWrite()
		{ }

		/// <summary>
		/// Filters only by workflow and channel: a daysLimit of 0 adds no time limit, and emptyDate
		/// and ultimateDate add no from or to bounds.
		/// </summary>
		public bool Read( int workflowId, bool viaLauncher, bool viaWinService, ref List<SysAutomationPendingModel> pendingList )
		{ return Read( workflowId, viaLauncher, viaWinService, 0, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref pendingList ); }

		/// <summary>
		/// Appends rows to pendingList without clearing it. A negative workflowId reads all
		/// workflows. If both via flags are false, no channel filter is applied.
		/// </summary>
		public bool Read( int workflowId, bool viaLauncher, bool viaWinService, int daysLimit, DateTime fromDate, DateTime toDate, ref List<SysAutomationPendingModel> pendingList )
		{
			// The LEFT JOIN acts like an inner join, because ISNULL turns a missing workflow's
			// DraftInd and BuildFailedInd into 1, which fails the "= 0" tests. Only pending rows
			// whose workflow exists and is neither a draft nor a failed build are returned.
			string query =
				"SELECT P.[PendingId], P.[CompanyId], P.[WorkflowId], P.[RunDateTime], P.[CreateDate], W.[TriggerBy], W.[WorkflowName], W.[ViaLauncherInd], W.[ViaWinServiceInd], W.[TimeOffset] " +
				"FROM [dbo].[SysAutomationPending] P " +
				"LEFT OUTER JOIN [dbo].[UserAutomationWorkflow] W " +
				"ON W.[WorkflowId] = P.[WorkflowId] " +
				"AND W.[CompanyId] = P.[CompanyId] " +
				"WHERE P.[CompanyId] = @CompanyId " +
				"AND ISNULL(W.[DraftInd],1) = 0 " +
				"AND ISNULL(W.[BuildFailedInd],1) = 0 ";

			if (workflowId >= 0)
				query += "AND P.[WorkflowId] = @WorkflowId ";

			if (viaLauncher && !viaWinService)
				query += "AND W.[ViaLauncherInd] = 1 ";

			if (viaWinService && !viaLauncher)
				query += "AND W.[ViaWinServiceInd] = 1 ";

			// With both flags set, a workflow passes if either channel is enabled.
			if (viaLauncher && viaWinService)
				query += "AND ( W.[ViaLauncherInd] = 1 " +
				         "  OR  W.[ViaWinServiceInd] = 1 ) ";

			// The limit is measured from now in UTC and includes overdue rows. For example, a
			// daysLimit of 7 keeps every row due up to seven days ahead. A zero or negative
			// daysLimit is computed but never added to the query.
			TimeSpan daySpan = new TimeSpan( daysLimit, 0, 0, 0, 0 );
			DateTime timeLimit = DateTime.UtcNow + daySpan;

			if (daysLimit > 0)
				query += "AND P.[RunDateTime] <= @TimeLimit ";

			if (fromDate > MMLibD.Constants.emptyDate)
				query += "AND P.[RunDateTime] >= @FromDate ";

			if (toDate < MMLibD.Constants.ultimateDate)
				query += "AND P.[RunDateTime] <= @ToDate ";

			query += "ORDER BY P.[RunDateTime]; ";

			using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
			{
				// All five parameters are always bound, but only those named by the appended
				// clauses affect the result.
				SqlCommand cmd = new SqlCommand( query, conn );
				cmd.Parameters.AddWithValue( "@CompanyId", MMLibM.Variables.companyId );
				cmd.Parameters.AddWithValue( "@WorkflowId", workflowId );
				cmd.Parameters.AddWithValue( "@TimeLimit", timeLimit );
				cmd.Parameters.AddWithValue( "@FromDate", fromDate );
				cmd.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					conn.Open();
					SqlDataReader reader = cmd.ExecuteReader();

					while (reader.Read())
					{
						SysAutomationPendingModel pending = new SysAutomationPendingModel();
						pending.PendingId = reader.GetInt32( reader.GetOrdinal( "PendingId" ) );
						pending.CompanyId = reader.GetInt32( reader.GetOrdinal( "CompanyId" ) );
						pending.WorkflowId = reader.GetInt32( reader.GetOrdinal( "WorkflowId" ) );
						pending.RunDateTime = reader.GetDateTime( reader.GetOrdinal( "RunDateTime" ) );
						pending.CreateDate = reader.GetDateTime( reader.GetOrdinal( "CreateDate" ) );
						pending.TriggerByName = reader.GetString( reader.GetOrdinal( "TriggerBy" ) );
						pending.WorkflowName = reader.GetString( reader.GetOrdinal( "WorkflowName" ) );
						pending.ViaLauncherInd = reader.GetBoolean( reader.GetOrdinal( "ViaLauncherInd" ) );
						pending.ViaWinServiceInd = reader.GetBoolean( reader.GetOrdinal( "ViaWinServiceInd" ) );
						pending.TimeOffset = reader.GetTimeSpan( reader.GetOrdinal( "TimeOffset" ) );
						// A stored offset of zero means no shift. Any other stored value has
						// span24Hours subtracted, so for example a stored span24Hours minus 5
						// hours becomes -5 hours.
						if (pending.TimeOffset != new TimeSpan( 0, 0, 0, 0, 0 ))
							pending.TimeOffset -= MMLibD.Constants.span24Hours;

						// The run time is treated as UTC. The local string adds the offset, so a
						// run at 14:00 with a -5 hour offset shows 09:00 locally.
						if (pending.RunDateTime == MMLibD.Constants.emptyDate)
							pending.UTCDateTime = pending.LocalDateTime = "N/A";
						else
						{
							pending.UTCDateTime = pending.RunDateTime.ToString( "yyyy-MM-dd HH:mm:ss" );
							pending.LocalDateTime = (pending.RunDateTime + pending.TimeOffset).ToString( "yyyy-MM-dd HH:mm:ss" );
						}

						pending.ShowDateTime = "";

						pendingList.Add( pending );
					}

					reader.Close();
					conn.Close();

					return true;
				}
				catch (Exception ex)
				{
					LogMessageModel mod = new LogMessageModel();
					mod.Location = myClass;
					mod.Message = ex.Message;
					mod.SilentInd = false;

					LogMessage.Log( mod );

					return false;
				}
			}
		}

		/// <summary>
		/// Each date becomes its own row, with CreateDate set by the server in UTC. One command is
		/// reused and its parameters are cleared for each date. No transaction wraps the loop, so
		/// rows inserted before a failing date stay in the table. An empty list inserts nothing and
		/// returns true.
		/// </summary>
		public bool Insert( int workflowId, List<DateTime> pendingDates, out string message )
		{
			message = "";

			string query =
				"INSERT INTO [dbo].[SysAutomationPending] ( [CompanyId], [WorkflowId], [RunDateTime], [CreateDate] ) " +
				"VALUES ( @CompanyId, @WorkflowId, @RunDateTime, GETUTCDATE() ); ";

			using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
			{
				try
				{
					conn.Open();
					SqlCommand cmd = new SqlCommand( query, conn );
			
					for (int i = 0; i < pendingDates.Count; i++)
					{
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue( "@CompanyId", MMLibM.Variables.companyId );
						cmd.Parameters.AddWithValue( "@WorkflowId", workflowId );
						cmd.Parameters.AddWithValue( "@RunDateTime", pendingDates[i] );
						cmd.ExecuteNonQuery();
					}

					conn.Close();

					return true;
				}
				catch (Exception ex)
				{
					LogMessageModel mod = new LogMessageModel();
					mod.Location = myClass;
					mod.Message = ex.Message;
					mod.SilentInd = false;

					LogMessage.Log( mod );

					// Only this user-facing text reaches the caller. The exception detail goes
					// only to the log.
					message = "Schedule dates saving failed";

					return false;
				}
			}
		}

		/// <summary>
		/// A negative pendingId drops the PendingId clause, so every pending row of the workflow
		/// for the company is deleted. True is returned even when no row matched.
		/// </summary>
		public bool Delete( int workflowId, int pendingId, out string message )
		{
			message = "";

			string query = "DELETE FROM [dbo].[SysAutomationPending] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId ";

			if (pendingId >= 0)
				query += "AND [PendingId] = @PendingId ";

			using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
			{
				try
				{
					conn.Open();
					SqlCommand cmd = new SqlCommand( query, conn );
					cmd.Parameters.AddWithValue( "@CompanyId", MMLibM.Variables.companyId );
					cmd.Parameters.AddWithValue( "@WorkflowId", workflowId );
					cmd.Parameters.AddWithValue( "@PendingId", pendingId );

					cmd.ExecuteNonQuery();

					return true;
				}
				catch (Exception ex)
				{
					LogMessageModel mod = new LogMessageModel();
					mod.Location = myClass;
					mod.Message = ex.Message;
					mod.SilentInd = false;

					LogMessage.Log( mod );

					message = "The workflow update failed";

					return false;
				}
			}
		}

		/// <summary>
		/// Appends one stat per workflow that has at least one pending row. Workflows without
		/// pending rows produce no group at all, so the ISNULL fallbacks do not come into play
		/// here. A negative workflowId covers all workflows.
		/// </summary>
		public bool Analyze( int workflowId, ref List<SysPendingAnalyisModel> pendingStats )
		{
			string query = "SELECT ISNULL(MAX([RunDateTime]),'1900-01-01') AS [MaxRunDateTime], ISNULL(MIN([RunDateTime]),'1900-01-01') AS [MinRunDateTime], ISNULL(COUNT(1),0) AS [PendingCount], [WorkflowId] FROM [dbo].[SysAutomationPending] WHERE [CompanyId] = @CompanyId ";

			if (workflowId >= 0)
				query += "AND [WorkflowId] = @WorkflowId ";

			query += "GROUP BY [WorkflowId]; ";

			using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
			{
				SqlCommand cmd = new SqlCommand( query, conn );
				cmd.Parameters.AddWithValue( "@CompanyId", MMLibM.Variables.companyId );
				cmd.Parameters.AddWithValue( "@WorkflowId", workflowId );

				try
				{
					conn.Open();
					SqlDataReader reader = cmd.ExecuteReader();

					while (reader.Read())
					{
						SysPendingAnalyisModel stat = new SysPendingAnalyisModel();
						stat.WorkflowId = reader.GetInt32( reader.GetOrdinal( "WorkflowId" ) );
						stat.PendingCount = reader.GetInt32( reader.GetOrdinal( "PendingCount" ) );
						stat.MaxRunDateTime = reader.GetDateTime( reader.GetOrdinal( "MaxRunDateTime" ) );
						stat.MinRunDateTime = reader.GetDateTime( reader.GetOrdinal( "MinRunDateTime" ) );

						pendingStats.Add( stat );
					}

					reader.Close();
					conn.Close();

					return true;
				}
				catch (Exception ex)
				{
					LogMessageModel mod = new LogMessageModel();
					mod.Location = myClass;
					mod.Message = ex.Message;
					mod.SilentInd = false;

					LogMessage.Log( mod );

					return false;
				}
			}
		}

		/// <summary>
		/// Produces one entry per workflow of the company, including drafts and failed builds,
		/// ordered by name and then id. The LEFT JOIN to pending rows gives a workflow with none a
		/// PendingCount of 0, because COUNT of PendingId skips NULLs. Its min and max fall back to
		/// 1900-01-01.
		/// </summary>
		public bool Summary( ref List<SysPendingSummaryModel> pendingSummary )
		{
			string query =
				"SELECT W.[WorkflowId], W.[WorkflowName], W.[ViaLauncherInd], W.[ViaWinServiceInd], W.[TriggerBy], W.[TimeOffset], W.[DraftInd], W.[BuildFailedInd], W.[CompletedInd], W.[SuspendedInd], W.[DisabledInd], W.[RunDateTime], W.[EndDateTime], ISNULL(F.[FrequencyKeyword],'') AS [FrequencyKeyword], ISNULL(F.[FrequencyName],'') AS [FrequencyName], ISNULL(MAX(P.[RunDateTime]),'1900-01-01') AS [MaxRunDateTime], ISNULL(MIN(P.[RunDateTime]),'1900-01-01') AS [MinRunDateTime], ISNULL(COUNT(P.[PendingId]),0) AS [PendingCount] " +
				"FROM [dbo].[UserAutomationWorkflow] W " +
				"LEFT OUTER JOIN [dbo].[SysAutomationPending] P " +
				"ON P.[WorkflowId] = W.[WorkflowId] " +
				"AND P.[CompanyId] = W.[CompanyId] " +
				"LEFT OUTER JOIN [dbo].[SetupAutomationFrequency] F " +
				"ON F.[FrequencyId] = W.[FrequencyId] " +
				"WHERE W.[CompanyId] = @CompanyId " +
				"GROUP BY W.[WorkflowId], W.[WorkflowName], W.[ViaLauncherInd], W.[ViaWinServiceInd], W.[TriggerBy], W.[TimeOffset], W.[DraftInd], W.[BuildFailedInd], W.[CompletedInd], W.[SuspendedInd], W.[DisabledInd], W.[RunDateTime], W.[EndDateTime], F.[FrequencyKeyword], F.[FrequencyName] " +
				"ORDER BY W.[WorkflowName], W.[WorkflowId]; ";

			using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
			{
				SqlCommand cmd = new SqlCommand( query, conn );
				cmd.Parameters.AddWithValue( "@CompanyId", MMLibM.Variables.companyId );

				try
				{
					conn.Open();
					SqlDataReader reader = cmd.ExecuteReader();

					while (reader.Read())
					{
						// Both flags yield the combined label, one flag its own label, and neither
						// gives "N/A".
						string submitVia = "";
						if (reader.GetBoolean( reader.GetOrdinal( "ViaLauncherInd" ) ) && reader.GetBoolean( reader.GetOrdinal( "ViaWinServiceInd" ) ))
							submitVia = "Win Service or Launcher App";
						else if (reader.GetBoolean( reader.GetOrdinal( "ViaLauncherInd" ) ))
							submitVia = "Launcher App";
						else if (reader.GetBoolean( reader.GetOrdinal( "ViaWinServiceInd" ) ))
							submitVia = "Win Service";
						else
							submitVia = "N/A";

						// As in Read, an offset of exactly zero is left unshifted.
						TimeSpan offset = reader.GetTimeSpan( reader.GetOrdinal( "TimeOffset" ) );
						if (offset != new TimeSpan( 0, 0, 0, 0, 0 ))
							offset -= MMLibD.Constants.span24Hours;

						SysPendingSummaryModel summ = new SysPendingSummaryModel();
						summ.WorkflowId = reader.GetInt32( reader.GetOrdinal( "WorkflowId" ) );
						summ.WorkflowName = reader.GetString( reader.GetOrdinal( "WorkflowName" ) );
						summ.SubmitVia = submitVia;
						summ.TriggerBy = reader.GetString( reader.GetOrdinal( "TriggerBy" ) );
						// TriggerBy is kept raw, and a prepared display form is stored separately.
						summ.TriggerByName = Stringing.PrepNameString( summ.TriggerBy );
						summ.FrequencyKeyword = reader.GetString( reader.GetOrdinal( "FrequencyKeyword" ) );
						summ.FrequencyName = reader.GetString( reader.GetOrdinal( "FrequencyName" ) );
						summ.DraftInd = reader.GetBoolean( reader.GetOrdinal( "DraftInd" ) );
						summ.BuildFailedInd = reader.GetBoolean( reader.GetOrdinal( "BuildFailedInd" ) );
						summ.CompletedInd = reader.GetBoolean( reader.GetOrdinal( "CompletedInd" ) );
						summ.SuspendedInd = reader.GetBoolean( reader.GetOrdinal( "SuspendedInd" ) );
						summ.DisabledInd = reader.GetBoolean( reader.GetOrdinal( "DisabledInd" ) );
						// An empty status from DeriveJobStatus is shown as "Active". The start
						// display below depends on this.
						summ.Status = Functions.DeriveJobStatus( summ.DraftInd, summ.BuildFailedInd, summ.CompletedInd, summ.SuspendedInd, summ.DisabledInd );
						if (summ.Status == "")
							summ.Status = "Active";
						summ.RunDateTime = reader.GetDateTime( reader.GetOrdinal( "RunDateTime" ) );
						summ.EndDateTime = reader.GetDateTime( reader.GetOrdinal( "EndDateTime" ) );
						// A non-active workflow shows "N/A" for its start. An active one whose
						// start is already past in UTC shows "Now". Only a future start is
						// formatted, as UTC and as UTC plus offset.
						if (summ.Status != "Active")
							summ.ShowStartLocalDateTime = summ.ShowStartUTCDateTime = "N/A";
						else if (summ.RunDateTime < DateTime.UtcNow)
							summ.ShowStartLocalDateTime = summ.ShowStartUTCDateTime = "Now";
						else
						{
							summ.ShowStartUTCDateTime = summ.RunDateTime.ToString( "yyyy-MM-dd HH:mm:ss" );
							summ.ShowStartLocalDateTime = (summ.RunDateTime + offset).ToString( "yyyy-MM-dd HH:mm:ss" );
						}
						// Both sentinel dates mean no end date, so either one shows "N/A".
						if (summ.EndDateTime == MMLibD.Constants.emptyDate || summ.EndDateTime == MMLibD.Constants.ultimateDate)
							summ.ShowEndLocalDateTime = summ.ShowEndUTCDateTime = "N/A";
						else
						{
							summ.ShowEndUTCDateTime = summ.EndDateTime.ToString( "yyyy-MM-dd HH:mm:ss" );
							summ.ShowEndLocalDateTime = (summ.EndDateTime + offset).ToString( "yyyy-MM-dd HH:mm:ss" );
						}

						summ.PendingCount = reader.GetInt32( reader.GetOrdinal( "PendingCount" ) );
						summ.MinRunDateTime = reader.GetDateTime( reader.GetOrdinal( "MinRunDateTime" ) );
						summ.MaxRunDateTime = reader.GetDateTime( reader.GetOrdinal( "MaxRunDateTime" ) );

						// Min and max are formatted without a sentinel check. For a workflow with
						// no pending rows, the 1900-01-01 fallback is printed as is, and the local
						// form is shifted by the offset.
						summ.ShowMinUTCDateTime = summ.MinRunDateTime.ToString( "yyyy-MM-dd HH:mm:ss" );
						summ.ShowMinLocalDateTime = (summ.MinRunDateTime + offset).ToString( "yyyy-MM-dd HH:mm:ss" );

						summ.ShowMaxUTCDateTime = summ.MaxRunDateTime.ToString( "yyyy-MM-dd HH:mm:ss" );
						summ.ShowMaxLocalDateTime = (summ.MaxRunDateTime + offset).ToString( "yyyy-MM-dd HH:mm:ss" );

						pendingSummary.Add( summ );
					}

					reader.Close();
					conn.Close();

					return true;
				}
				catch (Exception ex)
				{
					LogMessageModel mod = new LogMessageModel();
					mod.Location = myClass;
					mod.Message = ex.Message;
					mod.SilentInd = false;

					LogMessage.Log( mod );

					return false;
				}
			}
		}
	}
}
