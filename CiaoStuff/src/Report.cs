namespace CiaoStuff
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Sockets;
    using CSockets;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Represents an Exception report utility
    /// </summary>
    public static class Report
    {
        /// <summary>
        /// Represents a client which will send the error report to the error report server
        /// </summary>
        private static Client ReportClient;
        /// <summary>
        /// Both fields are static, so a second report replaces the client and packet of the first.
        /// </summary>
        private static Packet ReportPacket;

        /// <summary>
        /// Sends the specified exception report to the specified server
        /// </summary>
        /// <param name="Ex">Exception report</param>
        /// <param name="ServerAddress">Ciao Report Server Address</param>
        /// <param name="ServerPort">Ciao Report Server Port</param>
        public static void SendReportToServer(Exception Ex, IPAddress ServerAddress, int ServerPort)
        {
            // The packet's socket is unused here, because Client.Send builds its own packet from
            // the buffer.
            ReportPacket = new Packet(null,Ex);
            ReportClient = new Client(ServerAddress,ServerPort);
            ReportClient.PropertyChange += new PropertyChangedEventHandler(ReportClient_PropertyChange);
            // Returns before the connection exists. The send happens in
            // ReportClient_PropertyChange.
            ReportClient.Connect();
        }

        static void ReportClient_PropertyChange(object sender, PropertyChangedEventArgs e)
        {
            // The event fires for both true and false, and only a successful connect sends.
            if (e.PropertyName == "IsConnected" && ReportClient.IsConnected)
                ReportClient.Send(ReportPacket.Buffer);
        }

        /// <summary>
        /// Saves the specifed exception report in xml format
        /// </summary>
        /// <param name="Ex">Exception report</param>
        /// <returns>The path of the saved report</returns>
        public static string SaveReport(Exception Ex)
        {
            // DateTime.Now.ToString depends on the culture. '/' becomes '-' and ':' becomes '.' so
            // the text is usable in a file name.
            string FileName = DateTime.Now.ToString();
            FileName = "Exception." + FileName + ".xml";
            FileName = FileName.Replace("/", "-").Replace(":", ".");
            FileName = Path.Combine("Exceptions", FileName);
            // "Exceptions" is resolved against the current directory.
            if (!Directory.Exists("Exceptions"))
            {
                Directory.CreateDirectory("Exceptions");
            }
            Serializer.SaveObject(Ex, FileName, Serializer.FormatterType.SOAP);
            return FileName;
        }

        /// <summary>
        /// Sends an xml file to the specifed email,you have to specify sender email,smtp server address,username and password
        /// </summary>
        /// <param name="FileName">The xml file</param>
        /// <param name="TargetEmail">The target email</param>
        /// <param name="SenderEmail">The sender email</param>
        /// <param name="SmtpServer">The SMTP server address</param>
        /// <param name="UserName">The SMTP server username</param>
        /// <param name="Password">The SMTP server password</param>
        public static void SendReportToMail(string FileName,string TargetEmail,string SenderEmail,string SmtpServer,string UserName,string Password)
        {
            SmtpClient MailClient = new SmtpClient(SmtpServer);
            MailMessage Message = new MailMessage(SenderEmail, TargetEmail, "Ciao Report", "This is an automated message send from Ciao Report server");
            Message.Attachments.Add(new Attachment(FileName));
            // Credentials are set only when either value is given. HandlePacket passes both as
            // null when authentication is off.
            if (UserName != null || Password != null)
            {
                MailClient.Credentials = new NetworkCredential(UserName, Password);
            }
            MailClient.SendCompleted += new SendCompletedEventHandler(MailClient_SendCompleted);
            // UserState carries the message and the file name so the completion handler can
            // dispose and delete them.
            MailClient.SendAsync(Message, new object[] { Message, FileName });
        }

        static void MailClient_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((MailMessage)((object[])e.UserState).GetValue(0)).Dispose();
            // The file is deleted whether or not the send succeeded.
            File.Delete((string)((object[])e.UserState).GetValue(1));
            if (e.Error != null)
            {
                MessageBox.Show("Failed to transmit report.\r\nDetails: " + e.Error.Message, "Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
