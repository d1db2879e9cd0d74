/*
 * Checks ChangePriceBuilder against recording procedures and against the vjchph and vjchpd tables
 * in eshop. The first test covers value-passing methods; the second seeds one change-price header
 * with two lines and checks how SaveChangePricInfo merges a DataTable into them.
 */
using System;
using System.Data;
using Xunit;

namespace DALRAFEN.Tests
{
    public class ChangePriceBuilderTests
    {
        static ChangePriceBuilder C { get { return ChangePriceBuilder.Instance; } }

        // J9
        [Fact]
        public void GenIdExportAndHead_SendCallerValues()
        {
            // The answer's first column is a decoy 'x', so getting "CPO'N" shows that the id is
            // read from the chtxnt column by name.
            Db.Recorder("eshop", "es_vj_GenChangePriceID", 3, "select 'x' as a, 'CP' || @p1 as chtxnt");
            Db.Recorder("eshop", "es_vj_VjExportChangePrice", 2, "select @p2 as t");
            Db.Recorder("eshop", "es_vj_GetChangePriceHead", 1, "select @p1 as s union all select 'z'");
            // The date arguments are passed on as text; "2024-02'" is not a valid date and still
            // arrives unchanged.
            Assert.Equal("CPO'N", C.GenChangePriceID("O'N", "2024-01-01", "2024-02'"));
            Assert.Equal("T'1", C.ExportChangePrice("O'N", "T'1").Tables[0].Rows[0][0]);
            DataTable h = C.GetChangePriceHead("O'N");
            Assert.Equal(2, h.Rows.Count);
            Assert.Equal("O'N", h.Rows[0][0]);
            Assert.Equal(new[] { "O'N|2024-01-01|2024-02'" }, Db.Calls("eshop", "es_vj_GenChangePriceID"));
            Assert.Equal(new[] { "O'N|T'1" }, Db.Calls("eshop", "es_vj_VjExportChangePrice"));
            Assert.Equal(new[] { "O'N" }, Db.Calls("eshop", "es_vj_GetChangePriceHead"));
        }

        // J10：第 1 行起更新或新增明细，再改表头
        [Fact]
        public void SaveChangePricInfo_UpdatesOrAddsLinesThenHead()
        {
            // The seed is header CP1/C1 plus lines A (price 10, commission 1) and Z (5, 0.5).
            Db.Exec("eshop", "delete from vjchph where chshop = 'CP1'; delete from vjchpd where cdshop = 'CP1';"
                + "insert into vjchph values ('CP1','C1','old','u0','2023-01-01','2023-01-02');"
                + "insert into vjchpd values ('CP1','C1','A',10,1), ('CP1','C1','Z',5,0.5)");
            DataTable dt = new DataTable();
            dt.Columns.Add("skun"); dt.Columns.Add("pric"); dt.Columns.Add("comi");
            // This row repeats the column names; with it skipped, the three remaining lines are A
            // updated to 20.5/2, B added at 30/3.25, and Z left at 5.
            dt.Rows.Add("skun", "pric", "comi");
            dt.Rows.Add("A", "20.5", "2");
            dt.Rows.Add("B", "30", "3.25");
            DateTime fr = new DateTime(2024, 3, 1), to = new DateTime(2024, 3, 31);

            C.SaveChangePricInfo("CP1", "C1", dt, "O'N", "U'1", fr, to);

            VJChangePrice.vjchpdDataTable d = C.GetVjchpd("CP1", "C1");
            Assert.Equal(3, d.Count);
            Assert.Equal(20.5m, d.FindBycdshopcdtxntcdskun("CP1", "C1", "A").cdscpr);
            Assert.Equal(2m, d.FindBycdshopcdtxntcdskun("CP1", "C1", "A").cdcomi);
            Assert.Equal(30m, d.FindBycdshopcdtxntcdskun("CP1", "C1", "B").cdscpr);
            Assert.Equal(3.25m, d.FindBycdshopcdtxntcdskun("CP1", "C1", "B").cdcomi);
            Assert.Equal(5m, d.FindBycdshopcdtxntcdskun("CP1", "C1", "Z").cdscpr);
            // The header row is rewritten in place rather than duplicated, taking the remark, user
            // and both dates from the call.
            VJChangePrice.vjchphDataTable h = C.GetVjchph("CP1", "C1");
            Assert.Equal(1, h.Count);
            Assert.Equal("O'N", h[0].chremk);
            Assert.Equal("U'1", h[0].chuser);
            Assert.Equal(fr, h[0].chfdat);
            Assert.Equal(to, h[0].chtdat);
        }
    }
}
