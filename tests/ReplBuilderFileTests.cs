/*
 * Tests the replenishment builder's file imports and EDI exports against the "eshop" test
 * database. Each test writes an input file into a fresh folder: an Excel sheet through Row and
 * Save, or GB2312 XML. It replaces the procedures the builder calls with recorders or fixed
 * queries, runs one builder method, and checks the recorded arguments, the rows in tables such as
 * vjrepl, vjlsku and vjskun, or the GB2312 XML written to an UPLOAD folder. CacheRecorder copies
 * the cached lines at the moment a procedure runs, so the lines the builder prepared can be
 * checked afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DALRAFEN.Tests
{
    public class ReplBuilderFileTests
    {
        /// <summary>
        /// Used both to write the EDI input file and to check the bytes of files the builder
        /// writes.
        /// </summary>
        static readonly Encoding Gb = Encoding.GetEncoding("GB2312");
        static ReplBuilder R { get { return ReplBuilder.Instance; } }

        static string Folder()
        {
            string d = Path.Combine(Db.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        // 第 r 行从 A 列起：string 文本，DateTime 日期，其他数字，null 跳过
        static void Row(ISheet s, int r, params object[] v)
        {
            // r is 1-based like Excel row numbers, so Row(s, 5, ...) fills index 4. An existing
            // row is reused, so a later call can add cells to it.
            IRow row = s.GetRow(r - 1) ?? s.CreateRow(r - 1);
            for (int i = 0; i < v.Length; i++)
            {
                // A null leaves that cell absent, and later values still land in the column
                // matching their index.
                if (v[i] == null) continue;
                ICell c = row.CreateCell(i);
                if (v[i] is string) c.SetCellValue((string)v[i]);
                else if (v[i] is DateTime)
                {
                    c.SetCellValue((DateTime)v[i]);
                    // Without a date format the DateTime would be stored as a plain serial number.
                    c.CellStyle = s.Workbook.CreateCellStyle();
                    c.CellStyle.DataFormat = s.Workbook.CreateDataFormat().GetFormat("yyyy-mm-dd");
                }
                else c.SetCellValue(Convert.ToDouble(v[i]));
            }
        }

        // 存到新临时目录，返回 Windows 式路径（目录\文件名）
        static string Save(ISheet s, string name)
        {
            // The tests expect only the part after the last backslash, such as "O'N.xlsx" or
            // "e.xml", to reach the procedures.
            string f = Folder() + "\\" + name;
            using (FileStream fs = File.Create(f)) s.Workbook.Write(fs);
            return f;
        }

        static ISheet Sheet()
        {
            return new XSSFWorkbook().CreateSheet("Sheet1");
        }

        // 记下参数，并把第 idx 个参数指向的缓存行记为 "cache"
        static void CacheRecorder(string name, int n, int idx, int cols)
        {
            string c = "ca1";
            // For cols 6 this gives ca1||'|'||ca2 up to ca6, so each cache row becomes one string
            // such as "P1|STY000121234|5|0|0|12.5".
            for (int i = 2; i <= cols; i++) c += "||'|'||ca" + i;
            // Clearing old 'cache' entries first means Db.Calls for "cache" lists only rows copied
            // by this recorder.
            Db.Exec("eshop", "delete from calls where name='cache'");
            // idx names the parameter that carries the cache index. Rows are copied in carown
            // order, so they keep the order they were cached in.
            Db.Recorder("eshop", name, n, "insert into calls select 'cache', " + c + " from vjcach where caindx=@p" + idx + " order by carown;");
        }

        static void GetStyle()
        {
            // Only the prefix ABCDEFGH has a style, STY00012, and the expected lines join it with
            // the last four digits (STY000121234). The tests expect a prefix with no style, such
            // as QQQQQQQQ5678, to become QQQQQQQQ0015678.
            Db.Proc("eshop", "es_photojob_getstyle", "select 'STY00012' where @p1='ABCDEFGH'");
        }

        /// <summary>
        /// Flattens a query to one "|"-joined string per row, so whole result sets compare as
        /// string arrays.
        /// </summary>
        static string[] Rows(string sql)
        {
            DataTable dt = Db.Query("eshop", sql);
            string[] r = new string[dt.Rows.Count];
            for (int i = 0; i < r.Length; i++) r[i] = string.Join("|", dt.Rows[i].ItemArray);
            return r;
        }

        // J34：分货表 → 缓存 → GenReph_temp / 每个 PO 一次 GenReph；已导入的文件跳过
        [Fact]
        public void AmzSheetImports_CachePoLines_SkipImportedFile()
        {
            ISheet s = Sheet();
            Row(s, 4, "采购单号", "产品外码", "订购数量", "采购价格");
            Row(s, 5, "P1", "ABCDEFGH1234", 2, "￥12.5");
            Row(s, 6, "P1", "ABCDEFGH1234", 3, "￥13");
            Row(s, 7, "P2", "QQQQQQQQ5678", 4, 9.9);
            string f = Save(s, "O'N.xlsx");
            GetStyle();
            // The two P1 rows share a barcode and merge into one line of 2 + 3 = 5 at the first
            // price, 12.5. The "￥" prefix is dropped, and the numeric 9.9 passes through.
            string[] lines = { "P1|STY000121234|5|0|0|12.5", "P2|QQQQQQQQ0015678|4|0|0|9.9" };

            // The temporary import is expected to pass the cache index as its first parameter.
            CacheRecorder("es_vj_amz_GenReph_temp", 1, 1, 6);
            R.Amzrepltemp("O'N", f);
            Assert.Equal(lines, Db.Calls("eshop", "cache"));

            // Answering 'N' means the file has not been imported, and one check is expected per
            // PO.
            Db.Recorder("eshop", "es_vj_amz_CheckReph", 2, "select 'N';");
            CacheRecorder("es_vj_amz_GenReph", 4, 4, 6);
            R.AmzReplImport("O'N", f);
            Assert.Equal(new[] { "O'N|O'N.xlsx", "O'N|O'N.xlsx" }, Db.Calls("eshop", "es_vj_amz_CheckReph"));
            string[] calls = Db.Calls("eshop", "es_vj_amz_GenReph");
            Assert.Equal(2, calls.Length);
            Assert.StartsWith("O'N|P1|O'N.xlsx|", calls[0]);
            Assert.StartsWith("O'N|P2|O'N.xlsx|", calls[1]);
            // The per-PO GenReph calls see the same two cached lines as the temporary import.
            Assert.Equal(lines, Db.Calls("eshop", "cache"));

            // A fixed 'Y' marks the file as imported, so the second run adds no GenReph call and
            // the count stays at 2.
            Db.Proc("eshop", "es_vj_amz_CheckReph", "select 'Y'");
            R.AmzReplImport("O'N", f);
            Assert.Equal(2, Db.Calls("eshop", "es_vj_amz_GenReph").Length);
        }

        // J34：GB2312 的 EDI 采购单 → 每个 PO 一次 GenReph，返回最后一个 PO
        [Fact]
        public void AmzReplImportEdi_ReadsGb2312Xml_ReturnsLastPo()
        {
            // One detail element per line: PO, supplier item ID, quantity, unit price and item
            // name. The header supplies the data time and buyer ID, and the summary supplies the
            // receiving address.
            string line = "<采购单据细目><单据号码>{0}</单据号码><供货商商品ID>{1}</供货商商品ID><数量>{2}</数量><销售单价>{3}</销售单价><商品名称>{4}</商品名称></采购单据细目>";
            string f = Folder() + "\\e.xml";
            File.WriteAllText(f, "<?xml version=\"1.0\" encoding=\"GB2312\"?><商品流通信息><传送标题><数据产生时间>2024-01-05 10:00:00</数据产生时间><采购商ID>B'1</采购商ID></传送标题>"
                + "<采购单据总目><收货地址及单位>北京'仓</收货地址及单位></采购单据总目>" + string.Format(line, "P1", "ABCDEFGH1234", 2, "12.5", "鞋")
                + string.Format(line, "P1", "ABCDEFGH1234", 3, "13", "鞋") + string.Format(line, "P2", "XYZ", 1, "8", "袜") + "</商品流通信息>", Gb);
            GetStyle();
            Db.Recorder("eshop", "es_vj_amz_CheckReph", 2, "select 'N';");
            // Seven parameters with the cache index fourth, and seven cache columns so the item
            // name appears in each line.
            CacheRecorder("es_vj_amz_GenReph", 7, 4, 7);

            // The return value is the last PO in the file.
            Assert.Equal("P2", R.AmzReplImport_EDI("O'N", f));

            string[] calls = Db.Calls("eshop", "es_vj_amz_GenReph");
            Assert.Equal(2, calls.Length);
            // The pattern fixes the argument order: shop, PO, file name, a numeric cache index,
            // data time, buyer ID and address, with apostrophes kept.
            Assert.Matches("^O'N\\|P1\\|e.xml\\|\\d+\\|2024-01-05 10:00:00\\|B'1\\|北京'仓$", calls[0]);
            Assert.StartsWith("O'N|P2|e.xml|", calls[1]);
            // P1 again merges to 5 at 12.5. XYZ has no styled prefix and is kept as written.
            Assert.Equal(new[] { "P1|STY000121234|5|0|0|12.5|鞋", "P2|XYZ|1|0|0|8|袜" }, Db.Calls("eshop", "cache"));
        }

        // J35：状态、一致标志、明细、表头、发货单号、包号
        static void PoConfirm(string rows)
        {
            // t35 gives each PO its own status, consistency flag and send date, chosen through
            // @p2. The detail lines, shipment number and package lines are the same for every PO.
            Db.Exec("eshop", "create table if not exists t35 (po text, st text, fl text, sd text); delete from t35; insert into t35 values " + rows);
            Db.Recorder("eshop", "ES_VJ_amazon_newGetPOComfirm", 2, "select st from t35 where po=@p2; select fl from t35 where po=@p2;"
                + "select 'B0A' rasin,'ABCDEFGH1234' rbarc,'鞋' rname,'T1' rtxnt,'OS' rtype,5 roqty,3 rpqty,'12.5' rcost,'SKU1' rosku union all select 'B0B','XYZ','袜','T1','AC',3,2,'8','SKU2';"
                + "select 'V1' ID,'商城' nid,2 qty,@p2 po,7 total,'78.5' smoney,'2024-01-05' createdate,sd senddate,'上海路' address,4 BoxCount,'9.5' weight from t35 where po=@p2;"
                + "select 'TX1' ttxnt; select 'SKU2' odskun,'P12345678' odtxnt,'CRT0042' odcart,2 odoqty union all select 'SKU2','P12345678','CRT0041',1;");
        }

        // 写出的文件是 GB2312 编码，能读回
        static XmlDocument ReadGb(string dir, string prefix, string root)
        {
            string[] files = Directory.GetFiles(dir);
            // Exactly one file must have been written, and its name must start with the given
            // prefix.
            Assert.Single(files);
            Assert.StartsWith(prefix, Path.GetFileName(files[0]));
            byte[] bytes = File.ReadAllBytes(files[0]);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"GB2312\"?>", Gb.GetString(bytes));
            // The root element must appear as GB2312 bytes, so a file written in another encoding
            // would fail here.
            Assert.Contains(BitConverter.ToString(Gb.GetBytes("<" + root + ">")), BitConverter.ToString(bytes));
            XmlDocument doc = new XmlDocument();
            doc.Load(files[0]);
            return doc;
        }

        static string Texts(XmlDocument doc, string xpath)
        {
            string r = "";
            // Appends each match's text and ";" in document order, so a union XPath lists its
            // values as they appear in the file.
            foreach (XmlNode n in doc.SelectNodes(xpath)) r += n.InnerText + ";";
            return r;
        }

        // J35：确认单写到 COMFIRM 旁的 UPLOAD；状态 1 不写文件
        [Fact]
        public void AmzComfirmPoEdi_WritesGb2312IntoUpload_Status1Stops()
        {
            PoConfirm("('P1','1','Y',''),('P2','0','N','')");
            string root = Folder(), upload = Path.Combine(root, "UPLOAD");
            Directory.CreateDirectory(upload);
            string err = "";

            // The COMFIRM folder in the given path is swapped for the sibling UPLOAD under root.
            // The call returns the PO's status, and status 1 sets an error and writes no file.
            Assert.Equal("1", R.AmzComfirmPO_EDI("O'N", root + "\\COMFIRM\\x.xml", "P1", ref err));
            Assert.Equal("该PO单还没有生成分货单号!错误", err);
            Assert.Empty(Directory.GetFiles(upload));

            err = "";
            Assert.Equal("0", R.AmzComfirmPO_EDI("O'N", root + "\\COMFIRM\\x.xml", "P2", ref err));
            // P2 has flag N and gets a warning, but its file is still written.
            Assert.Equal("该PO单包含数据不一", err);
            Assert.Equal(new[] { "O'N|P1", "O'N|P2" }, Db.Calls("eshop", "ES_VJ_amazon_newGetPOComfirm"));
            XmlDocument doc = ReadGb(upload, "POA_AAY0Z_", "采购确认单据信息");
            Assert.Equal("AAY0Z;V1;P2;7;78.5;", Texts(doc, "//供货商ID|//采购商ID|//采购确认单据总目/单据号码|//合计数量|//总实际金额"));
            // Prices are written with two decimals, so 12.5 becomes 12.50. The expected quantities
            // are 5 for the OS line and 2 for the AC line.
            Assert.Equal("5;12.50;2;8.00;", Texts(doc, "//采购确认单据细目/数量|//采购确认单据细目/销售单价"));
        }

        // J35：发货单写到 SENGDGOODS 旁的 UPLOAD；状态 1、2、4 和太近的发货日期都不写
        [Fact]
        public void AmzSendComfirmPoEdi_WritesAcLinesWithPackages_StatusesStop()
        {
            // P1, P3 and P4 have statuses 1, 2 and 4. P5 is due to ship one hour from now, and P2
            // ships far in the future and is the only one expected to produce a file.
            PoConfirm("('P1','1','Y',''),('P3','2','Y',''),('P4','4','N',''),('P5','0','Y',datetime('now','localtime','+1 hours')),('P2','0','Y','2099-01-02 08:00:00')");
            string root = Folder() + "\\WELLATIX", upload = Path.Combine(root, "UPLOAD");
            Directory.CreateDirectory(upload);
            string[] po = { "P1", "P3", "P4", "P5" };
            string[] msg = { "该PO单还没有生成分货单号!错误", "", "错误", "该PO单的预约发货日期有误!错误" };
            for (int i = 0; i < po.Length; i++)
            {
                // err starts as "x", so an empty expected message proves the builder overwrote it.
                string e = "x";
                R.AmzSendComfirmPO_EDI("O'N", root + "\\SENGDGOODS\\x.xml", po[i], ref e);
                Assert.Equal(msg[i], e);
            }
            Assert.Empty(Directory.GetFiles(upload));

            string err = "";
            R.AmzSendComfirmPO_EDI("O'N", root + "\\SENGDGOODS\\x.xml", "P2", ref err);
            XmlDocument doc = ReadGb(upload, "ASN_WELLATIX_", "发货单据信息");
            // Only the header fields are checked here. The expected volume is 0.09 times the
            // BoxCount of 4, formatted the same way the builder is expected to format it.
            Assert.Equal("WELLATIX;TX1;P2;2099-01-02;" + (0.09 * 4), Texts(doc, "//供货商ID|//发货单据总目/单据号码|//发货单据总目/采购依据|//发货日期|//发货总体积").TrimEnd(';'));
            // Only the AC line, XYZ, appears in the shipment details, with its quantity of 2.
            Assert.Equal("XYZ;8.00;2;", Texts(doc, "//发货单据细目/供货商商品ID|//发货单据细目/销售单价|//发货单据细目/数量"));
            // Each package lists its number, quantity and PO. The CRT0041 package (quantity 1)
            // comes before CRT0042 (quantity 2), although the query returns them the other way
            // round.
            Assert.Equal("1236780041;1;P2;1236780042;2;P2;", Texts(doc, "//包号明细/*"));
        }

        // J36：第12行找条码和数量列，读到 A 列“合计”为止，重复条码累加到 vjrepl
        [Fact]
        public void ImportCID08Txnt_ReadsUntilTotal_SumsIntoVjrepl()
        {
            // The existing line for ABCDEFGH0011234 already has 10, so after the import it is
            // expected to hold 10 + 2 + 3 = 15.
            Db.Exec("eshop", "delete from vjrepl where vltxnt='T36'; insert into vjrepl values ('O''N','T36','CA199','ABCDEFGH0011234',10,'','N')");
            ISheet s = Sheet();
            Row(s, 12, "序号", "商品条形码", "数量");
            Row(s, 13, 1, "ABCDEFGH1234", 2);
            Row(s, 14, 2, "ZZZZZZZZ9999", 4);
            Row(s, 15, 3, "ABCDEFGH1234", 3);
            // A non-numeric quantity is skipped without failing, so ZZZZZZZZ9999 totals 4. Row 18
            // starts with "合计", so row 19 is never read.
            Row(s, 16, 4, "ZZZZZZZZ9999", "x");
            Row(s, 18, "合计", null, 9);
            Row(s, 19, 5, "YYYYYYYY1111", 1);

            R.ImportCID08Txnt("O'N", "T36", Save(s, "c.xlsx"));

            Assert.Equal(new[] { "CA199|ABCDEFGH0011234|15", "CA199|ZZZZZZZZ0019999|4" },
                Rows("select vltshp, vlskun, vlquty from vjrepl where vlshop='O''N' and vltxnt='T36' order by vlskun"));
        }

        static string AutoSheet(object endDate, object qty)
        {
            ISheet s = Sheet();
            Row(s, 3, null, new DateTime(2024, 1, 5));
            Row(s, 4, null, endDate);
            Row(s, 5, null, "O'P");
            Row(s, 8, "条形码", "数量");
            Row(s, 9, "ABCDEFGH1234", qty);
            Row(s, 10, "SKU-7", 3);
            Row(s, 12, "ABCDEFGH1234", 1);
            return Save(s, "a.xlsx");
        }

        // J38：行入 vjrepl，再按顺序 es_vj_UpdateAutoTxnt、GenPicking、es_vj_UpdateOrder
        [Fact]
        public void ImportAutoTxnt_SavesLinesThenPeriodPickingAndOrder()
        {
            // Clearing calls lets the final check see only these three procedures, in call order.
            Db.Exec("eshop", "delete from vjrepl where vltxnt='T38'; delete from calls");
            Db.Recorder("eshop", "es_vj_UpdateAutoTxnt", 4, null);
            // The "where 0" selects return empty result sets that still have the expected columns.
            Db.Recorder("eshop", "es_vj_PB_GetReplDetail", 3, "select 1 thindx, '' thremk where 0; select '' trtype, '' trshop where 0; select 1 tlindx, '' tlshop where 0;");
            Db.Recorder("eshop", "es_vj_UpdateOrder", 3, null);

            R.ImportAutoTxnt("O'N", "T38", AutoSheet(new DateTime(2024, 1, 31), 2));

            Assert.Equal(new[] { "CA199|ABCDEFGH0011234|3", "CA199|SKU-7|3" },
                Rows("select vltshp, vlskun, vlquty from vjrepl where vlshop='O''N' and vltxnt='T38' order by vlskun"));
            // Dates are passed with their time part. The picking step is recorded as
            // es_vj_PB_GetReplDetail with flag Y, and the order update receives the B5 reference.
            Assert.Equal(new[] { "es_vj_UpdateAutoTxnt|O'N|T38|2024-01-05 00:00:00|2024-01-31 00:00:00",
                "es_vj_PB_GetReplDetail|O'N|T38|Y", "es_vj_UpdateOrder|O'N|T38|O'P" },
                Rows("select name, args from calls order by rowid"));
        }

        // J38：缺结束日期、件数无效都报错，什么都不存
        [Fact]
        public void ImportAutoTxnt_MissingDateOrBadQuantity_Throws()
        {
            // A missing end date is reported before any line is stored.
            Exception ex = Assert.Throws<Exception>(() => R.ImportAutoTxnt("O'N", "T38E", AutoSheet(null, 2)));
            Assert.Equal("找不到开始时间 或 结束时间， 请检查导入到excel文件", ex.Message);
            ex = Assert.Throws<Exception>(() => R.ImportAutoTxnt("O'N", "T38E", AutoSheet(new DateTime(2024, 1, 31), "x")));
            // The row number in the message is the 1-based Excel row.
            Assert.Equal("行9 无效件数， 请检查导入到excel文件", ex.Message);
            Assert.Empty(Rows("select * from vjrepl where vltxnt='T38E'"));
        }

        // J39：snsku/name/skun/ean 按表头找列，加入或更新 vjlsku 和 vjskun，再 es_vj_FillUnskun
        [Fact]
        public void ImportBarCodeForSuNing_UpsertsLskuAndSkun_ThenFillUnskun()
        {
            // vjlsku already holds ABC0011234 with old values. In vjskun, SN1 belongs to this shop
            // and SN2 to another shop, CID09.
            Db.Exec("eshop", "delete from vjlsku where vlshop='O''N'; delete from vjskun where vjjsku in ('SN1','SN2');"
                + "insert into vjlsku values ('O''N','ABC0011234','OLD','旧','111'); insert into vjskun values ('SN1','x','OLD','O''N'),('SN2','y','OLD','CID09')");
            Db.Recorder("eshop", "es_vj_FillUnskun", 1, null);
            ISheet s = Sheet();
            // The columns are in a different order from the test name, so the builder has to find
            // each one by its header.
            Row(s, 1, "SKUN", "snsku", "name", "ean");
            Row(s, 2, "ABC0011234", "SN1", "名1", "6901");
            // No ean cell, so the stored ean is expected to be empty.
            Row(s, 3, "XYZ0015678", "SN2", "名'2");

            R.ImportBarCodeForSuNing("O'N", Save(s, "b.xlsx"));

            Assert.Equal(new[] { "ABC0011234|SN1|名1|6901", "XYZ0015678|SN2|名'2|" },
                Rows("select vlgsku, vljsku, vlname, vljean from vjlsku where vlshop='O''N' order by vlgsku"));
            // SN1 is updated to point at ABC0011234 with an empty name, and an SN2 row is added
            // for this shop.
            Assert.Equal(new[] { "SN1||ABC0011234", "SN2||XYZ0015678" },
                Rows("select vjjsku, vjname, vjgsku from vjskun where vjshop='O''N' order by vjjsku"));
            // es_vj_FillUnskun runs once, with the shop, after the upserts.
            Assert.Equal(new[] { "O'N" }, Db.Calls("eshop", "es_vj_FillUnskun"));
        }

        // J40：按条码填确认数量（没有的填 0）和每个 PO 的承诺日期，保存后移到目标路径
        [Fact]
        public void FillConfirmReplQty2_FillsQtyAndPoDate_MovesFile()
        {
            Db.Exec("eshop", "create table if not exists t40 (po text, rd datetime); delete from t40; insert into t40 values ('P1','2024-02-01'),('P2','2024-03-09')");
            Db.Recorder("eshop", "es_vj_amazon_getrdate", 2, "select rd from t40 where po=@p2;");
            GetStyle();
            ISheet s = Sheet();
            // Row 4 is the header. Column C receives the confirmed quantity, and column D receives
            // the promise date for each PO.
            Row(s, 4, "采购单号", "产品外码", "供应商确认可送货数量", "预计送达时间");
            Row(s, 5, "P1", "ABCDEFGH1234");
            // XYZ arrives with 9, but it is not in the confirmed table, so it is expected to
            // become 0.
            Row(s, 6, "P1", "XYZ", 9);
            Row(s, 7, "P2", "QQQQQQQQ5678");
            string f = Save(s, "f.xlsx"), to = Folder() + "\\O'N.xlsx";
            DataTable dt = new DataTable();
            dt.Columns.Add("kdskun");
            dt.Columns.Add("kdpqty");
            dt.Rows.Add("STY000121234", 4);
            dt.Rows.Add("QQQQQQQQ0015678", 6);

            R.FillConfirmReplQty2(f, dt, to, "O'N");

            Assert.False(File.Exists(f));
            // P1 appears twice but its date is fetched once, so the lookup runs once per PO, in
            // sheet order.
            Assert.Equal(new[] { "O'N|P1", "O'N|P2" }, Db.Calls("eshop", "es_vj_amazon_getrdate"));
            using (FileStream fs = File.OpenRead(to))
            {
                ISheet r = new XSSFWorkbook(fs).GetSheetAt(0);
                // Dates are written as text in yyyy/MM/dd, and the test formats its expected
                // strings the same way.
                string d1 = new DateTime(2024, 2, 1).ToString("yyyy/MM/dd"), d2 = new DateTime(2024, 3, 9).ToString("yyyy/MM/dd");
                string[] want = { "4|" + d1, "0|" + d1, "6|" + d2 };
                for (int i = 0; i < 3; i++)
                    Assert.Equal(want[i], r.GetRow(4 + i).GetCell(2).NumericCellValue + "|" + r.GetRow(4 + i).GetCell(3).StringCellValue);
            }
        }
    }
}
