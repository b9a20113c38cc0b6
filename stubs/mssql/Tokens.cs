// Stand-in for Microsoft SQL Server: writes the TDS tokens of a server's answer.
using System.Globalization;
using System.Text;

namespace MssqlStandIn;

public class Tokens
{
    private readonly MemoryStream _buffer = new();
    private readonly BinaryWriter _writer;

    public Tokens()
    {
        _writer = new BinaryWriter(_buffer, Encoding.Unicode);
    }

    public byte[] ToArray() => _buffer.ToArray();

    public Tokens Bytes(params byte[] bytes)
    {
        _writer.Write(bytes);
        return this;
    }

    private void BVarChar(string text)
    {
        _writer.Write((byte)text.Length);
        _writer.Write(Encoding.Unicode.GetBytes(text));
    }

    public Tokens EnvChange(byte type, string value, string old)
    {
        _writer.Write((byte)0xE3);
        _writer.Write((ushort)(3 + (value.Length + old.Length) * 2));
        _writer.Write(type);
        BVarChar(value);
        BVarChar(old);
        return this;
    }

    public Tokens EnvChangeBytes(byte type, byte[] value)
    {
        _writer.Write((byte)0xE3);
        _writer.Write((ushort)(3 + value.Length));
        _writer.Write(type);
        _writer.Write((byte)value.Length);
        _writer.Write(value);
        _writer.Write((byte)0);
        return this;
    }

    public Tokens LoginAck()
    {
        const string program = "Microsoft SQL Server";
        _writer.Write((byte)0xAD);
        _writer.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
        _writer.Write((byte)1);
        _writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(program);
        _writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        return this;
    }

    public Tokens Error(int number, string message, byte severity = 16)
    {
        _writer.Write((byte)0xAA);
        _writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 6 * 2 + 1 + 4));
        _writer.Write(number);
        _writer.Write((byte)1);
        _writer.Write(severity);
        _writer.Write((ushort)message.Length);
        _writer.Write(Encoding.Unicode.GetBytes(message));
        BVarChar("STANDIN");
        BVarChar("");
        _writer.Write(1);
        return this;
    }

    public Tokens Done(ushort status, ushort command, long rows, byte token = 0xFD)
    {
        _writer.Write(token);
        _writer.Write(status);
        _writer.Write(command);
        _writer.Write(rows);
        return this;
    }

    public void ColumnMetadata(List<Column> columns)
    {
        _writer.Write((byte)0x81);
        _writer.Write((ushort)columns.Count);
        foreach (var column in columns)
        {
            // Every column is sent with user type 0 and only the nullable flag, whereas SQL Server
            // also flags non-nullable, identity and updatable columns.
            _writer.Write(0);
            _writer.Write((ushort)0x0001);
            _writer.Write(column.TdsType);
            switch (column.Kind)
            {
                case Kind.Decimal:
                    // The DECIMALN length is always 17 bytes here, whereas SQL Server sizes it by
                    // precision, from 5 to 17 bytes.
                    _writer.Write(new byte[] { 17, column.Precision, column.Scale });
                    break;
                case Kind.Text:
                case Kind.Binary:
                    // Text and binary columns are declared as 8000 bytes or max here, whereas SQL
                    // Server sends each column's own declared length.
                    _writer.Write(column.Max ? (ushort)0xFFFF : (ushort)8000);
                    if (column.Kind == Kind.Text) _writer.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    break;
                default:
                    _writer.Write(column.Size);
                    break;
            }
            BVarChar(column.Name);
        }
    }

    public void Row(List<Column> columns, object[] values)
    {
        _writer.Write((byte)0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
            var column = columns[i];
            var value = values[i] is DBNull ? null : values[i];
            if (column.Kind == Kind.Text || column.Kind == Kind.Binary)
            {
                VarLength(column.Max, value == null ? null : column.Kind == Kind.Text
                    ? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture))
                    : value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                continue;
            }
            if (value == null)
            {
                _writer.Write((byte)0);
                continue;
            }
            _writer.Write(column.Size);
            switch (column.Kind)
            {
                case Kind.Int:
                    _writer.Write(BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture)), 0, column.Size);
                    break;
                case Kind.Bit:
                    _writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? (byte)1 : (byte)0);
                    break;
                case Kind.Float:
                    _writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case Kind.DateTime:
                    _writer.Write(Session.DateTimeBytes(DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture),
                        Session.DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None)));
                    break;
                case Kind.Guid:
                    _writer.Write(Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)).ToByteArray());
                    break;
                case Kind.Decimal:
                    var scaled = decimal.Truncate(Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), column.Scale) * (decimal)Math.Pow(10, column.Scale));
                    var bits = decimal.GetBits(Math.Abs(scaled));
                    _writer.Write(scaled >= 0 ? (byte)1 : (byte)0);
                    _writer.Write(bits[0]);
                    _writer.Write(bits[1]);
                    _writer.Write(bits[2]);
                    _writer.Write(0);
                    break;
            }
        }
    }

    private void VarLength(bool max, byte[] data)
    {
        if (!max)
        {
            _writer.Write(data == null ? (ushort)0xFFFF : (ushort)data.Length);
            if (data != null) _writer.Write(data);
            return;
        }
        _writer.Write(data == null ? ulong.MaxValue : (ulong)data.Length);
        if (data == null) return;
        if (data.Length > 0)
        {
            _writer.Write(data.Length);
            _writer.Write(data);
        }
        _writer.Write(0);
    }
}

