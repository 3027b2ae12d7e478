using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CiaoClient;
using CiaoStuff;
using CSockets;
using Xunit;

public class ClientTests
{
    [Fact]
    public void IsIPAndResolveTellAddressesFromHostNames()
    {
        Assert.True(MainClientForm.IsIP("127.0.0.1"));
        Assert.False(MainClientForm.IsIP("localhost"));
        Assert.Equal(AddressFamily.InterNetwork, MainClientForm.Resolve("localhost").AddressFamily);
        // Names ending in .invalid never resolve, so this checks that Resolve gives null instead
        // of throwing.
        Assert.Null(MainClientForm.Resolve("no-such-host.invalid"));
    }

    [Fact]
    public void ShippedConfigurationNamesTheReportServer()
    {
        // The path is relative, so the working folder must contain client/conf.xml. Both values
        // are stored as strings.
        var configuration = (ClientConfiguration)Serializer.LoadObject("client/conf.xml", Serializer.FormatterType.SOAP);

        Assert.Equal("localhost", configuration.ReportServer);
        Assert.Equal("9000", configuration.ReportPort);
    }

    [Fact]
    public void ConnectReachesTheServer()
    {
        var connected = new ManualResetEventSlim();
        var server = new Server(9106, p => new List<Packet>());
        server.ClientChange += (s, e) => { if (e.ClientState == ClientEvent.Connected) connected.Set(); };
        server.Start();
        using (var form = new MainClientForm())
        {
            form.Show();
            string shown = null;
            // A bad port makes the click show a modal box that blocks PerformClick. The timer
            // ticks inside that box's message loop, records its title and closes it.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) => { timer.Stop(); Form box = Application.OpenForms.Cast<Form>().Last(); shown = box.Text; box.Close(); };
            timer.Start();
            // Controls["port"] looks the control up by Name.
            form.Controls["port"].Text = "abc";
            // Single requires the form to have exactly one Button.
            form.Controls.OfType<Button>().Single().PerformClick();
            Assert.Equal("Error", shown);

            form.Controls["port"].Text = "9106";
            form.Controls.OfType<Button>().Single().PerformClick();

            Assert.True(connected.Wait(5000));
            form.Close();
        }
        server.Stop();
    }
}
