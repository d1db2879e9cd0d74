using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Tiger.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALRAFEN.Tests
{
    /// <summary>
    /// 测试共用：启动 SQL Server 替身（127.0.0.1:14330）和邮件替身（127.0.0.1:2525），
    /// 每个数据库建好 src/Schema.sql 的表和存储过程表 stub_procs
    /// </summary>
    public static class Db
    {
        public static readonly string[] Databases = { "eshop", "Tiger0", "Tiger132", "Tiger4", "Tiger9", "Tiger11", "Olap" };
        /// <summary>
        /// The GUID gives each test run its own temporary folder for database files and mail.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "dalrafen-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string MailDir = Path.Combine(Dir, "mail");
        static readonly SqlServerStandIn.TdsServer Server = new SqlServerStandIn.TdsServer(14330, Path.Combine(Dir, "db"));

        /// <summary>
        /// Runs once, before any member of Db is first used. Schema.sql is read from the test
        /// output directory, so it must be copied there.
        /// </summary>
        static Db()
        {
            Server.Start();
            new SmtpStandIn.SmtpServer(2525, MailDir).Start();
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql"));
            foreach (string db in Databases)
                Server.RunScript(db, schema + "\ncreate table stub_procs (name text primary key, body text); create table calls (name text, args text);");
        }

        public static string Conn(string db)
        {
            return "Data Source=127.0.0.1,14330;Initial Catalog=" + db + ";User ID=sa;Password=standin";
        }

        /// <summary>直接在替身的 SQLite 库上执行脚本（准备数据）</summary>
        public static void Exec(string db, string script)
        {
            Server.RunScript(db, script);
        }

        /// <summary>放一个存储过程：参数按顺序为 @p1..@pN，每个 select 返回一个结果集</summary>
        public static void Proc(string db, string name, string body)
        {
            // Single quotes in the body are doubled so it fits inside an SQL string literal, and
            // "insert or replace" lets a later call replace a procedure of the same name.
            Server.RunScript(db, "insert or replace into stub_procs values ('" + name + "','" + body.Replace("'", "''") + "')");
        }

        /// <summary>
        /// 放一个记录调用的存储过程（先清掉它以前的记录）：把 n 个参数以 "p1|p2|..." 记进 calls 表，再执行 then（可为 null）
        /// </summary>
        public static void Recorder(string db, string name, int n, string then)
        {
            // For n = 2 this builds '' || ifnull(@p1, 'NULL') || '|' || ifnull(@p2, 'NULL'), so a
            // call with "a" and null records "a|NULL". With n = 0 an empty string is recorded.
            string args = "''";
            for (int i = 1; i <= n; i++)
                args += (i == 1 ? " || " : " || '|' || ") + "ifnull(@p" + i + ", 'NULL')";
            // Clearing earlier rows first means Calls reports only calls made after this Recorder.
            Exec(db, "delete from calls where name = '" + name + "'");
            Proc(db, name, "insert into calls values ('" + name + "', " + args + ");" + (then ?? ""));
        }

        /// <summary>某存储过程收到的各次调用的参数（"p1|p2|..."），按调用顺序</summary>
        public static string[] Calls(string db, string name)
        {
            // Ordering by rowid returns the rows in insertion order, which is the order of the
            // calls.
            DataTable dt = Query(db, "select args from calls where name = '" + name + "' order by rowid");
            string[] calls = new string[dt.Rows.Count];
            for (int i = 0; i < calls.Length; i++)
                calls[i] = dt.Rows[i][0].ToString();
            return calls;
        }

        /// <summary>通过 TDS 查询替身，看存储过程和表收到了什么</summary>
        public static DataTable Query(string db, string sql)
        {
            return DBClient.GetDBData(sql, Conn(db)).Tables[0];
        }

        /// <summary>邮件替身收到的邮件（主题和 HTML 正文已解码）</summary>
        public static string[] Mails()
        {
            // When no mail has arrived the folder may not exist, and an empty array is returned.
            // Sorting by file name fixes the order of the mails.
            string[] files = Directory.Exists(MailDir) ? Directory.GetFiles(MailDir, "*.eml") : new string[0];
            Array.Sort(files);
            string[] mails = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                string raw = File.ReadAllText(files[i]);
                // Headers end at the first blank line. The body is treated as base64 split over
                // CRLF lines, so the line breaks are removed before it is decoded.
                int split = raw.IndexOf("\r\n\r\n");
                string body = raw.Substring(split + 4).Replace("\r\n", "");
                // Each encoded header word of the form =?utf-8?Q?...?= or =?utf-8?B?...?= is
                // replaced by its decoded text. The result is the headers, a newline, then the
                // body.
                mails[i] = Regex.Replace(raw.Substring(0, split), @"=\?utf-8\?([QB])\?(.*?)\?=", DecodeWord)
                    + "\n" + Encoding.UTF8.GetString(Convert.FromBase64String(body));
            }
            return mails;
        }

        static string DecodeWord(Match m)
        {
            string s = m.Groups[2].Value;
            if (m.Groups[1].Value == "B") return Encoding.UTF8.GetString(Convert.FromBase64String(s));
            MemoryStream bytes = new MemoryStream();
            for (int i = 0; i < s.Length; i++)
            {
                // In Q form, "=C3=A9_a" becomes the bytes C3 A9 20 61, giving "é a". Each =XX is
                // one hex byte, and an underscore stands for a space.
                if (s[i] == '=') { bytes.WriteByte(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
                else bytes.WriteByte((byte)(s[i] == '_' ? ' ' : s[i]));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
