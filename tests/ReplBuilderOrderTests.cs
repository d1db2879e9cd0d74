/*
 * Checks that ReplBuilder hands caller values unchanged to the named stored procedures and shapes
 * their answers as the tests expect. The values contain quotes, so any quoting fault shows up as a
 * mismatch. Fake procedures are set up with Db.Proc, or with Db.Recorder, which also logs each
 * call's arguments. The builder is then called, and its result, the rows it leaves in tables such
 * as vjrepl and vjskun, or the calls Db.Calls reports are compared with exact strings. Some cases
 * build throwaway .xls workbooks to drive the sheet importers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace DALRAFEN.Tests
{
    public class ReplBuilderOrderTests
    {
        /// <summary>
        /// Name of the database that the builder's procedures run on, except for the picklist
        /// procedure on Tiger132.
        /// </summary>
        const string E = "eshop";
        /// <summary>
        /// The builder is taken from its shared Instance, so every test here works against the same
        /// object.
        /// </summary>
        readonly ReplBuilder rb = ReplBuilder.Instance;

        // 记录调用的存储过程，回答它收到的参数 "p1|p2|…"
        static void Rec(string name, int n) { Db.Recorder(E, name, n, "select args as r from calls order by rowid desc limit 1"); }

        /// <summary>
        /// Registers a recording procedure under the given name before running the call, then
        /// returns the first cell of the result. That cell holds the arguments as "p1|p2|…", so the
        /// assertion compares exactly what the builder sent.
        /// </summary>
        static string Ask(string name, int n, Func<DataSet> call)
        {
            Rec(name, n);
            return Cell(call());
        }

        /// <summary>
        /// Reads the first column of the first row of the first table, and throws if the result has
        /// no rows.
        /// </summary>
        static string Cell(DataSet ds) { return ds.Tables[0].Rows[0][0].ToString(); }

        /// <summary>
        /// Flattens a table: each row's fields are joined with sep, and the rows with ";". A DBNull
        /// field prints as empty, which is why some expected strings contain "||".
        /// </summary>
        static string Rows(DataTable dt, string sep)
        {
            List<string> l = new List<string>();
            foreach (DataRow r in dt.Rows) l.Add(string.Join(sep, r.ItemArray));
            return string.Join(";", l);
        }

        /// <summary>
        /// One-column table (column "a") with one row per value, used as the input table for the
        /// methods that cache a table.
        /// </summary>
        static DataTable T(params string[] v)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("a");
            foreach (string s in v) dt.Rows.Add(s);
            return dt;
        }

        /// <summary>
        /// Writes an .xls workbook in a new GUID-named folder under Db.Dir, so every call gets its
        /// own file. Row 0 is the header row, and an empty string leaves the cell uncreated, so
        /// importers see a missing cell instead of empty text.
        /// </summary>
        static string Book(params string[][] rows)
        {
            string dir = Path.Combine(Db.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "b.xls");
            HSSFWorkbook wb = new HSSFWorkbook();
            ISheet sh = wb.CreateSheet("Sheet1");
            for (int i = 0; i < rows.Length; i++)
            {
                IRow r = sh.CreateRow(i);
                for (int j = 0; j < rows[i].Length; j++)
                    if (rows[i][j] != "") r.CreateCell(j).SetCellValue(rows[i][j]);
            }
            using (FileStream fs = File.Create(file)) wb.Write(fs);
            return file;
        }

        // J27
        [Fact]
        public void Orders_SendCallerValues_CheckskunNullWhenEmpty()
        {
            // Each call's answer must equal the recorded argument list, so a mangled quote in
            // "O'N" or "T'1" fails the test.
            Assert.Equal("O'N", Ask("es_vj_GetReplTxnts", 1, () => rb.GetReplTxnts("O'N")));
            Assert.Equal("O'N", Ask("es_vj_newtxnt", 1, () => rb.GenNewReplhTxnt("O'N")));
            Assert.Equal("O'N|T'1", Ask("es_vj_getreph", 2, () => rb.GetRephInfo("O'N", "T'1")));
            Db.Proc(E, "es_vj_GetShopList", "select 'CID01' as s union all select 'CID02'");
            // The fake procedure returns two rows, and joining with an empty separator shows that
            // both came back in order.
            Assert.Equal("CID01;CID02", Rows(rb.GetShopList().Tables[0], ""));
            Rec("es_vj_checkskun", 1);
            // The first checkskun answer is the recorded argument itself, so the method passes its
            // result through.
            Assert.Equal("S'1", rb.checkskun("S'1"));
            Db.Proc(E, "es_vj_checkskun", "select '  ' as r");
            // Redefined to answer two spaces, and checkskun then returns null, so a blank answer
            // counts as no answer.
            Assert.Null(rb.checkskun("S1"));
            // A recorder with no SQL only logs the call and returns nothing, so only the arguments
            // can be checked.
            Db.Recorder(E, "es_vj_CompleteSKUN", 2, null);
            rb.CompleteSKUN("O'N", "T'1");
            Assert.Equal(new[] { "O'N|T'1" }, Db.Calls(E, "es_vj_CompleteSKUN"));
            // Three rows under shop W3O, one with a different transaction, so the query below must
            // filter on both shop and transaction.
            Db.Exec(E, "delete from vjrepl where vlshop='W3O'; insert into vjrepl (vlshop,vltxnt,vltshp,vlskun,vlquty) values ('W3O','T''1','S1','K1',2),('W3O','T''1','S2','K2',3),('W3O','T2','S1','K1',9)");
            // Only the two T'1 rows come back, each with all seven columns: the columns not set in
            // the insert show as empty and N.
            Assert.Equal("W3O|T'1|S1|K1|2||N;W3O|T'1|S2|K2|3||N", Rows((DataTable)rb.GetVjreplByShopTxnt("W3O", "T'1"), "|"));
        }

        // J28
        [Fact]
        public void Summaries_SendCallerValues()
        {
            // Both summary methods call the same procedure; the third argument is Y here and N on
            // the next line, and it is the only difference between them.
            Assert.Equal("O'N|T'1|Y", Ask("es_vj_M18_GenNewSummary", 3, () => rb.GetM18NewSummary("O'N", "T'1")));
            Assert.Equal("O'N|T'1|N", Ask("es_vj_M18_GenNewSummary", 3, () => rb.GetM18ReplSummary("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_GenNewSummary_t", 2, () => rb.GenNewSummary("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_GenNewInfo", 2, () => rb.GenNewInfo("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_GenNewInfoForVJ", 2, () => rb.GenNewInfoForVJ("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_GenReplish", 2, () => rb.GenReplish("O'N", "T'1")));
        }

        // J29
        [Fact]
        public void ProductExports_SendCallerValues()
        {
            Assert.Equal("O'N|T'1", Ask("es_vj_GetSuningElement", 2, () => rb.GenSuningElement("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_getSuningShirtProducts", 2, () => rb.GenSuningShirt("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_getSunningPantsProducts", 2, () => rb.GenSunningPants("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_getSunningShoesProducts", 2, () => rb.GenSunningShoes("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_GetSunningHoseProducts", 2, () => rb.GenSunningHose("O'N", "T'1")));
            Assert.Equal("O'N|T'1", Ask("es_vj_GetAmazonRefID", 2, () => rb.GenAmazonRefID("O'N", "T'1")));
            Assert.Equal("S'1|C'1", Ask("PaiPai_Product_GetDetailDesc", 2, () => rb.GetProductDetailDesc("S'1", "C'1")));
            Assert.Equal("S'1", Ask("es_vj_GetDetailHtmlTop", 1, () => rb.GetDetailHtmlTop("S'1")));
        }

        // J29 按分店、类型、cid2 选存储过程
        [Fact]
        public void GenProductsInfo_PicksProcedureByShopTypeAndCid2()
        {
            // Each case reads "shop,type,cid2 flag,expected procedure". For example CID02 with
            // type 2 must pick Es_vj_amazoneproducts_B, while CIA02 with type 1 picks _S without
            // the flag and the plain name with it.
            string[] cases = { "CA138,0,0,es_vj_yihaodianProduct", "CID02,0,0,es_vj_amazoneproducts_C", "CIA02,1,0,es_vj_amazoneproducts_S",
                "CID02,2,0,Es_vj_amazoneproducts_B", "CIA02,1,1,es_vj_amazoneproducts", "CID05,0,0,es_vj_YaoDianproducts",
                "CID06,0,0,es_vj_Suningproducts", "CID07,0,0,es_vj_GetOKBuyProduct", "CID11,0,0,Es_vj_getyougouproduct" };
            foreach (string c in cases)
            {
                string p = c.Split(',')[3];
                // Every candidate procedure echoes its own name before the arguments, so the
                // answer shows which one GenProductsInfo chose.
                Db.Proc(E, p, "select '" + p + ":' || @p1 || '|' || @p2");
            }
            foreach (string c in cases)
            {
                string[] f = c.Split(',');
                // The type is parsed to an int and the flag becomes true only for "1". Shop CA138
                // must give "es_vj_yihaodianProduct:CA138|T'1".
                Assert.Equal(f[3] + ":" + f[0] + "|T'1", Cell(rb.GenProductsInfo(f[0], "T'1", int.Parse(f[1]), f[2] == "1")));
            }
        }

        // J30 已处理行保留，其余换成调用方的行（同 toshop/skun 只取第一行），再补 SKU、存表头
        [Fact]
        public void SaveVjreph_ReplacesUnprocessedLines_ThenCompletesAndSavesHead()
        {
            // For T'9, K1 is already processed (Y) and K2 and K3 are not. The T8 row checks that
            // other transactions are left alone.
            Db.Exec(E, "delete from vjrepl where vlshop='W3R'; insert into vjrepl (vlshop,vltxnt,vltshp,vlskun,vlquty,vlproc) values "
                + "('W3R','T''9','S1','K1',5,'Y'),('W3R','T''9','S1','K2',7,'N'),('W3R','T''9','S2','K3',1,'N'),('W3R','T8','S1','K2',4,'N')");
            // The fake CompleteSKUN sets vlnews to C on the shop's rows for the transaction, so a
            // C in the result proves it ran after the new lines were written.
            Db.Recorder(E, "es_vj_CompleteSKUN", 2, "update vjrepl set vlnews='C' where vlshop=@p1 and vltxnt=@p2");
            Db.Recorder(E, "es_vj_savereph", 4, null);
            DataTable dt = new DataTable();
            dt.Columns.Add("toshop"); dt.Columns.Add("skun"); dt.Columns.Add("qty");
            dt.Rows.Add("S1", "K1", "99"); dt.Rows.Add("S1", "K4", "3"); dt.Rows.Add("S1", "K4", "8"); dt.Rows.Add("S2", "K3", "2");

            // The caller's table has K1 at 99, K4 twice (3 then 8) and K3 at 2. The true flag and
            // the quoted note reach es_vj_savereph, as checked below.
            rb.SaveVjreph("W3R", "T'9", dt, true, "补货'备注");

            // Worked result: K1 keeps its processed quantity 5, and the caller's 99 is dropped.
            // K2, being unprocessed and absent from the table, is removed. K4 takes its first
            // row's 3 and K3 its new 2. The T8 row keeps no C.
            Assert.Equal("T'9|S1|K1|5|C|Y;T'9|S1|K4|3|C|N;T'9|S2|K3|2|C|N;T8|S1|K2|4||N",
                Rows(Db.Query(E, "select vltxnt,vltshp,vlskun,vlquty,ifnull(vlnews,''),vlproc from vjrepl where vlshop='W3R' order by vltxnt,vltshp,vlskun"), "|"));
            Assert.Equal(new[] { "W3R|T'9" }, Db.Calls(E, "es_vj_CompleteSKUN"));

            // An empty table with the same columns removes every unprocessed line, leaving only
            // the processed K1.
            rb.SaveVjreph("W3R", "T'9", dt.Clone(), false, "新");
            Assert.Equal("K1", Rows(Db.Query(E, "select vlskun from vjrepl where vlshop='W3R' and vltxnt='T''9'"), ""));
            // Arguments are shop|txnt|flag|note: true sends Y and false sends an empty value, and
            // the note passes with its quote intact.
            Assert.Equal(new[] { "W3R|T'9|Y|补货'备注", "W3R|T'9||新" }, Db.Calls(E, "es_vj_savereph"));
        }

        // J31 表格 uid/giosku/parent_asin 写入 vjskun（款号按前 8 位查，查不到用 前8+001+后4），再 es_vj_FillUnskun
        [Fact]
        public void ImportSku_MapsSheetRowsIntoVjskun_ThenFillsUnskun()
        {
            // W3U2 already exists under CID02 and W3U6 under CID09, so the import must replace
            // existing rows instead of adding duplicates.
            Db.Exec(E, "delete from vjskun where vjjsku like 'W3U%'; insert into vjskun values ('W3U2','old','x','CID02'),('W3U6','old','x','CID09')");
            // Fake style lookup: it answers the code plus 9 only for codes starting with A. Any
            // other code returns no row, which sends the import to its fallback.
            Db.Proc(E, "es_photojob_getstyle", "select @p1 || '9' where @p1 like 'A%'");
            Db.Recorder(E, "es_vj_FillUnskun", 1, null);
            // The header uses "*UID" and "GioSku", while the second book uses "uid" and "giosku".
            // Both must be found, and the W3U3 row has a blank GioSku.
            string file = Book(new[] { "SKU", "*UID", "GioSku", "parent_asin" },
                new[] { "", "W3U'1", "AB'D1234XL05", "P'1" }, new[] { "", "W3U2", "ZZZZ9999S001", "P2" },
                new[] { "", "W3U3", " ", "P3" }, new[] { "", "W3U4", "ZZZZ8888M001", "P4" }, new[] { "", "W3U6", "ABCD1234M001", "P6" });

            rb.ImportSku("CID02", file);
            // This sheet has no parent_asin column, so the stored parent stays empty.
            rb.ImportSku("CID07", Book(new[] { "uid", "giosku" }, new[] { "W3U5", "ZZZZ9999S001" }, new[] { "W3U7", " " }));

            // Worked values: AB'D1234XL05 maps to the style AB'D12349 plus the rest XL05.
            // ZZZZ9999S001 has no style, so it becomes its first 8 characters, then 001, then its
            // last 4 (ZZZZ9999001S001). Under CID07 the GioSku is stored unchanged. W3U3 and W3U7
            // are skipped, and W3U6 moves to CID02.
            Assert.Equal("W3U'1|P'1|AB'D12349XL05|CID02;W3U2|P2|ZZZZ9999001S001|CID02;W3U4|P4|ZZZZ8888001M001|CID02;W3U5||ZZZZ9999S001|CID07;W3U6|P6|ABCD12349M001|CID02",
                Rows(Db.Query(E, "select * from vjskun where vjjsku like 'W3U%' order by vjjsku"), "|"));
            // es_vj_FillUnskun runs once per import, with the shop code.
            Assert.Equal(new[] { "CID02", "CID07" }, Db.Calls(E, "es_vj_FillUnskun"));
        }

        // J32
        [Fact]
        public void AmazonOrders_SendCallerValues_NullRules()
        {
            Rec("es_vj_amazon_getltxnt", 2);
            Assert.Equal("O'N|P'1", rb.getAmzLTxnt("O'N", "P'1"));
            Db.Proc(E, "es_vj_amazone_getpickhead", "select 'S1 ' as toshop, @p1 || @p2 as ptxnt union all select 'S2', 'P2'");
            // The toshop "S1 " comes back trimmed, and each row becomes a pair of toshop and
            // ptxnt, in row order.
            Assert.Equal(new[] { new KeyValuePair<string, string>("S1", "O'NA'1"), new KeyValuePair<string, string>("S2", "P2") }, rb.getpickhead("O'N", "A'1"));
            Db.Proc(E, "es_vj_amazone_getpickhead", "select 'S1' as toshop, 'P1' as ptxnt where 0");
            // An empty result gives null, not an empty list.
            Assert.Null(rb.getpickhead("O'N", "A1"));
            Db.Proc("Tiger132", "es_vj_amazon_getpicklist", "select @p3 as khupdt, @p1 || '|' || @p2 as r");
            // The procedure echoes the third argument into khupdt. The padded " Y " gives a data
            // set and "N" gives null, so the method decides from that column.
            Assert.Equal("CA19A|P'1", rb.getpicklist("CA19A", "P'1", " Y ").Tables[0].Rows[0]["r"]);
            Assert.Null(rb.getpicklist("CA19A", "P1", "N"));
            Db.Recorder(E, "es_vj_amazon_checkid", 3, "select @p3");
            // The fake answer is the third argument: "1" makes the check false and "0" makes it
            // true.
            Assert.False(rb.checksaveAmzReph_ID("O'N", "V'1", "1"));
            Assert.True(rb.checksaveAmzReph_ID("O'N", "V'1", "0"));
            Assert.Equal(new[] { "O'N|V'1|1", "O'N|V'1|0" }, Db.Calls(E, "es_vj_amazon_checkid"));
            Db.Recorder(E, "es_vj_amz_CheckStatPick", 2, "select @p2");
            // Here the answer is the second argument, and only "0" counts as true.
            Assert.True(rb.CheckamzStatPick("O'N", "0"));
            Assert.False(rb.CheckamzStatPick("O'N", "T'1"));
            Assert.Equal(new[] { "O'N|0", "O'N|T'1" }, Db.Calls(E, "es_vj_amz_CheckStatPick"));
            Db.Recorder(E, "es_vj_amazon_saveposendzore", 2, null);
            rb.SavePOsendzore("O'N", "T'1");
            Assert.Equal(new[] { "O'N|T'1" }, Db.Calls(E, "es_vj_amazon_saveposendzore"));
            Db.Proc(E, "es_photojob_getstyle", "select @p1 || @p2 where @p1 like 'A%'");
            // A code starting with A gets a style row, and that row is returned as is.
            Assert.Equal("AB'C1234A", rb.GetAmazonTrueStyleID("AB'C1234"));
            // No style row, so the first 8 characters plus 001 are returned and the trailing XL is
            // dropped.
            Assert.Equal("ZZZZ9999001", rb.GetAmazonTrueStyleID("ZZZZ9999XL"));
            Assert.Equal("O'N", Ask("es_vj_amz_GetRephList", 1, () => rb.GetRephList("O'N")));
            Assert.Equal("O'N|T'1", Ask("es_vj_amz_GetRepl", 2, () => rb.GetReplDetail("O'N", "T'1")));
        }

        // J32 SaveAmzReph：按 haveID 选存储过程，表存入缓存；ChangeAmzRephToPick 建日期文件夹
        [Fact]
        public void SaveAmzReph_BothProcedures_ChangeToPick()
        {
            foreach (string p in new[] { "es_vj_amz_saveReph", "es_vj_amz_saveReph_haveID" })
            {
                Db.Exec(E, "delete from calls where name='" + p + "'");
                Db.Proc(E, p, "insert into calls select '" + p + "', @p1||'|'||@p2||'|'||@p3||'|'||ca1 from vjcach where caindx=@p4 order by carown");
            }
            // With false the rows go to es_vj_amz_saveReph. The fake procedure reads the cache
            // entry whose key arrives as the fourth argument and logs one call per cached row.
            rb.SaveAmzReph("O'N", "T'1", new DateTime(2024, 1, 5), T("K'1", "K2"), "f.xls", "x", false);
            rb.SaveAmzReph("O'N", "T'2", new DateTime(2024, 12, 31), T("K3"), "f.xls", "x", true);
            // Two input rows give two logged entries in carown order, and the date arrives as
            // yyyyMMdd text.
            Assert.Equal(new[] { "O'N|T'1|20240105|K'1", "O'N|T'1|20240105|K2" }, Db.Calls(E, "es_vj_amz_saveReph"));
            Assert.Equal(new[] { "O'N|T'2|20241231|K3" }, Db.Calls(E, "es_vj_amz_saveReph_haveID"));

            string dir = Path.Combine(Db.Dir, Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            Db.Recorder(E, "es_vj_amz_ChangeStatToPick", 2, "select 'a.xml' as ahfile");
            // Source and target folders both end in "/", and the target subfolder does not exist
            // beforehand.
            rb.ChangeAmzRephToPick("O'N", "T'1", dir, dir + "to/");
            Assert.Equal(new[] { "O'N|T'1" }, Db.Calls(E, "es_vj_amz_ChangeStatToPick"));
            // The dated folder is named from DateTime.Now, so a run that crosses midnight could
            // look for the wrong name.
            Assert.True(Directory.Exists(dir + "to/" + DateTime.Now.ToString("yyyyMMdd")));
        }

        // J33
        [Fact]
        public void SkuAndAsin_SendCallerValuesAndCachedTables()
        {
            Assert.Equal("O'N|S'1|P'1", Ask("es_vj_GetSkun", 3, () => rb.GetVjSkun("O'N", "S'1", "P'1")));
            Assert.Equal("O'N|S'1|P'1", rb.GetVjSkundt("O'N", "S'1", "P'1").Rows[0][0]);
            // Template that reads every ca1 value of the cache entry whose key is the numbered
            // parameter, joined with commas.
            const string c = "(select group_concat(ca1) from vjcach where caindx=@p{0})";
            foreach (string p in new[] { "es_vj_AlterProductName", "es_vj_AlterProductDescription", "es_vj_amazon_pcid" })
                Db.Proc(E, p, "select '" + p + ":' || @p1 || '|' || " + string.Format(c, 2));
            // MatchStyle caches two tables and sends their keys as the second and third arguments.
            Db.Proc(E, "ex_vj_MatchStyle", "select @p1 || '|' || " + string.Format(c, 2) + " || '|' || " + string.Format(c, 3));
            Assert.Equal("es_vj_AlterProductName:O'N|S'1,S2", Cell(rb.AlterProductName("O'N", T("S'1", "S2"))));
            Assert.Equal("es_vj_AlterProductDescription:O'N|S'1", Cell(rb.AlterProductDescription("O'N", T("S'1"))));
            Assert.Equal("es_vj_amazon_pcid:O'N|S'1", Cell(rb.amazondomainhtml("O'N", T("S'1"))));
            Assert.Equal("O'N|S'1|S'2", Cell(rb.MatchStyle("O'N", T("S'1"), T("S'2"))));
        }

        // J33 GetParenAsin：表格（款号、搭配款号）存入缓存，再以缓存号调 es_vj_GetParentAsin
        [Fact]
        public void GetParenAsin_CachesSheetThenCallsProcedure()
        {
            Db.Proc(E, "es_vj_GetParentAsin", "select ca1 || '>' || ca2 || ca3 || ca4 || '@' || @p2 as r from vjcach where caindx=@p1 order by carown");
            // The x column must be ignored. S2 has no matching style.
            string file = Book(new[] { "parent_asin", "款号", "x", "搭配款号" }, new[] { "", "S'1", "", "M'1" },
                new[] { "", "S2", "", "" }, new[] { "", "S3", "", "M3" });

            // Only S'1 and S3 come back, so the S2 row without a matching style is not cached, and
            // the shop arrives as the second argument.
            Assert.Equal("S'1>M'1@O'N;S3>M3@O'N", Rows(rb.GetParenAsin("O'N", file).Tables[0], ""));
        }
    }
}
