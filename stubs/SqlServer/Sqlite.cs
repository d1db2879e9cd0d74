// 替身：SQL Server（测试和示例用），后端是 SQLite。本文件：直接 P/Invoke libsqlite3，
// 按存储类型取值（不像 Mono.Data.Sqlite 那样按声明类型强转），一次准备一条语句、用 tail 切分多条语句。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    static class Native
    {
        const string L = "libsqlite3.so.0";
        [DllImport(L)] public static extern int sqlite3_open_v2(byte[] name, out IntPtr db, int flags, IntPtr vfs);
        [DllImport(L)] public static extern int sqlite3_close_v2(IntPtr db);
        [DllImport(L)] public static extern int sqlite3_busy_timeout(IntPtr db, int ms);
        [DllImport(L)] public static extern int sqlite3_exec(IntPtr db, byte[] sql, IntPtr cb, IntPtr arg, out IntPtr err);
        [DllImport(L)] public static extern void sqlite3_free(IntPtr p);
        [DllImport(L)] public static extern IntPtr sqlite3_errmsg16(IntPtr db);
        [DllImport(L)] public static extern int sqlite3_prepare16_v2(IntPtr db, IntPtr sql, int nbytes, out IntPtr stmt, out IntPtr tail);
        [DllImport(L)] public static extern int sqlite3_bind_parameter_count(IntPtr s);
        [DllImport(L)] public static extern IntPtr sqlite3_bind_parameter_name(IntPtr s, int i);
        [DllImport(L)] public static extern int sqlite3_bind_int64(IntPtr s, int i, long v);
        [DllImport(L)] public static extern int sqlite3_bind_double(IntPtr s, int i, double v);
        [DllImport(L)] public static extern int sqlite3_bind_null(IntPtr s, int i);
        [DllImport(L, CharSet = CharSet.Unicode)] public static extern int sqlite3_bind_text16(IntPtr s, int i, string v, int n, IntPtr free);
        [DllImport(L)] public static extern int sqlite3_bind_blob(IntPtr s, int i, byte[] v, int n, IntPtr free);
        [DllImport(L)] public static extern int sqlite3_step(IntPtr s);
        [DllImport(L)] public static extern int sqlite3_finalize(IntPtr s);
        [DllImport(L)] public static extern int sqlite3_column_count(IntPtr s);
        [DllImport(L)] public static extern IntPtr sqlite3_column_name16(IntPtr s, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_decltype16(IntPtr s, int i);
        [DllImport(L)] public static extern int sqlite3_column_type(IntPtr s, int i);
        [DllImport(L)] public static extern long sqlite3_column_int64(IntPtr s, int i);
        [DllImport(L)] public static extern double sqlite3_column_double(IntPtr s, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_text16(IntPtr s, int i);
        [DllImport(L)] public static extern int sqlite3_column_bytes16(IntPtr s, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_blob(IntPtr s, int i);
        [DllImport(L)] public static extern int sqlite3_column_bytes(IntPtr s, int i);
        [DllImport(L)] public static extern int sqlite3_changes(IntPtr db);
        [DllImport(L)] public static extern int sqlite3_get_autocommit(IntPtr db);
    }

    class SqliteException : Exception
    {
        public SqliteException(string message) : base(message) { }
    }

    /// <summary>一条语句的结果：有列时 Names/Types/Rows，否则 Changes（非 DML 为 -1）</summary>
    class StmtResult
    {
        public string Verb;
        public string[] Names, Types;
        public List<object[]> Rows;
        public long Changes = -1;
    }

    class SqliteDb : IDisposable
    {
        IntPtr _h;
        static readonly Regex FirstWord = new Regex(@"^\s*(?:(?:--[^\n]*(?:\n|$)|/\*.*?\*/)\s*)*(\w*)", RegexOptions.Singleline);

        public SqliteDb(string path)
        {
            byte[] name = Encoding.UTF8.GetBytes(path + "\0");
            if (Native.sqlite3_open_v2(name, out _h, 6, IntPtr.Zero) != 0)
                throw new SqliteException("cannot open " + path + ": " + Error());
            Native.sqlite3_busy_timeout(_h, 10000);
            Exec("pragma journal_mode=wal; pragma synchronous=off;");
        }

        public bool InTransaction { get { return Native.sqlite3_get_autocommit(_h) == 0; } }

        string Error() { return Marshal.PtrToStringUni(Native.sqlite3_errmsg16(_h)); }

        public void Exec(string sql)
        {
            IntPtr err;
            if (Native.sqlite3_exec(_h, Encoding.UTF8.GetBytes(sql + "\0"), IntPtr.Zero, IntPtr.Zero, out err) != 0)
            {
                string msg = err != IntPtr.Zero ? Utf8(err) : Error();
                Native.sqlite3_free(err);
                throw new SqliteException(msg);
            }
        }

        static string Utf8(IntPtr p)
        {
            if (p == IntPtr.Zero) return null;
            int n = 0;
            while (Marshal.ReadByte(p, n) != 0) n++;
            byte[] b = new byte[n];
            Marshal.Copy(p, b, 0, n);
            return Encoding.UTF8.GetString(b);
        }

        public static string Verb(string sql) { return FirstWord.Match(sql).Groups[1].Value.ToLowerInvariant(); }

        /// <summary>逐条执行 sql 里的语句；param 按参数名（含 @ 前缀）取值；每条语句的结果交给 sink</summary>
        public void Run(string sql, Func<string, object> param, Action<StmtResult> sink)
        {
            IntPtr buf = Marshal.StringToHGlobalUni(sql);
            try
            {
                int off = 0;
                while (off < sql.Length)
                {
                    IntPtr start = new IntPtr(buf.ToInt64() + off * 2), stmt, tail;
                    if (Native.sqlite3_prepare16_v2(_h, start, -1, out stmt, out tail) != 0)
                        throw new SqliteException(Error());
                    int next = (int)((tail.ToInt64() - buf.ToInt64()) / 2);
                    if (stmt == IntPtr.Zero) { if (next <= off) break; off = next; continue; }
                    string text = sql.Substring(off, next - off);
                    off = next;
                    try { sink(Step(stmt, text, param)); }
                    finally { Native.sqlite3_finalize(stmt); }
                }
            }
            finally { Marshal.FreeHGlobal(buf); }
        }

        StmtResult Step(IntPtr stmt, string text, Func<string, object> param)
        {
            int np = Native.sqlite3_bind_parameter_count(stmt);
            for (int i = 1; i <= np; i++)
            {
                string name = Utf8(Native.sqlite3_bind_parameter_name(stmt, i));
                Bind(stmt, i, param == null || name == null ? null : param(name));
            }
            StmtResult r = new StmtResult { Verb = Verb(text) };
            int n = Native.sqlite3_column_count(stmt);
            if (n > 0)
            {
                r.Names = new string[n]; r.Types = new string[n]; r.Rows = new List<object[]>();
                for (int i = 0; i < n; i++)
                {
                    r.Names[i] = Marshal.PtrToStringUni(Native.sqlite3_column_name16(stmt, i)) ?? "";
                    IntPtr d = Native.sqlite3_column_decltype16(stmt, i);
                    r.Types[i] = d == IntPtr.Zero ? null : Marshal.PtrToStringUni(d).ToLowerInvariant();
                }
            }
            while (true)
            {
                int rc = Native.sqlite3_step(stmt);
                if (rc == 101) break;
                if (rc != 100) throw new SqliteException(Error());
                if (n == 0) continue;
                object[] row = new object[n];
                for (int i = 0; i < n; i++) row[i] = Column(stmt, i);
                r.Rows.Add(row);
            }
            if (n == 0 && (r.Verb == "insert" || r.Verb == "update" || r.Verb == "delete" || r.Verb == "replace"))
                r.Changes = Native.sqlite3_changes(_h);
            return r;
        }

        static object Column(IntPtr s, int i)
        {
            switch (Native.sqlite3_column_type(s, i))
            {
                case 1: return Native.sqlite3_column_int64(s, i);
                case 2: return Native.sqlite3_column_double(s, i);
                case 3:
                    IntPtr t = Native.sqlite3_column_text16(s, i);
                    return Marshal.PtrToStringUni(t, Native.sqlite3_column_bytes16(s, i) / 2);
                case 4:
                    byte[] b = new byte[Native.sqlite3_column_bytes(s, i)];
                    if (b.Length > 0) Marshal.Copy(Native.sqlite3_column_blob(s, i), b, 0, b.Length);
                    return b;
                default: return null;
            }
        }

        static void Bind(IntPtr s, int i, object v)
        {
            IntPtr transient = new IntPtr(-1);
            if (v == null || v is DBNull) Native.sqlite3_bind_null(s, i);
            else if (v is long || v is int || v is short || v is byte) Native.sqlite3_bind_int64(s, i, Convert.ToInt64(v));
            else if (v is bool) Native.sqlite3_bind_int64(s, i, (bool)v ? 1 : 0);
            else if (v is double || v is float) Native.sqlite3_bind_double(s, i, Convert.ToDouble(v));
            else if (v is byte[]) Native.sqlite3_bind_blob(s, i, (byte[])v, ((byte[])v).Length, transient);
            else
            {
                string t;
                if (v is DateTime)
                {
                    DateTime d = (DateTime)v;
                    t = d.ToString(d.Millisecond != 0 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                else t = Convert.ToString(v, CultureInfo.InvariantCulture);
                Native.sqlite3_bind_text16(s, i, t, t.Length * 2, transient);
            }
        }

        public void Dispose()
        {
            if (_h != IntPtr.Zero) Native.sqlite3_close_v2(_h);
            _h = IntPtr.Zero;
        }
    }
}
