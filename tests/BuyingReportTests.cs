/*
 * Checks BuyingReport's calls on the eshop database. Most procedures are recorders that answer
 * their first argument followed by "!", so each test can verify both the DataSet a method returns
 * and the exact argument list recorded by Db.Calls. Methods returning nothing are wrapped to
 * return null so the same Check helper works for them. GetCate and GetDrpCate instead read a
 * categorygroup table written into the Olap database.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace DALRAFEN.Tests
{
    public class BuyingReportTests
    {
        static BuyingReport B { get { return BuyingReport.Instance; } }

        // 放记录过程（答 @p1||'!'），调用，核对返回和收到的参数
        static void Check(string proc, int n, string args, Func<DataSet> call)
        {
            // Registering the recorder here also resets what Db.Calls reports for this procedure,
            // because the single-call assertion below must hold even when the same procedure is
            // checked twice in one test.
            Db.Recorder("eshop", proc, n, "select @p1 || '!' as r");
            DataSet ds = call();
            // A null DataSet marks a void method, and for such methods only the recorded arguments
            // are checked; otherwise the first cell must be the first "|" field of args plus "!".
            if (ds != null) Assert.Equal(args.Split('|')[0] + "!", ds.Tables[0].Rows[0][0]);
            Assert.Equal(new[] { args }, Db.Calls("eshop", proc));
        }

        /// <summary>
        /// Sent as one single argument even though its text contains "|": the recorder for
        /// aspx_eshopbuying_analyse_bk takes six arguments, and this string is the third.
        /// </summary>
        const string Cate = "9B1E40AD-92AE-69FA-59C1-C1BFB818B760|AFA7144F-03CA-6A48-75DF-02B104ABA87A|62E25F84-5A64-6B3B-D216-720328F9D9BA|AE2755BB-E6EE-6C61-A10C-F9F4C2A6DEF8|5D68F007-5552-644D-2E09-7FA65F215661|8EC43A81-9A34-65F4-AD2A-EFB9D49B70EF|2C0B5D5A-4D6B-6F66-8FE8-6B32D7F0E346";

        // J4：固定分类列表，刷新为 'Y' 否则 ''
        [Fact]
        public void GetReportDate_SendsFixedCategoriesAndRefreshFlag()
        {
            // The answer joins the refresh flag (@p4) with the category (@p2), so true gives
            // "YC'1" and false gives "C'1" because the flag is sent as an empty string.
            Db.Recorder("eshop", "aspx_eshopbuying_analyse_bk", 6, "select @p4 || @p2 as r");
            Assert.Equal("YC'1", B.GetReportDate("C'1", "S'1", "F'1", true).Tables[0].Rows[0][0]);
            Assert.Equal("C'1", B.GetReportDate("C'1", "S'1", "F'1", false).Tables[0].Rows[0][0]);
            Assert.Equal(new[] { "6687|C'1|" + Cate + "|Y|S'1|F'1", "6687|C'1|" + Cate + "||S'1|F'1" },
                Db.Calls("eshop", "aspx_eshopbuying_analyse_bk"));
        }

        // J5：每周 Action；短的 UpdateAction 送空 eviden
        [Fact]
        public void WeeklyActions_SendCallerValues_ShortUpdateHasEmptyEviden()
        {
            Check("aspx_eshopbuying_GetActionByChannel", 2, "C'1|D'1", () => B.GetActionByChannel("C'1", "D'1"));
            Check("aspx_eshopbuying_GetAtcionDate", 1, "D'1", () => B.GetActionDate("D'1"));
            Check("aspx_eshopbuying_StyleOnStock", 3, "F'1|T'1|S'1", () => B.GetStyleOnStock("F'1", "T'1", "S'1"));
            // This is the shared prefix of the 17 arguments. The from and to values are sent
            // twice, the seventh argument is empty, and a' through i' follow, leaving only the
            // last argument (eviden), which the short overload sends empty.
            const string a = "C'1|S'1|F'1|T'1|F'1|T'1||a'|b'|c'|d'|e'|f'|g'|h'|i'|";
            Check("aspx_eshopbuying_UpdateAction", 17, a + "E'1", () => { B.UpdateAction("C'1", "S'1", "F'1", "T'1", "a'", "b'", "c'", "d'", "e'", "f'", "g'", "h'", "i'", "E'1"); return null; });
            Check("aspx_eshopbuying_UpdateAction", 17, a, () => { B.UpdateAction("C'1", "S'1", "F'1", "T'1", "a'", "b'", "c'", "d'", "e'", "f'", "g'", "h'", "i'"); return null; });
        }

        // J6：Action 分组；目标按小数送，不是数字时什么都不送就抛出
        [Fact]
        public void ActionGroups_SendCallerValues_TargetMustBeNumber()
        {
            Check("aspx_eshopbuying_GetActionGroup", 1, "C'1", () => B.GetActionGroup("C'1"));
            Check("aspx_eshopbuying_GetActionDetail", 4, "C'1|S'1|F'1|T'1", () => B.GetActionDetail("C'1", "S'1", "F'1", "T'1"));
            Check("aspx_eshopbuying_GetActionList", 2, "C'1|S'1", () => B.GetActionList("C'1", "S'1"));
            // The target text "12.5" is parsed as a number and recorded as 12.5.
            Check("aspx_eshopbuying_updateActionGroup", 6, "C'1|F'1|T'1|N'1|12.5|I'1", () => { B.UpdateActionGroup("C'1", "F'1", "T'1", "N'1", "12.5", "I'1"); return null; });
            Assert.Throws<FormatException>(() => B.UpdateActionGroup("C'2", "F", "T", "N", "x", "I"));
            // A single recorded call proves that the failing "x" target threw before anything was
            // sent.
            Assert.Single(Db.Calls("eshop", "aspx_eshopbuying_updateActionGroup"));
            // The argument order is swapped relative to the method's parameters: the group id
            // comes first and the channel second.
            Check("aspx_eshopbuying_DeleteActionGroup", 2, "I'1|C'1", () => { B.DeleteActionGroup("C'1", "I'1"); return null; });
            Check("aspx_eshopbuying_GetStyleActionListByGroup", 2, "C'1|I'1", () => B.GetStyleActionListByGroup("C'1", "I'1"));
            Check("aspx_eshopbuying_skuinvy", 2, "S'1|K'1", () => B.GetInvyBySku("S'1", "K'1"));
        }

        // J7：设置读成 Hashtable（键和值去空格）；保存设置
        [Fact]
        public void GetSetting_TrimsKeys_SaveSetting()
        {
            // Both keys and values come back padded, and the second value is taken from @p1.
            Db.Recorder("eshop", "eo_setting_GetSetting", 2, "select ' k1 ' as usprop, ' v1 ' as usvalu union all select 'k2', @p1");
            Hashtable h = B.GetSetting("U'1", "P'1");
            Assert.Equal(2, h.Count);
            Assert.Equal("v1", h["k1"]);
            Assert.Equal("U'1", h["k2"]);
            Assert.Equal(new[] { "U'1|P'1" }, Db.Calls("eshop", "eo_setting_GetSetting"));
            // The integer 42 is recorded as its text.
            Check("eo_setting_SaveSetting", 3, "U'1|P'1|42", () => { B.SaveSetting("U'1", "P'1", 42); return null; });
        }

        // J8：事件；GetCate/GetDrpCate 读 Olap.categorygroup
        [Fact]
        public void Events_CateFromOlap_SaveEvents()
        {
            Check("aspx_eshopbuying_GetEvesByActionGroup", 1, "I'1", () => B.GetEvesByActionGroup("I'1"));
            Check("aspx_eshopbuying_SaveEvents", 7, "E'1|T'1|D'1|N'1|100|20|3", () => { B.SaveEvents("E'1", "T'1", "D'1", "N'1", 100, 20, 3); return null; });
            // The ('G1','Shoes') row is inserted twice, yet each method must return only two rows,
            // so repeated rows are collapsed.
            Db.Exec("Olap", "drop table if exists categorygroup; create table categorygroup (categorygroup text, Description text);"
                + "insert into categorygroup values ('G1','Shoes'),('G1','Shoes'),('G2','Bags')");
            foreach (DataSet ds in new[] { B.GetCate(), B.GetDrpCate() })
            {
                // Sorting by categorygroup makes the checks independent of the order in which the
                // rows come back.
                DataRow[] rows = ds.Tables[0].Select("", "categorygroup");
                Assert.Equal(2, rows.Length);
                Assert.Equal("Shoes", rows[0]["Description"]);
                Assert.Equal("G2", rows[1]["categorygroup"]);
            }
        }
    }
}
