// Stand-in for SQL Server, which can't be had on these machines. It speaks as much of the TDS
// protocol (MS-TDS) as System.Data.SqlClient needs for what this plug-in does: pre-login without
// encryption, login, SQL batches and sp_executesql calls. Every statement runs on SQLite, through
// Microsoft.Data.Sqlite, on one database file; the T-SQL that SQLite lacks is translated first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        private const byte IntN = 0x26, DateTimeN = 0x6F, NVarChar = 0xE7, VarBinary = 0xA5, Binary = 0xAD, NText = 0x63;

        private readonly TcpListener listener;
        private readonly string connectionString;

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private TdsServer(int port, string databaseFile)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString();
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Runs the script, if one is given, on the database, then listens on the loopback port
        /// (0 takes a free one).
        /// </summary>
        public static TdsServer Start(int port, string databaseFile, string scriptFile)
        {
            TdsServer server = new TdsServer(port, databaseFile);
            if (scriptFile != null)
            {
                using (SqliteConnection db = new SqliteConnection(server.connectionString))
                {
                    db.Open();
                    new SqliteCommand(Translate(File.ReadAllText(scriptFile)), db).ExecuteNonQuery();
                }
            }
            server.listener.Start();
            new Thread(server.AcceptClients) { IsBackground = true }.Start();
            return server;
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// T-SQL that SQLite lacks: truncate table, which also restarts the identity, and identity
        /// columns.
        /// </summary>
        private static string Translate(string sql)
        {
            // Only these two forms are rewritten; all other T-SQL reaches SQLite as written and
            // fails there wherever SQLite lacks it, where SQL Server would run it.
            sql = Regex.Replace(sql, @"\btruncate\s+table\s+\[?(\w+)\]?", "delete from [$1]; delete from sqlite_sequence where name = '$1'", RegexOptions.IgnoreCase);
            // The seed and increment of identity(seed, increment) are dropped, so keys start at 1
            // and step by 1 whatever the script asks for, unlike SQL Server.
            return Regex.Replace(sql, @"\bint\s+identity\s*(\(\s*\d+\s*,\s*\d+\s*\))?\s+primary\s+key", "integer primary key autoincrement", RegexOptions.IgnoreCase);
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (SqliteConnection db = new SqliteConnection(connectionString))
            {
                db.Open();
                try
                {
                    while (true)
                    {
                        byte type = ReadMessage(stream, out byte[] payload);
                        MemoryStream answer = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(answer);
                        try
                        {
                            Answer(w, db, type, payload);
                        }
                        catch (Exception e)
                        {
                            // A failed request answers with the error alone.
                            answer.SetLength(0);
                            WriteError(w, e.Message);
                        }
                        Send(stream, answer.ToArray());
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private static void Answer(BinaryWriter w, SqliteConnection db, byte type, byte[] payload)
        {
            switch (type)
            {
                case 0x12: // pre-login: version 15.0, encryption not supported
                    w.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02 });
                    break;
                // Any login is accepted: the payload, with its user name and password, is never
                // read, whereas SQL Server checks the credentials.
                case 0x10: // login: the collation, LOGINACK, DONE
                    w.Write((byte)0xE3);
                    w.Write((ushort)8);
                    w.Write(new byte[] { 7, 5 });
                    w.Write(Collation);
                    w.Write((byte)0);
                    byte[] name = Encoding.Unicode.GetBytes("SqlServerStandIn");
                    w.Write((byte)0xAD);
                    w.Write((ushort)(10 + name.Length));
                    w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
                    w.Write(name);
                    w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                    WriteDone(w, 0, 0, 0);
                    break;
                case 0x01: // SQL batch
                    int headers = BitConverter.ToInt32(payload, 0);
                    Execute(w, db, Encoding.Unicode.GetString(payload, headers, payload.Length - headers), new List<SqliteParameter>());
                    break;
                case 0x03: // RPC: sp_executesql
                    ExecuteRpc(w, db, payload);
                    break;
                // Other request types, an attention that cancels a running command among them, get
                // an error answer here instead of what SQL Server would send.
                default:
                    throw new NotSupportedException("Request type " + type + " is not supported.");
            }
        }

        /// <summary>
        /// Joins a request's packets until end-of-message and returns its type.
        /// </summary>
        private static byte ReadMessage(Stream stream, out byte[] payload)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            }
            while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return header[0];
        }

        private static void Send(Stream stream, byte[] data)
        {
            const int size = 4088;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += size)
            {
                int length = Math.Min(size, data.Length - offset);
                bool last = offset + length >= data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(data, offset, length);
            }
        }

        /// <summary>
        /// sp_executesql: the statement, the declarations, then the parameters by name.
        /// </summary>
        private static void ExecuteRpc(BinaryWriter w, SqliteConnection db, byte[] payload)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(payload));
            r.BaseStream.Position = r.ReadInt32();
            ushort procName = r.ReadUInt16();
            ushort procId = procName == 0xFFFF ? r.ReadUInt16() : (ushort)0;
            // A call that names its procedure instead of giving an id is refused as well, though
            // SQL Server would run it.
            if (procId != 10)
            {
                throw new NotSupportedException("Only sp_executesql is supported.");
            }
            r.ReadUInt16();
            string statement = null;
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            for (int i = 0; r.BaseStream.Position < payload.Length; i++)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                byte status = r.ReadByte();
                object value = ReadValue(r);
                if (i == 0)
                {
                    statement = (string)value;
                }
                else if (i > 1 && (status & 0x02) == 0) // 0x02: no value supplied, left to its default
                {
                    parameters.Add(new SqliteParameter(name, value));
                }
            }
            Execute(w, db, statement, parameters);
        }

        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case IntN:
                case DateTimeN:
                    r.ReadByte();
                    switch (r.ReadByte())
                    {
                        case 0: return DBNull.Value;
                        case 1: return r.ReadByte();
                        case 2: return r.ReadInt16();
                        case 4: return r.ReadInt32();
                        default:
                            if (type == IntN)
                            {
                                return r.ReadInt64();
                            }
                            int days = r.ReadInt32();
                            return BaseDate.AddDays(days).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
                    }
                case NText:
                    r.ReadInt32();
                    r.ReadBytes(5);
                    int length = r.ReadInt32();
                    return length < 0 ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
                case NVarChar:
                case VarBinary:
                case Binary:
                    ushort maxLength = r.ReadUInt16();
                    if (type == NVarChar)
                    {
                        r.ReadBytes(5);
                    }
                    byte[] data = maxLength == 0xFFFF ? ReadPlp(r) : ReadShortBytes(r);
                    if (data == null)
                    {
                        return DBNull.Value;
                    }
                    return type == NVarChar ? Encoding.Unicode.GetString(data) : data;
                // Parameters of any other TDS type, such as bit, float or decimal, are refused
                // here, while SQL Server accepts them.
                default:
                    throw new NotSupportedException("Parameter type " + type + " is not supported.");
            }
        }

        private static byte[] ReadShortBytes(BinaryReader r)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : r.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
            {
                data.Write(r.ReadBytes((int)chunk));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Runs the statements on SQLite and writes each result set, then a DONE with the rows
        /// affected.
        /// </summary>
        private static void Execute(BinaryWriter w, SqliteConnection db, string sql, List<SqliteParameter> parameters)
        {
            using (SqliteCommand cmd = new SqliteCommand(Translate(sql), db))
            {
                cmd.Parameters.AddRange(parameters);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteResultSet(w, reader);
                        }
                    }
                    while (reader.NextResult());
                    int affected = reader.RecordsAffected;
                    // A single DONE ends the whole batch, where SQL Server sends one for each
                    // statement.
                    WriteDone(w, (ushort)(affected >= 0 ? 0x10 : 0), 0, Math.Max(affected, 0));
                }
            }
        }

        private static void WriteResultSet(BinaryWriter w, SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            string[] declared = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                declared[i] = reader.GetDataTypeName(i).ToLowerInvariant();
            }
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }

            w.Write((byte)0x81);
            w.Write((ushort)reader.FieldCount);
            byte[] types = new byte[reader.FieldCount];
            byte[] sizes = new byte[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                object first = rows.Select(row => row[i]).FirstOrDefault(value => value != DBNull.Value);
                string decl = declared[i];
                w.Write(0u);
                w.Write((ushort)0x0001);
                if (decl.Contains("date"))
                {
                    types[i] = DateTimeN;
                    sizes[i] = 8;
                }
                else if (first is long || (first == null && decl.Contains("int")))
                {
                    types[i] = IntN;
                    // A smallint or bigint column goes out as an 8-byte integer, and so does a bit
                    // column that holds integers, so the client reads Int64 where SQL Server would
                    // give Int16 or Boolean.
                    sizes[i] = (byte)(decl == "tinyint" ? 1 : decl == "int" || decl == "integer" ? 4 : 8);
                }
                else
                {
                    bool binary = first is byte[] || (first == null && (decl.Contains("binary") || decl.Contains("blob") || decl.Contains("image")));
                    // Every other value, SQLite REAL values included, goes out as nvarchar(max)
                    // text, so 1.5 reaches the client as the string "1.5" where SQL Server would
                    // send a numeric type.
                    types[i] = binary ? VarBinary : NVarChar;
                }
                w.Write(types[i]);
                if (sizes[i] != 0)
                {
                    w.Write(sizes[i]);
                }
                else
                {
                    w.Write((ushort)0xFFFF);
                    if (types[i] == NVarChar)
                    {
                        w.Write(Collation);
                    }
                }
                WriteBVarChar(w, reader.GetName(i));
            }

            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    WriteValue(w, types[i], sizes[i], row[i]);
                }
            }
            WriteDone(w, 0x11, 0xC1, rows.Count);
        }

        private static void WriteValue(BinaryWriter w, byte type, byte size, object value)
        {
            if (value == DBNull.Value)
            {
                if (size != 0)
                {
                    w.Write((byte)0);
                }
                else
                {
                    w.Write(ulong.MaxValue);
                }
                return;
            }
            if (size != 0)
            {
                w.Write(size);
            }
            switch (type)
            {
                case IntN:
                    long number = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    w.Write(BitConverter.GetBytes(number), 0, size);
                    break;
                case DateTimeN:
                    DateTime time = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    w.Write((time.Date - BaseDate).Days);
                    w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                default:
                    byte[] data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    w.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        w.Write(data.Length);
                        w.Write(data);
                    }
                    w.Write(0);
                    break;
            }
        }

        /// <summary>
        /// Status 0x01 says more follows, 0x02 an error, 0x10 that the count is valid.
        /// </summary>
        private static void WriteDone(BinaryWriter w, ushort status, ushort command, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        /// <summary>
        /// An ERROR token of class 16, which the client raises as SqlException, then the DONE.
        /// </summary>
        private static void WriteError(BinaryWriter w, string message)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter b = new BinaryWriter(body);
            // Every failure is sent with the same fixed number and state and with SQLite's own
            // message text, so SqlException.Number cannot tell errors apart as it does against SQL
            // Server.
            b.Write(50000);
            b.Write(new byte[] { 1, 16 });
            b.Write((ushort)message.Length);
            b.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(b, "SqlServerStandIn");
            WriteBVarChar(b, "");
            b.Write(1);
            w.Write((byte)0xAA);
            w.Write((ushort)body.Length);
            w.Write(body.ToArray());
            WriteDone(w, 0x02, 0, 0);
        }

        private static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
