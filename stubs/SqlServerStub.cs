// A plain stand-in for SQL Server, which can't be had here. It speaks just enough TDS on loopback
// for Microsoft.Data.SqlClient to log in and run a batch, and hands the SQL to an in-memory SQLite
// database loaded from sql/mbase.sql. A stored procedure is kept as its parameter names and body,
// and `exec NAME 'a','b'` runs that body with the arguments bound as parameters.
using Microsoft.Data.Sqlite;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MBaseStubs
{
    /// <summary>
    /// Serves sql/mbase.sql over TDS on 127.0.0.1, each connection on its own thread.
    /// </summary>
    public sealed class SqlServerStub
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Regex ProcedurePattern = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ExecPattern = new Regex(@"^\s*EXEC(?:UTE)?\s+(\w+)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ArgumentPattern = new Regex(@"'(?:[^']|'')*'|[^,\s]+");

        private readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        private readonly Dictionary<string, (string[] Parameters, string Body)> procedures = new Dictionary<string, (string[], string)>(StringComparer.OrdinalIgnoreCase);
        private TcpListener listener;

        /// <summary>
        /// Loads mbase.sql from the program's folder, then listens on the port.
        /// </summary>
        public void Start(int port)
        {
            db.Open();
            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mbase.sql"));
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0))
            {
                Match procedure = ProcedurePattern.Match(batch);
                if (procedure.Success)
                {
                    string[] parameters = Regex.Matches(procedure.Groups[2].Value, @"@\w+").Select(m => m.Value).ToArray();
                    procedures[procedure.Groups[1].Value] = (parameters, procedure.Groups[3].Value);
                    continue;
                }
                using (SqliteCommand command = new SqliteCommand(batch, db))
                {
                    command.ExecuteNonQuery();
                }
            }

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            Console.WriteLine("SQL Server stand-in: listening on 127.0.0.1:" + port);
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            // An exception that escapes a background thread would end the whole process.
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    while (ReadMessage(stream, out byte type, out byte[] payload))
                    {
                        switch (type)
                        {
                            case 0x12: Send(stream, PreLoginReply()); break;
                            // This stub acknowledges any login without reading the login packet,
                            // so wrong credentials or database names succeed here, whereas SQL
                            // Server rejects them.
                            case 0x10: Send(stream, LoginReply()); break;
                            case 0x01:
                                // The ALL_HEADERS block comes first, its total length in its first 4 bytes.
                                int headers = BinaryPrimitives.ReadInt32LittleEndian(payload);
                                Send(stream, Batch(Encoding.Unicode.GetString(payload, headers, payload.Length - headers)));
                                break;
                            case 0x06: Send(stream, Done(0x0020, 0, 0)); break;
                            // Other message types get an error in this stub, among them the RPC
                            // requests SqlClient sends for parameterized commands and
                            // stored-procedure calls, which SQL Server runs. Only plain text
                            // batches work here.
                            default: Send(stream, Error("TDS message type " + type + " is not supported")); break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SQL Server stand-in: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads one client message, which may span packets; false when the client has closed.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] payload)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    payload = null;
                    return false;
                }
                type = header[0];
                byte[] data = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            }
            while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return true;
        }

        /// <summary>
        /// Sends a reply in packets of at most 4096 bytes, the last one marked end of message.
        /// </summary>
        private static void Send(Stream stream, byte[] reply)
        {
            byte packetId = 1;
            for (int offset = 0; offset < reply.Length; offset += 4088)
            {
                int length = Math.Min(4088, reply.Length - offset);
                byte[] packet = new byte[8 + length];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length >= reply.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = packetId++;
                Array.Copy(reply, offset, packet, 8, length);
                stream.Write(packet);
            }
        }

        private static byte[] PreLoginReply()
        {
            // Options VERSION, ENCRYPTION (0x02, not supported) and MARS (off), then their data.
            return new byte[]
            {
                0x00, 0x00, 0x10, 0x00, 0x06,
                0x01, 0x00, 0x16, 0x00, 0x01,
                0x04, 0x00, 0x17, 0x00, 0x01,
                0xFF,
                0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00,
                0x02,
                0x00
            };
        }

        private static byte[] LoginReply()
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            // ENVCHANGE: the collation, without which parameterized commands fail in the client.
            writer.Write((byte)0xE3);
            writer.Write((ushort)8);
            writer.Write((byte)7);
            writer.Write((byte)5);
            writer.Write(Collation);
            writer.Write((byte)0);
            // LOGINACK: TDS 7.4, then the program's name and version.
            byte[] name = Encoding.Unicode.GetBytes("MBaseStubs");
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            writer.Write((byte)0x01);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)(name.Length / 2));
            writer.Write(name);
            writer.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            writer.Write(Done(0, 0, 0));
            return reply.ToArray();
        }

        /// <summary>
        /// Runs one batch on SQLite and gives its first result as NVARCHAR columns, or its error.
        /// </summary>
        private byte[] Batch(string sql)
        {
            try
            {
                lock (db)
                {
                    using (SqliteCommand command = Command(sql))
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        // Only the first result set goes back, whereas SQL Server returns each
                        // result set of the batch.
                        return Result(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        private SqliteCommand Command(string sql)
        {
            Match exec = ExecPattern.Match(sql);
            // Any batch that is not an exec runs as SQLite SQL, so T-SQL-only syntax fails here
            // although SQL Server would accept it.
            if (!exec.Success) { return new SqliteCommand(sql, db); }

            string name = exec.Groups[1].Value;
            if (!procedures.TryGetValue(name, out (string[] Parameters, string Body) procedure))
            {
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            }
            MatchCollection arguments = ArgumentPattern.Matches(exec.Groups[2].Value);
            if (arguments.Count > procedure.Parameters.Length)
            {
                throw new InvalidOperationException("Procedure or function " + name + " has too many arguments specified.");
            }
            SqliteCommand command = new SqliteCommand(procedure.Body, db);
            for (int i = 0; i < arguments.Count; i++)
            {
                string value = arguments[i].Value;
                if (value.StartsWith("'")) { value = value.Substring(1, value.Length - 2).Replace("''", "'"); }
                // Arguments are bound by position as text, whatever types the procedure declares,
                // and a named argument such as @x='a' is bound as that literal text. SQL Server
                // matches names and converts each value to its parameter's type.
                command.Parameters.AddWithValue(procedure.Parameters[i], value);
            }
            return command;
        }

        private static byte[] Result(SqliteDataReader reader)
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            long rows = 0;
            if (reader.FieldCount > 0)
            {
                // COLMETADATA: every column nullable NVARCHAR(4000).
                writer.Write((byte)0x81);
                writer.Write((ushort)reader.FieldCount);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    writer.Write(0u);
                    writer.Write((ushort)0x0001);
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)8000);
                    writer.Write(Collation);
                    writer.Write((byte)reader.GetName(i).Length);
                    writer.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                }
                while (reader.Read())
                {
                    writer.Write((byte)0xD1);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (reader.IsDBNull(i))
                        {
                            writer.Write((ushort)0xFFFF);
                            continue;
                        }
                        byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                        writer.Write((ushort)value.Length);
                        writer.Write(value);
                    }
                    rows++;
                }
            }
            else
            {
                rows = Math.Max(0, reader.RecordsAffected);
            }
            writer.Write(Done(0x0010, 0x00C1, rows));
            return reply.ToArray();
        }

        private static byte[] Error(string message)
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            byte[] text = Encoding.Unicode.GetBytes(message);
            byte[] server = Encoding.Unicode.GetBytes("MBaseStubs");
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
            // Every error in this stub carries number 50000, state 1 and severity 16, whereas SQL
            // Server reports the number and severity of the actual error.
            writer.Write(50000);
            writer.Write((byte)1);
            writer.Write((byte)16);
            writer.Write((ushort)(text.Length / 2));
            writer.Write(text);
            writer.Write((byte)(server.Length / 2));
            writer.Write(server);
            writer.Write((byte)0);
            writer.Write(0);
            writer.Write(Done(0x0002, 0, 0));
            return reply.ToArray();
        }

        private static byte[] Done(ushort status, ushort command, long rows)
        {
            byte[] done = new byte[13];
            done[0] = 0xFD;
            BinaryPrimitives.WriteUInt16LittleEndian(done.AsSpan(1), status);
            BinaryPrimitives.WriteUInt16LittleEndian(done.AsSpan(3), command);
            BinaryPrimitives.WriteInt64LittleEndian(done.AsSpan(5), rows);
            return done;
        }
    }
}
