/*
 * Builds and sends HTML email through System.Net.Mail. The two shorter SendMail overloads wrap
 * their arguments in lists and call the full overload. That overload reads host, port, timeout,
 * SSL and credential settings from the static Preferences, attaches files and starts an
 * asynchronous send. SendTestMail takes every setting as a parameter instead and sends
 * synchronously, so connection and login errors come back in its error text.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.IO;
using MMLibD;
using MMLibM;
using System.Collections.Generic;

namespace BeldaTec
{
    public class SendEmail
    {
        private const string myClass = "SendEmail";
        private const string smtpMessage = "SMPT email is not set up; set it up before addressing your contacts";

        public bool SendMail(string to, string subject, string message, out string error, bool testSend = false)
        {
            List<string> emailList = new List<string>();
            emailList.Add(to);
            List<string> attachments = new List<string>();
            return SendMail(emailList, attachments, subject, message, out error, testSend);
        }

        public bool SendMail(List<string> toList, string subject, string message, out string error, bool testSend = false)
        {
            List<string> attachments = new List<string>();
            return SendMail(toList, attachments, subject, message, out error, testSend);
        }

        /// <summary>
        /// Returns false with error set when settings are missing or every attachment fails;
        /// otherwise it returns true once sending has started. If at least one file attached, true
        /// can come back while error still holds another file's failure.
        /// </summary>
        public bool SendMail(List<string> toList, List<string> attachments, string subject, string message, out string error, bool testSend = false)
        {
            error = "";
            // An empty host or sender, or a negative port such as the initial -1, counts as not
            // set up; the password is not checked.
            if (Preferences.smtpHost == "" || Preferences.smtpPort < 0 || Preferences.senderEmail == "")
            {
                error = smtpMessage;
                return false;
            }

            MailMessage mail = new MailMessage();
            mail.From = new MailAddress(Preferences.senderEmail);
            foreach (var to in toList)
            {
                // MailAddress throws on a malformed address, and this happens outside any try, so
                // the exception leaves SendMail.
                mail.To.Add(new MailAddress(to));
            }
            mail.Subject = subject;
            mail.IsBodyHtml = true;
            mail.Body = message;

            foreach (var attachment in attachments)
            {
                try
                {
                    // The stream only proves the file can be opened for reading and is closed at
                    // once; Attachment then opens the file again by its path. A failing file is
                    // skipped, and its message overwrites error.
                    using (FileStream fileStream = new FileStream(attachment, FileMode.Open, FileAccess.Read))
                    {
                        mail.Attachments.Add(new Attachment(attachment));
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
            }
            // Attachments were asked for but none could be added, so nothing is sent; error holds
            // the last file's failure.
            if (attachments.Count > 0 && mail.Attachments.Count == 0)
            {
                return false;
            }

            SmtpClient smtp = new SmtpClient();
            smtp.Host = Preferences.smtpHost;
            smtp.Port = Preferences.smtpPort;
            smtp.EnableSsl = Preferences.smtpEnableSsl;
            // The preference is in seconds and SmtpClient.Timeout is in milliseconds, so 3 becomes
            // 3000.
            smtp.Timeout = Preferences.smtpTimeout * 1000;
            smtp.UseDefaultCredentials = Preferences.smtpDefaultCredentials;

            // Default credentials use the running account; otherwise the sender address and the
            // stored password are used to log in.
            if (Preferences.smtpDefaultCredentials)
                smtp.Credentials = CredentialCache.DefaultNetworkCredentials;
            else
            {
                NetworkCredential credentials = new NetworkCredential(Preferences.senderEmail, Preferences.senderPassword);
                smtp.Credentials = credentials;
            }

            try
            {
                // SendAsync returns once sending starts, so true does not mean delivery. Failures
                // during the send are reported through SmtpClient.SendCompleted, not this catch,
                // which sees only errors raised while starting.
                smtp.SendAsync(mail, "send message");
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Test sends return the error to the caller without logging it.
                if (testSend)
                    return false;

                LogMessageModel logMessage = new LogMessageModel();
                logMessage.Location = myClass;
                logMessage.Message = ex.Message;
                logMessage.SilentInd = true;
                LogMessage.Log(logMessage);
                return false;
            }
        }

        public bool SendTestMail(string to, string subject, string message,
            string smtpHost, int smtpPort, int smtpTimeout, bool smtpEnableSsl, bool smtpDefaultCredentials,
            string senderEmail, string senderPassword, out string error)
        {
            error = "";
            if (smtpHost == "" || smtpPort < 0 || senderEmail == "")
            {
                error = smtpMessage;
                return false;
            }

            MailMessage mail = new MailMessage();
            mail.From = new MailAddress(senderEmail);
            mail.To.Add(new MailAddress(to));
            mail.Subject = subject;
            mail.IsBodyHtml = true;
            mail.Body = message;

            SmtpClient smtp = new SmtpClient();
            smtp.Host = smtpHost;
            smtp.Port = smtpPort;
            smtp.EnableSsl = smtpEnableSsl;
            smtp.Timeout = smtpTimeout * 1000;
            smtp.UseDefaultCredentials = smtpDefaultCredentials;

            if (smtpDefaultCredentials)
                smtp.Credentials = CredentialCache.DefaultNetworkCredentials;
            else
            {
                NetworkCredential credentials = new NetworkCredential(senderEmail, senderPassword);
                smtp.Credentials = credentials;
            }

            try
            {
                smtp.Send(mail);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
