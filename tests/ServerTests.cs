using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using CiaoServer;
using CiaoStuff;
using CSockets;
using Xunit;

public class ServerTests
{
    [Fact]
    public void ConnectedClientIsListedUntilItDisconnects()
    {
        using (var form = new MainServerForm())
        {
            form.Show();
            ListView list = form.Controls.OfType<ListView>().Single();
            // The shown form listens on 9000, which is why every test here needs that port free.
            var client = new Client(IPAddress.Loopback, 9000);
            client.Connect();

            // The list is filled through messages to the form's thread, so the condition is polled
            // while pumping.
            Assert.True(WhilePumping(() => list.Items.Count == 1));
            Assert.Equal(new[] { "Anonymous", "127.0.0.1", "None" },
                list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

            client.Disconnect();
            Assert.True(WhilePumping(() => list.Items.Count == 0));
            form.Close();
        }
    }

    [Fact]
    public void ErrorReportIsSavedAndMailed()
    {
        using (var sink = new SmtpSink())
        using (var form = new MainServerForm())
        {
            form.Show();
            // The report is sent from a separate process. The form in this process receives it,
            // saves it and mails it to the sink.
            Alone.StaysAlive(typeof(ServerTests), nameof(SendReport));

            string mail = sink.Receive();
            Assert.Contains("To: reports@localhost", mail);
            // The leading quote requires the file name to be quoted in the attachment header.
            Assert.Contains("report from a client", SmtpSink.Attachment(mail, "\"Exception."));
            form.Close();
        }
    }

    internal static void SendReport()
    {
        Report.SendReportToServer(new InvalidOperationException("report from a client"), IPAddress.Loopback, 9000);
    }

    private static bool WhilePumping(Func<bool> condition)
    {
        // DoEvents runs the messages queued for forms on this thread between checks.
        return SpinWait.SpinUntil(() => { Application.DoEvents(); return condition(); }, 5000);
    }
}
