// Stand-in for SQL Server, which can't be had here: a small TDS server on 127.0.0.1 (a free port) that answers
// PRELOGIN, LOGIN7 and SQL batches for System.Data.SqlClient, and runs each batch on the SQLite database its caller
// hands it. No TLS, transactions, RPC or parameters. Column types: int, datetime and bit, anything else nvarchar.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public sealed class TdsServer : IDisposable
    {
        private static readonly byte[] PreLoginReply = { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 };
        private readonly SqliteConnection database;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public TdsServer(SqliteConnection database)
        {
            this.database = database;
            listener.Start();
            Task.Run(Accept);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var payload = new MemoryStream();
                    var header = new byte[8];
                    while (true)
                    {
                        stream.ReadExactly(header);
                        var body = new byte[(header[2] << 8 | header[3]) - 8];
                        stream.ReadExactly(body);
                        payload.Write(body);
                        if ((header[1] & 0x01) == 0)
                            continue;

                        var message = payload.ToArray();
                        payload.SetLength(0);
                        // Only these three packet types are answered; any other type, such as an
                        // attention, is read and dropped with no reply, where SQL Server would
                        // answer it.
                        if (header[0] == 0x12)
                            Send(stream, PreLoginReply);
                        else if (header[0] == 0x10)
                            Send(stream, LoginReply());
                        else if (header[0] == 0x01)
                        {
                            //the SQL text follows the ALL_HEADERS block, whose length comes first
                            int headersLength = BitConverter.ToInt32(message, 0);
                            Send(stream, RunBatch(Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength)));
                        }
                    }
                }
                catch (Exception)
                {
                    //the client closed the connection
                }
            }
        }

        private static void Send(Stream stream, byte[] reply)
        {
            const int packetBody = 4088;
            for (int offset = 0; offset == 0 || offset < reply.Length; offset += packetBody)
            {
                int length = Math.Min(packetBody, reply.Length - offset);
                bool last = offset + length >= reply.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 });
                stream.Write(reply, offset, length);
            }
        }

        /// <summary>
        /// The login is answered as successful without reading the login packet, so any user name
        /// and password are accepted, unlike SQL Server.
        /// </summary>
        private static byte[] LoginReply()
        {
            var reply = new MemoryStream();
            var writer = new BinaryWriter(reply);
            WriteToken(writer, 0xAD, w =>
            {
                w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                WriteShortText(w, "SqlServer stand-in");
                w.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            });
            WriteDone(writer, 0x0000, 0, 0);
            return reply.ToArray();
        }

        private byte[] RunBatch(string sql)
        {
            var reply = new MemoryStream();
            var writer = new BinaryWriter(reply);
            lock (database)
            {
                try
                {
                    using (var command = database.CreateCommand())
                    {
                        command.CommandText = ToSqlite(sql);
                        using (var reader = command.ExecuteReader())
                        {
                            var types = WriteColumns(writer, reader);
                            long rowCount = 0;
                            while (reader.Read())
                            {
                                writer.Write((byte)0xD1);
                                for (int i = 0; i < types.Length; i++)
                                    WriteValue(writer, types[i], reader, i);
                                rowCount++;
                            }
                            WriteDone(writer, 0x0010, 0xC1, rowCount);
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    // Every SQLite error is sent with the same fixed error number and severity,
                    // discarding any rows already written; SQL Server would report its own error
                    // number instead.
                    reply.SetLength(0);
                    WriteToken(writer, 0xAA, w =>
                    {
                        w.Write(50000);
                        w.Write((byte)1);
                        w.Write((byte)16);
                        w.Write((ushort)ex.Message.Length);
                        w.Write(Encoding.Unicode.GetBytes(ex.Message));
                        WriteShortText(w, "SqlServer stand-in");
                        WriteShortText(w, string.Empty);
                        w.Write(1);
                    });
                    WriteDone(writer, 0x0002, 0, 0);
                }
            }

            return reply.ToArray();
        }

        //SQLite reads [bracketed] names, but neither TOP (n) nor database or schema qualified table names
        private static string ToSqlite(string sql)
        {
            // Because the qualifiers are stripped, every table name resolves in the one SQLite
            // database, whatever database or schema the query names, unlike SQL Server.
            sql = Regex.Replace(sql, @"\b(FROM|JOIN)\s+(?:\[(?:[^\]]|\]\])*\]\.){1,2}(?=\[)", "$1 ", RegexOptions.IgnoreCase);
            var top = Regex.Match(sql, @"\bTOP\s*\(\s*(\d+)\s*\)\s*", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;

            return sql;
        }

        private static string[] WriteColumns(BinaryWriter writer, SqliteDataReader reader)
        {
            var types = new string[reader.FieldCount];
            if (types.Length == 0)
                return types;

            writer.Write((byte)0x81);
            writer.Write((ushort)types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = reader.GetDataTypeName(i).ToUpperInvariant();
                writer.Write(0);
                writer.Write((ushort)0x0001);
                switch (types[i])
                {
                    case "INT":
                    case "INTEGER":
                        writer.Write(new byte[] { 0x26, 0x04 });
                        break;

                    case "DATETIME":
                        writer.Write(new byte[] { 0x6F, 0x08 });
                        break;

                    case "BIT":
                        writer.Write(new byte[] { 0x68, 0x01 });
                        break;

                    default:
                        types[i] = "NVARCHAR";
                        writer.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0x00, 0x00, 0x00 });
                        break;
                }
                WriteShortText(writer, reader.GetName(i));
            }

            return types;
        }

        private static void WriteValue(BinaryWriter writer, string type, SqliteDataReader reader, int i)
        {
            bool isNull = reader.IsDBNull(i);
            switch (type)
            {
                case "INT":
                case "INTEGER":
                    writer.Write((byte)(isNull ? 0 : 4));
                    if (!isNull)
                        writer.Write(reader.GetInt32(i));
                    break;

                case "DATETIME":
                    writer.Write((byte)(isNull ? 0 : 8));
                    if (!isNull)
                    {
                        var value = reader.GetDateTime(i);
                        writer.Write((value.Date - new DateTime(1900, 1, 1)).Days);
                        writer.Write((uint)Math.Round(value.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                    break;

                case "BIT":
                    writer.Write((byte)(isNull ? 0 : 1));
                    if (!isNull)
                        writer.Write(reader.GetBoolean(i));
                    break;

                default:
                    if (isNull)
                    {
                        writer.Write((ushort)0xFFFF);
                        break;
                    }
                    var text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                    writer.Write((ushort)text.Length);
                    writer.Write(text);
                    break;
            }
        }

        private static void WriteToken(BinaryWriter writer, byte token, Action<BinaryWriter> writeBody)
        {
            var body = new MemoryStream();
            writeBody(new BinaryWriter(body));
            writer.Write(token);
            writer.Write((ushort)body.Length);
            writer.Write(body.ToArray());
        }

        private static void WriteDone(BinaryWriter writer, ushort status, ushort command, long rowCount)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write(command);
            writer.Write(rowCount);
        }

        private static void WriteShortText(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
