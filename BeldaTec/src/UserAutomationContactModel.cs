/*
 * Holds one contact record tied to a company by CompanyId and to a carrier by MobileCarrierId; the
 * id fields start at -1.
 */
namespace BeldaTec
{
    public class UserAutomationContactModel
    {
        /// <summary>
        /// Shallow copy; every field is a value type or a string.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int ContactId { get; set; } = -1;
        public int CompanyId { get; set; } = -1;
        public string ContactName { get; set; } = "";
        public string MobilePhone { get; set; } = "";
        public int MobileCarrierId { get; set; } = -1;
        public string EmailAddress { get; set; } = "";
        public bool DisabledInd { get; set; } = false;
    }
}
