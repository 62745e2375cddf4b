/*
 * A WPF dialog that adds or edits one automation contact: a name, an optional mobile phone with
 * its carrier, an optional email address and an inactive flag. When it renders it loads the
 * enabled mobile carriers from the database into the combo box and, for a positive contact id,
 * reads the stored contact. It then copies that contact into a working copy and shows it on
 * screen. The two send buttons check the current input and send a test message to the phone's
 * carrier address or to the email address. Save validates the fields, writes the working copy only
 * when it differs from the loaded one, and closes the dialog with a true DialogResult.
 */
namespace BeldaTec
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using MMLibD;

    public partial class ToolsContactEditDialog : WindowBase
    {
        /// <summary>
        /// Used as the prefix and caption of the console lines and the message box that report a
        /// failed carrier query.
        /// </summary>
        private string myName = "ToolsContactEditDialog";
        private Window inParent;
        /// <summary>
        /// A negative id puts the dialog in add mode and Save inserts. Only a positive id is read
        /// from storage when the window renders.
        /// </summary>
        private int inContactId;
        private bool started = false;
        /// <summary>
        /// Kept index-aligned with mobileDomain and the combo box items. Entry i in each comes from
        /// the same carrier row, so the combo box SelectedIndex can index either list directly.
        /// </summary>
        private List<int> mobileCarrierId = new List<int>();
        private List<string> mobileDomain = new List<string>();

        /// <summary>
        /// The baseline as read from storage, or a default model in add mode. ValidateSave compares
        /// it with newContact to decide whether anything needs writing.
        /// </summary>
        private UserAutomationContactModel oldContact = new UserAutomationContactModel();
        private UserAutomationContactModel newContact = new UserAutomationContactModel();

        public ToolsContactEditDialog(Window parent, int contactId)
        {
            InitializeComponent();
            inParent = parent;
            inContactId = contactId;
            Topmost = false;

            // A new contact cannot start out inactive, so the inactive choice is greyed out and
            // disabled in add mode.
            if (contactId < 0) labelTitle.Content = "Add New Contact";

            if (contactId < 0)
            {
                labelInactive.Foreground = System.Windows.Media.Brushes.Gray;
                stackInactive.IsEnabled = false;
            };

            // Passing an empty message hides the status label until there is something to report.
            ShowMessage("", true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }

        private void Window_Rendered(object sender, EventArgs e)
        {
            // The carrier lists must be filled before PopulateScreen, which maps the contact's
            // stored carrier id to a combo box index.
            PopulateMobileCarrier();
            comboboxMobileCarrier.SelectedIndex = -1;

            if (inContactId > 0)
            {
                UserAutomationContactReadWrite readWrite = new UserAutomationContactReadWrite();
                // If the read fails, newContact stays a default model and Save is disabled, so the
                // blank record cannot be written over the stored one.
                if (!readWrite.Read(inContactId, ref oldContact))
                {
                    ShowMessage("Could not get the contact information");
                    buttonSave.IsEnabled = false;
                }
                else newContact = (UserAutomationContactModel)oldContact.Clone();
            };

            // ReviewControls runs before PopulateScreen. This matters because ReviewControls
            // clears the carrier selection while the mobile box is still empty, which would
            // otherwise undo the selection PopulateScreen restores.
            ReviewControls();
            PopulateScreen();

            textFullName.Focus();
            started = true;
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is only set to true after ValidateSave has passed and any needed insert
            // or update has succeeded.
            if (!ValidateSave()) return;
            DialogResult = true;
            Close();
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            MMLibM.Instructions instr = new MMLibM.Instructions(this, "rentetor-maintain-contact");
            instr.Show();
        }
        private void TextBox_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ShowMessage("", true);
            ReviewControls();
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            textFullName.Text = textFullName.Text.Trim();
            textMobile.Text = textMobile.Text.Trim();
            textEmail.Text = textEmail.Text.Trim();
            ShowMessage("", true);

            ReviewControls();
        }
        /// <summary>
        /// Keeps the controls consistent with the text. A blank mobile number disables the carrier
        /// choice and clears it, so a carrier can only stay selected alongside a phone number. Each
        /// send button is enabled only when its field has text.
        /// </summary>
        private void ReviewControls()
        {
            if (textMobile.Text.Trim() == "")
            {
                buttonSendText.IsEnabled = false;
                labelMobileCarrier.Foreground = System.Windows.Media.Brushes.Gray;
                comboboxMobileCarrier.IsEnabled = false;
                comboboxMobileCarrier.SelectedIndex = -1;
            }
            else
            {
                buttonSendText.IsEnabled = true;
                labelMobileCarrier.Foreground = System.Windows.Media.Brushes.Navy;
                comboboxMobileCarrier.IsEnabled = true;
            };

            if (textEmail.Text.Trim() == "") buttonSendEmail.IsEnabled = false;
            else buttonSendEmail.IsEnabled = true;
        }
        private void ButtonSendText_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string ermsg = "";
            string massagedPhone = "";
            ShowMessage("", true);
            textMobile.Text = textMobile.Text.Trim();

            // The checks run in order and only the first failure is shown. The message goes out
            // only after the name, number, carrier and phone format all pass.
            if (textFullName.Text.Trim() == "")
            {
                ShowMessage("Text message recipient\u0027s name is missing");
            }
            else if (textMobile.Text == "")
            {
                ShowMessage("Phone number is missing");
            }
            else if (comboboxMobileCarrier.SelectedIndex < 0)
            {
                ShowMessage("Mobile carrier must be selected");
            }
            else if (!Validations.PhoneNumber(textMobile.Text, out massagedPhone, out ermsg))
            {
                ShowMessage(ermsg);
            }
            else
            {
                // The validated, reformatted number replaces what was typed, so the user sees the
                // form that will be saved.
                textMobile.Text = massagedPhone;
                // The carrier's text domain comes from the same index as the combo box selection.
                // For example, with SelectedIndex 2 the recipient is the reformatted number, an at
                // sign and mobileDomain[2].
                String recipient = Stringing.MassagePhoneNumber(massagedPhone) + "@" + mobileDomain[comboboxMobileCarrier.SelectedIndex];
                SendEmail sendEmail = new SendEmail();
                if (!sendEmail.SendMail(recipient, "", "Testing " + textFullName.Text.Trim() + "\u0027s phone number", out ermsg, false))
                {
                    ShowMessage(ermsg);
                }
                else ShowMessage("An email was sent, so please verify receipt of it");
            }
        }
        private void ButtonSendEmail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string ermsg = "";
            ShowMessage("", true);
            textEmail.Text = textEmail.Text.Trim();

            if (textFullName.Text.Trim() == "")
            {
                ShowMessage("Email recipient\u0027s name is missing");
            }
            else if (textEmail.Text == "")
            {
                ShowMessage("Email address is missing");
            }
            else if (!Validations.EmailAddress(textEmail.Text, out ermsg))
            {
                ShowMessage(ermsg);
            }
            else
            {
                SendEmail sendEmail = new SendEmail();
                if (!sendEmail.SendMail(textEmail.Text, "Email Test", "Testing " + textFullName.Text.Trim() + "\u0027s email address", out ermsg, false))
                {
                    ShowMessage(ermsg);
                }
                else ShowMessage("An email was sent, so please verify receipt of it");
            }
        }
        /// <summary>
        /// Returns false and shows the first problem it finds. When all checks pass, it copies the
        /// fields into newContact and stores the contact, but only if something changed. It returns
        /// true when there is nothing to write.
        /// </summary>
        private bool ValidateSave()
        {
            ShowMessage("", true);
            string ermsg = "";
            textFullName.Text = textFullName.Text.Trim();
            textMobile.Text = textMobile.Text.Trim();
            textEmail.Text = textEmail.Text.Trim();
            // The name is trimmed and then normalised by PrepPersonNameString before the required
            // check, so a name that normalises to empty is rejected.
            textFullName.Text = Stringing.PrepPersonNameString(textFullName.Text);

            if (textFullName.Text == "")
            {
                ShowMessage("Contact name is required");
                return false;
            };

            // The phone number is optional, but a carrier may only be chosen alongside one, and a
            // number needs a carrier.
            if (textMobile.Text == "")
            {
                if (comboboxMobileCarrier.SelectedIndex >= 0)
                {
                    ShowMessage("Invalid mobile carrier");
                    return false;
                };
            }
            else
            {
                string massagedPhone = "";
                if (!Validations.PhoneNumber(textMobile.Text, out massagedPhone, out ermsg))
                {
                    ShowMessage(ermsg);
                    return false;
                }
                else textMobile.Text = massagedPhone;

                if (comboboxMobileCarrier.SelectedIndex < 0)
                {
                    ShowMessage("Mobile carrier selection is required");
                    return false;
                };
            };

            // The email address is optional and is validated only when present.
            if (textEmail.Text != "")
            {
                if (!Validations.EmailAddress(textEmail.Text, out ermsg))
                {
                    ShowMessage(ermsg);
                    return false;
                };
            };

            newContact.ContactName = textFullName.Text;
            newContact.MobilePhone = textMobile.Text;
            // When no carrier is selected, -1 is stored as the carrier id.
            if (comboboxMobileCarrier.SelectedIndex < 0) newContact.MobileCarrierId = -1;
            else newContact.MobileCarrierId = mobileCarrierId[comboboxMobileCarrier.SelectedIndex];
            newContact.EmailAddress = textEmail.Text;
            if (radioInactiveYes.IsChecked == true) newContact.DisabledInd = true;
            else newContact.DisabledInd = false;

            bool success = true;

            // Only these five fields are compared. When none differ, no database call is made and
            // success stays true.
            if (oldContact.ContactName != newContact.ContactName
                || oldContact.MobilePhone != newContact.MobilePhone
                || oldContact.MobileCarrierId != newContact.MobileCarrierId
                || oldContact.EmailAddress != newContact.EmailAddress
                || oldContact.DisabledInd != newContact.DisabledInd)
            {
                UserAutomationContactReadWrite readWrite = new UserAutomationContactReadWrite();
                if (inContactId < 0) success = readWrite.Insert(newContact, out ermsg);
                else success = readWrite.Update(newContact, out ermsg);
            };

            if (!success)
            {
                ShowMessage(ermsg);
                // After a failed insert or update, Save stays disabled, so the dialog can then
                // only be cancelled.
                buttonSave.IsEnabled = false;
                return false;
            };

            return true;
        }
        private void PopulateMobileCarrier()
        {
            comboboxMobileCarrier.Items.Clear();
            mobileCarrierId.Clear();

            // Only carriers whose DisabledInd is 0 are listed. A contact whose carrier is not
            // among them shows no carrier selected.
            string stmt = "SELECT [MobileCarrierId], [TextDomain], [CarrierName] FROM [dbo].[RefMobileCarrier] WHERE [DisabledInd] = 0 ORDER BY [CarrierName]; ";

            using (SqlConnection conn = new SqlConnection(MMLibM.Variables.mainConnectionString))
            {
                SqlCommand comm = new SqlCommand(stmt, conn);
                try
                {
                    conn.Open();
                    SqlDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        // GetInt16 reads the id column as a 16-bit integer, which is widened into
                        // the int list.
                        mobileCarrierId.Add(reader.GetInt16(0));
                        mobileDomain.Add(reader.GetString(1));
                        comboboxMobileCarrier.Items.Add(reader.GetString(2));
                    };
                    reader.Close();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    // A failed query is written to the console and shown in a message box.
                    // Whatever rows were added before the failure stay in the lists.
                    Console.WriteLine(myName + ": Select Exception Type: {0}", ex.GetType());
                    Console.WriteLine(myName + ":   Message: {0}", ex.Message);
                    System.Windows.Forms.MessageBox.Show(myName + ": Select Failed: " + ex.Message, myName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
        }
        private void PopulateScreen()
        {
            textFullName.Text = newContact.ContactName;

            textMobile.Text = newContact.MobilePhone;
            textEmail.Text = newContact.EmailAddress;

            // Maps the stored carrier id back to its list position. For example, with
            // mobileCarrierId holding 7, 3 and 12, an id of 3 selects index 1. An id of 5 matches
            // nothing, so the selection stays at -1.
            comboboxMobileCarrier.SelectedIndex = -1;
            for (int i = 0; i < mobileCarrierId.Count; i++)
            {
                if (newContact.MobileCarrierId == mobileCarrierId[i])
                {
                    comboboxMobileCarrier.SelectedIndex = i;
                    break;
                };
            };

            // One of the two radio buttons is always set, so radioInactiveYes decides the
            // DisabledInd value that Save writes.
            if (newContact.DisabledInd) radioInactiveYes.IsChecked = true;
            else radioInactiveNo.IsChecked = true;
        }
        /// <summary>
        /// Error messages get a Firebrick background and others CadetBlue. Every call in this
        /// dialog leaves error at true. An empty or whitespace-only message hides the label.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            labelStatusMsg.Content = "";

            if (!error) labelStatusMsg.Background = System.Windows.Media.Brushes.CadetBlue;
            else labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
            message = message.Trim();
            if (message == "") labelStatusMsg.Visibility = Visibility.Hidden;
            else labelStatusMsg.Visibility = Visibility.Visible;
            labelStatusMsg.Content = message;
        }
    }
}
