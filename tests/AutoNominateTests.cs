/*
 * Checks AutoNominate's stored-procedure calls on the eshop database. Each test registers a
 * recording procedure through Db.Recorder, calls the AutoNominate singleton, and then compares the
 * returned data with the argument lists that Db.Calls reports joined by "|". Every value carries
 * an apostrophe, so it must reach the procedure exactly as the caller passed it.
 */
using System.Data;
using Xunit;

namespace DALRAFEN.Tests
{
    public class AutoNominateTests
    {
        static AutoNominate A { get { return AutoNominate.Instance; } }

        static void Rec(string name, int n, string then) { Db.Recorder("eshop", name, n, then); }

        static string[] Calls(string name) { return Db.Calls("eshop", name); }

        // J1：逗号列表拆开、去重、保持顺序；没有行给空列表；SaveCate
        [Fact]
        public void LoadSettingCate_SplitsDropsRepeats_EmptyWithoutRow_SaveCate()
        {
            // The answer row exists only when @p1 is O'N (the quote is doubled inside the SQL), so
            // "N1" gets no row. Traced, " B,A,B,C,A " is trimmed and split, and repeats are
            // dropped after their first place, giving B, A, C.
            Rec("es_vj_genNominate_loadCateByShop", 1, "select ' B,A,B,C,A ' as vtcate where @p1 = 'O''N'");
            Assert.Equal(new[] { "B", "A", "C" }, A.LoadSettingCate("O'N"));
            Assert.Empty(A.LoadSettingCate("N1"));
            Assert.Equal(new[] { "O'N", "N1" }, Calls("es_vj_genNominate_loadCateByShop"));

            Rec("es_vj_genNominate_SaveCate", 2, null);
            A.SaveCate("O'N", "A,B'");
            // The category text "A,B'" stays one argument; its comma is not split into two.
            Assert.Equal(new[] { "O'N|A,B'" }, Calls("es_vj_genNominate_SaveCate"));
        }

        // J2：表头、明细、保存打印日期
        [Fact]
        public void HeadDetailAndExportDate_SendCallerValues()
        {
            Rec("es_vj_genNominate_GetHeadTxnt", 1, "select 'H' || @p1 as h");
            Rec("es_vj_genNominate_GetDetail", 2, "select @p2 as d union all select 'x'");
            Rec("es_vj_genNominate_SaveExportDate", 3, null);
            Assert.Equal("HO'N", A.GetHeadTxnt("O'N").Tables[0].Rows[0][0]);
            DataTable d = A.GetDetail("O'N", "T'1").Tables[0];
            Assert.Equal(2, d.Rows.Count);
            Assert.Equal("T'1", d.Rows[0][0]);
            A.SaveExportDate("O'N", "T'1", "U'1");
            Assert.Equal(new[] { "O'N" }, Calls("es_vj_genNominate_GetHeadTxnt"));
            Assert.Equal(new[] { "O'N|T'1" }, Calls("es_vj_genNominate_GetDetail"));
            Assert.Equal(new[] { "O'N|T'1|U'1" }, Calls("es_vj_genNominate_SaveExportDate"));
        }

        // J3：返回存储过程答案的第一格
        [Fact]
        public void GenNominate_ReturnsFirstCell()
        {
            // The answer has two rows of two columns, and only row 0, column 0 ("ok O'N") is
            // expected back.
            Rec("es_vj_genNominate_autoGen", 1, "select 'ok ' || @p1 as m, 'no' as n union all select 'no', 'no'");
            Assert.Equal("ok O'N", A.GenNominate("O'N"));
            Assert.Equal(new[] { "O'N" }, Calls("es_vj_genNominate_autoGen"));
        }
    }
}
