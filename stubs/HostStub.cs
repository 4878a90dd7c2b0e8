// A plain stand-in for the MBase core-banking host, which can't be had here. It is not the host:
// it reads one request a connection, prints it, keeps it, and echoes it back with EBCDIC blanks
// over the response code and description, so that the request is accepted.
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MBaseStubs
{
    /// <summary>
    /// Listens on 127.0.0.1 and answers each request as an accepting host would.
    /// </summary>
    public sealed class HostStub
    {
        private TcpListener listener;
        private Thread thread;

        /// <summary>
        /// The last request received whole, or null.
        /// </summary>
        public byte[] LastRequest { get; set; }

        public void Start(int port)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
            Console.WriteLine("host stand-in: listening on 127.0.0.1:" + port);
        }

        public void Stop()
        {
            listener.Stop();
            thread.Join();
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // stopped
                }
                try
                {
                    client.ReceiveTimeout = 10000;
                    Serve(client.GetStream());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("host stand-in: " + ex.Message);
                }
                finally
                {
                    client.Close();
                }
            }
        }

        private void Serve(NetworkStream stream)
        {
            // The first 4 bytes, big-endian, carry the request's length less those 4. A connection
            // that is closed before them, as VerifyCitizenID's is, sends no request.
            byte[] length = new byte[4];
            if (stream.ReadAtLeast(length, 4, false) < 4) { return; }
            byte[] request = new byte[4 + BinaryPrimitives.ReadInt32BigEndian(length)];
            length.CopyTo(request, 0);
            stream.ReadExactly(request, 4, request.Length - 4);
            LastRequest = request;

            string text = Encoding.GetEncoding(20838).GetString(request);
            Console.WriteLine("host stand-in: request of " + request.Length + " bytes: " + new string(text.Select(c => char.IsControl(c) ? '.' : c).ToArray()));

            // 0-based bytes 341 to 347 hold the response code and 348 to 397 the description.
            byte[] reply = (byte[])request.Clone();
            for (int i = 341; i <= 397 && i < reply.Length; i++) { reply[i] = 0x40; }
            stream.Write(reply, 0, reply.Length);
        }
    }
}
