/*
 * Holds one notification link between a contact and a workflow task. Its integer ids default to
 * -1, and its dates default to midnight of the day the object is built. Selected starts true and
 * DisabledInd starts false. Clone returns a shallow copy typed as object, so callers must cast it
 * back.
 */
using System;
using System.Net.Mail;

namespace BeldaTec
{
    public class UserAutomationNotifyModel
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int CompanyId { get; set; } = -1;
        public int NotifyId { get; set; } = -1;
        public int ContactId { get; set; } = -1;
        public int WorkflowId { get; set; } = -1;
        public int TaskId { get; set; } = -1;
        public Boolean DisabledInd { get; set; } = false;
        public int CreateId { get; set; } = -1;
        public DateTime CreateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        public int UpdateId { get; set; } = -1;
        public DateTime UpdateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        public Boolean Selected { get; set; } = true;

    }
}
