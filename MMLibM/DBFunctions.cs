using MMLibD;

namespace MMLibM
{
    public static class DBFunctions
    {
        /// <summary>
        /// The connection string of the first database the start file lists with this keyword
        /// ("automation" or "main") and, when one is given, this purpose; "" when there is none.
        /// </summary>
        public static string GetConnectionString(string keyword, string purpose = "")
        {
            foreach (DatabaseModel database in Variables.databases)
                if (database.Keyword == keyword && (purpose == "" || database.DatabasePurpose == purpose))
                    return database.ConnectionString;
            return "";
        }
    }
}
