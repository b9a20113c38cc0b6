// Stand-in for Microsoft SQL Server: one client connection, speaking just the TDS that the
// SqlClient needs: PRELOGIN, LOGIN7, SQL batches, RPC sp_executesql, results and errors.
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace MssqlStandIn;

public class Session
{
    public const string ProductVersion = "15.0.2000.5";
    public static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.FFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    private readonly Databases _databases;
    private readonly string _user;
    private readonly string _password;
    private string _database = "master";
    private string _loginDatabase = "master";
    private int _packetSize = 4096;

    public Session(TcpClient client, Databases databases, string user, string password)
    {
        _client = client;
        _stream = client.GetStream();
        _databases = databases;
        _user = user;
        _password = password;
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte status, out byte[] payload))
            {
                // A reset request restores only the login database here, whereas SQL Server also
                // resets session state such as SET options, temporary tables and open
                // transactions.
                if ((status & 0x08) != 0) Reset();
                switch (type)
                {
                    case 0x12: SendPreLogin(); break;
                    case 0x10: if (!Login(payload)) return; break;
                    case 0x01: Batch(payload); break;
                    case 0x03: Rpc(payload); break;
                    case 0x06: Send(new Tokens().Done(0x20, 0, 0)); break;
                    default: Send(new Tokens().Error(0, $"The stand-in does not serve TDS message type {type}.").Done(0x02, 0, 0)); break;
                }
            }
        }
        catch (IOException) { }
        finally { _client.Close(); }
    }

    private bool ReadMessage(out byte type, out byte status, out byte[] payload)
    {
        var message = new MemoryStream();
        type = status = 0;
        payload = null;
        var header = new byte[8];
        do
        {
            if (!ReadExactly(header)) return false;
            type = header[0];
            status = (byte)(status | header[1]);
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(body)) return false;
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        payload = message.ToArray();
        return true;
    }

    private bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = _stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    private void Send(Tokens tokens)
    {
        byte[] data = tokens.ToArray();
        int chunk = _packetSize - 8, offset = 0, packetId = 1;
        do
        {
            int length = Math.Min(chunk, data.Length - offset);
            bool last = offset + length >= data.Length;
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = (byte)packetId++;
            Array.Copy(data, offset, packet, 8, length);
            _stream.Write(packet);
            offset += length;
        } while (offset < data.Length);
    }

    private void SendPreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, MARS, terminator; then their data
        var tokens = new Tokens();
        tokens.Bytes(0x00, 0x00, 21, 0x00, 6, 0x01, 0x00, 27, 0x00, 1, 0x02, 0x00, 28, 0x00, 1, 0x04, 0x00, 29, 0x00, 1, 0xFF);
        // Unlike SQL Server, which can encrypt connections, this answer means a client that
        // demands encryption cannot connect.
        tokens.Bytes(15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00);
        Send(tokens);
    }

    private bool Login(byte[] p)
    {
        _packetSize = Math.Clamp(BitConverter.ToInt32(p, 8), 512, 32767);
        string Field(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        string user = Field(40);
        var password = new byte[BitConverter.ToUInt16(p, 46) * 2];
        for (int i = 0; i < password.Length; i++)
        {
            int b = p[BitConverter.ToUInt16(p, 44) + i] ^ 0xA5;
            password[i] = (byte)((b << 4) | (b >> 4));
        }
        string database = Field(68);
        // Only the one account set on the command line can log in, and Windows authentication is
        // not served, whereas SQL Server checks its own logins and also accepts Windows accounts.
        if (user != _user || Encoding.Unicode.GetString(password) != _password)
        {
            Send(new Tokens().Error(18456, $"Login failed for user '{user}'.", 14).Done(0x02, 0, 0));
            return false;
        }
        if (database.Length > 0 && _databases.Get(database) == null)
        {
            Send(new Tokens().Error(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11).Done(0x02, 0, 0));
            return false;
        }
        _database = _loginDatabase = database.Length > 0 ? database : "master";
        var tokens = new Tokens();
        tokens.EnvChange(1, _database, "master");
        tokens.EnvChangeBytes(7, Collation);
        tokens.EnvChange(4, _packetSize.ToString(CultureInfo.InvariantCulture), "4096");
        tokens.LoginAck();
        Send(tokens.Done(0, 0, 0));
        return true;
    }

    private void Reset()
    {
        _database = _loginDatabase;
    }

    private void Batch(byte[] p)
    {
        int headers = BitConverter.ToInt32(p, 0);
        Execute(Encoding.Unicode.GetString(p, headers, p.Length - headers), new List<SqliteParameter>(), false);
    }

    private void Rpc(byte[] p)
    {
        var reader = new BinaryReader(new MemoryStream(p));
        reader.ReadBytes(reader.ReadInt32() - 4);
        ushort nameLength = reader.ReadUInt16();
        // Only sp_executesql, sent by procedure id, is served; a procedure called by name or by
        // any other id gets error 2812 here, whereas SQL Server runs it.
        if (nameLength != 0xFFFF || reader.ReadUInt16() != 10)
        {
            Send(new Tokens().Error(2812, "The stand-in serves only sp_executesql.").Done(0x02, 0, 0));
            return;
        }
        reader.ReadUInt16();
        var values = new List<SqliteParameter>();
        while (reader.BaseStream.Position < p.Length)
        {
            string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
            reader.ReadByte();
            values.Add(new SqliteParameter(name, ReadValue(reader) ?? DBNull.Value));
        }
        string statement = Convert.ToString(values[0].Value);
        // The parameter declaration list in the second value is skipped and output flags are
        // ignored, so parameters are bound only by name and value and no output values come back,
        // unlike SQL Server.
        Execute(statement, values.Skip(2).ToList(), true);
    }

    private static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: // INTN, BITN, FLTN, DATETIMN, GUID
            {
                r.ReadByte();
                byte length = r.ReadByte();
                if (length == 0) return null;
                byte[] b = r.ReadBytes(length);
                return type switch
                {
                    0x6D => length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3))
                        .ToString(DateFormats[0], CultureInfo.InvariantCulture),
                    0x24 => new Guid(b).ToString().ToUpperInvariant(),
                    _ => length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                };
            }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
            {
                r.ReadByte(); r.ReadByte();
                byte scale = r.ReadByte();
                byte length = r.ReadByte();
                if (length == 0) return null;
                bool positive = r.ReadByte() == 1;
                var magnitude = new System.Numerics.BigInteger(r.ReadBytes(length - 1).Append((byte)0).ToArray());
                // Decimal parameters become double here, so digits beyond double precision are
                // lost, whereas SQL Server keeps them exact.
                return (double)(decimal)magnitude / Math.Pow(10, scale) * (positive ? 1 : -1);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
            {
                ushort max = r.ReadUInt16();
                if (type != 0xA5 && type != 0xAD) r.ReadBytes(5);
                byte[] data;
                if (max == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    var all = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32()) all.Write(r.ReadBytes(chunk));
                    data = all.ToArray();
                }
                else
                {
                    ushort length = r.ReadUInt16();
                    if (length == 0xFFFF) return null;
                    data = r.ReadBytes(length);
                }
                return Text(type, data);
            }
            case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
            {
                r.ReadInt32();
                if (type != 0x22) r.ReadBytes(5);
                int length = r.ReadInt32();
                return length < 0 ? null : Text(type, r.ReadBytes(length));
            }
            default:
                throw new NotSupportedException($"The stand-in does not read parameters of TDS type 0x{type:X2}.");
        }
    }

    private static object Text(byte type, byte[] data) => type switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(data),
        0xA7 or 0xAF or 0x23 => Encoding.Latin1.GetString(data),
        _ => data,
    };

    private void Execute(string sql, List<SqliteParameter> parameters, bool rpc)
    {
        var tokens = new Tokens();
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            for (string use = SqlRewriter.TakeUse(ref sql); use != null; use = SqlRewriter.TakeUse(ref sql))
            {
                if (_databases.Get(use) == null)
                    throw new StandInException(911, $"Database '{use}' does not exist. Make sure that the name is entered correctly.");
                tokens.EnvChange(1, use, _database);
                _database = use;
                tokens.Done(0x01, 0, 0, done);
            }
            if (sql.Trim().Length > 0)
            {
                // One lock shared by all databases runs every session's statements one at a time,
                // whereas SQL Server runs sessions concurrently.
                lock (_databases.Lock)
                {
                    using var command = _databases.Get(_database).CreateCommand();
                    command.CommandText = SqlRewriter.Rewrite(sql);
                    command.Parameters.AddRange(parameters);
                    var declared = DeclaredTypes(_databases.Get(_database), command.CommandText);
                    using var reader = command.ExecuteReader();
                    int result = 0;
                    do
                    {
                        if (reader.FieldCount == 0) continue;
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        var columns = Enumerable.Range(0, reader.FieldCount)
                            .Select(i => new Column(reader.GetName(i), result < declared.Count ? declared[result][i] : null, rows.Select(r => r[i]))).ToList();
                        result++;
                        tokens.ColumnMetadata(columns);
                        foreach (var row in rows) tokens.Row(columns, row);
                        tokens.Done(0x11, 0xC1, rows.Count, done);
                    } while (reader.NextResult());
                }
            }
        }
        catch (StandInException e)
        {
            tokens.Error(e.Number, e.Message);
        }
        catch (SqliteException e)
        {
            // Every SQLite error is reported as error 102 here, whereas SQL Server gives each kind
            // of failure its own error number.
            tokens.Error(102, e.Message);
        }
        if (rpc)
        {
            tokens.Bytes(0x79, 0, 0, 0, 0);
            tokens.Done(0, 0, 0, 0xFE);
        }
        else
        {
            tokens.Done(0, 0, 0);
        }
        Send(tokens);
    }

    /// <summary>The declared types of each statement's result columns (null for an expression).</summary>
    private static List<string[]> DeclaredTypes(SqliteConnection connection, string sql)
    {
        var types = new List<string[]>();
        while (!string.IsNullOrWhiteSpace(sql) && raw.sqlite3_prepare_v2(connection.Handle, sql, out sqlite3_stmt statement, out string tail) == raw.SQLITE_OK)
        {
            using (statement)
            {
                int count = statement.IsInvalid ? 0 : raw.sqlite3_column_count(statement);
                if (count > 0)
                    types.Add(Enumerable.Range(0, count).Select(i => raw.sqlite3_column_decltype(statement, i).utf8_to_string()).ToArray());
            }
            sql = tail;
        }
        return types;
    }

    public static byte[] DateTimeBytes(DateTime date, bool bigEndian = false)
    {
        var days = BitConverter.GetBytes((date.Date - new DateTime(1900, 1, 1)).Days);
        var ticks = BitConverter.GetBytes((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
        if (bigEndian)
        {
            Array.Reverse(days);
            Array.Reverse(ticks);
        }
        return days.Concat(ticks).ToArray();
    }

    private class StandInException : Exception
    {
        public StandInException(int number, string message) : base(message) { Number = number; }

        public int Number { get; }
    }
}
