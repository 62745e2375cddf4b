/*
 * Reads and writes the current company's automation contacts, with every query scoped by
 * MMLibM.Variables.companyId. Read by id fills one contact model, while the search overload,
 * ReadOuter and ReadInner fill display lists. The last two join UserAutomationNotify for a given
 * workflow and task, so a caller can show which active contacts are notified. Insert draws a new
 * id from a database sequence before inserting, Update rewrites an existing row, and both share
 * SetParameters and report problems through an out message. Every method logs exceptions and
 * returns false.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BeldaTec
{
    public class UserAutomationContactReadWrite
    {
        /// <summary>
        /// Used as the Location of every error this class logs.
        /// </summary>
        private string myClass = "UserAutomationContactReadWrite";

        /// <summary>
        /// Fills the caller's contact from the row with this id. When no row matches, contact is
        /// left as passed in and true is still returned, so the return value alone does not tell a
        /// missing id from a hit.
        /// </summary>
        public bool Read(int contactId, ref UserAutomationContactModel contact)
        {
            // The nullable columns wrapped in ISNULL come back as '' or -1 instead of NULL. A
            // MobileCarrierId of -1 stands for no carrier.
            string inputCommand = "SELECT [ContactId], [CompanyId], [ContactName], ISNULL([MobilePhone],'') [MobilePhone], ISNULL([MobileCarrierId],-1) [MobileCarrierId], ISNULL([EmailAddress],'') [EmailAddress], [DisabledInd]" +
                " FROM [dbo].[UserAutomationContact] " +
                " WHERE [CompanyId] = @CompanyId " +
                " AND [ContactId] = @ContactId ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@ContactId", contactId);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                    {
                        contact.ContactId = data.GetInt32(data.GetOrdinal("ContactId"));
                        contact.CompanyId = data.GetInt32(data.GetOrdinal("CompanyId"));
                        contact.ContactName = data.GetString(data.GetOrdinal("ContactName"));
                        contact.MobilePhone = data.GetString(data.GetOrdinal("MobilePhone"));
                        // Read as a 16-bit integer. ISNULL takes the column's type, so the -1
                        // default keeps that type too.
                        contact.MobileCarrierId = data.GetInt16(data.GetOrdinal("MobileCarrierId"));
                        contact.EmailAddress = data.GetString(data.GetOrdinal("EmailAddress"));
                        contact.DisabledInd = data.GetBoolean(data.GetOrdinal("DisabledInd"));
                    }
                    data.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills newContacts for a list view, optionally filtered and sorted. An empty search
        /// returns every contact, active or not. Any other search text is matched anywhere in the
        /// name, phone or email, so 0100 matches a phone 555-0100. Characters such as % and _ in
        /// the search act as LIKE wildcards.
        /// </summary>
        public bool Read(string search, ref List<UserAutomationContactDisplay> newContacts, bool sortDate = false)
        {
            newContacts.Clear();
            string inputCommand = "SELECT C.[ContactId], C.[ContactName], ISNULL(C.[MobilePhone],'') [MobilePhone], ISNULL(CarrierName,'') [CarrierName], ISNULL(C.[EmailAddress],'') [EmailAddress], CASE C.[DisabledInd] WHEN 1 THEN 'Yes' ELSE '' END [Inactive] " +
                " FROM [dbo].[UserAutomationContact] C LEFT OUTER JOIN [MMMain].[dbo].[RefMobileCarrier] M ON M.[MobileCarrierId] = C.[MobileCarrierId] " +
                " WHERE C.[CompanyId] = @CompanyId ";
            // A null search is not equal to '', so it still adds the filter. The pattern built
            // below then becomes '%%', which matches any non-null value.
            if (search != "")
                inputCommand += "AND ( C.[ContactName] LIKE @Search " +
                    "  OR  ISNULL(C.[MobilePhone],'') LIKE @Search " +
                    "  OR  ISNULL(C.[EmailAddress],'') LIKE @Search " +
                    ") ";
            // With sortDate, the most recently updated contacts come first; otherwise contacts are
            // ordered by name.
            if (sortDate)
                inputCommand += "ORDER BY C.[UpdateDate] DESC; ";
            else
                inputCommand += "ORDER BY C.[ContactName]; ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                // The pattern is bound even when no filter was added. The wildcards are attached
                // here, so the search text stays a parameter value rather than part of the SQL.
                command.Parameters.AddWithValue("@Search", "%" + search + "%");
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                    {
                        UserAutomationContactDisplay newContact = new UserAutomationContactDisplay();
                        // This query does not join notifications, so every row gets NotifyId -1
                        // and Selected false, marking it as unlinked.
                        newContact.NotifyId=-1;
                        newContact.ContactId = data.GetInt32(data.GetOrdinal("ContactId"));
                        newContact.ContactName = data.GetString(data.GetOrdinal("ContactName"));
                        newContact.MobilePhone = data.GetString(data.GetOrdinal("MobilePhone"));
                        newContact.CarrierName = data.GetString(data.GetOrdinal("CarrierName"));
                        newContact.EmailAddress = data.GetString(data.GetOrdinal("EmailAddress"));
                        // Holds 'Yes' for a disabled contact and '' otherwise, as produced by the
                        // query's CASE.
                        newContact.Inactive = data.GetString(data.GetOrdinal("Inactive"));
                        newContact.Selected = false;
                        newContacts.Add(newContact);
                    }
                    data.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists every active contact with its link to the given workflow task. The LEFT JOIN keeps
        /// contacts that have no UserAutomationNotify row, giving them NotifyId -1 and Selected
        /// false, while linked contacts get their NotifyId and Selected true. Disabled contacts are
        /// excluded. Carrier name and text and attachment domains come from RefMobileCarrier in
        /// MMMain and are '' when the contact has no carrier.
        /// </summary>
        public bool ReadOuter(int workflowId, int taskId, ref List<UserAutomationContactDisplay> newContacts)
        {
            newContacts.Clear();
            string inputCommand = "SELECT C.[ContactId], C.[ContactName], ISNULL(C.[MobilePhone],'') [MobilePhone], ISNULL(M.[CarrierName],'') [CarrierName], ISNULL(M.[TextDomain],'') [TextDomain], ISNULL(M.[AttachmentDomain],'') [AttachmentDomain], ISNULL(C.[EmailAddress],'') [EmailAddress], ISNULL(N.[NotifyId],-1) [NotifyId], CAST( CASE WHEN N.[NotifyId] IS NULL THEN 0 ELSE 1 END AS Bit ) [Selected] " +
                " FROM [dbo].[UserAutomationContact] C " +
                "    LEFT OUTER JOIN [dbo].[UserAutomationNotify] N " +
                "     ON N.[CompanyId] = C.[CompanyId] " +
                "    AND N.[WorkflowId] = @WorkflowId " +
                "    AND N.[TaskId] = @TaskId " +
                "    AND N.[ContactId] = C.[ContactId] " +
                "    LEFT OUTER JOIN [MMMain].[dbo].[RefMobileCarrier] M ON M.[MobileCarrierId] = C.[MobileCarrierId] " +
                " WHERE C.[CompanyId] = @CompanyId " +
                " AND C.[DisabledInd] = 0" +
                " ORDER BY C.[ContactName]; ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@WorkflowId", workflowId);
                command.Parameters.AddWithValue("@TaskId", taskId);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                    {
                        UserAutomationContactDisplay newContact = new UserAutomationContactDisplay();
                        newContact.NotifyId = data.GetInt32(data.GetOrdinal("NotifyId"));
                        newContact.ContactId = data.GetInt32(data.GetOrdinal("ContactId"));
                        newContact.ContactName = data.GetString(data.GetOrdinal("ContactName"));
                        newContact.MobilePhone = data.GetString(data.GetOrdinal("MobilePhone"));
                        newContact.CarrierName = data.GetString(data.GetOrdinal("CarrierName"));
                        newContact.TextDomain = data.GetString(data.GetOrdinal("TextDomain"));
                        newContact.AttachmentDomain = data.GetString(data.GetOrdinal("AttachmentDomain"));
                        newContact.EmailAddress = data.GetString(data.GetOrdinal("EmailAddress"));
                        // Always '' here, because the query already excludes disabled contacts.
                        newContact.Inactive = "";
                        newContact.Selected = data.GetBoolean(data.GetOrdinal("Selected"));
                        newContacts.Add(newContact);
                    }
                    data.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the same query and mapping as ReadOuter, but with an INNER JOIN. Only active
        /// contacts linked to this workflow task come back, each with the link's NotifyId and
        /// Selected true.
        /// </summary>
        public bool ReadInner(int workflowId, int taskId, ref List<UserAutomationContactDisplay> newContacts)
        {
            newContacts.Clear();
            string inputCommand = "SELECT C.[ContactId], C.[ContactName], ISNULL(C.[MobilePhone],'') [MobilePhone], ISNULL(M.[CarrierName],'') [CarrierName], ISNULL(M.[TextDomain],'') [TextDomain], ISNULL(M.[AttachmentDomain],'') [AttachmentDomain], ISNULL(C.[EmailAddress],'') [EmailAddress], ISNULL(N.[NotifyId],-1) [NotifyId], CAST( CASE WHEN N.[NotifyId] IS NULL THEN 0 ELSE 1 END AS Bit ) [Selected] " +
                " FROM [dbo].[UserAutomationContact] C " +
                "    INNER JOIN [dbo].[UserAutomationNotify] N " +
                "     ON N.[CompanyId] = C.[CompanyId] " +
                "    AND N.[WorkflowId] = @WorkflowId " +
                "    AND N.[TaskId] = @TaskId " +
                "    AND N.[ContactId] = C.[ContactId] " +
                "    LEFT OUTER JOIN [MMMain].[dbo].[RefMobileCarrier] M ON M.[MobileCarrierId] = C.[MobileCarrierId] " +
                " WHERE C.[CompanyId] = @CompanyId " +
                " AND C.[DisabledInd] = 0" +
                " ORDER BY C.[ContactName]; ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@WorkflowId", workflowId);
                command.Parameters.AddWithValue("@TaskId", taskId);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                    {
                        UserAutomationContactDisplay newContact = new UserAutomationContactDisplay();
                        newContact.NotifyId = data.GetInt32(data.GetOrdinal("NotifyId"));
                        newContact.ContactId = data.GetInt32(data.GetOrdinal("ContactId"));
                        newContact.ContactName = data.GetString(data.GetOrdinal("ContactName"));
                        newContact.MobilePhone = data.GetString(data.GetOrdinal("MobilePhone"));
                        newContact.CarrierName = data.GetString(data.GetOrdinal("CarrierName"));
                        newContact.TextDomain = data.GetString(data.GetOrdinal("TextDomain"));
                        newContact.AttachmentDomain = data.GetString(data.GetOrdinal("AttachmentDomain"));
                        newContact.EmailAddress = data.GetString(data.GetOrdinal("EmailAddress"));
                        newContact.Inactive = "";
                        newContact.Selected = data.GetBoolean(data.GetOrdinal("Selected"));
                        newContacts.Add(newContact);
                    }
                    data.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts a new contact whose id is drawn from SEQ_UserAutomationContactId on the same
        /// connection and written into model.ContactId before the insert, so any ContactId set by
        /// the caller is replaced. A sequence value drawn for an insert that then fails is not
        /// given back, which leaves a gap in ids. On failure, message holds a user-facing text and
        /// false is returned.
        /// </summary>
        public bool Insert(UserAutomationContactModel model, out string message)
        {
            message = "";
            string inputCommand = "INSERT INTO [dbo].[UserAutomationContact] " +
                " ( " +
                 " [ContactId], [CompanyId], [ContactName], [MobilePhone], [MobileCarrierId], [EmailAddress], [DisabledInd], [CreateId], [CreateDate], [UpdateId], [UpdateDate] " +
                " ) VALUES ( " +
                " @ContactId, @CompanyId, @ContactName, @MobilePhone, @MobileCarrierId, @EmailAddress, @DisabledInd, @UserId, GETUTCDATE(), @UserId, GETUTCDATE() " +
                " ); ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    // get next sequence value
                    SqlCommand command = connection.CreateCommand();
                    command.Connection = connection;
                    command.CommandText = "SELECT NEXT VALUE FOR [dbo].[SEQ_UserAutomationContactId]; ";
                    SqlDataReader data = command.ExecuteReader();
                    // The sequence query returns one row, and its value becomes the key that
                    // SetParameters binds.
                    while (data.Read())
                        model.ContactId = data.GetInt32(0);
                    data.Close();
                    // The same command object is reused for the insert. The sequence query added
                    // no parameters, so SetParameters starts from an empty collection.
                    command.CommandText = inputCommand;
                    SetParameters(command, model);
                    int count = command.ExecuteNonQuery();
                    // On success, a shared return message is set in MMLibM.Variables, while the
                    // out message stays ''.
                    MMLibM.Variables.homeReturningMessage = "The schedule is added";
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    message = "Contact addition failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Rewrites the name, phone, carrier, email and disabled flag of the contact with this id,
        /// stamping the user and the UTC update time. A missing row still returns true, and only
        /// the message 'The contact did not update' tells the caller nothing changed. An exception
        /// returns false with a failure message.
        /// </summary>
        public bool Update(UserAutomationContactModel model, out string message)
        {
            message = "";
            string inputCommand = "UPDATE [dbo].[UserAutomationContact] SET " +
                " [ContactName] = @ContactName, [MobilePhone] = @MobilePhone,[MobileCarrierId] = @MobileCarrierId, [EmailAddress] = @EmailAddress, [DisabledInd] = @DisabledInd, [UpdateId] = @UserId, [UpdateDate] = GETUTCDATE() " +
                " WHERE [CompanyId] = @CompanyId " +
                " AND [ContactId] = @ContactId" +
                "; ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(inputCommand, connection);
                    SetParameters(command, model);
                    int count = command.ExecuteNonQuery();
                    if (count == 0) message = "The contact did not update";
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    message = "The contact update failed";
                    return false;
                }
            }
        }

        private void SetParameters(SqlCommand command, UserAutomationContactModel model)
        {
            command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
            command.Parameters.AddWithValue("@ContactId", model.ContactId);
            command.Parameters.AddWithValue("@ContactName", model.ContactName );
            command.Parameters.AddWithValue("@MobilePhone", model.MobilePhone );
            // A -1 carrier, which Read supplies when none is set, is written back as -1 rather
            // than NULL.
            command.Parameters.AddWithValue("@MobileCarrierId", model.MobileCarrierId );
            command.Parameters.AddWithValue("@EmailAddress", model.EmailAddress );
            command.Parameters.AddWithValue("@DisabledInd", model.DisabledInd );
            command.Parameters.AddWithValue("@UserId", MMLibM.Variables.userId);
        }
    }
}
