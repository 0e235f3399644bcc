// A stand-in for SQL Server, not a database: a TCP server on loopback that speaks just enough of TDS (Microsoft's
// MS-TDS specification) for Microsoft.Data.SqlClient to log in and run statements. It keeps the set of database
// names (CREATE DATABASE, DROP DATABASE) and the text of every statement it is sent, answers SERVERPROPERTY('Edition')
// in an output parameter, and stores no rows: a query gets no rows back. No TLS: connect with Encrypt=False.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer;

public class SqlServerStandIn : IDisposable
{
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly HashSet<string> _databases = new(StringComparer.OrdinalIgnoreCase) { "master" };
    private long _transactions;

    public List<string> Statements { get; } = new();

    /// <summary>
    /// SQL Server reports its own edition and a client cannot change it; here the answer is
    /// whatever this property holds when the query arrives.
    /// </summary>
    public string Edition { get; set; } = "Developer Edition (64-bit)";

    public SqlServerStandIn()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public string GetConnectionString(string database) =>
        $"Server=127.0.0.1,{((IPEndPoint)_listener.LocalEndpoint).Port};Database={database};User ID=sa;Password=stand-in;Encrypt=False;Pooling=False";

    public void Dispose() => _listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            var client = await _listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using var stream = client.GetStream();
        try
        {
            while (true)
            {
                var (type, message) = Receive(stream);
                var response = new MemoryStream();
                var writer = new BinaryWriter(response);
                switch (type)
                {
                    case 0x12: // PRELOGIN: VERSION 16.0, ENCRYPTION not supported
                        writer.Write([0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02]);
                        break;
                    case 0x10:
                        Login(message, writer);
                        break;
                    case 0x01: // SQL batch, after ALL_HEADERS
                        var headers = BitConverter.ToInt32(message, 0);
                        Record(Encoding.Unicode.GetString(message, headers, message.Length - headers));
                        Done(writer, 0);
                        break;
                    case 0x03:
                        Rpc(message, writer);
                        break;
                    case 0x0E:
                        Transaction(BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0)), writer);
                        break;
                }
                var length = (int)response.Length + 8;
                stream.Write([0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0]);
                response.WriteTo(stream);
            }
        }
        catch (IOException)
        {
        }
    }

    private static (byte Type, byte[] Message) Receive(Stream stream)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (header[0], message.ToArray());
    }

    /// <summary>
    /// The user name and password are never read, so any login to a known database succeeds,
    /// whereas SQL Server authenticates the login and rejects wrong credentials.
    /// </summary>
    private void Login(byte[] message, BinaryWriter writer)
    {
        var database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
        if (database.Length == 0)
            database = "master";
        lock (_databases)
        {
            if (!_databases.Contains(database))
            {
                var text = $"Cannot open database \"{database}\" requested by the login. The login failed.";
                Token(writer, 0xAA, [.. BitConverter.GetBytes(4060), 1, 11, .. BitConverter.GetBytes((ushort)text.Length),
                    .. Encoding.Unicode.GetBytes(text), .. VarChar("stand-in"), 0, 0, 0, 0, 0]);
                Done(writer, 0x02);
                return;
            }
        }
        Token(writer, 0xE3, [1, .. VarChar(database), .. VarChar("master")]);
        Token(writer, 0xE3, [7, 5, .. Collation, 0]);
        Token(writer, 0xAD, [1, 0x74, 0x00, 0x00, 0x04, .. VarChar("Microsoft SQL Server"), 16, 0, 0, 0]);
        Done(writer, 0);
    }

    // sp_executesql: the statement, its parameter declarations, then the parameters; each one name, status, type, value.
    private void Rpc(byte[] message, BinaryWriter writer)
    {
        var position = BitConverter.ToInt32(message, 0);
        position += BitConverter.ToUInt16(message, position) == 0xFFFF ? 4 : 2 + 2 * BitConverter.ToUInt16(message, position);
        position += 2;
        string statement = null;
        // Parsing stops at the first parameter that is neither NVARCHAR nor NTEXT. The statement
        // is recorded and answered with an empty DONE whatever it says, where SQL Server would run
        // it.
        for (ushort ordinal = 0; position < message.Length; ordinal++)
        {
            var name = Encoding.Unicode.GetString(message, position + 1, message[position] * 2);
            position += 1 + message[position] * 2;
            var status = message[position++];
            var type = message[position++];
            int length;
            if (type == 0xE7 && BitConverter.ToUInt16(message, position) != 0xFFFF) // NVARCHAR: max length, collation, 2-byte length
            {
                length = BitConverter.ToUInt16(message, position + 7);
                length = length == 0xFFFF ? 0 : length;
                position += 9;
            }
            else if (type == 0x63) // NTEXT: max length, collation, 4-byte length
            {
                length = BitConverter.ToInt32(message, position + 9);
                position += 13;
            }
            else
                break;

            statement ??= Encoding.Unicode.GetString(message, position, length);
            position += length;
            if ((status & 0x01) != 0 && statement.Contains("SERVERPROPERTY('Edition')"))
            {
                var value = Encoding.Unicode.GetBytes(Edition);
                writer.Write([0xAC, .. BitConverter.GetBytes(ordinal), .. VarChar(name), 0x01, 0, 0, 0, 0, 0, 0,
                    0xE7, 0x00, 0x01, .. Collation, .. BitConverter.GetBytes((ushort)value.Length), .. value]);
            }
        }
        Record(statement);
        Done(writer, 0);
    }

    // Transaction manager requests: begin (5), commit (7), rollback (8), each with its ENVCHANGE.
    private void Transaction(ushort request, BinaryWriter writer)
    {
        byte[] descriptor = [8, .. BitConverter.GetBytes(request == 5 ? Interlocked.Increment(ref _transactions) : _transactions)];
        if (request == 5)
            Token(writer, 0xE3, [8, .. descriptor, 0]);
        else if (request is 7 or 8)
            Token(writer, 0xE3, [(byte)(request + 2), 0, .. descriptor]);
        Done(writer, 0);
    }

    private void Record(string statement)
    {
        lock (_databases)
        {
            Statements.Add(statement);
            // Only bracketed names are seen: CREATE DATABASE Test without brackets is recorded but
            // adds no database, while SQL Server would create it.
            foreach (Match match in Regex.Matches(statement, @"(CREATE|DROP) DATABASE \[([^\]]+)\]"))
            {
                if (match.Groups[1].Value == "CREATE")
                    _databases.Add(match.Groups[2].Value);
                else
                    _databases.Remove(match.Groups[2].Value);
            }
        }
    }

    private static byte[] VarChar(string value) => [(byte)value.Length, .. Encoding.Unicode.GetBytes(value)];

    private static void Token(BinaryWriter writer, byte token, byte[] body)
    {
        writer.Write(token);
        writer.Write((ushort)body.Length);
        writer.Write(body);
    }

    private static void Done(BinaryWriter writer, ushort status)
    {
        writer.Write((byte)0xFD);
        writer.Write(status);
        writer.Write((ushort)0);
        writer.Write(0L);
    }
}
