// Stand-in for Microsoft SQL Server as Mono's System.Data.SqlClient reaches it over TCP (TDS 7.4),
// handing every request on to PostgreSQL through Npgsql. PRELOGIN is answered without
// encryption; LOGIN7's user and password are checked by signing in to PostgreSQL as that user,
// in the PostgreSQL database of the login's catalog, and a Windows (SSPI) login signs in as the
// account of setting "windows account" over the Unix socket of setting "windows postgres", where
// PostgreSQL's peer sign-in lets the account this runs as in as it (stubs/signin.sh); SQL batches
// and RPC requests (sp_executesql, a procedure called by name) run there and come back as result
// sets (INT and NVARCHAR columns), row counts, DONE and ERROR tokens. Only what PostgreSQL cannot
// read as written is translated: `use [db]` switches the PostgreSQL database, a bare procedure
// call or EXEC becomes SELECT * FROM proc(...), and master.dbo.x read from another database
// becomes dbo.x (the SQL Server catalogs are views in each database's dbo schema:
// stubs/catalog-sqlserver.sql).
// Settings (TdsServer.exe.config): listen (127.0.0.1:1433), postgres (Npgsql connection string),
// windows account, windows postgres (Npgsql connection string of the socket).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace TdsStandIn
{
    /// <summary>
    /// Accepts TDS clients and gives each its own background thread and Session, which serves one
    /// request at a time; each request's reply tokens are gathered in one buffer and sent only when
    /// the request has finished, unlike SQL Server, which streams rows as it produces them.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            string[] listen = (ConfigurationManager.AppSettings["listen"] ?? "127.0.0.1:1433").Split(':');
            string pg = ConfigurationManager.AppSettings["postgres"] ?? "Host=127.0.0.1;Port=5432";
            TcpListener listener = new TcpListener(IPAddress.Parse(listen[0]), int.Parse(listen[1]));
            listener.Start();
            Console.WriteLine("TDS stand-in listening on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, pg).Run()) { IsBackground = true }.Start();
            }
        }
    }

    class Session
    {
        static int lastSpid = 50;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly HashSet<string> Keywords = new HashSet<string>(("select insert update delete with values table " +
            "begin commit rollback create alter drop set show declare grant revoke truncate vacuum analyze " +
            "checkpoint call do explain lock reset discard listen notify prepare deallocate fetch close move").Split(' '));
        static readonly Regex Use = new Regex(@"^\s*use\s+(\[(?<db>[^\]]+)\]|(?<db>[^\s;]+))\s*;?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex Call = new Regex(@"^\s*(?<exec>exec(ute)?\s+)?(?<name>[\w.\[\]]+)(\s+(?<args>.*?))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Arg = new Regex(@"^\s*(@(?<n>\w+)\s*=\s*)?(?<v>@\w+|N?'([^']|'')*'|[-+]?\d+(\.\d+)?|null)\s*$", RegexOptions.IgnoreCase);
        static readonly Regex Ident = new Regex(@"^[A-Za-z_]\w*(\.[A-Za-z_]\w*)?$");

        readonly TcpClient client;
        readonly NetworkStream net;
        string pgBase;
        readonly int spid = Interlocked.Increment(ref lastSpid);
        readonly MemoryStream reply = new MemoryStream();
        NpgsqlConnection pg;
        string user, password, loginDb, db;
        int packetSize = 4096;
        byte packetId;

        public Session(TcpClient client, string pgBase)
        {
            this.client = client;
            this.net = client.GetStream();
            this.pgBase = pgBase;
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] msg;
                while ((type = Read(out status, out msg)) != 0)
                {
                    reply.SetLength(0);
                    if ((status & 0x18) != 0 && pg != null) Reset();
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(msg)) { Flush(); return; } break;
                        case 0x01: Execute(Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)), new List<NpgsqlParameter>(), false); break;
                        case 0x03: Rpc(msg); break;
                        // An attention (cancel) is only acknowledged with DONE's attention bit.
                        // Each request has already run to its end before the next packet is read,
                        // so nothing is left to cancel, whereas SQL Server stops the running
                        // request.
                        case 0x06: Done(0xFD, 0x20, 0); break;
                        default: Error(50000, 16, "TDS request type " + type + " is not served by the stand-in"); Done(0xFD, 2, 0); break;
                    }
                    Flush();
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally
            {
                pg?.Dispose();
                client.Close();
            }
        }

        // ---- packets ----

        bool Fill(byte[] b, int n)
        {
            for (int got = 0, r; got < n; got += r)
                if ((r = net.Read(b, got, n - got)) == 0) return false;
            return true;
        }

        byte Read(out byte status, out byte[] msg)
        {
            MemoryStream ms = new MemoryStream();
            byte[] h = new byte[8];
            byte type = 0;
            status = 0;
            msg = null;
            do
            {
                if (!Fill(h, 8)) return 0;
                if (ms.Length == 0) { type = h[0]; status = h[1]; }
                byte[] b = new byte[(h[2] << 8 | h[3]) - 8];
                if (!Fill(b, b.Length)) return 0;
                ms.Write(b, 0, b.Length);
            } while ((h[1] & 1) == 0);
            msg = ms.ToArray();
            return type;
        }

        void Flush()
        {
            byte[] data = reply.ToArray();
            int chunk = packetSize - 8;
            for (int at = 0; at < data.Length || at == 0; at += chunk)
            {
                int n = Math.Min(chunk, data.Length - at);
                bool last = at + n >= data.Length;
                byte[] h = { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, ++packetId, 0 };
                net.Write(h, 0, 8);
                net.Write(data, at, n);
                if (last) break;
            }
        }

        static int Headers(byte[] m)
        {
            return m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0; // ALL_HEADERS (TDS 7.2 and later)
        }

        // ---- tokens ----

        void U8(int v) { reply.WriteByte((byte)v); }
        void U16(int v) { U8(v); U8(v >> 8); }
        void U32(long v) { U16((int)v); U16((int)(v >> 16)); }
        void U64(ulong v) { U32((long)(v & 0xFFFFFFFF)); U32((long)(v >> 32)); }
        void Bytes(byte[] b) { reply.Write(b, 0, b.Length); }
        void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        void Done(int token, int status, long count)
        {
            U8(token); U16(status); U16(0); U64((ulong)count);
        }

        void Error(int number, int cls, string text)
        {
            string server = Dns.GetHostName();
            U8(cls > 10 ? 0xAA : 0xAB);
            U16(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            U32(number); U8(1); U8(cls);
            U16(text.Length); Bytes(Encoding.Unicode.GetBytes(text));
            // The procedure name is always empty and the line number always 1, where SQL Server
            // reports the procedure and line the error came from.
            BVarChar(server); BVarChar(""); U32(1);
        }

        void EnvChange(int type, string now, string was)
        {
            U8(0xE3); U16(3 + (now.Length + was.Length) * 2); U8(type); BVarChar(now); BVarChar(was);
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS; the option table takes 21 bytes
            U8(0); U16(21 << 8); U16(6 << 8);
            U8(1); U16(27 << 8); U16(1 << 8);
            U8(2); U16(28 << 8); U16(1 << 8);
            U8(4); U16(29 << 8); U16(1 << 8);
            U8(0xFF);
            Bytes(new byte[] { 12, 0, 0, 0, 0, 0 });
            U8(2); U8(0); U8(0);
        }

        // ---- login and databases ----

        bool Login(byte[] m)
        {
            Func<int, string> str = at => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            int size = BitConverter.ToInt32(m, 8);
            if (size >= 512 && size <= 32767) packetSize = size;
            user = str(40);
            byte[] pw = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < pw.Length; i++)
            {
                int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                pw[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
            password = Encoding.Unicode.GetString(pw);
            loginDb = db = str(68) == "" ? "master" : str(68);
            if ((m[25] & 0x80) != 0)
            {
                // Windows sign-in: the SSPI data holds the ticket the client got from the KDC of
                // stubs/signin.sh, unchecked; the login is the account that setting names.
                user = ConfigurationManager.AppSettings["windows account"];
                password = "";
                pgBase = ConfigurationManager.AppSettings["windows postgres"];
            }
            try
            {
                pg = Connect(db);
            }
            catch (Exception e)
            {
                PostgresException pe = e as PostgresException;
                // SQL Server tells the client only that the login failed and keeps the reason in
                // its own log; here PostgreSQL's reason is added to the text the client sees.
                if (pe != null && (pe.SqlState == "3D000" || pe.SqlState == "42501"))
                    Error(4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed. (" + pe.MessageText + ")");
                else
                    Error(18456, 14, "Login failed for user '" + user + "'. (" + (pe != null ? pe.MessageText : e.Message) + ")");
                Done(0xFD, 2, 0);
                return false;
            }
            EnvChange(1, db, "master");
            Error(5701, 0, "Changed database context to '" + db + "'.");
            EnvChange(2, "us_english", "");
            U8(0xE3); U16(8); U8(7); U8(5); Bytes(Collation); U8(0);
            string prog = "TDS stand-in over PostgreSQL";
            U8(0xAD); U16(10 + prog.Length * 2); U8(1); Bytes(new byte[] { 0x74, 0, 0, 4 }); BVarChar(prog); Bytes(new byte[] { 12, 0, 0, 0 });
            EnvChange(4, packetSize.ToString(), packetSize.ToString());
            Done(0xFD, 0, 0);
            return true;
        }

        NpgsqlConnection Connect(string database)
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder(pgBase);
            b.Username = user;
            b.Password = password;
            b.Database = database;
            b.SearchPath = "\"$user\", public, dbo";
            b.Pooling = false; // every TDS login is a PostgreSQL sign-in
            NpgsqlConnection c = new NpgsqlConnection(b.ConnectionString);
            try { c.Open(); } catch { c.Dispose(); throw; }
            return c;
        }

        void ChangeDatabase(string name)
        {
            NpgsqlConnection c = Connect(name);
            pg.Dispose();
            pg = c;
            EnvChange(1, name, db);
            db = name;
        }

        // RESETCONNECTION: SqlClient reuses a pooled connection; back to the login's database and a clean session.
        void Reset()
        {
            if (db != loginDb) ChangeDatabase(loginDb);
            else using (NpgsqlCommand cmd = new NpgsqlCommand("DISCARD ALL", pg)) cmd.ExecuteNonQuery();
        }

        // ---- requests ----

        void Rpc(byte[] m)
        {
            int p = Headers(m);
            int nameLen = BitConverter.ToUInt16(m, p);
            string name;
            p += 2;
            // Of the procedure IDs a client may send in place of a name, only sp_executesql's is
            // served. Any other becomes "#" and its number, which fails the identifier check below
            // and is answered as an unknown procedure, while SQL Server also runs its prepare and
            // cursor procedures.
            if (nameLen == 0xFFFF) { name = BitConverter.ToUInt16(m, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(m, p); p += 2; }
            else { name = Encoding.Unicode.GetString(m, p, nameLen * 2); p += nameLen * 2; }
            p += 2; // option flags
            List<NpgsqlParameter> ps = new List<NpgsqlParameter>();
            try
            {
                while (p < m.Length && m[p] != 0x80 && m[p] != 0xFF)
                {
                    string pn = Encoding.Unicode.GetString(m, p + 1, m[p] * 2).TrimStart('@');
                    p += 1 + m[p] * 2 + 1;
                    NpgsqlDbType t;
                    object v = Value(m, ref p, out t);
                    ps.Add(new NpgsqlParameter(pn, t) { Value = v ?? DBNull.Value });
                }
            }
            catch (NotSupportedException e)
            {
                Error(50000, 16, e.Message); Done(0xFE, 2, 0);
                return;
            }
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                Execute((string)ps[0].Value, ps.Skip(2).ToList(), true);
            else if (!Ident.IsMatch(name.Replace("[", "").Replace("]", "")) || ps.Any(x => !Ident.IsMatch(x.ParameterName)))
            {
                Error(2812, 16, "Could not find stored procedure '" + name + "'."); Done(0xFE, 2, 0);
            }
            else
                RunProc(name.Replace("[", "").Replace("]", ""), ps.Select(x => x.ParameterName + " => @" + x.ParameterName), ps, true);
        }

        object Value(byte[] m, ref int p, out NpgsqlDbType t)
        {
            byte type = m[p++];
            int len;
            switch (type)
            {
                // Only integer, bit, float and character parameters are read; any other TDS type
                // makes the whole RPC fail with error 50000, where SQL Server accepts it.
                case 0x26: case 0x68: case 0x6D: // INTN, BITN, FLTN
                    int max = m[p++];
                    len = m[p++];
                    t = type == 0x68 ? NpgsqlDbType.Boolean : type == 0x6D ? NpgsqlDbType.Double : max == 8 ? NpgsqlDbType.Bigint : max == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                    p += len;
                    if (len == 0) return null;
                    if (type == 0x68) return m[p - 1] != 0;
                    if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(m, p - 4) : BitConverter.ToDouble(m, p - 8);
                    return len == 1 ? (object)(short)m[p - 1] : len == 2 ? BitConverter.ToInt16(m, p - 2) : len == 4 ? (object)BitConverter.ToInt32(m, p - 4) : BitConverter.ToInt64(m, p - 8);
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                    t = NpgsqlDbType.Text;
                    // The five collation bytes are skipped unread, so single-byte strings are
                    // decoded as Latin-1 whatever their collation says, where SQL Server uses the
                    // collation's code page.
                    Encoding enc = type >= 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(28591);
                    bool plp = BitConverter.ToUInt16(m, p) == 0xFFFF;
                    p += 2 + 5;
                    if (!plp)
                    {
                        len = BitConverter.ToUInt16(m, p);
                        p += 2;
                        if (len == 0xFFFF) return null;
                        p += len;
                        return enc.GetString(m, p - len, len);
                    }
                    if (BitConverter.ToUInt64(m, p) == ulong.MaxValue) { p += 8; return null; }
                    MemoryStream s = new MemoryStream();
                    for (p += 8; (len = BitConverter.ToInt32(m, p)) != 0; p += 4 + len) s.Write(m, p + 4, len);
                    p += 4;
                    return enc.GetString(s.ToArray());
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not served by the stand-in.");
            }
        }

        void Execute(string sql, List<NpgsqlParameter> ps, bool rpc)
        {
            Match use = Use.Match(sql);
            if (use.Success)
            {
                string name = use.Groups["db"].Value;
                try
                {
                    ChangeDatabase(name);
                    Error(5701, 0, "Changed database context to '" + name + "'.");
                    Done(rpc ? 0xFE : 0xFD, 0, 0);
                }
                catch (Exception e)
                {
                    Error(911, 16, "Database '" + name + "' cannot be opened. (" + ((e as PostgresException)?.MessageText ?? e.Message) + ")");
                    Done(rpc ? 0xFE : 0xFD, 2, 0);
                }
                return;
            }
            if (db != "master") sql = Regex.Replace(sql, @"\bmaster\.dbo\.", "dbo.", RegexOptions.IgnoreCase);
            Match call = Call.Match(sql);
            string[] args = call.Groups["args"].Success ? Split(call.Groups["args"].Value) : new string[0];
            if (call.Success && Ident.IsMatch(call.Groups["name"].Value.Replace("[", "").Replace("]", "")) && args.All(a => Arg.IsMatch(a))
                && (call.Groups["exec"].Success || !Keywords.Contains(call.Groups["name"].Value.ToLowerInvariant())))
            {
                RunProc(call.Groups["name"].Value.Replace("[", "").Replace("]", ""), args.Select(a =>
                {
                    Match x = Arg.Match(a);
                    string v = Regex.Replace(x.Groups["v"].Value, "^[Nn]'", "'");
                    return x.Groups["n"].Success ? x.Groups["n"].Value + " => " + v : v;
                }), ps, rpc);
                return;
            }
            Run(sql, ps, rpc);
        }

        static string[] Split(string args)
        {
            List<string> list = new List<string>();
            bool quoted = false;
            int from = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == '\'') quoted = !quoted;
                else if (args[i] == ',' && !quoted) { list.Add(args.Substring(from, i - from)); from = i + 1; }
            }
            list.Add(args.Substring(from));
            return list.ToArray();
        }

        // A procedure call: a PostgreSQL function (SELECT * FROM), or a procedure (CALL).
        void RunProc(string proc, IEnumerable<string> args, List<NpgsqlParameter> ps, bool rpc)
        {
            string list = "(" + string.Join(", ", args) + ")";
            if (!Run("SELECT * FROM " + proc + list, ps, rpc, "42809"))
                Run("CALL " + proc + list, ps, rpc);
        }

        bool Run(string sql, List<NpgsqlParameter> ps, bool rpc, string retryOn = null)
        {
            int inner = rpc ? 0xFF : 0xFD;
            try
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, pg))
                {
                    foreach (NpgsqlParameter x in ps) cmd.Parameters.Add(x.Clone());
                    using (NpgsqlDataReader r = cmd.ExecuteReader())
                    {
                        bool sets = false;
                        do
                        {
                            if (r.FieldCount == 0 || (r.FieldCount == 1 && r.GetDataTypeName(0) == "void")) continue;
                            sets = true;
                            long n = 0;
                            int[] kinds = Columns(r);
                            for (; r.Read(); n++) Row(r, kinds);
                            Done(inner, 0x11, n);
                        } while (r.NextResult());
                        // Npgsql's RecordsAffected totals the whole batch, so a batch of several
                        // statements gets one DONE with the summed count, where SQL Server sends a
                        // DONE per statement. A -1 (no count known) is sent as 0.
                        if (!sets && !rpc) Done(0xFD, 0x10, Math.Max(0, r.RecordsAffected));
                    }
                }
                // The RETURNSTATUS token always carries 0, where SQL Server returns the
                // procedure's RETURN value.
                if (rpc) { U8(0x79); U32(0); Done(0xFE, 0, 0); }
                else Done(0xFD, 0, 0);
            }
            catch (Exception e)
            {
                string state = (e as PostgresException)?.SqlState;
                if (state != null && state == retryOn) return false;
                Error(state == "42P01" ? 208 : state == "42883" ? 2812 : 50000, 16, (e as PostgresException)?.MessageText ?? e.Message);
                Done(rpc ? 0xFE : 0xFD, 2, 0);
            }
            return true;
        }

        // COLMETADATA: integers as INT/BIGINT, everything else as NVARCHAR(MAX)
        int[] Columns(NpgsqlDataReader r)
        {
            int[] kinds = new int[r.FieldCount];
            U8(0x81); U16(kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                Type t = r.GetFieldType(i);
                kinds[i] = t == typeof(int) || t == typeof(short) ? 4 : t == typeof(long) ? 8 : 0;
                U32(0); U16(1);
                if (kinds[i] != 0) { U8(0x26); U8(kinds[i]); }
                else { U8(0xE7); U16(0xFFFF); Bytes(Collation); }
                string name = r.GetName(i);
                BVarChar(name.Length > 128 ? name.Substring(0, 128) : name);
            }
            return kinds;
        }

        void Row(NpgsqlDataReader r, int[] kinds)
        {
            U8(0xD1);
            for (int i = 0; i < kinds.Length; i++)
            {
                object v = r.IsDBNull(i) ? null : r.GetValue(i);
                if (kinds[i] == 4) { U8(v == null ? 0 : 4); if (v != null) U32(Convert.ToInt32(v)); }
                else if (kinds[i] == 8) { U8(v == null ? 0 : 8); if (v != null) U64((ulong)Convert.ToInt64(v)); }
                else if (v == null) U64(ulong.MaxValue);
                else
                {
                    byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    U64((ulong)b.Length);
                    if (b.Length > 0) { U32(b.Length); Bytes(b); }
                    U32(0);
                }
            }
        }
    }
}
