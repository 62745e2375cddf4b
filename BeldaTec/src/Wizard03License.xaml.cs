/*
 * Runs the license step of the setup wizard: the user enters a license key, a registration value
 * and a zip code, which are normalized and then passed through ValidateChanges and UpdateLicense
 * before the wizard may move on. When a license id is already recorded, the entry boxes are
 * read-only and Next goes straight through. Otherwise the first Next runs ValidateLicense and
 * DownloadApplication, reveals the signup fields and stays on this step. Back, Next and Exit use
 * the same driver and parent handoff as the other wizard windows, and ShowMessage reports status
 * in a single label.
 */
namespace BeldaTec {
  using System;
  using System.ComponentModel;
  using System.Data;
  using System.Data.SqlClient;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  public partial class Wizard03License : WindowBase {
    Window inParent;
    WizardDriver inWizardDriver;

    const string myName = "Wizard03License";

    bool isVisible = true;
    bool ended = false;

    public Wizard03License(Window parent, WizardDriver wizardDriver) {
      InitializeComponent();
      MMLibM.Variables.traceLocale = myName;

      Title = MMLibW.Variables.executableName;

      inParent = parent;
      inWizardDriver = wizardDriver;

      sourceData.Content = "";
      sourceName.Content = MMLibM.Variables.traceLocale;

      BuildScreen();

      progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;

      ShowMessage("");

      // A positive licenseId means a license is already recorded: the entry boxes are locked and
      // the pre-license label is hidden. Zero or below leaves the boxes editable and hides the
      // signup fields.
      if (MMLibM.Variables.licenseId > 0) {
        labelPreLicense.Visibility = Visibility.Hidden;
        textLicense.IsReadOnly = true;
        textRegistration.IsReadOnly = true;
        textZip.IsReadOnly = true;
        labelStatusMsg.Focus();
      } else {
        HideSignup();
        textLicense.Focus();
      }
    }

    // EVENT ACTIONS ------------- -------------  -------------  -------------  -------------  -------------

    private void Window_Loaded(object sender, RoutedEventArgs e) {

    }

    private void Window_Activated(object sender, EventArgs e) {
      if (isVisible) {
        return;
      }

      isVisible = true;
      MMLibM.Variables.traceLocale = myName;
      ShowMessage("");
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      if (!ended) {
        ReturnToParent();
      }
    }

    private void ButtonBack_Click(object sender, RoutedEventArgs e) {
      // Back also normalizes the entered text but skips validation, so the user can leave this
      // step with unchecked input.
      SaveChanges();
      inWizardDriver.SetupMovement(this, -1);

      ended = true;
      Close();
    }

    private void ButtonNext_Click(object sender, RoutedEventArgs e) {
      SaveChanges();
      // Each check returns false to stop the click and keep the window open; SetupMovement runs
      // only when ValidateChanges and UpdateLicense both succeed.
      if (!ValidateChanges()) return;
      if (!UpdateLicense()) return;

      inWizardDriver.SetupMovement(this, 1);

      ended = true;
      Close();
    }

    private void ButtonExit_Click(object sender, RoutedEventArgs e) {
      ended = true;
      ReturnToParent();
      Close();
    }

    // ACTIONS -------------  -------------  -------------  -------------  -------------  -------------  

    private void ReturnToParent() {
      Hide();
      inParent.Show();
    }

    /// <summary>
    /// Clears the status message, then rewrites the three boxes in place after PrepGeneralString:
    /// license and registration in lower case, zip in upper case.
    /// </summary>
    private void SaveChanges() {
      ShowMessage("");

      textLicense.Text = MMLibD.Stringing.PrepGeneralString(textLicense.Text);
      textLicense.Text = textLicense.Text.ToLower();

      textRegistration.Text = MMLibD.Stringing.PrepGeneralString(textRegistration.Text);
      textRegistration.Text = textRegistration.Text.ToLower();

      textZip.Text = MMLibD.Stringing.PrepGeneralString(textZip.Text);
      textZip.Text = textZip.Text.ToUpper();
    }

    private bool ValidateChanges() {      
      // A license is already recorded, so there is nothing more to check and Next continues.
      if (MMLibM.Variables.licenseId > 0) return true;

      // ValidateLicense sets the wait cursor and DownloadApplication clears it, so the two calls
      // must run in this order.
      if (!ValidateLicense()) return false;
      if (!DownloadApplication()) return false;
      buttonBack.IsEnabled = false;
      buttonExit.IsEnabled = false;
      buttonNext.IsEnabled = false;

      BuildScreen();
      ShowSignup(); 
      ShowMessage("Please review and click 'Next' to continue...", false);

      buttonBack.IsEnabled = true;
      buttonExit.IsEnabled = true;
      buttonNext.IsEnabled = true;

      // Returns false on this path, so the click ends with the signup fields and the gray prompt
      // on screen and the wizard does not move.
      return false;
    }

    private void BuildScreen() {

    }

    /// <summary>
    /// Reverses HideSignup: swaps the pre-license label for the post-license one and shows every
    /// signup label and box, along with the change message.
    /// </summary>
    private void ShowSignup() {
      labelPreLicense.Visibility = Visibility.Hidden;
      labelPostLicense.Visibility = Visibility.Visible;
      labelSignup.Visibility = Visibility.Visible;

      labelCountry.Visibility = textSignupCountry.Visibility = Visibility.Visible;
      labelSignupCompany.Visibility = textSignupCompany.Visibility = Visibility.Visible;
      labelSignupName.Visibility = textSignupName.Visibility = Visibility.Visible;
      labelSignupEmail.Visibility = textSignupEmail.Visibility = Visibility.Visible;
      labelSignupOfficePhone.Visibility = textSignupOfficePhone.Visibility = Visibility.Visible;
      labelSignupMobilePhone.Visibility = textSignupMobilePhone.Visibility = Visibility.Visible;

      labelChangeMessage.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Used when no license is recorded, so only the license entry and the pre-license label are
    /// visible at first.
    /// </summary>
    private void HideSignup() {
      labelPreLicense.Visibility = Visibility.Visible;
      labelPostLicense.Visibility = Visibility.Hidden;
      labelSignup.Visibility = Visibility.Hidden;

      labelCountry.Visibility = textSignupCountry.Visibility = Visibility.Hidden;
      labelSignupCompany.Visibility = textSignupCompany.Visibility = Visibility.Hidden;
      labelSignupName.Visibility = textSignupName.Visibility = Visibility.Hidden;
      labelSignupEmail.Visibility = textSignupEmail.Visibility = Visibility.Hidden;
      labelSignupOfficePhone.Visibility = textSignupOfficePhone.Visibility = Visibility.Hidden;
      labelSignupMobilePhone.Visibility = textSignupMobilePhone.Visibility = Visibility.Hidden;

      labelChangeMessage.Visibility = Visibility.Hidden;
    }

    private bool ValidateLicense() {
      ShowMessage("Please wait...", false);
      Mouse.OverrideCursor = Cursors.Wait;
      // DoEvents processes pending UI work so the gray message and the wait cursor appear before
      // the steps that follow.
      System.Windows.Forms.Application.DoEvents();

      return true;
    }
    private bool DownloadApplication() {
      ShowMessage("Please wait...", false);
      Mouse.OverrideCursor = Cursors.Wait;
      System.Windows.Forms.Application.DoEvents();

      // Clears the wait cursor and the status message, then moves focus to the status label.
      Mouse.OverrideCursor = null;
      ShowMessage("", true);
      labelStatusMsg.Focus();
      System.Windows.Forms.Application.DoEvents();

      return true;
    }

    private bool UpdateLicense() {
      return true;
    }
    private void RestoreWait() {
      Mouse.OverrideCursor = null;
      ShowMessage("", true);
      labelStatusMsg.Focus();
      System.Windows.Forms.Application.DoEvents();
    }

    private void PopulateCountry() {
      const string selectCommand = @"SELECT [CountryName] FROM [dbo].[RefCountry] WHERE [CountryId] = @CountryId; ";
      using (SqlConnection connection = new SqlConnection(MMLibM.Variables.mainConnectionString)) {
        SqlCommand preSelect = new SqlCommand(selectCommand, connection);

        try {
          connection.Open();
          SqlDataReader reader = preSelect.ExecuteReader();

          while (reader.Read()) {
            textSignupCountry.Text = reader.GetString(reader.GetOrdinal("CountryName"));
          }
          if (textSignupCountry.Text == "") textSignupCountry.Text = "Unknown";

          reader.Close();
          connection.Close();
        } catch (Exception ex) {
          Console.WriteLine(MMLibM.Variables.traceLocale + ": Select Exception Type: {0}", ex.GetType());
          Console.WriteLine(MMLibM.Variables.traceLocale + ":   Message: {0}", ex.Message);
          System.Windows.Forms.MessageBox.Show(MMLibM.Variables.traceLocale + ": Select Failed: " + ex.Message, MMLibW.Variables.executableName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }
      }
    }

    /// <summary>
    /// Same as in the splash step: a blank message hides the label, and the error flag chooses
    /// Firebrick over Gray. The message must not be null because it is trimmed.
    /// </summary>
    private void ShowMessage(string message, bool error = true) {
      labelStatusMsg.Content = "";
      if (!error) labelStatusMsg.Background = Brushes.Gray; else labelStatusMsg.Background = Brushes.Firebrick;

      message = message.Trim();
      if (message == "") labelStatusMsg.Visibility = Visibility.Hidden; else labelStatusMsg.Visibility = Visibility.Visible;
      labelStatusMsg.Content = message;
    }
  }
}
