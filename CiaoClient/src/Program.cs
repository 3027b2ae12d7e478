/*
 * Starts the WinForms client with a handler for unhandled UI-thread exceptions. If the user
 * agrees, the handler reads report settings from conf.xml, gets the server address by parsing or
 * resolving it, sends the exception, and shows the outcome.
 */
using System;
using System.Net;
using System.Windows.Forms;
using CiaoStuff;

namespace CiaoClient
{
	static class Program
	{
		[STAThread]
		static void Main()
        {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// Subscribed before Application.Run, so UI-thread exceptions reach this handler
			// instead of the default dialog.
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

			Application.Run(new MainClientForm());
		}

		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
			if (MessageBox.Show("Details: " + e.Exception.Message + ".\r\nDo you want to report this error?", "Unhandled exception", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                IPAddress serverAddress;
                // Settings are reloaded from disk at report time, not taken from the running form.
                ClientConfiguration configuration = (ClientConfiguration)Serializer.LoadObject("conf.xml", Serializer.FormatterType.SOAP);

                if (MainClientForm.IsIP(configuration.ReportServer))
                {
                   serverAddress = IPAddress.Parse(configuration.ReportServer);
                }
                else
                {
                    serverAddress = MainClientForm.Resolve(configuration.ReportServer);

                    // A null address means lookup failed, so nothing is sent.
                    if (serverAddress == null)
                    {
                        MessageBox.Show("Could not resolve report server host name", "Error");

                        return;
                    }
                }

                try
                {
                    // If Convert.ToInt32 cannot convert the port, the catch below reports that
                    // error just like a send failure.
                    Report.SendReportToServer(e.Exception, serverAddress, Convert.ToInt32(configuration.ReportPort));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                MessageBox.Show("The error report has been sent! We recommend that you restart the application.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
    }
}
