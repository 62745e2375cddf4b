/*
 * Holds one string property, empty by default, and copies itself with a shallow clone.
 */
namespace BeldaTec
{
    public class UserAutomationPauseModel
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public string Fil { get; set; } = "";

    }
}
