/*
 * Holds one connector between workflow tasks: integer ids that start at -1, a connector name, a
 * WPF Polygon and PointCollection, and creation and update dates. Clone makes a shallow copy, so
 * the copy and the original share the same Polygon and PointCollection instances.
 */
using System;
using System.Net.Mail;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BeldaTec
{
    public class UserAutomationConnectModel
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int CompanyId { get; set; } = -1;
        public int WorkflowId { get; set; } = -1;
        public int ConnectId { get; set; } = -1;
        public int TaskId { get; set; } = -1;
        public int NextTaskId { get; set; } = -1;
        public int CreateId { get; set; } = -1;
        /// <summary>
        /// Built from the local clock's year, month and day with the time set to zero, so an object
        /// created at 14:30 gets today's date at 00:00; UpdateDate works the same way.
        /// </summary>
        public DateTime CreateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        public int UpdateId { get; set; } = -1;
        public DateTime UpdateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

        public String ConnectorName { get; set; } = "";
        public Polygon polygon { get; set; } = null;
        public PointCollection pointCollection { get; set; } = null;


    }
}
