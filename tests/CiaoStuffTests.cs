using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using CiaoStuff;
using CSockets;
using Xunit;

public class CiaoStuffTests
{
    [Theory]
    [InlineData(Serializer.FormatterType.SOAP)]
    [InlineData(Serializer.FormatterType.Binary)]
    public void SerializerRoundTrips(Serializer.FormatterType format)
    {
        // GetTempFileName creates an empty file, which SaveObject overwrites.
        string file = Path.GetTempFileName();
        Serializer.SaveObject(new PacketData { DataCategory = "round", MainData = "trip" }, file, format);

        var data = (PacketData)Serializer.LoadObject(file, format);

        Assert.Equal("round", data.DataCategory);
        Assert.Equal("trip", data.MainData);
        File.Delete(file);
    }

    [Fact]
    public void LoadObjectOfMissingFileGivesNull()
    {
        // A missing file gives null rather than an exception, whichever format is asked for.
        Assert.Null(Serializer.LoadObject("missing.xml", Serializer.FormatterType.SOAP));
        Assert.Null(Serializer.LoadObject("missing.bin", Serializer.FormatterType.Binary));
    }

    [Fact]
    public void SaveReportWritesIntoExceptions()
    {
        string file = Report.SaveReport(new InvalidOperationException("saved"));

        // The folder is relative, so reports land under the working folder.
        Assert.Equal("Exceptions", Path.GetDirectoryName(file));
        Assert.StartsWith("Exception.", Path.GetFileName(file));
        Assert.Equal("saved", ((Exception)Serializer.LoadObject(file, Serializer.FormatterType.SOAP)).Message);
        File.Delete(file);
    }

    [Fact]
    public void SendReportToServerDeliversTheException()
    {
        var received = new ManualResetEventSlim();
        Exception reported = null;
        var server = new Server(9103, p =>
        {
            reported = p.ObjectBuffer as Exception;
            received.Set();
            return new List<Packet>();
        });
        server.Start();

        Report.SendReportToServer(new InvalidOperationException("reported"), IPAddress.Loopback, 9103);

        // The report travels over a fresh connection on another thread, so the test waits up to 10
        // s for it.
        Assert.True(received.Wait(10000));
        Assert.Equal("reported", reported.Message);
        server.Stop();
    }

    [Fact]
    public void SendReportToServerWhereNothingListensLeavesTheProcessAlive()
    {
        // Nothing listens on 9104. The failed connection must not end the process from a
        // background thread.
        Alone.StaysAlive(typeof(CiaoStuffTests), nameof(SendReportToNowhere));
    }

    internal static void SendReportToNowhere()
    {
        Report.SendReportToServer(new Exception("lost"), IPAddress.Loopback, 9104);
    }

    [Fact]
    public void SendReportToMailAttachesTheFileAndDeletesIt()
    {
        string file = Report.SaveReport(new InvalidOperationException("mailed"));
        using (var sink = new SmtpSink())
        {
            Report.SendReportToMail(file, "admin@localhost", "server@localhost", "localhost", null, null);

            Assert.Contains("mailed", SmtpSink.Attachment(sink.Receive(), "Exception."));
        }
        // The file is deleted only after the send completes, which can be after the sink has the
        // mail, hence the wait.
        Assert.True(SpinWait.SpinUntil(() => !File.Exists(file), 5000));
    }

    [Fact]
    public void SendMailDeliversTheObjectToTheConfiguredServer()
    {
        // Points SendMail at the sink. The variable is process-wide and stays set for the tests
        // that follow.
        Environment.SetEnvironmentVariable("CIAO_SMTP_SERVER", "localhost");
        using (var sink = new SmtpSink())
        {
            Mail.Mail.SendMail(new PacketData { MainData = "mail me" });

            Assert.Contains("mail me", SmtpSink.Attachment(sink.Receive(), "ExceptionData.xml"));
        }
        // The completion handler deletes the file before it shows the notice. Once a form is open,
        // the file must already be gone.
        Assert.True(SpinWait.SpinUntil(() => Application.OpenForms.Count > 0, 10000));
        Form box = Application.OpenForms[0];
        // The box runs on another thread, so it is closed through Invoke.
        box.Invoke(new Action(box.Close));
        Assert.False(File.Exists("ExceptionData.xml"));
    }
}