public enum Kind { Int, Bit, Float, Decimal, DateTime, Guid, Text, Binary }

/// <summary>A result column: its TDS type from the SQLite declared type, else from its values.</summary>
public class Column
{
    /// <summary>
    /// Unlike SQL Server, which sends varchar, 4-byte real and smalldatetime, and money in types of
    /// their own, this stub sends all text as NVARCHAR, real and smalldatetime as 8-byte float and
    /// datetime, and money as decimal.
    /// </summary>
    public Column(string name, string declared, IEnumerable<object> values)
    {
        Name = name;
        var present = values.Where(v => v != null && !(v is DBNull)).ToList();
        string type = (declared ?? "").ToLowerInvariant();
        string baseType = type.Split('(')[0].Trim();
        var arguments = type.Contains('(') ? type.Split('(', ')')[1].Split(',') : Array.Empty<string>();
        if (baseType == "")
        {
            baseType = present.FirstOrDefault() switch
            {
                long => present.All(v => Convert.ToInt64(v) is >= int.MinValue and <= int.MaxValue) ? "int" : "bigint",
                double => "float",
                byte[] => "varbinary",
                _ => "nvarchar",
            };
        }
        (Kind, Size, TdsType) = baseType switch
        {
            "int" => (Kind.Int, (byte)4, (byte)0x26),
            "bigint" => (Kind.Int, (byte)8, (byte)0x26),
            "smallint" => (Kind.Int, (byte)2, (byte)0x26),
            "tinyint" => (Kind.Int, (byte)1, (byte)0x26),
            "bit" => (Kind.Bit, (byte)1, (byte)0x68),
            "float" or "real" => (Kind.Float, (byte)8, (byte)0x6D),
            "decimal" or "numeric" or "money" => (Kind.Decimal, (byte)17, (byte)0x6A),
            "datetime" or "smalldatetime" => (Kind.DateTime, (byte)8, (byte)0x6F),
            "uniqueidentifier" => (Kind.Guid, (byte)16, (byte)0x24),
            "varbinary" or "binary" or "image" or "timestamp" => (Kind.Binary, (byte)0, (byte)0xA5),
            _ => (Kind.Text, (byte)0, (byte)0xE7),
        };
        Precision = arguments.Length > 0 && byte.TryParse(arguments[0], out var p) ? p : (byte)18;
        Scale = arguments.Length > 1 && byte.TryParse(arguments[1], out var s) ? s : (byte)(baseType == "money" ? 4 : 0);
        int longest = present.Select(v => v is byte[] b ? b.Length : Convert.ToString(v, CultureInfo.InvariantCulture).Length * 2).DefaultIfEmpty(0).Max();
        Max = baseType is "ntext" or "text" or "xml" or "image" || longest > 8000;
    }

    public string Name { get; }
    public Kind Kind { get; }
    public byte Size { get; }
    public byte TdsType { get; }
    public byte Precision { get; }
    public byte Scale { get; }
    public bool Max { get; }
}
