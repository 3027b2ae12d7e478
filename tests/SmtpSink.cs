using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The tests share loopback port 25, the server's port and the working folder: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// SMTP server on loopback port 25 that takes one mail and gives back what it got.
/// </summary>
sealed class SmtpSink : IDisposable
{
    /// <summary>
    /// Port 25 must be free, and some systems allow binding it only with extra privileges.
    /// </summary>
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 25);

    public SmtpSink()
    {
        listener.Start();
    }

    /// <summary>
    /// Waits for one mail and returns its message text.
    /// </summary>
    public string Receive()
    {
        // Each Receive accepts exactly one connection and reads one mail.
        var accept = listener.AcceptTcpClientAsync();
        if (!accept.Wait(20000))
            throw new TimeoutException("No mail reached the sink.");
        using (TcpClient client = accept.Result)
        {
            // A stalled sender makes ReadLine fail after 20 s instead of hanging the test.
            client.ReceiveTimeout = 20000;
            var reader = new StreamReader(client.GetStream());
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var message = new StringBuilder();
            bool inData = false;
            writer.WriteLine("220 sink");
            // Minimal SMTP dialogue: DATA gets 354, QUIT ends it, and every other command,
            // including the lone "." that ends the data, gets 250. Dot-stuffed lines are kept as
            // they arrive.
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                if (inData && line == ".")
                    inData = false;
                else if (inData)
                {
                    // ReadLine strips CRLF, so the text is rejoined with '\n', which the pattern
                    // in Attachment relies on.
                    message.Append(line).Append('\n');
                    continue;
                }
                else if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                {
                    inData = true;
                    writer.WriteLine("354 go on");
                    continue;
                }
                else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                    break;
                writer.WriteLine("250 ok");
            }
            return message.ToString();
        }
    }

    /// <summary>
    /// The decoded content of the mail's attachment whose file name starts with the given text.
    /// </summary>
    public static string Attachment(string mail, string fileName)
    {
        // Takes the rest of the filename line, then a blank line, then the base64 body up to the
        // next boundary. Base64 has no '-', so [^-]* stops there. The filename must be the last
        // header line of its part.
        Match attachment = Regex.Match(mail, "filename=\"?" + Regex.Escape(fileName) + "[^\n]*\n\n([^-]*)\n--");
        Assert.True(attachment.Success, "No attachment " + fileName + " in:\n" + mail);
        // FromBase64String skips the '\n' between body lines.
        return Encoding.UTF8.GetString(Convert.FromBase64String(attachment.Groups[1].Value));
    }

    public void Dispose()
    {
        listener.Stop();
    }
}
