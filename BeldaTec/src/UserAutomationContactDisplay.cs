/*
 * Holds one contact's display fields, each starting at -1, an empty string or false, with a method
 * that returns a shallow copy.
 */
namespace BeldaTec
{
    public class UserAutomationContactDisplay
    {
        /// <summary>
        /// MemberwiseClone copies every field, and all of them are value types or immutable
        /// strings, so changing the copy leaves the original unchanged.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int NotifyId { get; set; } = -1;
        public int ContactId { get; set; } = -1;
        public string ContactName { get; set; } = "";
        public string MobilePhone { get; set; } = "";
        public string CarrierName { get; set; } = "";
        public string TextDomain { get; set; } = "";
        public string AttachmentDomain { get; set; } = "";
        public string EmailAddress { get; set; } = "";
        public string Inactive { get; set; } = "";
        public bool Selected { get; set; } = false;
    }
}
