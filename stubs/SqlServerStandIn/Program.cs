/*
 * Stands in for Microsoft SQL Server, which these machines lack. It listens on a loopback TCP port
 * and speaks as much of TDS 7.4 as Mono's SqlClient needs for LanviVex: pre-login without
 * encryption, login with or without a database to open (the password is not checked), SQL
 * batches, RPC calls with nvarchar and int parameters, rows of nvarchar columns and errors. It
 * serves just the statements that LanviVex sends: the database list of SqlDatabaseServer.Databases,
 * the drop batch of DeleteDatabases, the RESTORE of SqlRestoreDatabaseCreator, sp_attach_db of
 * SqlAttachDatabaseCreator and the table list of SqlDatabase.Tables; any other statement is an
 * error.
 *
 * A database is a plain text file that lists its tables, one a line; master is always there and
 * has no tables. A backup holds backup sets one after another, separated by a blank line, each
 * listing its database's tables; a restored database is a copy of the set that the RESTORE names,
 * in the data folder. An attached database is its own file, in place, as on SQL Server: the data
 * folder keeps a link to it, a file that another database holds is refused with error 5120, and
 * dropping the database deletes it.
 *
 * Usage: mono SqlServerStandIn.exe <port> <data folder>
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <data folder>");
                return 1;
            }
            var databases = new Databases(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, databases).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// An error that the client receives as an ERROR token, and SqlClient raises as SqlException
    /// </summary>
    public class SqlError : Exception
    {
        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }

    /// <summary>
    /// The databases of the data folder, one file a database listing its tables or one a link to an attached file
    /// </summary>
    public class Databases
    {
        private readonly string _Folder;

        public Databases(string folder)
        {
            _Folder = Directory.CreateDirectory(folder).FullName;
        }

        private string PathOf(string name, string extension)
        {
            return Path.Combine(_Folder, Uri.EscapeDataString(name) + extension);
        }

        private string FileOf(string name)
        {
            return File.Exists(PathOf(name, ".attached")) ? File.ReadAllText(PathOf(name, ".attached")) : PathOf(name, ".db");
        }

        /// <summary>
        /// Whether the data folder keeps the database, restored or attached; master it does not
        /// </summary>
        private bool Keeps(string name)
        {
            return File.Exists(PathOf(name, ".db")) || File.Exists(PathOf(name, ".attached"));
        }

        public bool Exists(string name)
        {
            return name.Equals("master", StringComparison.OrdinalIgnoreCase) || Keeps(name);
        }

        public IEnumerable<string> Names()
        {
            lock (this)
            {
                var names = Directory.GetFiles(_Folder, "*.db").Concat(Directory.GetFiles(_Folder, "*.attached")).Select(f => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f)));
                return new[] { "master" }.Concat(names.OrderBy(n => n, StringComparer.Ordinal)).ToList();
            }
        }

        public IEnumerable<string> Tables(string name)
        {
            lock (this)
            {
                var file = FileOf(name);
                return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToList() : new List<string>();
            }
        }

        /// <summary>
        /// Creates the database from a backup set of a backup, or attaches a database file that lists its tables
        /// </summary>
        public void Create(string name, string file, int missingFileError, bool attach, int backupSet)
        {
            lock (this)
            {
                if (!File.Exists(file))
                {
                    throw new SqlError(missingFileError, "Cannot open the file '" + file + "'.");
                }
                if (string.IsNullOrEmpty(name) || Exists(name))
                {
                    throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                }
                if (!attach)
                {
                    var sets = Regex.Split(File.ReadAllText(file).Trim(), @"\r?\n\s*\r?\n");
                    if (backupSet < 1 || backupSet > sets.Length)
                    {
                        throw new SqlError(4038, "Cannot find file ID " + backupSet + " on device '" + file + "'.");
                    }
                    File.WriteAllText(PathOf(name, ".db"), sets[backupSet - 1]);
                    return;
                }
                file = Path.GetFullPath(file);
                if (Directory.GetFiles(_Folder, "*.attached").Any(f => File.ReadAllText(f) == file))
                {
                    throw new SqlError(5120, "Unable to open the physical file \"" + file + "\". Operating system error 32: the file is in use by another database.");
                }
                File.WriteAllText(PathOf(name, ".attached"), file);
            }
        }

        public void Drop(IEnumerable<string> names)
        {
            lock (this)
            {
                foreach (var name in names)
                {
                    if (!Keeps(name))
                    {
                        throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist.");
                    }
                }
                foreach (var name in names)
                {
                    File.Delete(FileOf(name));
                    File.Delete(PathOf(name, ".attached"));
                }
            }
        }
    }

    /// <summary>
    /// One client connection: the pre-login and login, then requests until the client leaves
    /// </summary>
    public class Session
    {
        const byte PacketSqlBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketLogin = 0x10, PacketPreLogin = 0x12;
        const int PacketSize = 4096;
        static readonly Regex RestoreStatement = new Regex(@"^RESTORE DATABASE @(\w+) FROM\s+DISK = @(\w+) WITH\s+FILE = @(\w+),\s+NOUNLOAD,\s+STATS = 10$", RegexOptions.IgnoreCase);
        static readonly Regex DropStatement = new Regex(@"^drop database \[((?:[^\]]|\]\])*)\]$", RegexOptions.IgnoreCase);

        private readonly TcpClient _Client;
        private readonly Stream _Stream;
        private readonly Databases _Databases;
        private string _Database = "master";

        public Session(TcpClient client, Databases databases)
        {
            _Client = client;
            _Stream = client.GetStream();
            _Databases = databases;
        }

        public void Run()
        {
            using (_Client)
            {
                try
                {
                    byte type;
                    byte[] message;
                    while (Receive(out type, out message))
                    {
                        var reply = new Reply();
                        try
                        {
                            Handle(type, new Reader(message), reply);
                        }
                        catch (SqlError error)
                        {
                            reply.Error(error);
                            reply.Done(0xFD, 0x02, 0);
                        }
                        Send(reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void Handle(byte type, Reader request, Reply reply)
        {
            switch (type)
            {
                case PacketPreLogin:
                    reply.PreLogin();
                    break;
                case PacketLogin:
                    Login(request, reply);
                    break;
                case PacketSqlBatch:
                    request.SkipAllHeaders();
                    Batch(request.UnicodeRest().Trim(), reply);
                    reply.Done(0xFD, 0x00, 0);
                    break;
                case PacketRpc:
                    request.SkipAllHeaders();
                    Rpc(request, reply);
                    reply.ReturnStatus(0);
                    reply.Done(0xFE, 0x00, 0);
                    break;
                default:
                    throw new SqlError(40000, "Unsupported packet type " + type + ".");
            }
        }

        private void Login(Reader request, Reply reply)
        {
            var database = request.UnicodeAt(68, 70);
            if (database.Length > 0)
            {
                if (!_Databases.Exists(database))
                {
                    throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                }
                _Database = database;
            }
            reply.EnvChange(1, _Database, "master");
            reply.CollationChange();
            reply.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            reply.LoginAck();
            reply.Done(0xFD, 0x00, 0);
        }

        private void Batch(string sql, Reply reply)
        {
            if (Regex.IsMatch(sql, @"^select name from master\.sys\.databases sd$", RegexOptions.IgnoreCase))
            {
                reply.Rows("name", _Databases.Names());
            }
            else if (Regex.IsMatch(sql, @"^SELECT T\.TABLE_NAME AS \[Table\] FROM INFORMATION_SCHEMA\.Tables T$", RegexOptions.IgnoreCase))
            {
                reply.Rows("Table", _Databases.Tables(_Database));
            }
            else
            {
                var matches = sql.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => DropStatement.Match(l.Trim())).ToList();
                if (matches.Count == 0 || matches.Any(m => !m.Success))
                {
                    throw new SqlError(102, "The stand-in does not serve this statement: " + sql);
                }
                _Databases.Drop(matches.Select(m => m.Groups[1].Value.Replace("]]", "]")).ToList());
            }
        }

        private void Rpc(Reader request, Reply reply)
        {
            var nameLength = request.UInt16();
            var procedure = nameLength == 0xFFFF ? "#" + request.UInt16() : request.Unicode(nameLength);
            request.UInt16();
            var parameters = new List<KeyValuePair<string, string>>();
            while (!request.AtEnd)
            {
                parameters.Add(request.Parameter());
            }
            var values = parameters.Where(p => p.Key.Length > 0).ToDictionary(p => p.Key.TrimStart('@'), p => p.Value, StringComparer.OrdinalIgnoreCase);

            string name, file, backupSet;
            if (procedure == "#10" && parameters.Count > 0)
            {
                var restore = RestoreStatement.Match(parameters[0].Value.Trim());
                if (!restore.Success || !values.TryGetValue(restore.Groups[1].Value, out name) || !values.TryGetValue(restore.Groups[2].Value, out file)
                    || !values.TryGetValue(restore.Groups[3].Value, out backupSet))
                {
                    throw new SqlError(102, "The stand-in does not serve this statement: " + parameters[0].Value);
                }
                _Databases.Create(name, file, 3201, false, int.Parse(backupSet));
            }
            else if (procedure.Equals("sp_attach_db", StringComparison.OrdinalIgnoreCase) && values.TryGetValue("dbname", out name) && values.TryGetValue("filename1", out file))
            {
                _Databases.Create(name, file, 5120, true, 0);
            }
            else
            {
                throw new SqlError(2812, "Could not find stored procedure '" + procedure + "'.");
            }
        }

        /// <summary>
        /// Reads one message, which may span several packets
        /// </summary>
        private bool Receive(out byte type, out byte[] message)
        {
            var content = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header, 8))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body, body.Length))
                {
                    message = null;
                    return false;
                }
                content.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    message = content.ToArray();
                    return true;
                }
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = _Stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Send(byte[] message)
        {
            var offset = 0;
            byte packetId = 1;
            do
            {
                var size = Math.Min(PacketSize - 8, message.Length - offset);
                var last = offset + size == message.Length;
                var packet = new byte[size + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, size);
                _Stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < message.Length);
        }
    }

    /// <summary>
    /// Reads the fields of a client message
    /// </summary>
    public class Reader
    {
        private readonly byte[] _Data;
        private int _Position;

        public Reader(byte[] data)
        {
            _Data = data;
        }

        public bool AtEnd
        {
            get { return _Position >= _Data.Length; }
        }

        public byte Byte()
        {
            return _Data[_Position++];
        }

        public int UInt16()
        {
            var value = _Data[_Position] | (_Data[_Position + 1] << 8);
            _Position += 2;
            return value;
        }

        public uint UInt32()
        {
            var value = BitConverter.ToUInt32(_Data, _Position);
            _Position += 4;
            return value;
        }

        public string Unicode(int characters)
        {
            var value = Encoding.Unicode.GetString(_Data, _Position, characters * 2);
            _Position += characters * 2;
            return value;
        }

        public string UnicodeRest()
        {
            return Unicode((_Data.Length - _Position) / 2);
        }

        /// <summary>
        /// Reads a string of the login record from the offset and length kept at the given places
        /// </summary>
        public string UnicodeAt(int offsetPlace, int lengthPlace)
        {
            _Position = BitConverter.ToUInt16(_Data, offsetPlace);
            return Unicode(BitConverter.ToUInt16(_Data, lengthPlace));
        }

        public void SkipAllHeaders()
        {
            _Position += (int)BitConverter.ToUInt32(_Data, _Position);
        }

        /// <summary>
        /// Reads an RPC parameter: its name and its nvarchar or int value
        /// </summary>
        public KeyValuePair<string, string> Parameter()
        {
            var name = Unicode(Byte());
            Byte();
            var type = Byte();
            if (type == 0x26 && Byte() == 4)
            {
                return new KeyValuePair<string, string>(name, Byte() == 0 ? null : ((int)UInt32()).ToString());
            }
            if (type != 0xE7)
            {
                throw new SqlError(8016, "The stand-in takes nvarchar and int parameters only, not type 0x" + type.ToString("X2") + ".");
            }
            var maxLength = UInt16();
            _Position += 5;
            if (maxLength != 0xFFFF)
            {
                var length = UInt16();
                return new KeyValuePair<string, string>(name, length == 0xFFFF ? null : Unicode(length / 2));
            }
            var total = BitConverter.ToUInt64(_Data, _Position);
            _Position += 8;
            if (total == ulong.MaxValue)
            {
                return new KeyValuePair<string, string>(name, null);
            }
            var value = new StringBuilder();
            uint chunk;
            while ((chunk = UInt32()) != 0)
            {
                value.Append(Unicode((int)chunk / 2));
            }
            return new KeyValuePair<string, string>(name, value.ToString());
        }
    }

    /// <summary>
    /// Writes the tokens of a server reply
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// Latin1_General, case insensitive and accent sensitive
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream _Data = new MemoryStream();

        public byte[] ToArray()
        {
            return _Data.ToArray();
        }

        private void Bytes(params byte[] bytes)
        {
            _Data.Write(bytes, 0, bytes.Length);
        }

        private void UInt16(int value)
        {
            Bytes((byte)value, (byte)(value >> 8));
        }

        private void Int32(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        private void BVarChar(string value)
        {
            Bytes((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        private void Token(byte token, Action<Reply> content)
        {
            var body = new Reply();
            content(body);
            var bytes = body.ToArray();
            Bytes(token);
            UInt16(bytes.Length);
            Bytes(bytes);
        }

        public void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS, then the terminator and the data
            Bytes(0x00, 0x00, 21, 0x00, 6, 0x01, 0x00, 27, 0x00, 1, 0x02, 0x00, 28, 0x00, 1, 0x04, 0x00, 29, 0x00, 1, 0xFF);
            Bytes(11, 0, 0x0C, 0x38, 0, 0, 0x02, 0x00, 0x00);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Token(0xE3, r => { r.Bytes(type); r.BVarChar(newValue); r.BVarChar(oldValue); });
        }

        public void CollationChange()
        {
            Token(0xE3, r => { r.Bytes(7, (byte)Collation.Length); r.Bytes(Collation); r.Bytes(0); });
        }

        public void LoginAck()
        {
            Token(0xAD, r => { r.Bytes(1, 0x74, 0x00, 0x00, 0x04); r.BVarChar("SQL Server stand-in"); r.Bytes(11, 0, 0x0C, 0x38); });
        }

        public void Error(SqlError error)
        {
            Token(0xAA, r =>
            {
                r.Int32(error.Number);
                r.Bytes(1, 16);
                r.UInt16(error.Message.Length);
                r.Bytes(Encoding.Unicode.GetBytes(error.Message));
                r.BVarChar("stand-in");
                r.BVarChar("");
                r.Int32(1);
            });
        }

        /// <summary>
        /// Writes one nvarchar column and its rows
        /// </summary>
        public void Rows(string column, IEnumerable<string> values)
        {
            Bytes(0x81);
            UInt16(1);
            Int32(0);
            UInt16(0x0001);
            Bytes(0xE7);
            UInt16(512);
            Bytes(Collation);
            BVarChar(column);
            var count = 0;
            foreach (var value in values)
            {
                var bytes = Encoding.Unicode.GetBytes(value);
                Bytes(0xD1);
                UInt16(bytes.Length);
                Bytes(bytes);
                count++;
            }
            Done(0xFD, 0x11, count);
        }

        public void ReturnStatus(int status)
        {
            Bytes(0x79);
            Int32(status);
        }

        /// <summary>
        /// Writes a DONE or DONEPROC token; status 0x01 says more follows, 0x02 an error, 0x10 a count
        /// </summary>
        public void Done(byte token, int status, long rowCount)
        {
            Bytes(token);
            UInt16(status);
            UInt16(0);
            Bytes(BitConverter.GetBytes(rowCount));
        }
    }
}
