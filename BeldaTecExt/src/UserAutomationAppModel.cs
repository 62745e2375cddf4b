/*
 * Holds one automation job row: its ids, command folder, executable and parameters, descriptive
 * text, external ids, a disabled flag and a status, plus visibility and width values for an edit
 * button and a not-available button.
 */
using System;

namespace BeldaTecExt {
    public class UserAutomationAppModel {

        /// <summary>
        /// MemberwiseClone gives a shallow copy, and because every property is a value type, an
        /// enum or an immutable string, the copy can be changed without affecting the source.
        /// </summary>
        public object Clone() {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Internal ids default to -1, while the external ids below default to 0.
        /// </summary>
        public int AutomationAppId { get; set; } = -1;
        public int CompanyId { get; set; } = -1;
        public int ApplicationId { get; set; } = -1;
        public int ExecutableId { get; set; } = -1;
        public string AutomationAppName { get; set; } = "";
        public string ShortName { get; set; } = "";
        public string CommandFolder { get; set; } = "";
        public string CommandExec { get; set; } = "";
        public string CommandParameters { get; set; } = "";
        public string Description { get; set; } = "";
        public int ExternalAppId { get; set; } = 0;
        public int ExternalExecId { get; set; } = 0;
        public int ExternalJobId { get; set; } = 0;
        public int ExternalStepId { get; set; } = 0;
        public string Comment { get; set; } = "";
        public string Instructions { get; set; } = "";
        public bool DisabledInd { get; set; } = false;
        public string Status { get; set; } = "";
        /// <summary>
        /// Both buttons start hidden with zero width until a caller sets them.
        /// </summary>
        public System.Windows.Visibility ButtonEditVisibility { get; set; } = System.Windows.Visibility.Hidden;
        public int ButtonEditWidth { get; set; } = 0;
        public System.Windows.Visibility ButtonNotAvailVisibility { get; set; } = System.Windows.Visibility.Hidden;
        public int ButtonNotAvailWidth { get; set; } = 0;

    }
}
