/*
 * Tests the promotion builder singleton against the "eshop" test database. Recorder procedures
 * echo their parameters, so the tests can see which value the builder sends in each position.
 * Seeded vjprmh head rows and vjprmd detail rows let later tests read back what an Excel import or
 * a save wrote. Seed resets one shop's rows and Book builds the workbook the import reads, and
 * each test uses its own shop code so their rows stay apart.
 */
using System;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DALRAFEN.Tests
{
    public class PromotionBuilderTests
    {
        /// <summary>
        /// Shorthand for the shared Instance that every test calls.
        /// </summary>
        static PromotionBuilder P { get { return PromotionBuilder.Instance; } }

        /// <summary>
        /// Deletes and then reinserts one shop's head rows T1 and T2 and the T1 detail rows S1 and
        /// S2, which have prices 5 and 6 and zero quantity and amount. A test therefore starts from
        /// the same data however often it runs.
        /// </summary>
        static void Seed(string shop)
        {
            Db.Exec("eshop", "delete from vjprmh where phshop = '" + shop + "'; delete from vjprmd where pdshop = '" + shop + "';"
                + "insert into vjprmh values ('" + shop + "','T1','2023-01-01','2023-01-02','r',1), ('" + shop + "','T2','2023-05-01','2023-05-02','r2',1);"
                + "insert into vjprmd values ('" + shop + "','T1','S1',5,0,0), ('" + shop + "','T1','S2',6,0,0)");
        }

        // J24
        [Fact]
        public void Queries_SendCallerValuesAndReadTables()
        {
            // Each recorder takes the place of a procedure with the given parameter count.
            // GenPromotionID is expected to return the phtxnt column and not the first column, so
            // the result is "P" plus the shop rather than "x".
            Db.Recorder("eshop", "es_vj_GenPromotionID", 1, "select 'x' as a, 'P' || @p1 as phtxnt");
            Db.Recorder("eshop", "es_vj_GetPromotionHead", 1, "select @p1 as s");
            Db.Recorder("eshop", "es_vj_GetPromotionDetail", 2, "select @p2 as t");
            Db.Recorder("eshop", "es_vj_AmazonExportPromo", 2, "select @p1 || @p2 as t");
            // The apostrophe in "O'N" must reach each procedure unchanged and come back as the
            // first cell of each returned table.
            Assert.Equal("PO'N", P.GenPromotionID("O'N"));
            Assert.Equal("O'N", P.GetPromotionHead("O'N").Tables[0].Rows[0][0]);
            Assert.Equal("T'1", P.GetPromotionDetail("O'N", "T'1").Tables[0].Rows[0][0]);
            // The echo of @p1 then @p2 gives "O'NT'1", which shows that the shop goes first and
            // the transaction second.
            Assert.Equal("O'NT'1", P.GetPromotionForAmazon("O'N", "T'1").Tables[0].Rows[0][0]);
            // Calls returns one entry per invocation with the arguments joined by "|", so each
            // procedure ran exactly once.
            Assert.Equal(new[] { "O'N" }, Db.Calls("eshop", "es_vj_GenPromotionID"));
            Assert.Equal(new[] { "O'N" }, Db.Calls("eshop", "es_vj_GetPromotionHead"));
            Assert.Equal(new[] { "O'N|T'1" }, Db.Calls("eshop", "es_vj_GetPromotionDetail"));
            Assert.Equal(new[] { "O'N|T'1" }, Db.Calls("eshop", "es_vj_AmazonExportPromo"));

            Seed("PQ");
            // The two-argument overload returns a typed table holding only the seeded T2 head,
            // with its remark and from-date.
            VJPromotion.vjprmhDataTable h = P.GetPromotionHead("PQ", "T2");
            Assert.Equal(1, h.Count);
            Assert.Equal("r2", h[0].phremk);
            Assert.Equal(new DateTime(2023, 5, 1), h[0].phfrdt);
            // The states are inserted out of order, and the asserts expect them back sorted by
            // psiden, so "a" (id 1) comes first and id 2 second.
            Db.Exec("eshop", "delete from vjpsta; insert into vjpsta values (2,'b'), (1,'a')");
            VJPromotion.vjpstaDataTable s = P.GetPromotionState();
            Assert.Equal(2, s.Count);
            Assert.Equal("a", s[0]["psdesc"]);
            Assert.Equal(2, s[1]["psiden"]);
        }

        /// <summary>
        /// Writes a throwaway workbook in its own folder. L2 (row 1, column 11) holds the
        /// shop-transaction text the import compares with the open promotion. K3 and K4 hold the
        /// start and end dates when dates is true. Rows 6 to 8 hold SKU in D, quantity in G and
        /// amounts in J and K. S2 has no K cell, and S9 is not a seeded SKU.
        /// </summary>
        static string Book(string l2, bool dates, int qty)
        {
            string dir = Path.Combine(Db.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            XSSFWorkbook wb = new XSSFWorkbook();
            ISheet sh = wb.CreateSheet("Sheet1");
            sh.CreateRow(1).CreateCell(11).SetCellValue(l2);
            ICellStyle st = wb.CreateCellStyle();
            // The yyyy-mm-dd style stores K3 and K4 as Excel date cells instead of bare serial
            // numbers.
            st.DataFormat = wb.CreateDataFormat().GetFormat("yyyy-mm-dd");
            for (int i = 0; dates && i < 2; i++)
            {
                ICell c = sh.CreateRow(2 + i).CreateCell(10);
                c.SetCellValue(new DateTime(2024, 1 + i, 5));
                c.CellStyle = st;
            }
            object[][] lines = { new object[] { "S1", qty, 99.5, 199.0 }, new object[] { "S2", 3, 10.0, null }, new object[] { "S9", 1, 1.0, 1.0 } };
            for (int r = 0; r < lines.Length; r++)
            {
                IRow row = sh.CreateRow(5 + r);
                row.CreateCell(3).SetCellValue((string)lines[r][0]);
                row.CreateCell(6).SetCellValue((int)lines[r][1]);
                row.CreateCell(9).SetCellValue((double)lines[r][2]);
                if (lines[r][3] != null) row.CreateCell(10).SetCellValue((double)lines[r][3]);
            }
            string file = Path.Combine(dir, "promo.xlsx");
            using (FileStream fs = File.Create(file)) wb.Write(fs);
            return file;
        }

        // J25：第 6 行起更新已有 SKU 的数量和金额；错表、缺日期只返回提示
        [Fact]
        public void ImportExcelForAmazon_UpdatesKnownSkus_RejectsWrongSheetAndMissingDates()
        {
            Seed("PA");
            // Only this first import succeeds. The wrong-sheet and missing-date runs use quantity
            // 7, and the checks below still see 2, so those runs wrote nothing.
            Assert.Equal("成功导入！！", P.ImportExcelForAmazon(Book("PA-T1", true, 2), "PA", "T1"));
            Assert.Equal("该Excel与当前打开推广单不相符", P.ImportExcelForAmazon(Book("PA-T2", true, 7), "PA", "T1"));
            Assert.Equal("找不到开始时间 或 返回时间， 请检查导入到excel文件", P.ImportExcelForAmazon(Book("PA-T1", false, 7), "PA", "T1"));

            DataTable d = Db.Query("eshop", "select pdskun, pdsqty, pdpamt from vjprmd where pdshop = 'PA' and pdtxnt = 'T1' order by pdskun");
            // Two rows remain, so S9 from the sheet was not added.
            Assert.Equal(2, d.Rows.Count);
            // S1 takes quantity 2 and amount 199 from column K, not the 99.5 in column J. S2 stays
            // at 0 and 0 even though the sheet lists quantity 3 for it with no K cell.
            Assert.Equal(new object[] { "S1", 2, 199m }, d.Rows[0].ItemArray);
            Assert.Equal(new object[] { "S2", 0, 0m }, d.Rows[1].ItemArray);
            VJPromotion.vjprmhDataTable h = P.GetPromotionHead("PA", "T1");
            // The head dates come from K3 and K4 of the successful import: 2024-01-05 and
            // 2024-02-05.
            Assert.Equal(new DateTime(2024, 1, 5), h[0].phfrdt);
            Assert.Equal(new DateTime(2024, 2, 5), h[0].phtodt);
        }

        // J26：新 SKU 加为 0，已有的只换价格
        [Fact]
        public void SavePromotionInfoAndSkun()
        {
            Seed("PS");
            // S1 is given a non-zero quantity 9 and amount 90 first, so the later save can be
            // shown to keep them.
            Db.Exec("eshop", "update vjprmd set pdsqty = 9, pdpamt = 90 where pdshop = 'PS' and pdskun = 'S1'");
            DateTime fr = new DateTime(2024, 6, 1), to = new DateTime(2024, 6, 30);
            // The save overwrites the head's dates, remark and state, and the remark with an
            // apostrophe must be stored as typed.
            P.SavePromotionInfo("PS", "T1", fr, to, "O'N", 3);
            VJPromotion.vjprmhDataTable h = P.GetPromotionHead("PS", "T1");
            Assert.Equal(fr, h[0].phfrdt);
            Assert.Equal(to, h[0].phtodt);
            Assert.Equal("O'N", h[0].phremk);
            Assert.Equal(3, h[0].phstat);

            DataTable dt = new DataTable();
            dt.Columns.Add("skun"); dt.Columns.Add("prch");
            // The first row repeats the column names. It must not become a SKU called "skun",
            // which the three-row count below confirms.
            dt.Rows.Add("skun", "prch");
            dt.Rows.Add("S1", "12.5");
            dt.Rows.Add("S3", "7");
            // Price strings become decimals. S1 gets 12.5 but keeps 9 and 90. S2, which is absent
            // from the table, keeps price 6. New S3 is inserted at price 7 with zero quantity and
            // amount.
            P.SavePromotionSkun("PS", "T1", dt);
            DataTable d = Db.Query("eshop", "select pdskun, pdprch, pdsqty, pdpamt from vjprmd where pdshop = 'PS' and pdtxnt = 'T1' order by pdskun");
            Assert.Equal(3, d.Rows.Count);
            Assert.Equal(new object[] { "S1", 12.5m, 9, 90m }, d.Rows[0].ItemArray);
            Assert.Equal(new object[] { "S2", 6m, 0, 0m }, d.Rows[1].ItemArray);
            Assert.Equal(new object[] { "S3", 7m, 0, 0m }, d.Rows[2].ItemArray);
        }
    }
}
