// Stand-in for SQL Server, which can't be had on this machine: a TDS listener on 127.0.0.1 that
// answers SqlClient's pre-login (no encryption) and login, runs each SQL batch and sp_executesql
// call on a SQLite database through Microsoft.Data.Sqlite, and answers with the rows, the count of
// changed rows, or an error that SqlClient raises as SqlException. Only what the service's SQL and
// its tests' SQL need is served. Usage: SqlServerStandIn PORT DATABASE_FILE SCHEMA_FILE; the
// schema (T-SQL) is applied when the database file is new.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

string connectionString = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
if (!File.Exists(args[1]))
{
    using var schema = new SqliteConnection(connectionString);
    schema.Open();
    new SqliteCommand(Tds.ToSqlite(File.ReadAllText(args[2])), schema).ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => Tds.Serve(client, connectionString)) { IsBackground = true }.Start();
}

static class Tds
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

    /// <summary>T-SQL to SQLite: drops dbo. and WITH(NOLOCK), turns IDENTITY into SQLite's rowid
    /// key, and makes text columns compare without regard to case, as SQL Server's default
    /// collation does.</summary>
    public static string ToSqlite(string sql)
    {
        sql = Regex.Replace(sql, @"\bdbo\.|\bWITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bN?(VAR)?CHAR\s*\(\s*\w+\s*\)", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
    }

    public static void Serve(TcpClient client, string connectionString)
    {
        using (client)
        using (var db = new SqliteConnection(connectionString))
        {
            db.Open();
            NetworkStream stream = client.GetStream();
            try
            {
                while (ReadMessage(stream) is (byte type, byte[] data))
                {
                    byte[] reply = type switch
                    {
                        0x12 => PreLogin(),
                        0x10 => Login(),
                        0x01 => Execute(db, Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), new List<SqliteParameter>(), false),
                        0x03 => Rpc(db, data),
                        _ => Tokens(w => Done(w, 0xFD, 0x20, 0, 0)), // attention: acknowledge the cancel
                    };
                    Send(stream, reply);
                }
            }
            catch (IOException) { }
        }
    }

    static (byte, byte[])? ReadMessage(Stream stream)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        byte type = 0;
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8) return null;
            type = header[0];
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (type, message.ToArray());
    }

    static void Send(Stream stream, byte[] reply)
    {
        int offset = 0, packetId = 1;
        do
        {
            int length = Math.Min(PacketSize - 8, reply.Length - offset);
            bool last = offset + length == reply.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)packetId++, 0 });
            stream.Write(reply, offset, length);
            offset += length;
        } while (offset < reply.Length);
    }

    static byte[] Tokens(Action<BinaryWriter> write)
    {
        var buffer = new MemoryStream();
        using (var w = new BinaryWriter(buffer)) write(w);
        return buffer.ToArray();
    }

    static byte[] PreLogin() => new byte[]
    {
        0x00, 0, 11, 0, 6,   // VERSION at 11, 6 bytes
        0x01, 0, 17, 0, 1,   // ENCRYPTION at 17, 1 byte
        0xFF,
        11, 0, 0, 0, 0, 0,   // version 11.0
        0x02,                // ENCRYPT_NOT_SUP
    };

    static byte[] Login() => Tokens(w =>
    {
        EnvChange(w, 1, BVarChar("master"), BVarChar(""));
        EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
        byte[] name = BVarChar("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 }); // T-SQL, TDS 7.4
        w.Write(name);
        w.Write(new byte[] { 11, 0, 0, 0 });
        Done(w, 0xFD, 0, 0, 0);
    });

    static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static byte[] BVarChar(string text) => new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    /// <summary>An RPC request: sp_executesql (by its id) with the statement, its declarations,
    /// then the values, bound by name.</summary>
    static byte[] Rpc(SqliteConnection db, byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
        r.BaseStream.Position = SkipHeaders(data);
        if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10) return Error("The stand-in runs no procedure but sp_executesql", true);
        r.ReadUInt16(); // option flags
        var names = new List<string>();
        var values = new List<object?>();
        try
        {
            while (r.BaseStream.Position < data.Length)
            {
                names.Add(new string(r.ReadChars(r.ReadByte())));
                r.ReadByte(); // status flags
                values.Add(ReadValue(r));
            }
        }
        catch (NotSupportedException ex)
        {
            return Error(ex.Message, true);
        }
        var parameters = new List<SqliteParameter>();
        for (int i = 2; i < values.Count; i++) parameters.Add(new SqliteParameter(names[i], values[i] ?? DBNull.Value));
        return Execute(db, (string)values[0]!, parameters, true);
    }

    /// <summary>One parameter value, by its TYPE_INFO, for what SqlClient sends for strings
    /// (nvarchar), whole numbers (intn) and DateTime (datetimen).</summary>
    static object? ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type == 0xE7)
        {
            r.ReadBytes(2 + 5); // maximum length, collation
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
        if (type != 0x26 && type != 0x6F) throw new NotSupportedException("The stand-in takes no parameter of TDS type 0x" + type.ToString("X2"));
        r.ReadByte();
        byte size = r.ReadByte();
        if (size == 0) return null;
        if (type == 0x6F) return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0)).ToString("yyyy-MM-ddTHH:mm:ss.fff");
        return size switch { 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
    }

    /// <summary>Runs the SQL and gives the result tokens: per result set its columns (whole
    /// numbers as bigint, the rest as nvarchar) and rows, then a DONE with the
    /// count of changed rows; on failure an ERROR token instead.</summary>
    static byte[] Execute(SqliteConnection db, string sql, List<SqliteParameter> parameters, bool inProc)
    {
        try
        {
            var command = new SqliteCommand(ToSqlite(sql), db);
            command.Parameters.AddRange(parameters);
            return Tokens(w =>
            {
                using SqliteDataReader reader = command.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0) ResultSet(w, reader, inProc);
                } while (reader.NextResult());
                int count = reader.RecordsAffected;
                if (inProc) w.Write(new byte[] { 0x79, 0, 0, 0, 0 }); // return status 0
                Done(w, inProc ? (byte)0xFE : (byte)0xFD, (ushort)(count >= 0 ? 0x10 : 0), 0, count);
            });
        }
        catch (SqliteException ex)
        {
            return Error(ex.Message, inProc);
        }
    }

    static byte[] Error(string text, bool inProc) => Tokens(w =>
    {
        byte[] message = Encoding.Unicode.GetBytes(text), server = BVarChar("standin");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + 1 + 4));
        w.Write(50000); // number
        w.Write((byte)1); // state
        w.Write((byte)16); // class: an error in the statement
        w.Write((ushort)(message.Length / 2));
        w.Write(message);
        w.Write(server);
        w.Write((byte)0); // procedure name
        w.Write(1); // line
        Done(w, inProc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
    });

    static void ResultSet(BinaryWriter w, SqliteDataReader reader, bool inProc)
    {
        var rows = new List<object?[]>();
        while (reader.Read())
        {
            var row = new object?[reader.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        var types = new byte[reader.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            types[i] = rows.Any(row => row[i] != null) && rows.All(row => row[i] == null || row[i] is long) ? (byte)0x26 : (byte)0xE7;
            w.Write(0);
            w.Write((ushort)1); // nullable
            w.Write(types[i]);
            if (types[i] == 0xE7) { w.Write((ushort)8000); w.Write(Collation); } else w.Write((byte)8);
            w.Write(BVarChar(reader.GetName(i)));
        }
        foreach (object?[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                if (types[i] == 0xE7)
                {
                    byte[] text = row[i] == null ? Array.Empty<byte>() : Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture)!);
                    w.Write(row[i] == null ? (ushort)0xFFFF : (ushort)text.Length);
                    w.Write(text);
                }
                else if (row[i] == null) w.Write((byte)0);
                else
                {
                    w.Write((byte)8);
                    w.Write((long)row[i]!);
                }
            }
        }
        Done(w, inProc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, rows.Count);
    }
}
