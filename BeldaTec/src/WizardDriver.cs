using MMLibM;
using System.Collections.Generic;
using System.Windows;

namespace BeldaTec
{
    /// <summary>
    /// Moves the setup wizard through its pages. The caller opens Wizard01Start itself; each page's
    /// Back and Next call SetupMovement, and moving off either end shows the parent again.
    /// </summary>
    public class WizardDriver
    {
        /// <summary>
        /// Adds the splash and licence (registration and company) pages, which Wizard01Start lists
        /// only when this is set.
        /// </summary>
        public bool runInitialInstallation = true;
        public int wizardCurrent = 0;
        public int wizardCount = 0;
        public List<string> wizardPages = new List<string>();
        private object inParent;

        public void Initialize(Window parent, bool initialInstallation = true)
        {
            inParent = parent;
            BuildPages(initialInstallation);
        }

        /// <summary>
        /// Lists the pages of this run, first to last, and points at the first.
        /// </summary>
        public void BuildPages(bool initialInstallation)
        {
            runInitialInstallation = initialInstallation;
            wizardPages = new List<string>() { "Wizard01Start" };
            if (runInitialInstallation) wizardPages.AddRange(new string[] { "Wizard02Splash", "Wizard03License" });
            wizardPages.AddRange(new string[] { "Wizard11EmailSender", "Wizard12EmailContacts", "Wizard13Applications", "Wizard14Workflows", "Wizard15AppRunway", "Wizard16IdleApps", "Wizard99End" });
            wizardCount = wizardPages.Count;
            wizardCurrent = 0;
        }

        /// <summary>
        /// Steps direction pages on and returns the page now current, or "" past either end.
        /// </summary>
        public string Move(int direction)
        {
            wizardCurrent += direction;
            if (wizardCurrent < 0 || wizardCurrent >= wizardCount) return "";
            return wizardPages[wizardCurrent];
        }

        public void SetupMovement(Window current, int direction)
        {
            ShowPage(Move(direction));
        }

        /// <summary>
        /// Opens the page centred on the parent; no page shows the parent again.
        /// </summary>
        private void ShowPage(string page)
        {
            Window parent = (Window)inParent;
            Window next;
            switch (page)
            {
                case "Wizard01Start": next = new Wizard01Start(parent, this); break;
                case "Wizard02Splash": next = new Wizard02Splash(parent, this); break;
                case "Wizard03License": next = new Wizard03License(parent, this); break;
                case "Wizard11EmailSender": next = new Wizard11EmailSender(parent, this); break;
                case "Wizard12EmailContacts": next = new Wizard12EmailContacts(parent, this); break;
                case "Wizard13Applications": next = new Wizard13Applications(parent, this); break;
                case "Wizard14Workflows": next = new Wizard14Workflows(parent, this); break;
                case "Wizard15AppRunway": next = new Wizard15AppRunway(parent, this); break;
                case "Wizard16IdleApps": next = new Wizard16IdleApps(parent, this); break;
                case "Wizard99End": next = new Wizard99End(parent, this); break;
                default: parent.Show(); return;
            }
            Display.CenterDialogCoordinates(parent, next);
            next.Show();
        }
    }
}
