/*
 * Serializes a caller-supplied object to a SOAP XML file and mails it as an attachment through an
 * SMTP server taken from an environment variable, with a fallback host. SendMail passes the file
 * name as user state to the asynchronous send, and the completion handlers dispose the message,
 * delete that file and alert the user.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;
using System.IO;

namespace Mail
{
    public static class Mail
    {
        public static void SendMail(object o)
        {
            string DATAFILE = "ExceptionData.xml";

            // SOAP serialization of the error data
            Stream s = File.Create(DATAFILE);

            SoapFormatter x = new SoapFormatter();
            // The object's type must be serializable, or this throws before any mail is sent.
            x.Serialize(s, o);
            s.Close();

            // SMTP server
            string SMTP = Environment.GetEnvironmentVariable("CIAO_SMTP_SERVER") ?? "smtp.mail.yahoo.com";

            // Send an exception report message
            MailMessage msg = new MailMessage(
              "errorreports@mailhost.example", // From address
              "errorreports@mailhost.example", // To address
              "Ciao App error report", // Subject
              "This is an automated mail message sent from Ciao application");// Body text

            // Only a single attachment file; where a message has more than one attachment file,
            // simply keep adding these objects.
            msg.Attachments.Add(new Attachment(DATAFILE));

            SmtpClient client = new SmtpClient(SMTP);
            // Handlers run in subscription order, so disposing the message frees the attachment's
            // hold on the file before the next handler deletes it.
            client.SendCompleted += delegate { msg.Dispose(); };
            client.SendCompleted +=
              new SendCompletedEventHandler(MailClient_SendCompleted);

            client.Credentials = new NetworkCredential(
              "errorreports",
              "PASSWORD_PLACEHOLDER");

            client.SendAsync(msg, DATAFILE);
        }

        private static void MailClient_SendCompleted(object sender,
          System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                File.Delete((string)e.UserState);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Runs regardless of the send's result or whether the delete succeeded.
            MessageBox.Show("The error was reported! We recommend that you restart the application.", "",
              MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
