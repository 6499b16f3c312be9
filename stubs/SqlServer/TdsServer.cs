// Stand-in for SQL Server: a server on 127.0.0.1 speaking the part of TDS (7.2-7.4) that Mono's
// SqlClient uses: pre-login (no encryption), a login with a SQL login of the table file (a wrong
// name or password, an unknown database or a Windows login is refused as SQL Server refuses it),
// SQL batches and sp_executesql calls, and result sets of nvarchar, int and datetime columns.
// SqlTables answers the statements from the table file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CysaRix.SqlServer
{
    public static class TdsServer
    {
        private static TcpListener s_listener;

        /// <summary>Starts the server on 127.0.0.1 and the port, answering from the table file.</summary>
        public static void Start(int port, string tablesFile)
        {
            SqlTables tables = SqlTables.Load(tablesFile);
            s_listener = new TcpListener(IPAddress.Loopback, port);
            s_listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = s_listener.AcceptTcpClient();
                    new Thread(() => new Connection(client, tables).Run()) { IsBackground = true, Name = "SQL Server connection" }.Start();
                }
            }) { IsBackground = true, Name = "SQL Server stand-in" }.Start();
        }

        private sealed class Connection
        {
            private readonly TcpClient _client;
            private readonly NetworkStream _stream;
            private readonly SqlTables _tables;
            private string _database = "master";
            private int _packetSize = 4096;
            private uint _version = 0x74000004;

            internal Connection(TcpClient client, SqlTables tables)
            {
                _client = client;
                _stream = client.GetStream();
                _tables = tables;
            }

            internal void Run()
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = Read(out type);
                        if (message == null)
                        {
                            break;
                        }
                        switch (type)
                        {
                            // The client's pre-login message is never read, and the reply offers
                            // no encryption whatever the client asks, whereas SQL Server
                            // negotiates encryption when the client requires it.
                            case 0x12: PreLogin(); break;
                            case 0x10: if (!Login(message)) return; break;
                            case 0x01: Batch(Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message))); break;
                            case 0x03: Rpc(message); break;
                            case 0x06: Send(Done(0xFD, 0x0020, 0, 0)); break;
                            default: return;
                        }
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    _client.Close();
                }
            }

            /// <summary>A message of the client (its packets' data up to end of message); null when the client has gone.</summary>
            private byte[] Read(out byte type)
            {
                MemoryStream message = new MemoryStream();
                type = 0;
                while (true)
                {
                    byte[] header = ReadExactly(8);
                    if (header == null)
                    {
                        return null;
                    }
                    type = header[0];
                    int length = (header[2] << 8) | header[3];
                    byte[] data = ReadExactly(length - 8);
                    if (data == null)
                    {
                        return null;
                    }
                    message.Write(data, 0, data.Length);
                    if ((header[1] & 0x01) != 0)
                    {
                        return message.ToArray();
                    }
                }
            }

            private byte[] ReadExactly(int count)
            {
                byte[] buffer = new byte[count];
                for (int read = 0; read < count;)
                {
                    int n = _stream.Read(buffer, read, count - read);
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
                return buffer;
            }

            /// <summary>Sends a reply (tabular result) in packets of the negotiated size.</summary>
            private void Send(byte[] data)
            {
                int max = _packetSize - 8, offset = 0;
                byte id = 1;
                do
                {
                    int length = Math.Min(max, data.Length - offset);
                    bool last = offset + length >= data.Length;
                    byte[] packet = new byte[length + 8];
                    packet[0] = 0x04;
                    packet[1] = (byte)(last ? 0x01 : 0x00);
                    packet[2] = (byte)((length + 8) >> 8);
                    packet[3] = (byte)(length + 8);
                    packet[6] = id++;
                    Array.Copy(data, offset, packet, 8, length);
                    _stream.Write(packet, 0, packet.Length);
                    offset += length;
                }
                while (offset < data.Length);
            }

            /// <summary>Version 11.0, no encryption, no instance, no MARS.</summary>
            private void PreLogin()
            {
                byte[][] options = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
                MemoryStream reply = new MemoryStream();
                int offset = options.Length * 5 + 1;
                for (int i = 0; i < options.Length; i++)
                {
                    reply.WriteByte((byte)i);
                    reply.WriteByte((byte)(offset >> 8));
                    reply.WriteByte((byte)offset);
                    reply.WriteByte((byte)(options[i].Length >> 8));
                    reply.WriteByte((byte)options[i].Length);
                    offset += options[i].Length;
                }
                reply.WriteByte(0xFF);
                foreach (byte[] option in options)
                {
                    reply.Write(option, 0, option.Length);
                }
                Send(reply.ToArray());
            }

            private static string Field(byte[] login, int index)
            {
                int at = 36 + index * 4;
                int offset = BitConverter.ToUInt16(login, at), length = BitConverter.ToUInt16(login, at + 2);
                return Encoding.Unicode.GetString(login, offset, length * 2);
            }

            private bool Login(byte[] login)
            {
                uint version = BitConverter.ToUInt32(login, 4);
                if (version == 0x72090002 || version == 0x730B0003 || version == 0x74000004)
                {
                    _version = version;
                }
                _packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(login, 8)));
                string user = Field(login, 1);
                int offset = BitConverter.ToUInt16(login, 36 + 8), length = BitConverter.ToUInt16(login, 36 + 10);
                byte[] password = new byte[length * 2];
                for (int i = 0; i < password.Length; i++)
                {
                    byte b = (byte)(login[offset + i] ^ 0xA5);
                    password[i] = (byte)((b << 4) | (b >> 4));
                }
                string database = Field(login, 8);
                MemoryStream reply = new MemoryStream();
                // Integrated (Windows) logins are always refused here, whereas SQL Server accepts
                // them from a trusted domain.
                if ((login[25] & 0x80) != 0)
                {
                    Write(reply, Error(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication."));
                    Write(reply, Done(0xFD, 0x0002, 0, 0));
                    Send(reply.ToArray());
                    return false;
                }
                if (!_tables.CheckLogin(user, Encoding.Unicode.GetString(password)))
                {
                    Write(reply, Error(18456, 14, "Login failed for user '" + user + "'."));
                    Write(reply, Done(0xFD, 0x0002, 0, 0));
                    Send(reply.ToArray());
                    return false;
                }
                if (database.Length > 0 && !_tables.HasDatabase(database))
                {
                    Write(reply, Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed."));
                    Write(reply, Done(0xFD, 0x0002, 0, 0));
                    Send(reply.ToArray());
                    return false;
                }
                // An empty database name opens master here, whereas SQL Server opens the login's
                // default database, which need not be master.
                _database = database.Length > 0 ? database : "master";
                Write(reply, EnvChange(1, _database, "master"));
                Write(reply, EnvChange(4, _packetSize.ToString(), "4096"));
                Write(reply, Token(0xE3, new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }));
                MemoryStream ack = new MemoryStream();
                ack.WriteByte(1);
                ack.Write(new[] { (byte)(_version >> 24), (byte)(_version >> 16), (byte)(_version >> 8), (byte)_version }, 0, 4);
                BVarChar(ack, "Microsoft SQL Server");
                ack.Write(new byte[] { 11, 0, 0x0B, 0xB8 }, 0, 4);
                Write(reply, Token(0xAD, ack.ToArray()));
                Write(reply, Done(0xFD, 0, 0, 0));
                Send(reply.ToArray());
                return true;
            }

            private static int HeadersLength(byte[] message)
            {
                return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
            }

            private void Batch(string sql)
            {
                Send(Answer(sql, new Dictionary<string, string>(), false));
            }

            /// <summary>sp_executesql: the statement and its parameters' values (nvarchar).</summary>
            private void Rpc(byte[] message)
            {
                int at = HeadersLength(message);
                int nameLength = BitConverter.ToUInt16(message, at);
                at += 2;
                // The procedure's name or number is skipped unread, so every RPC is run as
                // sp_executesql: its first parameter as the statement and its second as the
                // declarations naming the rest. SQL Server runs the procedure that is named.
                if (nameLength == 0xFFFF)
                {
                    at += 2;
                }
                else
                {
                    at += nameLength * 2;
                }
                at += 2;
                List<string> values = new List<string>();
                List<string> names = new List<string>();
                while (at < message.Length)
                {
                    int n = message[at++];
                    names.Add(Encoding.Unicode.GetString(message, at, n * 2));
                    at += n * 2 + 1;
                    values.Add(ReadValue(message, ref at));
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (values.Count >= 2 && values[1] != null)
                {
                    string[] declared = values[1].Split(',');
                    for (int i = 0; i < declared.Length && i + 2 < values.Count; i++)
                    {
                        string name = names[i + 2].Length > 0 ? names[i + 2] : declared[i].Trim().Split(' ')[0];
                        parameters[name] = values[i + 2];
                    }
                }
                Send(Answer(values.Count > 0 ? values[0] : string.Empty, parameters, true));
            }

            /// <summary>A parameter's value: nvarchar/nchar (also as MAX), varchar, int.</summary>
            private static string ReadValue(byte[] message, ref int at)
            {
                byte type = message[at++];
                switch (type)
                {
                    case 0xE7:
                    case 0xEF:
                    case 0xA7:
                    case 0xAF:
                        int max = BitConverter.ToUInt16(message, at);
                        at += 2 + 5;
                        // The non-Unicode types are decoded as UTF-8, whereas SQL Server reads
                        // them in the code page of their collation.
                        Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.UTF8;
                        if (max == 0xFFFF)
                        {
                            long total = BitConverter.ToInt64(message, at);
                            at += 8;
                            if (total == -1)
                            {
                                return null;
                            }
                            MemoryStream data = new MemoryStream();
                            for (int chunk = BitConverter.ToInt32(message, at); chunk != 0; chunk = BitConverter.ToInt32(message, at))
                            {
                                data.Write(message, at + 4, chunk);
                                at += 4 + chunk;
                            }
                            at += 4;
                            return encoding.GetString(data.ToArray());
                        }
                        int length = BitConverter.ToUInt16(message, at);
                        at += 2;
                        if (length == 0xFFFF)
                        {
                            return null;
                        }
                        string text = encoding.GetString(message, at, length);
                        at += length;
                        return text;
                    case 0x26:
                        at++;
                        int size = message[at++];
                        long value = size == 1 ? message[at] : size == 2 ? BitConverter.ToInt16(message, at) : size == 4 ? BitConverter.ToInt32(message, at) : size == 8 ? BitConverter.ToInt64(message, at) : 0;
                        at += size;
                        return size == 0 ? null : value.ToString();
                    default:
                        // Any other parameter type throws IOException, which Run catches by
                        // closing the connection with no reply, whereas SQL Server accepts many
                        // more types.
                        throw new IOException("Parameter type " + type + " is not supported.");
                }
            }

            /// <summary>The statement's result set (or its error), then done.</summary>
            private byte[] Answer(string sql, Dictionary<string, string> parameters, bool procedure)
            {
                MemoryStream reply = new MemoryStream();
                SqlResult result;
                try
                {
                    result = _tables.Execute(_database, sql, parameters);
                }
                catch (SqlTables.SqlError e)
                {
                    Write(reply, Error(e.Number, 16, e.Message));
                    Write(reply, Done(procedure ? (byte)0xFE : (byte)0xFD, 0x0002, 0, 0));
                    return reply.ToArray();
                }
                MemoryStream meta = new MemoryStream();
                meta.WriteByte(0x81);
                Short(meta, result.Columns.Count);
                foreach (SqlColumn column in result.Columns)
                {
                    meta.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00 }, 0, 6);
                    switch (column.Type)
                    {
                        case "datetime": meta.Write(new byte[] { 0x6F, 8 }, 0, 2); break;
                        case "int": meta.Write(new byte[] { 0x26, 4 }, 0, 2); break;
                        default: meta.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }, 0, 8); break;
                    }
                    BVarChar(meta, column.Name);
                }
                Write(reply, meta.ToArray());
                foreach (object[] row in result.Rows)
                {
                    reply.WriteByte(0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        WriteValue(reply, result.Columns[i].Type, row[i]);
                    }
                }
                if (procedure)
                {
                    Write(reply, Done(0xFF, 0x0010, 0xC1, result.Rows.Count));
                    Write(reply, new byte[] { 0x79, 0, 0, 0, 0 });
                    Write(reply, Done(0xFE, 0, 0xE0, 0));
                }
                else
                {
                    Write(reply, Done(0xFD, 0x0010, 0xC1, result.Rows.Count));
                }
                return reply.ToArray();
            }

            private static void WriteValue(Stream stream, string type, object value)
            {
                switch (type)
                {
                    case "datetime":
                        if (value == null)
                        {
                            stream.WriteByte(0);
                            break;
                        }
                        DateTime date = (DateTime)value;
                        stream.WriteByte(8);
                        stream.Write(BitConverter.GetBytes((int)(date.Date - new DateTime(1900, 1, 1)).TotalDays), 0, 4);
                        stream.Write(BitConverter.GetBytes((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3)), 0, 4);
                        break;
                    case "int":
                        if (value == null)
                        {
                            stream.WriteByte(0);
                            break;
                        }
                        stream.WriteByte(4);
                        stream.Write(BitConverter.GetBytes((int)value), 0, 4);
                        break;
                    default:
                        if (value == null)
                        {
                            stream.Write(new byte[] { 0xFF, 0xFF }, 0, 2);
                            break;
                        }
                        byte[] text = Encoding.Unicode.GetBytes((string)value);
                        Short(stream, text.Length);
                        stream.Write(text, 0, text.Length);
                        break;
                }
            }

            private static void Write(Stream stream, byte[] data)
            {
                stream.Write(data, 0, data.Length);
            }

            private static void Short(Stream stream, int value)
            {
                stream.WriteByte((byte)value);
                stream.WriteByte((byte)(value >> 8));
            }

            private static void BVarChar(Stream stream, string text)
            {
                stream.WriteByte((byte)text.Length);
                byte[] bytes = Encoding.Unicode.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }

            private static byte[] Token(byte token, byte[] data)
            {
                MemoryStream stream = new MemoryStream();
                stream.WriteByte(token);
                Short(stream, data.Length);
                Write(stream, data);
                return stream.ToArray();
            }

            private static byte[] EnvChange(byte type, string value, string old)
            {
                MemoryStream data = new MemoryStream();
                data.WriteByte(type);
                BVarChar(data, value);
                BVarChar(data, old);
                return Token(0xE3, data.ToArray());
            }

            private static byte[] Error(int number, byte severity, string message)
            {
                MemoryStream data = new MemoryStream();
                Write(data, BitConverter.GetBytes(number));
                data.WriteByte(1);
                data.WriteByte(severity);
                Short(data, message.Length);
                Write(data, Encoding.Unicode.GetBytes(message));
                BVarChar(data, "CYSARIX-SQL");
                BVarChar(data, string.Empty);
                Write(data, BitConverter.GetBytes(1));
                return Token(0xAA, data.ToArray());
            }

            private static byte[] Done(byte token, int status, int command, long rows)
            {
                MemoryStream data = new MemoryStream();
                data.WriteByte(token);
                Short(data, status);
                Short(data, command);
                Write(data, BitConverter.GetBytes(rows));
                return data.ToArray();
            }
        }
    }
}
