// 替身：SQL Server（测试和示例用）。TDS 数据类型：解 RPC 参数值；把 SQLite 结果集（先缓冲）按列声明类型
// 编码成 COLMETADATA/ROW，没有声明类型的表达式列按值的存储类型定类型。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    partial class TdsSession
    {
        const int I4 = 0, I8 = 1, BIT = 2, DEC = 3, FLT = 4, DT = 5, STR = 6, MAX = 7;
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Regex PrecScale = new Regex(@"\(\s*(\d+)\s*(?:,\s*(\d+))?");
        static readonly string[] DateFormats = BuildDateFormats();

        static string[] BuildDateFormats()
        {
            List<string> f = new List<string>();
            foreach (string d in new[] { "yyyy-M-d", "yyyy/M/d" })
            {
                f.Add(d);
                foreach (string sep in new[] { " ", "'T'" })
                    foreach (string t in new[] { "H:m", "H:m:s", "H:m:s.FFFFFFF", "H:m:sK", "H:m:s.FFFFFFFK" })
                        f.Add(d + sep + t);
            }
            return f.ToArray();
        }

        // ---- RPC 参数值：库和它的 TableAdapter 只发 nvarchar、int、datetime、decimal ----

        static object ReadValue(byte[] m, ref int p)
        {
            byte t = m[p++];
            int n;
            switch (t)
            {
                case 0x26: case 0x6F:
                    p++; n = m[p++]; p += n;
                    if (n == 0) return null;
                    if (t == 0x26) return BitConverter.ToInt32(m, p - n);
                    return Epoch1900.AddDays(BitConverter.ToInt32(m, p - 8)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, p - 4) * 10 / 3.0));
                case 0x6C:
                    {
                        p += 2; byte scale = m[p++]; n = m[p++]; p += n;
                        if (n == 0) return null;
                        int lo = BitConverter.ToInt32(m, p - n + 1), mid = n > 5 ? BitConverter.ToInt32(m, p - n + 5) : 0,
                            hi = n > 9 ? BitConverter.ToInt32(m, p - n + 9) : 0;
                        return new decimal(lo, mid, hi, m[p - n] == 0, scale);
                    }
                case 0xE7:
                    p += 7;   // 最大长度和排序规则
                    if ((n = U16(m, ref p)) == 0xFFFF) return null;
                    p += n;
                    return Encoding.Unicode.GetString(m, p - n, n);
                // Only int, datetime, decimal and nvarchar parameter values are decoded here; any
                // other parameter type ends the call with error 50000, unlike SQL Server, which
                // accepts every RPC parameter type.
                default: throw new TdsError(50000, "Unsupported parameter type 0x" + t.ToString("X2") + ".");
            }
        }

        // ---- 结果 ----

        void Emit(StmtResult r, bool inProc)
        {
            byte tok = inProc ? (byte)0xFF : (byte)0xFD;
            if (r.Names != null)
            {
                ResultSet(r);
                Done(tok, 0x11, 0xC1, r.Rows.Count);
            }
            else if (r.Changes >= 0)
            {
                Done(tok, 0x11, r.Verb == "delete" ? 0xC4 : r.Verb == "update" ? 0xC5 : 0xC3, r.Changes);
            }
            else Done(tok, 0x01, 0, 0);
        }

        void ResultSet(StmtResult r)
        {
            int n = r.Names.Length;
            int[] k = new int[n];
            byte[] prec = new byte[n], scale = new byte[n];
            for (int c = 0; c < n; c++)
            {
                string d = r.Types[c];
                // A column with no declared type is typed from its stored values: integers only
                // give int or bigint, any double gives float, and anything else gives nvarchar.
                // SQL Server instead types each result column from the query, not from the rows
                // returned.
                if (d == null) k[c] = Infer(r.Rows, c);
                else if (d.Contains("bigint")) k[c] = I8;
                else if (d.Contains("int")) k[c] = I4;
                else if (d.StartsWith("bit")) k[c] = BIT;
                else if (d.StartsWith("decimal") || d.StartsWith("numeric") || d.Contains("money"))
                {
                    k[c] = DEC;
                    Match m = PrecScale.Match(d);
                    bool money = d.Contains("money");
                    prec[c] = (byte)Math.Min(38, m.Success ? int.Parse(m.Groups[1].Value) : money ? 19 : 18);
                    scale[c] = (byte)Math.Min(prec[c], m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : money ? 4 : 0);
                }
                else if (d.Contains("float") || d.Contains("real") || d.Contains("double")) k[c] = FLT;
                else if (d.Contains("date")) k[c] = DT;
                else k[c] = STR;
                // Each value is converted to the column type and can also widen that type. An int
                // column becomes bigint, an nvarchar column becomes nvarchar(max) past 4000
                // characters, and a decimal column gains precision. The metadata therefore follows
                // the data, unlike SQL Server, where it follows the column types alone.
                foreach (object[] row in r.Rows)
                {
                    object v = row[c] = Conv(row[c], k[c], scale[c]);
                    if (v == null) continue;
                    if (k[c] == I4 && ((long)v > int.MaxValue || (long)v < int.MinValue)) k[c] = I8;
                    else if (k[c] == STR && ((string)v).Length > 4000) k[c] = MAX;
                    else if (k[c] == DEC)
                    {
                        int digits = decimal.Truncate(Math.Abs((decimal)v)).ToString(Inv).TrimStart('0').Length + scale[c];
                        if (digits > prec[c]) prec[c] = (byte)Math.Min(38, digits);
                    }
                }
            }
            _w.Write((byte)0x81); _w.Write((ushort)n);
            for (int c = 0; c < n; c++)
            {
                _w.Write(0); _w.Write((ushort)1);
                switch (k[c])
                {
                    case I4: _w.Write((byte)0x26); _w.Write((byte)4); break;
                    case I8: _w.Write((byte)0x26); _w.Write((byte)8); break;
                    case BIT: _w.Write((byte)0x68); _w.Write((byte)1); break;
                    // Decimal columns always use the 17-byte length here, whereas SQL Server picks
                    // 5, 9, 13 or 17 bytes by precision.
                    case DEC: _w.Write((byte)0x6A); _w.Write((byte)17); _w.Write(prec[c]); _w.Write(scale[c]); break;
                    case FLT: _w.Write((byte)0x6D); _w.Write((byte)8); break;
                    case DT: _w.Write((byte)0x6F); _w.Write((byte)8); break;
                    default: _w.Write((byte)0xE7); _w.Write((ushort)(k[c] == MAX ? 0xFFFF : 8000)); _w.Write(Collation); break;
                }
                BVar(r.Names[c].Length > 128 ? r.Names[c].Substring(0, 128) : r.Names[c]);
            }
            foreach (object[] row in r.Rows)
            {
                _w.Write((byte)0xD1);
                for (int c = 0; c < n; c++) WriteValue(k[c], scale[c], row[c]);
            }
        }

        void WriteValue(int k, int scale, object v)
        {
            if (v == null)
            {
                if (k == STR) _w.Write((ushort)0xFFFF);
                else if (k == MAX) _w.Write(ulong.MaxValue);
                else _w.Write((byte)0);
                return;
            }
            switch (k)
            {
                case I4: _w.Write((byte)4); _w.Write((int)(long)v); break;
                case I8: _w.Write((byte)8); _w.Write((long)v); break;
                case BIT: _w.Write((byte)1); _w.Write((byte)(long)v); break;
                case FLT: _w.Write((byte)8); _w.Write((double)v); break;
                case DEC:
                    {
                        decimal x = (decimal)v;
                        for (int i = 0; i < scale; i++) x *= 10;
                        int[] bits = decimal.GetBits(decimal.Truncate(x));
                        _w.Write((byte)17); _w.Write((byte)(bits[3] < 0 ? 0 : 1));
                        _w.Write(bits[0]); _w.Write(bits[1]); _w.Write(bits[2]); _w.Write(0);
                        break;
                    }
                case DT:
                    {
                        DateTime d = (DateTime)v;
                        int days = (d.Date - Epoch1900).Days;
                        long t = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (t >= 25920000) { days++; t -= 25920000; }
                        _w.Write((byte)8); _w.Write(days); _w.Write((uint)t);
                        break;
                    }
                case STR:
                    {
                        byte[] b = Encoding.Unicode.GetBytes((string)v);
                        _w.Write((ushort)b.Length); _w.Write(b);
                        break;
                    }
                default:
                    {
                        byte[] b = Encoding.Unicode.GetBytes((string)v);
                        _w.Write((ulong)b.Length);
                        if (b.Length > 0) { _w.Write(b.Length); _w.Write(b); }
                        _w.Write(0);
                        break;
                    }
            }
        }

        static int Infer(List<object[]> rows, int c)
        {
            bool any = false, real = false, big = false;
            foreach (object[] row in rows)
            {
                object v = row[c];
                if (v == null) continue;
                if (!(v is long || v is double)) return STR;
                any = true;
                if (v is double) real = true;
                else if ((long)v > int.MaxValue || (long)v < int.MinValue) big = true;
            }
            return !any ? STR : real ? FLT : big ? I8 : I4;
        }

        /// <summary>SQLite 值（long/double/string/byte[]）转成列类型的值；转不了为 null</summary>
        static object Conv(object v, int k, int scale)
        {
            if (v == null) return null;
            if (v is byte[]) v = Encoding.UTF8.GetString((byte[])v);
            string s = v as string;
            if (k == STR) return s ?? (v is double ? ((double)v).ToString("R", Inv) : Convert.ToString(v, Inv));
            if (s != null)
            {
                s = s.Trim();
                if (s.Length == 0) return null;
            }
            long l; decimal m; double f; DateTime d;
            switch (k)
            {
                case I4: case I8: case BIT:
                    if (s == null) l = v is long ? (long)v : (long)Math.Truncate((double)v);
                    else if (long.TryParse(s, NumberStyles.Integer, Inv, out l)) { }
                    else if (decimal.TryParse(s, NumberStyles.Float, Inv, out m)) l = (long)decimal.Truncate(m);
                    else if (k == BIT && (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("false", StringComparison.OrdinalIgnoreCase)))
                        l = s.Length == 4 ? 1 : 0;
                    else return null;
                    return k == BIT ? (l != 0 ? 1L : 0L) : l;
                case DEC:
                    try
                    {
                        if (s == null) m = v is long ? (long)v : (decimal)(double)v;
                        else if (!decimal.TryParse(s, NumberStyles.Float, Inv, out m)) return null;
                        return Math.Round(m, scale, MidpointRounding.AwayFromZero);
                    }
                    catch (OverflowException) { return null; }
                case FLT:
                    if (s == null) return Convert.ToDouble(v);
                    return double.TryParse(s, NumberStyles.Float, Inv, out f) ? (object)f : null;
                default:
                    if (s == null) return null;
                    if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
                    return null;
            }
        }
    }
}
