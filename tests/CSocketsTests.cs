using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using CSockets;
using Xunit;

public class CSocketsTests
{
    [Fact]
    public void ClientAndServerExchangePacketsUntilTheClientDisconnects()
    {
        Packet received = null;
        var changes = new List<ClientEvent>();
        // Packets the handler returns are sent back. Addressing the reply to p.StateSocket sends
        // it to the client that sent p.
        var server = new Server(9101, p =>
        {
            received = p;
            return new List<Packet> { new Packet(p.StateSocket, (object)"pong") };
        });
        // ClientChange can fire on a server thread, so every access to changes takes the lock.
        server.ClientChange += (s, e) => { lock (changes) changes.Add(e.ClientState); };
        server.Start();

        var client = new Client(IPAddress.Loopback, 9101);
        var pong = new ManualResetEventSlim();
        client.PacketTransmit += (s, e) =>
        {
            // Calling Equals on the literal keeps this from throwing when ObjectBuffer is null.
            if (e.Direction == PacketDirection.Incoming && "pong".Equals(e.ReceivedPacket.ObjectBuffer))
                pong.Set();
        };
        client.Connect();
        Assert.True(SpinWait.SpinUntil(() => client.IsConnected, 5000));

        client.Send(new Packet(null, new PacketData { DataType = "ping", MainData = 42 }).Buffer);
        Assert.True(pong.Wait(5000));
        var data = (PacketData)received.ObjectBuffer;
        Assert.Equal("ping", data.DataType);
        Assert.Equal(42, data.MainData);

        client.Disconnect();
        // Waits for both events before comparing, so the assertion also checks their order.
        Assert.True(SpinWait.SpinUntil(() => { lock (changes) return changes.Count == 2; }, 5000));
        Assert.Equal(new[] { ClientEvent.Connected, ClientEvent.Disconnected }, changes.ToArray());
        Assert.Empty(server.ClientSockets);

        server.Stop();
    }

    [Fact]
    public void ServerClosingTheConnectionDisconnectsTheClient()
    {
        var server = new Server(9102, p => new List<Packet>());
        server.Start();
        var client = new Client(IPAddress.Loopback, 9102);
        client.Connect();
        Assert.True(SpinWait.SpinUntil(() => client.IsConnected, 5000));

        server.Stop();
        Assert.True(SpinWait.SpinUntil(() => !client.IsConnected, 5000));
    }

    [Fact]
    public void StopWithClientsLeavesTheProcessAlive()
    {
        // Runs in a separate process, where an exception escaping a server thread during Stop
        // would end the process and fail the test.
        Alone.StaysAlive(typeof(CSocketsTests), nameof(StartConnectStop));
    }

    internal static void StartConnectStop()
    {
        // Each round uses a new port, so no server waits for the previous one's port to be
        // released.
        for (int port = 9110; port < 9120; port++)
        {
            var server = new Server(port, p => new List<Packet>());
            server.Start();
            var client = new Client(IPAddress.Loopback, port);
            client.Connect();
            SpinWait.SpinUntil(() => server.ClientSockets.Count == 1, 5000);
            // Lets the accepted connection settle so Stop runs with a live client attached.
            Thread.Sleep(100);
            server.Stop();
        }
    }

    [Fact]
    public void PortOutsideOneTo65535Throws()
    {
        // 0 and 65536 lie just outside 1..65535. Assert.Throws requires exactly Exception, not a
        // subclass.
        Assert.Throws<Exception>(() => new Server(0, null));
        Assert.Throws<Exception>(() => new Client(IPAddress.Loopback, 65536));
    }

    [Fact]
    public void EncryptionRoundTripsDataLongerThanOneBlock()
    {
        var rsa = new RSACryptoServiceProvider(1024);
        // 300 bytes are more than one 1024-bit (128-byte) RSA block can hold, so Encrypt must
        // split the data and Decrypt must join it.
        byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

        byte[] encrypted = Encryption.Encrypt(data, 1024, rsa.ToXmlString(false));

        Assert.NotEqual(data, encrypted);
        Assert.Equal(data, Encryption.Decrypt(encrypted, 1024, rsa.ToXmlString(true)));
    }

    [Fact]
    public void EncryptionWithoutKeyGivesTheBytesBack()
    {
        byte[] data = { 1, 2, 3 };
        // Assert.Same checks that the very same array comes back, not a copy.
        Assert.Same(data, Encryption.Encrypt(data, 1024, null));
        Assert.Same(data, Encryption.Decrypt(data, 1024, null));
    }
}
