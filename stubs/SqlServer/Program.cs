// 代替品: SQL Server (インスタンス FWP, データベース FWP) の代わりに TDS を話す小さなサーバー。
// SQL Browser (UDP 1434) に応え、Windows 認証は NTLM のチャレンジを送ってどの応答も受け入れる。
// SQL は接続ごとのトランザクションの中で SQLite のファイルに渡す。引数: データファイル (既定 FWP.db)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    class Program
    {
        public const string INSTANCENAME = "FWP";
        private static string dataFile;

        static void Main(string[] args)
        {
            dataFile = (args.Length > 0) ? args[0] : "FWP.db";
            bool isNew = !File.Exists(dataFile);
            using (SqliteConnection conn = Open()) {
                SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "pragma journal_mode=wal";
                cmd.ExecuteNonQuery();
                if (isNew) {
                    cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FWP.sql"));
                    cmd.ExecuteNonQuery();
                }
            }

            // Listens only on loopback, on a port chosen by the OS, so only clients on this
            // machine can connect, unlike SQL Server, which can also be reached over the network.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => Browser(port)) { IsBackground = true }.Start();
            Console.WriteLine(INSTANCENAME + ": tcp " + port + ", " + dataFile);

            while (true) {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }

        public static SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + dataFile + ";Pooling=False");
            conn.Open();
            return conn;
        }

        //--------------------------------------------------
        // SQL Browser: インスタンス名から TCP ポートを答える
        //
        private static void Browser(int port)
        {
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            string info = "ServerName;" + Dns.GetHostName() + ";InstanceName;" + INSTANCENAME
                    + ";IsClustered;No;Version;15.0.2000.5;tcp;" + port + ";;";
            byte[] text = Encoding.ASCII.GetBytes(info);
            while (true) {
                IPEndPoint from = null;
                byte[] req = udp.Receive(ref from);
                string name = Encoding.ASCII.GetString(req, 1, req.Length - 1).TrimEnd('\0');
                // Only a unicast instance request (0x04) that names this instance gets a reply;
                // other requests, such as the broadcast enumeration that SQL Browser also answers,
                // are dropped without a reply.
                if (req[0] == 0x04 && string.Equals(name, INSTANCENAME, StringComparison.OrdinalIgnoreCase)) {
                    byte[] res = new byte[] { 0x05, (byte)text.Length, (byte)(text.Length >> 8) }.Concat(text).ToArray();
                    udp.Send(res, res.Length, from);
                }
            }
        }
    }

    //--------------------------------------------------
    // 1 接続の処理
    //
    class Session
    {
        private static readonly byte[] COLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const string XML_COLUMN = "XML_F52E2B61-18A1-11d1-B105-00805F49916B";
        private const int PACKET_SIZE = 4096;

        private TcpClient client;
        private Stream stream;
        private SqliteConnection conn;
        private long tranId = 0;

        public Session(TcpClient client)
        {
            this.client = client;
            this.stream = client.GetStream();
        }

        public void Run()
        {
            try {
                using (this.conn = Program.Open()) {
                    byte type;
                    byte[] msg;
                    while ((msg = this.Receive(out type)) != null) {
                        MemoryStream res = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(res);
                        // Any other message type, such as an attention, still gets a reply packet
                        // with no tokens, not the DONE that SQL Server sends to acknowledge an
                        // attention.
                        switch (type) {
                        case 0x12: this.PreLogin(w); break;
                        case 0x10: this.Login(w, msg); break;
                        case 0x11: this.LoginAck(w); break;
                        case 0x0E: this.TransMgr(w, msg); break;
                        case 0x01: this.Execute(w, Encoding.Unicode.GetString(msg, Headers(msg), msg.Length - Headers(msg)), null); break;
                        case 0x03: this.Rpc(w, msg); break;
                        }
                        this.Send(res.ToArray());
                    }
                }
            }
            catch (IOException) {
            }
            this.client.Close();
        }

        // パケットを EOM までつなげて 1 メッセージにする
        private byte[] Receive(out byte type)
        {
            MemoryStream msg = new MemoryStream();
            byte[] head = new byte[8];
            type = 0;
            while (true) {
                if (!this.ReadFull(head)) {
                    return null;
                }
                type = head[0];
                byte[] body = new byte[((head[2] << 8) | head[3]) - 8];
                if (!this.ReadFull(body)) {
                    return null;
                }
                msg.Write(body, 0, body.Length);
                if ((head[1] & 0x01) != 0) {
                    return msg.ToArray();
                }
            }
        }

        private bool ReadFull(byte[] buf)
        {
            int n = 0;
            while (n < buf.Length) {
                int r = this.stream.Read(buf, n, buf.Length - n);
                if (r <= 0) {
                    return false;
                }
                n += r;
            }
            return true;
        }

        private void Send(byte[] data)
        {
            int pos = 0;
            byte id = 1;
            do {
                int len = Math.Min(PACKET_SIZE - 8, data.Length - pos);
                bool last = (pos + len == data.Length);
                byte[] head = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, id++, 0 };
                this.stream.Write(head, 0, 8);
                this.stream.Write(data, pos, len);
                pos += len;
            } while (pos < data.Length);
        }

        private static int Headers(byte[] msg)
        {
            return BitConverter.ToInt32(msg, 0);
        }

        //--------------------------------------------------
        // ログイン
        //
        private void PreLogin(BinaryWriter w)
        {
            // VERSION と ENCRYPTION (2 = 暗号化なし) だけを返す
            w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
        }

        private void Login(BinaryWriter w, byte[] msg)
        {
            int ibSSPI = BitConverter.ToUInt16(msg, 78);
            int cbSSPI = BitConverter.ToUInt16(msg, 80);
            byte[] sspi = msg.Skip(ibSSPI).Take(cbSSPI).ToArray();

            // NTLM NEGOTIATE が求めたフラグに TARGET_INFO を加えて CHALLENGE を返す
            int ntlm = IndexOf(sspi, Encoding.ASCII.GetBytes("NTLMSSP\0"));
            uint flags = (ntlm >= 0) ? BitConverter.ToUInt32(sspi, ntlm + 12) : 0;
            flags = (flags | 0x00800000) & ~0x00000002u;
            byte[] target = Encoding.Unicode.GetBytes(Program.INSTANCENAME);
            byte[] targetInfo = Av(2, target).Concat(Av(1, target)).Concat(Av(0, new byte[0])).ToArray();

            MemoryStream ch = new MemoryStream();
            BinaryWriter c = new BinaryWriter(ch);
            c.Write(Encoding.ASCII.GetBytes("NTLMSSP\0"));
            c.Write(2);
            c.Write((ushort)target.Length); c.Write((ushort)target.Length); c.Write(56);
            c.Write(flags);
            c.Write(Guid.NewGuid().ToByteArray(), 0, 8);
            c.Write(0L);
            c.Write((ushort)targetInfo.Length); c.Write((ushort)targetInfo.Length); c.Write(56 + target.Length);
            c.Write(new byte[] { 10, 0, 0x63, 0x45, 0, 0, 0, 15 });
            c.Write(target);
            c.Write(targetInfo);

            // SPNEGO NegTokenResp (accept-incomplete, NTLMSSP)
            byte[] oid = { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };
            byte[] token = Der(0xA1, Der(0x30, Der(0xA0, Der(0x0A, new byte[] { 1 })),
                    Der(0xA1, Der(0x06, oid)), Der(0xA2, Der(0x04, ch.ToArray()))));
            w.Write((byte)0xED);
            w.Write((ushort)token.Length);
            w.Write(token);
        }

        private void LoginAck(BinaryWriter w)
        {
            // Sends only the collation change before LOGINACK; SQL Server also reports changes of
            // database, language and packet size at login.
            EnvChange(w, 7, COLLATION, new byte[0]);
            byte[] name = Encoding.Unicode.GetBytes(Program.INSTANCENAME);
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + name.Length));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(w, 0, 0, 0);
        }

        private static byte[] Av(ushort id, byte[] value)
        {
            return BitConverter.GetBytes(id).Concat(BitConverter.GetBytes((ushort)value.Length)).Concat(value).ToArray();
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            List<byte> res = new List<byte> { tag };
            if (body.Length >= 0x100) {
                res.AddRange(new byte[] { 0x82, (byte)(body.Length >> 8), (byte)body.Length });
            }
            else if (body.Length >= 0x80) {
                res.AddRange(new byte[] { 0x81, (byte)body.Length });
            }
            else {
                res.Add((byte)body.Length);
            }
            res.AddRange(body);
            return res.ToArray();
        }

        private static int IndexOf(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++) {
                if (data.Skip(i).Take(part.Length).SequenceEqual(part)) {
                    return i;
                }
            }
            return -1;
        }

        //--------------------------------------------------
        // トランザクション (5 = 開始, 7 = 確定, 8 = 破棄)
        //
        private void TransMgr(BinaryWriter w, byte[] msg)
        {
            int request = BitConverter.ToUInt16(msg, Headers(msg));
            byte[] old = BitConverter.GetBytes(this.tranId);
            if (request == 5) {
                this.Exec("begin");
                this.tranId++;
                EnvChange(w, 8, BitConverter.GetBytes(this.tranId), new byte[0]);
            }
            else {
                this.Exec((request == 7) ? "commit" : "rollback");
                EnvChange(w, (byte)((request == 7) ? 9 : 10), new byte[0], old);
            }
            Done(w, 0, 0, 0);
        }

        private void Exec(string sql)
        {
            SqliteCommand cmd = this.conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        //--------------------------------------------------
        // sp_executesql: @stmt, @params の後に NVARCHAR の値が続く
        //
        private void Rpc(BinaryWriter w, byte[] msg)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(msg));
            r.ReadBytes(Headers(msg));
            // 0xFFFF, ProcID 10 (sp_executesql), OptionFlags
            r.ReadBytes(6);
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            while (r.BaseStream.Position < msg.Length) {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                // 状態, 型 (0xE7), 最大長, 照合順序
                r.ReadBytes(1 + 1 + 2 + 5);
                int len = r.ReadUInt16();
                string value = (len == 0xFFFF) ? null : Encoding.Unicode.GetString(r.ReadBytes(len));
                values.Add(new KeyValuePair<string, string>(name, value));
            }
            this.Execute(w, values[0].Value, values.Skip(2));
        }

        private void Execute(BinaryWriter w, string sql, IEnumerable<KeyValuePair<string, string>> values)
        {
            try {
                SqliteCommand cmd = this.conn.CreateCommand();
                Match xml = Regex.Match(sql, @"\s+for\s+xml\s+auto\s*,\s*xmldata\s*$", RegexOptions.IgnoreCase);
                cmd.CommandText = xml.Success ? sql.Substring(0, xml.Index) : sql;
                foreach (KeyValuePair<string, string> v in values ?? new KeyValuePair<string, string>[0]) {
                    cmd.Parameters.AddWithValue(v.Key, (object)v.Value ?? DBNull.Value);
                }
                if (xml.Success) {
                    this.SelectXml(w, cmd, Regex.Match(sql, @"\sfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value);
                }
                else {
                    // Everything except FOR XML AUTO, XMLDATA runs through ExecuteNonQuery, so a
                    // plain SELECT comes back as a DONE count with no rows, unlike SQL Server,
                    // which returns the result set.
                    Done(w, 0x10, 0, cmd.ExecuteNonQuery());
                }
            }
            catch (SqliteException exc) {
                byte[] text = Encoding.Unicode.GetBytes(exc.Message);
                byte[] server = Encoding.Unicode.GetBytes(Program.INSTANCENAME);
                w.Write((byte)0xAA);
                w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4));
                // Every SQLite failure is reported as error 50000, class 16, state 1 with SQLite's
                // message text, whereas SQL Server sends the number and class that belong to the
                // error.
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)(text.Length / 2));
                w.Write(text);
                w.Write((byte)(server.Length / 2));
                w.Write(server);
                w.Write((byte)0);
                w.Write(1);
                Done(w, 0x02, 0, 0);
            }
        }

        // for xml auto, xmldata: XDR スキーマの後に表名の要素を 1 行ずつ
        private void SelectXml(BinaryWriter w, SqliteCommand cmd, string table)
        {
            StringBuilder xml = new StringBuilder();
            int count = 0;
            using (SqliteDataReader reader = cmd.ExecuteReader()) {
                xml.Append("<Schema name=\"Schema1\" xmlns=\"urn:schemas-microsoft-com:xml-data\">");
                xml.Append("<ElementType name=\"" + table + "\" content=\"empty\" model=\"closed\">");
                for (int i = 0; i < reader.FieldCount; i++) {
                    xml.Append("<AttributeType name=\"" + reader.GetName(i) + "\"/>");
                }
                for (int i = 0; i < reader.FieldCount; i++) {
                    xml.Append("<attribute type=\"" + reader.GetName(i) + "\"/>");
                }
                xml.Append("</ElementType></Schema>");
                while (reader.Read()) {
                    xml.Append("<" + table + " xmlns=\"x-schema:#Schema1\"");
                    for (int i = 0; i < reader.FieldCount; i++) {
                        if (!reader.IsDBNull(i)) {
                            xml.Append(" " + reader.GetName(i) + "=\"" + SecurityElement.Escape(reader.GetString(i)) + "\"");
                        }
                    }
                    xml.Append("/>");
                    count++;
                }
            }

            // NVARCHAR(4000) の 1 列に分けて返す (SQL Server と同じく、該当行がなければスキーマも返さない)
            byte[] column = Encoding.Unicode.GetBytes(XML_COLUMN);
            w.Write((byte)0x81);
            w.Write((ushort)1);
            w.Write(0);
            w.Write((ushort)0x0001);
            w.Write((byte)0xE7);
            w.Write((ushort)8000);
            w.Write(COLLATION);
            w.Write((byte)(column.Length / 2));
            w.Write(column);
            string text = (count > 0) ? xml.ToString() : "";
            for (int pos = 0; pos < text.Length; pos += 4000) {
                byte[] chunk = Encoding.Unicode.GetBytes(text.Substring(pos, Math.Min(4000, text.Length - pos)));
                w.Write((byte)0xD1);
                w.Write((ushort)chunk.Length);
                w.Write(chunk);
            }
            Done(w, 0x10, 0xC1, count);
        }

        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        }

        private static void Done(BinaryWriter w, ushort status, ushort cmd, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(cmd);
            w.Write(count);
        }
    }
}
