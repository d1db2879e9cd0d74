/*
 * Tests PickingBuilder across the eshop, Tiger0, Tiger4, Tiger132 and Tiger9 databases reached
 * through Db. Rec installs procedures that first insert their arguments, built as a SQLite
 * expression, into a calls table and then run the given statements, so Db.Calls shows every call
 * as "|"-joined text. Cache-table arguments arrive as vjcach numbers (@pN), and Ca expands them
 * into comma lists. Warehouses makes each warehouse database answer a picking number derived from
 * its batch, so the eshop records show which database generated each picking and from which lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Tiger.Common;
using Xunit;

namespace DALRAFEN.Tests
{
    public class PickingBuilderTests
    {
        static readonly PickingBuilder Pb = PickingBuilder.Instance;
        // 把前四个参数用 / 连起来返回（列名 phtxnt 供 GenNewPickOrder 读）
        const string Echo = "select ifnull(@p1,'')||'/'||ifnull(@p2,'')||'/'||ifnull(@p3,'')||'/'||ifnull(@p4,'') phtxnt";
        // GetReplDetail/GenskxfohPick 的三张表：表头、来源（W 与 S 混排）、明细
        const string Repl = "select 7 thindx,'' thremk;select 'CW001' trshop,'W' trtype union all select 'CID01','S' union all select 'CA199','W';"
            + "with d(tlindx,tlshop,tlskun,tlquty,tlsale,tlinvy) as (values (7,'CA199','A1',1000,1,2),(7,'CA199','A2',2000,1,2),(7,'CA199','A3',500,1,2),"
            + "(7,'CW001','B1',10,1,2),(7,'CID01','S2',5,0,0),(7,'CID01','S1',4,0,0)) select * from d";

        // 记录调用的存储过程：args 是记进 calls 的 SQLite 表达式，then 是其后的语句
        static void Rec(string db, string name, string args, string then)
        {
            // Old rows for this procedure are removed first, so each test sees only its own calls.
            Db.Exec(db, "delete from calls where name='" + name + "'");
            // The args expression is spliced in unquoted, so it may refer to @pN and to
            // subqueries.
            Db.Proc(db, name, "insert into calls values('" + name + "'," + args + ");" + then);
        }

        static string J(params string[] e) { return string.Join("||'|'||", e); }

        // 缓存号 @pN 下各行的表达式，逗号连接
        static string Ca(int p, string expr) { return "(select group_concat(" + expr + ") from vjcach where caindx=@p" + p + ")"; }

        /// <summary>
        /// Cells are joined by "|" and rows by ";", giving "P'1|CA199|12|10|Y|K1|M1|1;P2|..." for
        /// two rows.
        /// </summary>
        static string Rows(DataTable t)
        {
            List<string> r = new List<string>();
            foreach (DataRow d in t.Rows) r.Add(string.Join("|", d.ItemArray));
            return string.Join(";", r);
        }

        static string First(DataSet ds) { return ds.Tables[0].Rows[0][0].ToString(); }

        // 让该库的下一个缓存号远离 eshop 的，用错库的缓存号就读不到本批的行
        static void Apart(string db)
        {
            // If eshop's largest cache number is 40 and this database's is 12, the inserted dummy
            // row takes 49, nine above the larger of the two.
            object n = Db.Query("eshop", "select ifnull(max(caindx),0) from vjcach").Rows[0][0];
            Db.Exec(db, "insert into vjcach (caindx,carown) values (max(" + n + ",(select ifnull(max(caindx),0) from vjcach))+9,1)");
        }

        // 各仓库库的 es_vj_PB_GenPicking（单号由本库的缓存行算出）和 eshop 的 es_vj_PB_UpdateReplPick
        static void Warehouses()
        {
            foreach (string db in new[] { "Tiger132", "Tiger4", "Tiger0" })
            {
                Apart(db);
                // A warehouse database answers "<db>-<line count>x<quantity sum>" for its batch;
                // for example, A1 1000 and A2 2000 in Tiger132 give "Tiger132-2x3000".
                Rec(db, "es_vj_PB_GenPicking", J("@p1", "@p2", Ca(3, "ca2||'x'||ca3")), "select '" + db + "-'||count(*)||'x'||sum(ca3+0) from vjcach where caindx=@p3");
            }
            // The fifth argument is the cache list of SKUs (ca2) belonging to the picking.
            Rec("eshop", "es_vj_PB_UpdateReplPick", J("@p1", "@p2", "@p3", "@p4", Ca(5, "ca2"), "@p6"), null);
        }

        // J13：W 仓库按库分批（满 3000 双或最后一行）生成执货单并记回 eshop；S 行合成一次 GenCon，不生成仓库执货单
        [Fact]
        public void GenPicking_BatchesPerWarehouseDb_AndCombinesSLines()
        {
            Warehouses();
            Rec("eshop", "es_vj_PB_GetReplDetail", J("@p1", "@p2", "@p3"), Repl);
            Rec("Tiger0", "es_vj_PB_GenCon", J("@p1", Ca(2, "ca1||ca2||'x'||ca3"), "@p3", "@p4"), null);
            Rec("eshop", "es_vj_PB_UpdateReplCon", J("@p1", "@p2", Ca(3, "ca1||ca2||'x'||ca3")), null);

            Pb.GenPicking("O'N", "R'13");

            // GenPicking sends "N" as the third argument, whereas AutoGenPicking sends "Y".
            Assert.Equal(new[] { "O'N|R'13|N" }, Db.Calls("eshop", "es_vj_PB_GetReplDetail"));
            // CA199's lines reach Tiger132. A1 plus A2 makes 3000 pairs, which closes the first
            // batch, and A3 goes out alone as the last line.
            Assert.Equal(new[] { "CA199|O'N|A1x1000,A2x2000", "CA199|O'N|A3x500" }, Db.Calls("Tiger132", "es_vj_PB_GenPicking"));
            Assert.Equal(new[] { "CW001|O'N|B1x10" }, Db.Calls("Tiger4", "es_vj_PB_GenPicking"));
            // Tiger0 gets no picking because the only source mapped there, CID01, is an S source.
            Assert.Empty(Db.Calls("Tiger0", "es_vj_PB_GenPicking"));
            // Each record carries the picking number returned by its own database and ends with
            // header index 7.
            Assert.Equal(new[] { "O'N|R'13|CA199|Tiger132-2x3000|A1,A2|7", "O'N|R'13|CA199|Tiger132-1x500|A3|7", "O'N|R'13|CW001|Tiger4-1x10|B1|7" },
                Db.Calls("eshop", "es_vj_PB_UpdateReplPick"));
            // Both S lines arrive in a single call as S1 then S2, although Repl lists S2 first.
            Assert.Equal(new[] { "R'13|CID01S1x4,CID01S2x5|O'N|7" }, Db.Calls("Tiger0", "es_vj_PB_GenCon"));
            Assert.Equal(new[] { "O'N|R'13|CID01S1x4,CID01S2x5" }, Db.Calls("eshop", "es_vj_PB_UpdateReplCon"));
        }

        // J14：每张执货单一行，数量和状态取自各仓库；仓库缺存储过程或 shop 未知时保留 0、0、""
        [Fact]
        public void GetPickingByReph_ReadsEachWarehouse_KeepsDefaultsWhenUnreachable()
        {
            // P'1 belongs to CA199, which is filled from Tiger132; P2's shop CW003 gets no
            // figures.
            Rec("eshop", "es_vj_PB_GetPickingByReph", J("@p1", "@p2"),
                "select 'P''1' rpppkn,'CA199' rppshp,'K1' rppikn,'M1' phordn,1 rprtyp union all select 'P2','CW003','K2','M2',2");
            Rec("Tiger132", "es_vj_PB_GetPicking", J("@p1", "@p2"), "select 12 khrqty,10 khpqty,'Y' khupdt");
            // With the procedure removed here, this database cannot answer a picking query.
            Db.Exec("Tiger9", "delete from stub_procs where name='es_vj_PB_GetPicking'");
            Db.Proc("Tiger0", "es_vj_PB_GetCons", Echo);

            DataTable t = Pb.GetPickingByReph("O'N", "R'14").Tables[0];

            Assert.Equal(new[] { "O'N|R'14" }, Db.Calls("eshop", "es_vj_PB_GetPickingByReph"));
            Assert.Equal(new[] { "CA199|P'1" }, Db.Calls("Tiger132", "es_vj_PB_GetPicking"));
            // P'1 takes 12, 10 and Y from Tiger132, while P2 keeps 0, 0 and "", with the columns
            // ordered picking, shop, requested, picked, status, rppikn, phordn, rprtyp.
            Assert.Equal("P'1|CA199|12|10|Y|K1|M1|1;P2|CW003|0|0||K2|M2|2", Rows(t));
            // Through Echo, this shows that GetConByReph sends just its two values to Tiger0.
            Assert.Equal("O'N/R'14//", First(Pb.GetConByReph("O'N", "R'14")));
        }

        // J15：按送货单生成，每个 W 仓库一张执货单（不分批），再带送货单的缓存号 es_vj_PB_Updatevjconh
        [Fact]
        public void GenPickingBySkxfih_OnePickingPerWarehouse_LinksDeliveryNotes()
        {
            Warehouses();
            Rec("eshop", "es_vj_PB_GenskxfohPick", J("@p1", "@p2", Ca(3, "ca1")), Repl);
            Rec("eshop", "es_vj_PB_Updatevjconh", J("@p1", "@p2", Ca(3, "ca1"), "@p4", "@p5"), null);
            // The one-column cache table holds the two delivery notes, and it is sent whole as
            // @p3.
            DataTable x = SystemFunction.MakeCacheTable(1);
            x.Rows.Add("X'1"); x.Rows.Add("X2");

            Pb.GenPickingBySkxfih("O'N", "R'15", x);

            Assert.Equal(new[] { "O'N|R'15|X'1,X2" }, Db.Calls("eshop", "es_vj_PB_GenskxfohPick"));
            // All three CA199 lines go out in one call even though they total 3500 pairs, because
            // this path does not split at 3000.
            Assert.Equal(new[] { "CA199|O'N|A1x1000,A2x2000,A3x500" }, Db.Calls("Tiger132", "es_vj_PB_GenPicking"));
            Assert.Equal(new[] { "CW001|O'N|B1x10" }, Db.Calls("Tiger4", "es_vj_PB_GenPicking"));
            Assert.Empty(Db.Calls("Tiger0", "es_vj_PB_GenPicking"));
            Assert.Equal(new[] { "O'N|R'15|CA199|Tiger132-3x3500|A1,A2,A3|7", "O'N|R'15|CW001|Tiger4-1x10|B1|7" }, Db.Calls("eshop", "es_vj_PB_UpdateReplPick"));
            // Each warehouse picking is linked to the same note list and header index 7, together
            // with its own picking number.
            Assert.Equal(new[] { "O'N|R'15|X'1,X2|7|Tiger132-3x3500", "O'N|R'15|X'1,X2|7|Tiger4-1x10" }, Db.Calls("eshop", "es_vj_PB_Updatevjconh"));
        }

        // J13、J15：仓库库生成执货单失败时报错，不当作生成成功
        [Fact]
        public void GenPicking_WarehouseFailure_Throws()
        {
            Warehouses();
            // Removing the procedure makes the CW001 batch in Tiger4 fail; every other procedure
            // answers "select 1", so that failure is the only one.
            Db.Exec("Tiger4", "delete from stub_procs where name='es_vj_PB_GenPicking'");
            Db.Proc("Tiger0", "es_vj_PB_GenCon", "select 1");
            foreach (string n in new[] { "es_vj_PB_UpdateReplCon", "es_vj_PB_Updatevjconh" })
                Db.Proc("eshop", n, "select 1");
            Db.Proc("eshop", "es_vj_PB_GetReplDetail", Repl);
            Db.Proc("eshop", "es_vj_PB_GenskxfohPick", Repl);

            Assert.Contains("es_vj_PB_GenPicking", Assert.Throws<SqlException>(() => Pb.GenPicking("O'N", "R9")).Message);
            // An empty cache table is still enough to reach the failing warehouse, because
            // GenskxfohPick answers with Repl regardless.
            Assert.Contains("es_vj_PB_GenPicking", Assert.Throws<SqlException>(() => Pb.GenPickingBySkxfih("O'N", "R10", SystemFunction.MakeCacheTable(1))).Message);
        }

        // J16：新箱号接在最大的数字箱号之后（没有明细时从 1 起），已有的送货单箱不重复，表头箱数更新
        [Fact]
        public void FillData_NumbersNewCartonsAfterHighest_UpdatesHeader()
        {
            // T'16 has header carton count 3 and cartons '2', 'A' and '5' for note X1; T2 has
            // count 0 and no lines. Both pickings point to P'K in CA199.
            Db.Exec("eshop", "create table if not exists vjrprl (rprshp text, rppikn text, rpppkn text, rppshp text); delete from vjrprl where rprshp='CID16';"
                + "insert into vjrprl (rprshp,rppikn,rpppkn,rppshp) values ('CID16','T''16','P''K','CA199'),('CID16','T2','P''K','CA199');"
                + "delete from vjpikh where phshop='CID16'; insert into vjpikh (phshop,phtxnt,phcart) values ('CID16','T''16',3),('CID16','T2',0);"
                + "delete from vjpikd where pdshop='CID16'; insert into vjpikd values ('CID16','T''16','X1','C1','2'),('CID16','T''16','X1','C2','A'),('CID16','T''16','X1','C3','5')");
            // The notes from the warehouse are X1/C1 (already stored), X2/C1 and X2/C2.
            Rec("Tiger132", "es_vj_PB_GetPiknSkxfoh", J("@p1", "@p2"), "select 'X1' odtxnt,'C1' odcart union all select 'X2','C1' union all select 'X2','C2'");

            VJPick p = Pb.FillData("CID16", "T'16");
            Assert.True(Pb.FillPikn("CID16", "T2"));

            Assert.Equal(new[] { "CA199|P'K", "CA199|P'K" }, Db.Calls("Tiger132", "es_vj_PB_GetPiknSkxfoh"));
            // X1/C1 is not added again. The highest numeric carton is 5, since 'A' does not count,
            // so X2/C1 becomes 6 and X2/C2 becomes 7.
            Assert.Equal("CID16|T'16|X1|C1|2;CID16|T'16|X1|C2|A;CID16|T'16|X1|C3|5;CID16|T'16|X2|C1|6;CID16|T'16|X2|C2|7", Rows(p.vjpikd));
            // T'16's carton count rises to 7, and T2's becomes 3.
            Assert.Equal("T'16|7;T2|3", Rows(Db.Query("eshop", "select phtxnt,phcart from vjpikh where phshop='CID16' order by phtxnt")));
            // T2 had no lines, so its three new cartons are numbered from 1.
            Assert.Equal("1;2;3", Rows(Db.Query("eshop", "select phcart from vjpikd where pdtxnt='T2' order by phcart")));
        }

        // J17：每个仓库一批查执货数量和状态，tqty 升到已执数量（不降）；单号空白的行跳过
        [Fact]
        public void FillPickh_FillsPerWarehouse_RaisesTqty()
        {
            // Every cached picking number gets 9 requested, 8 picked and a padded status ' Y '.
            Rec("Tiger132", "es_vj_PB_GetPickh", J("@p1", Ca(2, "ca1")), "select ca1 thpikn,9 thrqty,8 thoqty,' Y ' thupdt from vjcach where caindx=@p2");
            Rec("Tiger4", "es_vj_PB_GetPickh", J("@p1", Ca(2, "ca1")), "select ca1 thpikn,3 thrqty,2 thoqty,'N' thupdt from vjcach where caindx=@p2");
            DataTable t = new DataTable();
            foreach (string c in "tpikn,tppshp,tpprqt,tppoqt,tppsts,tqty".Split(',')) t.Columns.Add(c);
            t.Rows.Add("PA", "CA199", 0, 0, "", 5);
            t.Rows.Add("PB", "CA199", 0, 0, "", 50);
            t.Rows.Add("PC", "CW001", 0, 0, "", 1);
            // A blank picking number is not sent to any warehouse, and its row keeps its zeros.
            t.Rows.Add(" ", "CW001", 0, 0, "", 1);
            DataSet ds = new DataSet();
            ds.Tables.Add(t);

            Pb.FillPickh(ref ds);

            Assert.Equal(new[] { "CA199|PA,PB" }, Db.Calls("Tiger132", "es_vj_PB_GetPickh"));
            Assert.Equal(new[] { "CW001|PC" }, Db.Calls("Tiger4", "es_vj_PB_GetPickh"));
            // PA's tqty rises from 5 to 8, PB keeps 50 because it is above 8, and PC rises from 1
            // to 2; ' Y ' is stored trimmed as Y, and PA and PB share one Tiger132 call.
            Assert.Equal("PA|CA199|9|8|Y|8;PB|CA199|9|8|Y|50;PC|CW001|3|2|N|2; |CW001|0|0||1", Rows(ds.Tables[0]));
        }

        /// <summary>
        /// Builds detail rows for picking T'18, one per "note|ocar" entry, each with carton "1".
        /// </summary>
        static VJPick.vjpikdDataTable Pikd(string shop, params string[] notes)
        {
            VJPick.vjpikdDataTable t = new VJPick().vjpikd;
            foreach (string n in notes)
            {
                VJPick.vjpikdRow r = t.NewvjpikdRow();
                r.pdshop = shop; r.pdtxnt = "T'18"; r.phxfih = n.Split('|')[0]; r.phocar = n.Split('|')[1]; r.phcart = "1";
                t.AddvjpikdRow(r);
            }
            return t;
        }

        // J18：保存表头和明细；状态变了才写日志；最终状态时每张送货单确认一次（CA19C 在 Tiger132）；CID26 刷新调拨单
        [Fact]
        public void SavePick_LogsChangedStatus_ConfirmsEachNoteOnceAtFinal()
        {
            Db.Exec("eshop", "delete from vjstat; insert into vjstat values (1,'new'),(2,'picking'),(9,'done'); delete from vjpikh where phtxnt='T''18';"
                + "insert into vjpikh (phshop,phtxnt,phordn) values ('CA19C','T''18','OLD'),('CID26','T''18','OLD'); delete from vjpikd where pdtxnt='T''18'");
            Db.Recorder("Tiger132", "es_vj_confirmxfih", 2, null);
            Db.Recorder("Tiger0", "es_vj_confirmxfih", 2, null);
            Db.Recorder("eshop", "es_vj_UpdatePikhLog", 3, null);
            Db.Recorder("eshop", "vipjit_Updatetranorderlist", 2, null);
            DateTime d = new DateTime(2024, 1, 5);

            // The status 9 differs from the last argument, 2, so a log is written. Note X'1 spans
            // two cartons but is confirmed only once, in Tiger132.
            Pb.SavePick("CA19C", "T'18", d, "DHL", "O'N", 3, "", "r'1", 9, d, Pikd("CA19C", "X'1|C1", "X'1|C2", "X2|C1"), 2);
            // Status 9 equals the last argument, 9, so no log is written, yet X3 is still
            // confirmed in Tiger0.
            Pb.SavePick("CID26", "T'18", d, "", "", 0, "N2", "", 9, d, Pikd("CID26", "X3|C1"), 9);
            // Status 2 differs from 9 and is logged, but X4 is not confirmed because 2 is not the
            // final status.
            Pb.SavePick("CID26", "T'18", d, "", "", 0, "", "", 2, d, Pikd("CID26", "X4|C1"), 9);

            // An empty ordn leaves the stored value in place: CA19C keeps OLD, and CID26 keeps N2
            // from the second save.
            Assert.Equal("CA19C|DHL|O'N|3|OLD|r'1|9;CID26||||N2||2",
                Rows(Db.Query("eshop", "select phshop,phtran,phcont,phcart,phordn,phremk,phstat from vjpikh where phtxnt='T''18' order by phshop")));
            // The total is five: the three CA19C lines plus X3 and X4, because the third save does
            // not remove X3.
            Assert.Equal("5", Rows(Db.Query("eshop", "select count(*) from vjpikd where pdtxnt='T''18'")));
            Assert.Equal(new[] { "CA19C|T'18|9", "CID26|T'18|2" }, Db.Calls("eshop", "es_vj_UpdatePikhLog"));
            Assert.Equal(new[] { "CA19C|X'1", "CA19C|X2" }, Db.Calls("Tiger132", "es_vj_confirmxfih"));
            Assert.Equal(new[] { "CID26|X3" }, Db.Calls("Tiger0", "es_vj_confirmxfih"));
            // Only CID26 refreshes the transfer order list, once on each of its two saves.
            Assert.Equal(new[] { "CID26|T'18", "CID26|T'18" }, Db.Calls("eshop", "vipjit_Updatetranorderlist"));
        }

        // J19：送货单明细、是否已更新（Y 为真）、更新明细（缓存在 Tiger0）、单头和箱号
        [Fact]
        public void DeliveryNotes_GoToTiger0()
        {
            Db.Exec("Tiger0", "create table if not exists skxfih (ihtxnt text, ihshop text); delete from skxfih where ihtxnt='X''19';"
                + "insert into skxfih (ihtxnt,ihshop) values ('X''19','CID01')");
            Db.Proc("Tiger0", "es_vj_GetSkxfid", Echo);
            Db.Proc("Tiger0", "es_vj_GetCartton", Echo);
            // Only note X'19 answers Y, so X2 must give false.
            Db.Proc("Tiger0", "es_vj_CheckSkxfih", "select case @p2 when 'X''19' then 'Y' else 'N' end");
            Rec("Tiger0", "es_vj_UpdateSkxfid", J("@p1", "@p2", Ca(3, "ca1||'x'||ca2"), "@p4"), null);
            DataTable c = SystemFunction.MakeCacheTable(2);
            // The cache row L1 with quantity 3 is recorded as "L1x3" along with the trailing 4.
            c.Rows.Add("L1", "3");

            Assert.Equal("CID01/X'19//", First(Pb.GetSkxfid("CID01", "X'19")));
            Assert.True(Pb.IsSkxfihUpdate("CID01", "X'19"));
            Assert.False(Pb.IsSkxfihUpdate("CID01", "X2"));
            Pb.UpdateSkxfid("CID01", "X'19", c, 4);
            Assert.Equal(new[] { "CID01|X'19|L1x3|4" }, Db.Calls("Tiger0", "es_vj_UpdateSkxfid"));
            Assert.Equal("X'19|CID01", Rows(Pb.GetSkxfihByTxnt("X'19").Tables[0]));
            Assert.Equal("CID01/X'19//", First(Pb.GetCarton("CID01", "X'19")));
        }

        // J20：查库存
        [Fact]
        public void GetInvy_PassesFiltersToTiger0()
        {
            Db.Proc("Tiger0", "es_vj_invy", Echo);
            // All four filter values reach es_vj_invy in order and unchanged.
            Assert.Equal("CID01/2024-01-05/O'N/Y", First(Pb.GetInvy("CID01", "2024-01-05", "O'N", "Y")));
        }

        // J21：收货行成为新补货单（12 位 SKU 换真款或插 001，重复相加），生成执货单，发邮件（数量不符带差异）；没有 shopID 什么都不做
        [Fact]
        public void AutoGenPicking_BuildsOrder_GeneratesPickings_MailsSummary()
        {
            Warehouses();
            Db.Exec("eshop", "delete from vjrepl where vltxnt='V21'");
            Db.Recorder("eshop", "es_vj_newtxnt", 1, "select 'V21' vhtxnt");
            // The style lookup answers 'TRUE01 ' with a trailing space, and only for the first
            // eight characters ABCDEFGH.
            Db.Proc("eshop", "es_photojob_getstyle", "select 'TRUE01 ' where @p1='ABCDEFGH'");
            Db.Recorder("eshop", "es_vj_UpdateAutoTxnt", 4, null);
            // The detail procedure reads back the vjrepl lines that AutoGenPicking has just
            // written for order V21.
            Rec("eshop", "es_vj_PB_GetReplDetail", J("@p1", "@p2", "@p3"), "select 1 thindx,'' thremk;select 'CA199' trshop,'W' trtype;"
                + "select 1 tlindx,vltshp tlshop,vlskun tlskun,vlquty tlquty,0 tlsale,0 tlinvy from vjrepl where vlshop=@p1 and vltxnt=@p2 order by vlskun");
            Db.Recorder("eshop", "es_vj_UpdateOrder", 3, null);
            Db.Proc("eshop", "es_vj_PB_GetPickingByReph", "select 'PK21' rpppkn,'CA199' rppshp,'' rppikn,'' phordn,1 rprtyp");
            Db.Proc("Tiger132", "es_vj_PB_GetPicking", "select 9 khrqty,9 khpqty,'Y' khupdt");
            Db.Recorder("eshop", "es_vj_getDifference", 3, "select 'K''9' rskun,1 rquty,'W' rtype");
            Db.Proc("eshop", "es_vj_getMailUser", "select 'Shop'||@p1 shop,'a@x.example' sendTo,'b@x.example;c@x.example' sendCC");
            DataTable dt = new DataTable();
            dt.Columns.Add("sku");
            dt.Columns.Add("qty", typeof(int));
            // Traced: ABCDEFGH1234 becomes TRUE01 plus 1234; ZZZZZZZZ5678 has no style, so 001 is
            // inserted after its first eight characters; K'9 is not 12 characters long and its 1
            // and 4 add up to 5.
            dt.Rows.Add("ABCDEFGH1234", 2); dt.Rows.Add("K'9", 1); dt.Rows.Add("ZZZZZZZZ5678", 3); dt.Rows.Add("K'9", 4);
            DateTime s = new DateTime(2024, 1, 5, 8, 0, 0), e = s.AddHours(2);

            // A null shop sends nothing at all.
            Pb.AutoGenPicking(null, "CA199", s, e, "O'N21", dt);
            Assert.Empty(Db.Calls("eshop", "es_vj_newtxnt"));
            Pb.AutoGenPicking("S'21", "", s, e, "O'N21", dt, "(夜)");

            Assert.Equal(new[] { "S'21" }, Db.Calls("eshop", "es_vj_newtxnt"));
            // The start and end times are sent as yyyy-MM-dd HH:mm:ss text.
            Assert.Equal(new[] { "S'21|V21|2024-01-05 08:00:00|2024-01-05 10:00:00" }, Db.Calls("eshop", "es_vj_UpdateAutoTxnt"));
            Assert.Equal(new[] { "S'21|V21|Y" }, Db.Calls("eshop", "es_vj_PB_GetReplDetail"));
            Assert.Equal(new[] { "CA199|S'21|K'9x5,TRUE011234x2,ZZZZZZZZ0015678x3" }, Db.Calls("Tiger132", "es_vj_PB_GenPicking"));
            Assert.Equal(new[] { "S'21|V21|O'N21" }, Db.Calls("eshop", "es_vj_UpdateOrder"));
            Assert.Equal(new[] { "S'21|V21|PK21" }, Db.Calls("eshop", "es_vj_getDifference"));
            string mail = Array.Find(Db.Mails(), m => m.Contains("O'N21"));
            Assert.Contains("ShopS'21(夜) 自动补货", mail);
            Assert.Contains("a@x.example", mail);
            Assert.Contains("c@x.example", mail);
            // The pulled total 10 is 2+1+3+4, the requested 9 is khrqty from Tiger132, and the
            // difference row is the answer of es_vj_getDifference.
            Assert.Contains("商城进货单号：O'N21<br>拉单件数：10<br>已生成执货单：<br>PK21<br>执货单请求数：9<br>差异数据<br>K'9    1    W<br>", mail);
        }

        // J22：outlet 行存 eshop 缓存取明细，明细存进仓库库的缓存生成执货单，单号按第一个缓存号写回
        [Fact]
        public void GenPickForOutLet_BuildsPickInWarehouseDb()
        {
            // Tiger4's cache numbers are moved away from eshop's, so reading the details from the
            // wrong database would find no rows.
            Apart("Tiger4");
            // The details double each quantity: A'1 goes from 2 to 4 and B from 3 to 6.
            Db.Proc("eshop", "es_outletmanage_GetDetailToPick", "select ca1 sku,ca2*2 qty from vjcach where caindx=@p1");
            Rec("Tiger4", "es_outletmanage_GenPick", J("@p1", "@p2", Ca(3, "ca1||'x'||ca2")), "select 'PO'||sum(ca2+0) from vjcach where caindx=@p3");
            Rec("eshop", "es_outletmanage_UpdateOgsout", J(Ca(1, "ca1"), "@p2"), null);
            DataTable t = SystemFunction.MakeCacheTable(2);
            t.Rows.Add("A'1", "2"); t.Rows.Add("B", "3");

            // The picking number PO10 is the sum 4+6 computed in Tiger4.
            Assert.Equal("PO10", Pb.GenPickForOutLet("CW001", "R'22", t));
            Assert.Equal(new[] { "CW001|R'22|A'1x4,Bx6" }, Db.Calls("Tiger4", "es_outletmanage_GenPick"));
            // The eshop cache still holds the original SKUs A'1 and B, and they are sent along
            // with the new picking number.
            Assert.Equal(new[] { "A'1,B|PO10" }, Db.Calls("eshop", "es_outletmanage_UpdateOgsout"));
        }

        // J23：查询类方法把调用者的值交给存储过程并返回其结果
        [Fact]
        public void Lookups_PassValuesAndReturnAnswers()
        {
            foreach (string n in "es_vj_newpick,es_vj_GetpickhList,es_vj_getpickdQtyTTl,es_vj_getcartonlist,es_vj_GetPiknDetail,es_vj_GetM18BarCode,es_photojob_getstyle".Split(','))
                Db.Proc("eshop", n, Echo);
            Db.Proc("Tiger132", "vj_gettranslatedetail", Echo);
            Db.Exec("eshop", "delete from vjstat; insert into vjstat values (5,'b'),(1,'a')");

            // GenNewPickOrder reads the answer by its phtxnt column; it sends only the order, so
            // the other three slots stay empty.
            Assert.Equal("O'N///", Pb.GenNewPickOrder("O'N"));
            Assert.Equal("O'N/S'1//", First(Pb.GetPickhList("O'N", "S'1")));
            Assert.Equal("O'N/T'1//", First(Pb.GetPickdQtyTTl("O'N", "T'1")));
            Assert.Equal("O'N/T'2//", First(Pb.GetCartonList("O'N", "T'2")));
            Assert.Equal("O'N/T'3//", First(Pb.GetPiknDetail("O'N", "T'3")));
            Assert.Equal("O'N/T'4//", First(Pb.GetM18BarCode("O'N", "T'4")));
            // The second value in the Echo answer, "T", is what GetTrueStyle adds after the style
            // code.
            Assert.Equal("G'1/T//", Pb.GetTrueStyle("G'1").Rows[0][0]);
            Assert.Equal("P'1/C'1//", Pb.GetTranslateDetail("P'1", "C'1").Rows[0][0]);
            // The statuses come back ordered by number, 1 before 5, although 5 was inserted first.
            Assert.Equal("1|a;5|b", Rows(Pb.GetVjStat()));
        }
    }
}
