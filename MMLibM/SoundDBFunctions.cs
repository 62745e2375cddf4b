/*
 * Reads the enabled sounds from the main database into a caller's list, logging silently on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MMLibD;

namespace MMLibM
{
    public class SoundDBFunctions
    {
        private const string myClass = "SoundDBFunctions";

        /// <summary>
        /// Refills the list with the enabled sounds of the main database's RefSound, by SoundId.
        /// A failed read is logged and leaves the list empty.
        /// </summary>
        public void Read(ref List<RefSoundModel> soundList)
        {
            soundList.Clear();
            // A row whose DisabledInd is NULL fails the equality test and is not read.
            string inputCommand = "SELECT [SoundId], [SoundKeyword], [SoundName] FROM [dbo].[RefSound] WHERE [DisabledInd] = 0 ORDER BY [SoundId]";
            // The main connection string is set by the start driver, so this read needs a
            // successful start first.
            using (SqlConnection connection = new SqlConnection(Variables.mainConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                        soundList.Add(new RefSoundModel { SoundId = data.GetInt16(0), SoundKeyword = data.GetString(1), SoundName = data.GetString(2) });
                    data.Close();
                }
                catch (Exception ex)
                {
                    // Clearing again drops rows added before a mid-read failure, so the caller
                    // gets all the sounds or none.
                    soundList.Clear();
                    LogMessage.Log(new LogMessageModel { Location = myClass, Message = ex.Message, SilentInd = true });
                }
            }
        }
    }
}
