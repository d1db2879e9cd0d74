/*
 * Checks ReturnTxntBuilder, which manages return orders (header vjrtnh, lines vjrtnd, pick links
 * vjrpkn) and their confirmation. Confirmation writes lines to the vjcach cache on a chosen
 * database. It then calls es_vj_RT_out once per shipping pair and records each new out number
 * through es_vj_RT_Updatevjrxfh. The Cache and Outs helpers turn logged arguments back into
 * readable content, so the assertions can show which lines went where. Other cases cover plain
 * lookups, Excel import into a typed data set, and creating or reusing an order for a pick.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DALRAFEN.Tests
{
    public class ReturnTxntBuilderTests
    {
        /// <summary>
        /// The shared Instance is used, so state carries across tests in the same run.
        /// </summary>
        static readonly ReturnTxntBuilder B = ReturnTxntBuilder.Instance;

        static void Exec(string sql) { Db.Exec("eshop", sql); }

        static string First(DataSet ds) { return ds.Tables[0].Rows[0][0].ToString(); }

        // 拣货单 → 退货订单号（经 vjrpkn），没有时空串
        static void Pick()
        {
            // The fake answers the linked return order for a shop and pick through vjrpkn, or an
            // empty string when there is no link.
            Db.Recorder("eshop", "es_vj_xfconfirm_GetRetnTxnt", 2, "select ifnull((select rprtxt from vjrpkn where rpshop=@p1 and rppikn=@p2),'') as t");
        }

        // 缓存表某号的行：列用 , 连接，行用 ; 连接
        static string Cache(string db, string key)
        {
            // Skip(2) drops the first two columns, and DBNull values are left out, so a row reads
            // as only its filled ca columns, for example "S1,R,3".
            DataTable t = Db.Query(db, "select * from vjcach where caindx=" + key + " order by carown");
            return string.Join(";", t.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray.Skip(2).Where(v => v != DBNull.Value))));
        }

        // es_vj_RT_out 各次调用：frshop|toshop|缓存内容
        static string[] Outs(string db)
        {
            // The third logged argument is a cache key, which is replaced by that entry's content
            // read from the same database.
            return Db.Calls(db, "es_vj_RT_out").Select(c => { string[] p = c.Split('|'); return p[0] + "|" + p[1] + "|" + Cache(db, p[2]); }).ToArray();
        }

        static void Marked(string shop, string txnt)
        {
            // Checks that confirmation set the header status to Y and its date to today.
            ReturnTxntDS.vjrtnhRow h = B.GetTxnt(shop, txnt).vjrtnh[0];
            Assert.Equal("Y", h.rhstat);
            Assert.Equal(DateTime.Today, h.rhcdat);
        }

        // J42：列表、新单号（两种）、保存头/明细/拣货单、取四张表、清明细
        [Fact]
        public void ReturnOrders_ListNewSaveGetClean()
        {
            Exec("delete from vjrtnh where rhshop='O''N'; delete from vjrtnd where rdshop='O''N'; delete from vjrpkn where rpshop='O''N'; delete from vjreturn where rtshop='O''N';"
                + "insert into vjreturn values ('O''N','W5R''1','S1',4); insert into vjrtnd values ('O''N','W5R2','S9','R',1,null)");
            Db.Recorder("eshop", "es_vj_RT_GetList", 1, "select 'L'||@p1 as x");
            Assert.Equal("LO'N", First(B.GetRetnTxntList("O'N")));
            Db.Recorder("eshop", "es_vj_RT_newtxnt", 2, "select 'N'||@p2 as rhtxnt");
            // Without a type argument, "1" is sent as the second argument, and the fake answers N
            // plus that value.
            Assert.Equal("N1", B.NewTxnt("O'N"));
            Assert.Equal("NX'", B.NewTxnt("O'N", "X'"));
            Assert.Equal(new[] { "O'N|1", "O'N|X'" }, Db.Calls("eshop", "es_vj_RT_newtxnt"));

            ReturnTxntDS ds = new ReturnTxntDS();
            // The third column is left DBNull, and the user "u'" is checked after the round trip.
            ds.vjrtnh.Rows.Add("O'N", "W5R'1", DBNull.Value, "N", "2", "u'");
            ds.vjrtnd.Rows.Add("O'N", "W5R'1", "S1", "R", 3, "Y");
            ds.vjrtnd.Rows.Add("O'N", "W5R'1", "S2", "I", 1, null);
            ds.vjrpkn.Rows.Add("O'N", "W5R'1", "P'1");
            B.SaveVjrtnh(ds.vjrtnh);
            B.SaveVjrtnd(ds.vjrtnd);
            B.SaveVjrpkn(ds.vjrpkn);

            ReturnTxntDS got = B.GetTxnt("O'N", "W5R'1");
            Assert.Equal("u'", got.vjrtnh.Single().rhuser);
            Assert.Equal("S1:3:Y S2:1:", string.Join(" ", got.vjrtnd.Select(r => r.rdskun + ":" + r.rdquty + ":" + r.rdinvy)));
            Assert.Equal("P'1", got.vjrpkn.Single().rppikn);
            // The vjreturn row comes from the setup insert, not from the saved data set, so
            // GetTxnt fills four tables.
            Assert.Equal(4, got.vjreturn.Single()["rtquty"]);

            // Only W5R'1's lines go, and W5R2's line must remain.
            B.CleanVjrtnd("O'N", "W5R'1");
            Assert.Equal(0, B.GetVjrtnd("O'N", "W5R'1").Count);
            Assert.Equal(1, B.GetVjrtnd("O'N", "W5R2").Count);
        }

        // J43/J46（问题 6）：拣货单号不是订单号；缓存写在 Tiger0，每个对方店一张出货单（在发货店的库），订单标 Y
        [Fact]
        public void ConfrimSkxfTxnt_CachesOnTiger0_OutPerShop_MarksOrderOfPick()
        {
            // Lines S1 and S3 have rdinvy Y, S2 has N and S4 has null. The pick W5P'7 links to
            // return order W5R'9.
            Exec("delete from vjrtnh where rhtxnt='W5R''9'; delete from vjrtnd where rdtxnt='W5R''9'; delete from vjrpkn where rppikn='W5P''7';"
                + "insert into vjrtnh (rhshop,rhtxnt,rhstat) values ('CID05','W5R''9','N'); insert into vjrpkn values ('CID05','W5R''9','W5P''7');"
                + "insert into vjrtnd values ('CID05','W5R''9','S1','R',3,'Y'),('CID05','W5R''9','S2','I',4,'N'),('CID05','W5R''9','S3','I',5,'Y'),('CID05','W5R''9','S4','R',1,null)");
            Pick();
            Db.Recorder("eshop", "es_vj_RT_Getskxfh", 2, "select 'X1' as toxfih union all select 'X''2'");
            // Four result sets: the shops receiving from CID05 with their lines, then the shops
            // sending to CID05 with theirs. The CA198 line S8 in the first set has no matching
            // shop there.
            Db.Recorder("Tiger0", "es_vj_RT_getdata", 3, "select 'CA199' as trshop;"
                + "select 'CA199' as trshop,'S2' as trskun,'1' as trtqty union all select 'CA198','S8','8' union all select 'CA199','S1','3';"
                + "select 'CW003' as trshop union all select 'CA198';"
                + "select 'CA198' as trshop,'S4' as trskun,'5' as trtqty union all select 'CW003','S3','2'");
            foreach (string db in new[] { "Tiger0", "Tiger9", "Tiger4" })
                Db.Recorder(db, "es_vj_RT_out", 3, "select 'D'||@p1||@p2 as tttxnt");
            Db.Recorder("eshop", "es_vj_RT_Updatevjrxfh", 4, null);

            B.ConfrimSkxfTxnt("CID05", "W5P'7");

            Assert.Equal(new[] { "CID05|W5R'9" }, Db.Calls("eshop", "es_vj_RT_Getskxfh"));
            // The getdata arguments are the shop and two cache keys, one for the out numbers and
            // one for the lines.
            string[] a = Db.Calls("Tiger0", "es_vj_RT_getdata").Single().Split('|');
            Assert.Equal("CID05", a[0]);
            Assert.Equal("X1;X'2", Cache("Tiger0", a[1]));
            // Only lines with rdinvy Y are cached, with their type and quantity.
            Assert.Equal("S1,R,3;S3,I,5", Cache("Tiger0", a[2]));
            // The lines are filtered to the shop CA199 and sorted by SKU: S2 then S1 becomes
            // S1,3;S2,1. S8 is not sent.
            Assert.Equal(new[] { "CID05|CA199|S1,3;S2,1" }, Outs("Tiger0"));
            // In the second set CID05 is the receiver, and each sender's out is logged on its own
            // database.
            Assert.Equal(new[] { "CW003|CID05|S3,2" }, Outs("Tiger9"));
            Assert.Equal(new[] { "CA198|CID05|S4,5" }, Outs("Tiger4"));
            // One update per out: shop, return order, counterpart shop and the number the out
            // returned.
            Assert.Equal(new[] { "CID05|W5R'9|CID05|DCID05CA199", "CID05|W5R'9|CW003|DCW003CID05", "CID05|W5R'9|CA198|DCA198CID05" },
                Db.Calls("eshop", "es_vj_RT_Updatevjrxfh"));
            Marked("CID05", "W5R'9");

            // 没有出货单：空的出货单缓存也有自己的号，不与退货明细的号相同
            Db.Recorder("eshop", "es_vj_RT_Getskxfh", 2, "select 'X' as toxfih where 1=0");
            B.GetConfirmData("CID05", "W5R'9");
            a = Db.Calls("Tiger0", "es_vj_RT_getdata").Last().Split('|');
            Assert.NotEqual(a[1], a[2]);
            Assert.Equal("", Cache("Tiger0", a[1]));
            Assert.Equal("S1,R,3;S3,I,5", Cache("Tiger0", a[2]));
        }

        // J43：非订单退货：明细缓存到本店的库，出货单给 CA19B，记下单号；没有明细返回 null，头照样标 Y
        [Fact]
        public void ConfirmRetn_OutOnShopDb_RecordsNumber_NullWithoutLines()
        {
            Exec("delete from vjrtnh where rhtxnt like 'W5C%'; delete from vjrtnd where rdtxnt like 'W5C%';"
                + "insert into vjrtnh (rhshop,rhtxnt,rhstat) values ('CA199','W5C''1','N'),('CA199','W5C2','N');"
                + "insert into vjrtnd values ('CA199','W5C''1','S2','R',1,null),('CA199','W5C''1','S1','I',3,null)");
            // The fake line source returns the lines sorted by SKU, without their type.
            Db.Recorder("eshop", "vj_getvjrtnd", 2, "select rdskun, rdquty from vjrtnd where rdshop=@p1 and rdtxnt=@p2 order by rdskun");
            Db.Recorder("Tiger132", "es_vj_RT_out", 3, "select 'D'||@p1||@p2 as tttxnt");
            Db.Recorder("eshop", "es_vj_RT_Updatevjrxfh", 4, null);

            // The out goes from CA199 to CA19B on Tiger132, and its number is the returned first
            // cell.
            Assert.Equal("DCA199CA19B", First(B.ConfirmRetn("CA199", "W5C'1")));
            // A return order without lines returns null, yet its header is still marked below.
            Assert.Null(B.ConfirmRetn("CA199", "W5C2"));

            // Both lines are sent whatever their type and null rdinvy.
            Assert.Equal(new[] { "CA199|CA19B|S1,3;S2,1" }, Outs("Tiger132"));
            Assert.Equal(new[] { "CA199|W5C'1|CA199|DCA199CA19B" }, Db.Calls("eshop", "es_vj_RT_Updatevjrxfh"));
            Marked("CA199", "W5C'1");
            Marked("CA199", "W5C2");
        }

        // J44：查询类：参数原样送到存储过程，返回其结果（出货明细在 Tiger0）
        [Fact]
        public void Lookups_SendValuesAndReturnAnswers()
        {
            foreach (string n in new[] { "es_vj_RT_GetRxfh", "es_vj_RT_GetSummary", "es_vj_RT_GetMallTxnt" })
                Db.Proc("eshop", n, "select '" + n + "|'||@p1||'|'||@p2");
            Db.Proc("Tiger0", "es_vj_RT_GetRxfd", "select 'T0|'||@p1||'|'||@p2");
            // Returns 3 only when all three arguments arrive exactly, quotes included.
            Db.Proc("eshop", "es_vj_RT_PikdValidating", "select case when @p1||@p2||@p3='O''NP''1R''1' then 3 else 0 end as rst");

            Assert.Equal("es_vj_RT_GetRxfh|O'N|T'1", First(B.GetSkxfoh("O'N", "T'1")));
            Assert.Equal("T0|O'N|T'1", First(B.GetSkxfod("O'N", "T'1")));
            Assert.Equal("es_vj_RT_GetSummary|O'N|T'1", First(B.GetRtxntSummary("O'N", "T'1")));
            Assert.Equal("es_vj_RT_GetMallTxnt|O'N|M'1", First(B.GetMallTxnt("O'N", "M'1")));
            // The rst column comes back as an int.
            Assert.Equal(3, B.PikdValidating("O'N", "P'1", "R'1"));
        }

        // J45：表头顺序不同；R、I 行经 es_vj_RT_ChangeSKU 转 SKU，X 行跳过，重复相加，不认识的 SKU 跳过
        [Fact]
        public void ImportExcel_ReorderedHeaders_KeepsRAndI_SumsRepeats_SkipsUnknown()
        {
            Directory.CreateDirectory(Db.Dir);
            string file = Path.Combine(Db.Dir, "w5-return.xlsx");
            // Columns are out of the usual order. Rows 1 and 4 repeat G1 as R, and X is a type
            // that must be ignored.
            object[][] rows = {
                new object[] { "Qty", "type", "GSKU", "vjsku" },
                new object[] { 2, "R", "G1", "V'1" },
                new object[] { 1, "I", "G1", "V'1" },
                new object[] { 7, "X", "G1", "V'1" },
                new object[] { 3, "R", "G1", "V'1" },
                new object[] { 4, "R", "G9", "V9" } };
            XSSFWorkbook wb = new XSSFWorkbook();
            ISheet sheet = wb.CreateSheet("Sheet1");
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < 4; j++)
                {
                    ICell c = (sheet.GetRow(i) ?? sheet.CreateRow(i)).CreateCell(j);
                    if (rows[i][j] is int) c.SetCellValue((int)rows[i][j]); else c.SetCellValue((string)rows[i][j]);
                }
            using (FileStream fs = File.Create(file)) wb.Write(fs);
            // Converts a GSKU to T plus its value and returns nothing for G9, which makes G9
            // unknown.
            Db.Recorder("eshop", "es_vj_RT_ChangeSKU", 3, "select 'T'||@p2 as tskun where @p2<>'G9'");
            ReturnTxntDS ds = new ReturnTxntDS();
            // This old line must be gone after the import.
            ds.vjrtnd.Rows.Add("O'N", "W5I", "OLD", "R", 1, null);

            B.ImportExcel(file, ds, "O'N", "W5I");

            Assert.Equal(new[] { "O'N|G1|V'1", "O'N|G1|V'1", "O'N|G1|V'1", "O'N|G9|V9" }, Db.Calls("eshop", "es_vj_RT_ChangeSKU"));
            Assert.Equal("TG1:R:5 TG1:I:1", string.Join(" ", ds.vjrtnd.Select(r => r.rdskun + ":" + r.rdtype + ":" + r.rdquty)));
        }

        // J46：没有订单的拣货单建新单（类型 1、用户空）并经 vjrpkn 关联；已有的保持；保存时替换明细
        [Fact]
        public void ConfirmScreen_NewOrderOnlyForPickWithout_SaveReplacesLines()
        {
            Exec("delete from vjrtnh where rhshop='O''N'; delete from vjrpkn where rpshop='O''N'; delete from vjrtnd where rdshop='O''N';"
                + "insert into vjrtnd values ('O''N','W5N''1','OLD','R',1,null)");
            Pick();
            // The fake creates the header with type 9 and user sys; the checks below show the
            // builder overwrites these.
            Db.Recorder("eshop", "es_vj_RT_newtxnt", 2, "insert into vjrtnh (rhshop,rhtxnt,rhtype,rhuser) values (@p1,'W5N''1','9','sys'); select 'W5N''1' as rhtxnt");

            Assert.Equal("W5N'1", B.NewConfirmTxnt("O'N", "P'1"));
            // On the second call the pick is already linked, so the existing order is returned
            // without creating another.
            Assert.Equal("W5N'1", B.NewConfirmTxnt("O'N", "P'1"));
            // Only one new-number call is made, and it passes type 1.
            Assert.Equal(new[] { "O'N|1" }, Db.Calls("eshop", "es_vj_RT_newtxnt"));
            ReturnTxntDS got = B.GetTxnt("O'N", "W5N'1");
            Assert.Equal("1", got.vjrtnh.Single().rhtype);
            Assert.Equal("", got.vjrtnh.Single().rhuser);
            Assert.Equal("P'1", got.vjrpkn.Single().rppikn);

            foreach (string n in new[] { "es_vj_xfconfirm_Getskxfod", "es_vj_xfconfirm_GetRxfh" })
                Db.Proc("eshop", n, "select '" + n + "|'||@p1||'|'||@p2");
            Assert.Equal("es_vj_xfconfirm_Getskxfod|O'N|P'1", First(B.Confirm_Getskxfod("O'N", "P'1")));
            Assert.Equal("es_vj_xfconfirm_GetRxfh|O'N|P'1", First(B.Confirm_GetRxfh("O'N", "P'1")));

            ReturnTxntDS.vjrtndDataTable d = new ReturnTxntDS.vjrtndDataTable();
            d.Rows.Add("O'N", "W5N'1", "S7", "I", 2, null);
            // Returns the order number of the pick and replaces its lines, so OLD is removed.
            Assert.Equal("W5N'1", B.SaveConfirmTxnt("O'N", "P'1", d));
            Assert.Equal("S7", B.GetVjrtnd("O'N", "W5N'1").Single().rdskun);
        }
    }
}
