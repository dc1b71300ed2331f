// SQL Server stand-in, not SQL Server: a small TDS 7.4 server on 127.0.0.1 that answers the calls
// SMSPanel.Common makes (see src/Database/SmsPanel.sql) from the in-memory SmsPanelDatabase.
// No encryption, any login is accepted; any other request gets an ERROR token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    public class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public SmsPanelDatabase Database { get; }

        public TdsServer(int port, SmsPanelDatabase database)
        {
            Database = database;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            var server = new TdsServer(int.Parse(args[0]), new SmsPanelDatabase(args.Length > 1 ? args[1] : null));
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        lock (_clients) _clients.Add(client);
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { } // stopped
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients) _clients.ForEach(c => c.Close());
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        var reply = new Tokens();
                        switch (type)
                        {
                            case 0x12: PreLogin(reply); break;
                            case 0x10: Login(reply); break;
                            case 0x01: Batch(new Reader(message), reply); break;
                            case 0x03: Rpc(new Reader(message), reply); break;
                            // SQL Server acknowledges an attention with a DONE token; here the
                            // message is dropped with no reply.
                            default: continue; // attention and the like
                        }
                        WriteMessage(stream, reply.ToArray());
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header)) return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, body)) return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            return true;
        }

        private static void WriteMessage(Stream stream, byte[] data)
        {
            byte packetId = 1;
            var offset = 0;
            do
            {
                // Replies are cut into packets of PacketSize bytes whatever size the client asked
                // for, whereas SQL Server uses the size agreed at login.
                var length = Math.Min(PacketSize - 8, data.Length - offset);
                var last = offset + length == data.Length;
                var total = length + 8;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)(total >> 8), (byte)total, 0, 0, packetId++, 0 }, 0, 8);
                stream.Write(data, offset, length);
                offset += length;
            } while (offset < data.Length);
        }

        private static void PreLogin(Tokens reply)
        {
            // VERSION, ENCRYPTION = 0x02 (not supported), MARS off; each option: token, offset, length.
            reply.Bytes(0x00, 0, 16, 0, 6, 0x01, 0, 22, 0, 1, 0x04, 0, 23, 0, 1, 0xFF,
                        15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00);
        }

        /// <summary>
        /// The login message is never read, and the fixed reply reports only the collation, whereas
        /// SQL Server's login reply also reports the database and packet size.
        /// </summary>
        private static void Login(Tokens reply)
        {
            var body = new Tokens();
            body.Bytes(0x01, 0x74, 0x00, 0x00, 0x04).BVarChar("SqlServerStub").Bytes(15, 0, 0x07, 0xD0);
            reply.Byte(0xAD).UShort(body.Length).Bytes(body.ToArray());
            // ENVCHANGE 7: SQL collation (Latin1_General, code page 1252, case-insensitive)
            reply.Bytes(0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0);
            reply.Done(0xFD, 0, 0);
        }

        private void Batch(Reader reader, Tokens reply)
        {
            reader.SkipAllHeaders();
            var sql = reader.Text(reader.Remaining / 2);
            try
            {
                Database.Batch(sql, reply);
            }
            catch (Exception e)
            {
                reply.Error(e.Message).Done(0xFD, 0x02, 0);
            }
        }

        private void Rpc(Reader reader, Tokens reply)
        {
            reader.SkipAllHeaders();
            var nameLength = reader.UShort();
            // Only procedure id 10 gets a name; any other id becomes "#proc", which
            // SmsPanelDatabase rejects, whereas SQL Server runs each of its special procedures.
            var procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "#proc") : reader.Text(nameLength);
            reader.UShort(); // option flags
            var parameters = new List<Parameter>();
            try
            {
                while (reader.Remaining > 0)
                    parameters.Add(reader.Parameter());
                Database.Execute(procedure, parameters, reply);
                for (var i = 0; i < parameters.Count; i++)
                {
                    var p = parameters[i];
                    // only BIT output parameters are answered: RETURNVALUE, then BITN and its value
                    if (p.Output)
                        reply.Byte(0xAC).UShort(i).BVarChar(p.Name).Byte(0x01).UInt(0).UShort(0x09).Bytes(0x68, 1)
                            .Bytes(p.Value == null ? new byte[] { 0 } : new byte[] { 1, (byte)((bool)p.Value ? 1 : 0) });
                }
                reply.Byte(0x79).UInt(0).Done(0xFE, 0, 0);
            }
            catch (Exception e)
            {
                reply.Error(e.Message).Done(0xFE, 0x02, 0);
            }
        }
    }

    public class Parameter
    {
        public string Name;
        public bool Output;
        public byte Type;
        public object Value;
    }

    internal class Reader
    {
        private readonly byte[] _data;
        private int _position;

        public Reader(byte[] data)
        {
            _data = data;
        }

        public int Remaining => _data.Length - _position;

        public byte Byte() => _data[_position++];

        public ushort UShort() => (ushort)(Byte() | Byte() << 8);

        public int Int()
        {
            _position += 4;
            return BitConverter.ToInt32(_data, _position - 4);
        }

        public byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            Array.Copy(_data, _position, bytes, 0, count);
            _position += count;
            return bytes;
        }

        public string Text(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

        public void SkipAllHeaders() => _position += BitConverter.ToInt32(_data, _position);

        public Parameter Parameter()
        {
            var parameter = new Parameter { Name = Text(Byte()), Output = (Byte() & 0x01) != 0, Type = Byte() };
            switch (parameter.Type)
            {
                case 0xE7: // NVARCHAR
                    var maxLength = UShort();
                    Bytes(5); // collation
                    parameter.Value = maxLength == 0xFFFF ? PlpText() : NVarChar(UShort());
                    break;
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6F: // DATETIMN
                    Byte();
                    var length = Byte();
                    if (length == 0) break;
                    var bytes = Bytes(length);
                    var number = 0L;
                    for (var i = length - 1; i >= 0; i--) number = number << 8 | bytes[i];
                    parameter.Value = parameter.Type == 0x68 ? number != 0
                        : parameter.Type == 0x26 ? (object)number
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToInt32(bytes, 4) * 10 / 3.0);
                    break;
                default:
                    // Only four parameter types are read; any other type fails the whole call,
                    // whereas SQL Server accepts every type.
                    throw new NotSupportedException("The stand-in does not take parameters of type 0x" + parameter.Type.ToString("X2"));
            }
            return parameter;
        }

        private string NVarChar(ushort length) => length == 0xFFFF ? null : Text(length / 2);

        private string PlpText()
        {
            if (BitConverter.ToUInt64(Bytes(8), 0) == ulong.MaxValue) return null;
            var text = new MemoryStream();
            for (int chunk; (chunk = Int()) != 0;)
                text.Write(Bytes(chunk), 0, chunk);
            return Encoding.Unicode.GetString(text.ToArray());
        }
    }

    public class Tokens
    {
        private readonly MemoryStream _stream = new MemoryStream();

        public int Length => (int)_stream.Length;

        public byte[] ToArray() => _stream.ToArray();

        public Tokens Bytes(params byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
            return this;
        }

        public Tokens Byte(byte value) => Bytes(value);

        public Tokens UShort(int value) => Bytes((byte)value, (byte)(value >> 8));

        public Tokens UInt(int value) => Bytes(BitConverter.GetBytes(value));

        public Tokens BVarChar(string text) => Byte((byte)text.Length).Bytes(Encoding.Unicode.GetBytes(text));

        public Tokens Done(byte token, int status, long rows) => Byte(token).UShort(status).UShort(0).Bytes(BitConverter.GetBytes(rows));

        public Tokens Error(string message)
        {
            // Every error goes out as number 50000 with the stub's name as server, whereas SQL
            // Server sends the number of the actual error.
            var body = new Tokens().UInt(50000).Byte(1).Byte(16).UShort(message.Length).Bytes(Encoding.Unicode.GetBytes(message))
                .BVarChar("SqlServerStub").BVarChar("").UInt(1);
            return Byte(0xAA).UShort(body.Length).Bytes(body.ToArray());
        }

        private Tokens Bytes(byte[] bytes, int offset, int count)
        {
            _stream.Write(bytes, offset, count);
            return this;
        }

        /// <summary>
        /// A result set of one nullable INTN column (8 bytes, or 4 for an int column), its rows and the given DONE token.
        /// </summary>
        public Tokens Column(string name, bool bigint, IEnumerable<long> rows, byte doneToken)
        {
            var size = (byte)(bigint ? 8 : 4);
            Byte(0x81).UShort(1).UInt(0).UShort(0x01).Byte(0x26).Byte(size).BVarChar(name);
            var count = 0;
            foreach (var row in rows)
            {
                Byte(0xD1).Byte(size).Bytes(BitConverter.GetBytes(row), 0, size);
                count++;
            }
            return Done(doneToken, 0x10, count);
        }
    }
}
