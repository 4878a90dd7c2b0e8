/*
 * Sends CIFAccount records through CIFCreation to the host side of the StandIns fixture, then
 * checks the raw request that the host kept. The checks cover the request's length, its big-endian
 * length prefix and single fields, located through the same layout rows the database serves. Field
 * asks SQLSingleton for those rows, so expected offsets follow the layout table. Two tests use
 * WhileHostIsDown: one puts a rejecting listener on the host port, and one checks the connect
 * failure.
 */
using MBaseAccess.Entity;
using SQLDataAccess;
using System;
using System.Buffers.Binary;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MBaseAccess.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, which these tests need because they
    /// reset and read LastRequest and take the host down.
    /// </summary>
    [Collection("StandIns")]
    public class CIFCreationTests
    {
        private readonly StandIns standIns;

        public CIFCreationTests(StandIns standIns)
        {
            this.standIns = standIns;
            // Code page 20838 is not available in .NET without this provider, so Ebcdic would
            // throw.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static CIFAccountResponse Send(CIFAccount cif, string transactionCode)
        {
            return MBasePOCSingleton.Instance.CIFCreation(cif, transactionCode, "TERM01", "REF0001", "MBUSER", "12", "20261213", "101500");
        }

        /// <summary>
        /// The bytes of a field in the request, found by its layout row ('H' for the header).
        /// </summary>
        private static byte[] Field(byte[] request, string messageType, string transactionCode, string fieldName)
        {
            string query = messageType == "H" ? "select * from mbase_msg where MessageType='H'" : "exec mbase_getMessage 'I','" + transactionCode + "'";
            Assert.True(SQLSingleton.Instance.ExecuteSql(query, out DataTable layout, out string error), error);
            DataRow row = layout.Rows.Cast<DataRow>().Single(r => r["FieldName"].ToString() == fieldName);
            int offset = messageType == "H" ? 0 : 666;
            // StartIndex and EndIndex are treated as 1-based and inclusive: an input row with 1
            // and 3 gives request[666..669], which is three bytes.
            return request[(offset + Convert.ToInt32(row["StartIndex"]) - 1)..(offset + Convert.ToInt32(row["EndIndex"]))];
        }

        private static byte[] Ebcdic(string text)
        {
            return Encoding.GetEncoding(20838).GetBytes(text);
        }

        [Fact]
        public void CreateSendsTheLayoutAndIsAccepted()
        {
            CIFAccount cif = new CIFAccount { CFSSNO = "1234567890123", CFBRNN = "12" };

            Assert.NotNull(Send(cif, "1722"));

            byte[] request = standIns.Host.LastRequest;
            // The request is 666 header bytes plus the 386-byte input area for 1722, 1052 bytes in
            // all, so the prefix should hold 1048.
            Assert.Equal(666 + 386, request.Length);
            Assert.Equal(request.Length - 4, BinaryPrimitives.ReadInt32BigEndian(request));
            Assert.Equal(Ebcdic("00012"), Field(request, "H", null, "HDBRNO"));
            Assert.Equal(Ebcdic("1234567890123"), Field(request, "I", "1722", "CFSSNO"));
            Assert.Equal(new byte[] { 0x00, 0x01, 0x2F }, Field(request, "I", "1722", "CFBRNN"));
        }

        [Fact]
        public void UpdateSendsItsLongerLayout()
        {
            Assert.NotNull(Send(new CIFAccount { CFFZIP = "10110" }, "1732"));

            byte[] request = standIns.Host.LastRequest;
            Assert.Equal(666 + 709, request.Length);
            Assert.Equal(Ebcdic("10110"), Field(request, "I", "1732", "CFFZIP"));
        }

        [Fact]
        public void UnknownCodeGivesNullAndSendsNothing()
        {
            // LastRequest is cleared first so that a request kept from an earlier test cannot make
            // the check below pass.
            standIns.Host.LastRequest = null;

            Assert.Null(Send(new CIFAccount(), "9999"));
            Assert.Null(standIns.Host.LastRequest);
        }

        [Fact]
        public void HostDescriptionGivesNullAndMessage()
        {
            standIns.WhileHostIsDown(() =>
            {
                // This listener plays a host that rejects: its reply carries a code and a description.
                TcpListener host = new TcpListener(IPAddress.Loopback, standIns.HostPort);
                host.Start();
                Task reply = Task.Run(() =>
                {
                    using TcpClient client = host.AcceptTcpClient();
                    NetworkStream stream = client.GetStream();
                    byte[] request = new byte[666 + 386];
                    stream.ReadExactly(request);
                    // The reply is the request itself, with the code written at 0-based byte 341
                    // and the description at byte 348, padded to 50 characters.
                    Ebcdic("E000001").CopyTo(request, 341);
                    Ebcdic("CUSTOMER EXISTS".PadRight(50)).CopyTo(request, 348);
                    stream.Write(request);
                    // The library closes its end after the rejection.
                    client.ReceiveTimeout = 5000;
                    // A read of 0 bytes means the client closed. The 5-second timeout makes a
                    // connection left open fault the task instead of hanging it.
                    Assert.Equal(0, stream.Read(new byte[1]));
                });
                try
                {
                    Assert.Null(Send(new CIFAccount(), "1722"));
                    reply.Wait();
                }
                finally
                {
                    host.Stop();
                }
            });

            Assert.StartsWith("Create CIF Detail Error : E000001 CUSTOMER EXISTS", MBasePOCSingleton.Instance.Message);
        }

        [Fact]
        public void HostDownThrows()
        {
            standIns.WhileHostIsDown(() =>
            {
                // Assert.Throws matches the exact type, so a subclass of Exception would fail this
                // test.
                Exception ex = Assert.Throws<Exception>(() => Send(new CIFAccount(), "1722"));
                Assert.StartsWith("Host cannot connect to server 127.0.0.1", ex.Message);
            });
        }
    }
}
