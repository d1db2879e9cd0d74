// 替身：SQL Server（测试和示例用）。在 127.0.0.1 上讲 TDS 7.4（够 Mono 的 System.Data.SqlClient 用），
// 每个数据库是 dataDir 里的一个 SQLite 文件 <Name>.db；每个连接一个线程、一个 SQLite 连接。
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        readonly int _port;
        readonly string _dir;
        TcpListener _listener;

        public TdsServer(int port, string dataDir)
        {
            _port = port;
            _dir = Path.GetFullPath(dataDir);
        }

        /// <summary>在 127.0.0.1:port 上监听，后台线程接受连接，立即返回</summary>
        public void Start()
        {
            Directory.CreateDirectory(_dir);
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "tds-accept" }.Start();
        }

        /// <summary>直接在某个数据库上执行 SQLite 脚本（多条语句），出错抛异常</summary>
        public void RunScript(string database, string sqliteScript)
        {
            Directory.CreateDirectory(_dir);
            using (SqliteDb db = new SqliteDb(DbPath(database, true)))
                db.Exec(sqliteScript);
        }

        /// <summary>数据库文件（名字不分大小写）；不存在时 create 为 true 返回新文件路径，否则 null</summary>
        internal string DbPath(string name, bool create)
        {
            if (Directory.Exists(_dir))
                foreach (string f in Directory.GetFiles(_dir))
                    if (f.EndsWith(".db", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                        return f;
            return create ? Path.Combine(_dir, name + ".db") : null;
        }

        void Accept()
        {
            while (true)
            {
                TcpClient c;
                try { c = _listener.AcceptTcpClient(); }
                catch (SocketException) { continue; }
                c.NoDelay = true;
                new Thread(new TdsSession(this, c).Run) { IsBackground = true, Name = "tds-session" }.Start();
            }
        }
    }
}
