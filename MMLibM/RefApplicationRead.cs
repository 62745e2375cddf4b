using System;
using System.Data.SqlClient;
using MMLibD;

namespace MMLibM
{
    public class RefApplicationRead
    {
        private const string myClass = "RefApplicationRead";

        /// <summary>
        /// Looks the keyword up in the main database's RefApplication. rows is the number of enabled
        /// applications found; applicationId is the first one's, or -1 when there is none. Only a
        /// failed read returns false. The tree's one caller passes "" as executableKeyword.
        /// </summary>
        public bool GetApplicationId(string connectionString, string applicationKeyword, string executableKeyword, out int applicationId, out int rows)
        {
            applicationId = -1;
            rows = 0;
            string inputCommand = "SELECT [ApplicationId] FROM [dbo].[RefApplication] " +
                " WHERE [ApplicationKeyword] = @ApplicationKeyword AND ISNULL([DisabledInd],0) = 0 ORDER BY [ApplicationId]";
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                command.Parameters.AddWithValue("@ApplicationKeyword", applicationKeyword);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                        if (rows++ == 0)
                            applicationId = data.GetInt16(0);
                    data.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessage.Log(new LogMessageModel { Location = myClass, Message = ex.Message, SilentInd = true });
                    return false;
                }
            }
        }
    }
}
