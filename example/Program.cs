using System;
using System.Security.Cryptography;
using CSockets;

namespace Example
{
    /// <summary>
    /// Encrypts a packet, reads it back and mails its data as an error report.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            PacketData data = new PacketData();
            data.DataType = "Example";
            data.MainData = "Hello from Ciao";
            Packet packet = new Packet(null, data);

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
            // Only the public key is needed to encrypt. Decrypting takes the private key that
            // ToXmlString(true) includes.
            byte[] encrypted = Encryption.Encrypt(packet.Buffer, 1024, rsa.ToXmlString(false));
            byte[] decrypted = Encryption.Decrypt(encrypted, 1024, rsa.ToXmlString(true));
            // The decrypted bytes are read back as a packet. The cast holds because a PacketData
            // went in.
            PacketData received = (PacketData)new Packet(null, decrypted).ObjectBuffer;
            Console.WriteLine("Encrypted {0} bytes into {1}", packet.Buffer.Length, encrypted.Length);
            Console.WriteLine("Decrypted: {0} {1}", received.DataType, received.MainData);

            Mail.Mail.SendMail(received);
            Console.WriteLine("Mailing the data; press Enter to quit.");
            // Keeps the process running while the asynchronous send finishes and the completion
            // handler deletes the file.
            Console.ReadLine();
        }
    }
}
