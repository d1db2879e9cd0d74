/*
 * Creates, loads and saves return orders for a shop: a header (vjrtnh), detail lines (vjrtnd),
 * pick links (vjrpkn) and vjreturn rows. The typed table adapters read and write these tables, and
 * stored procedures are called as SQL text in which every string argument passes through
 * SqlEscape. Confirmation runs in a fixed order. GetConfirmData stages rows into cache tables
 * through SystemFunction and passes the returned integer keys to es_vj_RT_getdata. ConfirmData
 * then walks the four tables that come back, creates one outbound document per counterpart shop
 * through GenSkxfoh, and finally stamps the header with today's date and status "Y". Worksheet
 * imports map each row to a SKU through es_vj_RT_ChangeSKU and merge repeated lines by summing
 * their quantity, changing only the in-memory data set.
 */
using System;
using System.Linq;
using System.Data;
using Tiger.Common;

namespace DALRAFEN
{
    /// <summary>
    /// Callers use the shared Instance; every method takes the shop and order number as arguments,
    /// and the only field kept between calls is the Excel adapter.
    /// </summary>
    public class ReturnTxntBuilder
    {
        /// <summary>
        /// 单个实例
        /// </summary>
        public static readonly ReturnTxntBuilder Instance = new ReturnTxntBuilder();

        

        /// <summary>
        /// Created on the first ImportExcel call and reused by later imports, which open each new
        /// file through this same adapter.
        /// </summary>
        private ExcelAdpter _excelObj;

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlEscape(string value)
        {
            // Doubles each single quote so the value stays inside the '...' literal it is pasted
            // into, e.g. ab'c becomes ab''c. A null passes through, and concatenating null yields
            // an empty literal ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取退货订单列表
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public DataSet GetRetnTxntList(string shop)
        {
            // The procedure name and its one quoted argument form the whole command text; the
            // result set is returned as the procedure produced it.
            string DBSql = @"es_vj_RT_GetList '" + SqlEscape(shop) + "'";
            DataSet ds = DBClient.GetDBData(DBSql);
            return ds;
        }

        /// <summary>
        /// 创建新退货订单
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public string NewTxnt(string shop)
        {
            // The default return type "1" is the same value NewConfirmTxnt writes into rhtype.
            return NewTxnt(shop, "1");
        }
        /// <summary>
        /// 创建新退货订单
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public string NewTxnt(string shop,string returnType)
        {
            string DBSql = @"es_vj_RT_newtxnt '" + SqlEscape(shop) + "','"+SqlEscape(returnType)+"'";
            DataSet ds = DBClient.GetDBData(DBSql);
            // The new order number must come back in column rhtxnt of the first row; an empty
            // result makes Rows[0] throw.
            return ds.Tables[0].Rows[0]["rhtxnt"].ToString();
        }
        /// <summary>
        /// 获取单个退货订单 头+明细
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public ReturnTxntDS GetTxnt(string shop, string txnt)
        {
            // All four tables belong to one typed data set, so the caller receives the header,
            // lines, pick links and vjreturn rows together.
            ReturnTxntDS ds = new ReturnTxntDS();

            ReturnTxntDS.vjrtnhDataTable _vjrtnh = ds.vjrtnh;
            ReturnTxntDS.vjrtndDataTable _vjrtnd = ds.vjrtnd;
            ReturnTxntDS.vjrpknDataTable _vjrpkn = ds.vjrpkn;
            ReturnTxntDS.vjreturnDataTable _vjreturn = ds.vjreturn;
            ReturnTxntDSTableAdapters.vjrtnhTableAdapter _vjrtnhAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtnhTableAdapter();
            ReturnTxntDSTableAdapters.vjrtndTableAdapter _vjrtndAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtndTableAdapter();
            ReturnTxntDSTableAdapters.vjrpknTableAdapter _vjrpknAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrpknTableAdapter();
            ReturnTxntDSTableAdapters.vjreturnTableAdapter _vjreturnAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjreturnTableAdapter();

            // Each adapter filters on the same shop and order number; the tables fill
            // independently, so an order without lines still returns its header.
            _vjrtnhAdapter.Fill(_vjrtnh, shop, txnt);
            _vjrtndAdapter.Fill(_vjrtnd, shop, txnt);
            _vjrpknAdapter.Fill(_vjrpkn, shop, txnt);
            _vjreturnAdapter.Fill(_vjreturn, shop, txnt);


            return ds;
        }

        /// <summary>
        /// 保存退货订单头
        /// </summary>
        /// <param name="_vjrtnh"></param>
        public void SaveVjrtnh(ReturnTxntDS.vjrtnhDataTable dt)
        {
            ReturnTxntDSTableAdapters.vjrtnhTableAdapter _vjrtnhtAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtnhTableAdapter();
            // Update writes back only rows whose RowState is Added, Modified or Deleted; unchanged
            // rows produce no command.
            _vjrtnhtAdapter.Update(dt);

        }
        /// <summary>
        /// 保存退货订单明细前，要先清除此订单的明细数据
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        public void CleanVjrtnd(string shop, string txnt)
        {
            // Removes every stored line of the order, so the rows SaveVjrtnd inserts next replace
            // the stored ones rather than add to them.
            string sql = @"delete vjrtnd where rdshop='" + SqlEscape(shop) + @"' and rdtxnt='" + SqlEscape(txnt) + @"'";
            DBClient.NonQuery(sql);
        }

        /// <summary>
        /// 保存发货明细前，要先清除此订单的明细数据
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        public void CleanVjrpkn(string shop, string txnt)
        {
            string sql = @"select * from vjrpkn where rpshop='" + SqlEscape(shop) + @"' and rprtxt='" + SqlEscape(txnt) + @"'";
            DBClient.NonQuery(sql);
        }

        /// <summary>
        /// 获取退货订单明细
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public ReturnTxntDS.vjrtndDataTable GetVjrtnd(string shop, string txnt)
        {
            // The table belongs to a new data set, so edits to it do not reach any ReturnTxntDS
            // the caller already holds.
            ReturnTxntDSTableAdapters.vjrtndTableAdapter _vjrtndAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtndTableAdapter();
            ReturnTxntDS ds = new ReturnTxntDS();
            ReturnTxntDS.vjrtndDataTable dt = ds.vjrtnd;
            _vjrtndAdapter.Fill(dt, shop, txnt);
            return dt;
        }
        /// <summary>
        /// 保存退货订单头
        /// </summary>
        /// <param name="_vjrtnh"></param>
        public void SaveVjrtnd(ReturnTxntDS.vjrtndDataTable dt)
        {
            ReturnTxntDSTableAdapters.vjrtndTableAdapter _vjrtndAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtndTableAdapter();
            // Rows added by ImportExcel or ImportExcelByOleDB have RowState Added, so Update
            // issues inserts for them.
            _vjrtndAdapter.Update(dt);

        }
        /// <summary>
        /// 保存退货发货头
        /// </summary>
        /// <param name="_vjrtnh"></param>
        public void SaveVjrpkn(ReturnTxntDS.vjrpknDataTable dt)
        {
            ReturnTxntDSTableAdapters.vjrpknTableAdapter _vjrpknAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrpknTableAdapter();
            // NewConfirmTxnt calls this with the single pick-link row it has just added.
            _vjrpknAdapter.Update(dt);

        }

        /// <summary>
        /// 获取单据（内部使用）
        /// </summary>
        /// <param name="_vjrtnh"></param>
        public DataSet GetConfirmData(string shop, string txnt)
        {
            // The cache writes and the es_vj_RT_getdata call all use this one configured
            // connection, so the procedure reads the staged rows from the database where they were
            // written; the header list is staged first, then the stock-checked lines.
            string connstr = Tiger.Common.Properties.Settings.Default.Tiger0ConnectString;

            /**写入临时的vjrxfh**/
            int xfhKey = SaveTmpSkxfh(shop, txnt, connstr);
            /**写入退货临时表，来自VJ数据库vjrtnd**/
            int rtndKey = SaveTmpvjrtnd(shop, txnt, connstr);

            // Keys are appended unquoted, e.g. shop A1 with keys 12 and 13 gives es_vj_RT_getdata
            // 'A1', 12,13. ConfirmData expects at least four tables back, in a fixed order.
            string sql = @"es_vj_RT_getdata '" + SqlEscape(shop) + @"', " + xfhKey + "," + rtndKey;
            DataSet ds = DBClient.GetDBData(sql, connstr);
            return ds;
        }
        /// <summary>
        /// 确认退货请求(该单据为非订单退货！)
        /// </summary>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public void ConfirmData(string shop, string txnt,DataSet dsConfirm)
        {

            // Table 0 lists the shops to send to and table 1 their lines; table 2 lists the shops
            // sending here and table 3 their lines. The line tables must carry trshop, trskun and
            // trtqty, which GenSkxfoh filters on and reads.
            DataTable dtShopRtxfhed = dsConfirm.Tables[0];
            DataTable dtWaiteRxfhed = dsConfirm.Tables[1];
            DataTable dtShopHRetn = dsConfirm.Tables[2];
            DataTable dtWaiteHRetn = dsConfirm.Tables[3];

            // One outbound document per row: this shop sends to trshop, and only the lines whose
            // trshop equals that shop are included.
            for (int i = 0; i < dtShopRtxfhed.Rows.Count; i++)
            {
                string frshop = shop;
                string toshop = dtShopRtxfhed.Rows[i]["trshop"].ToString();
                GenSkxfoh(frshop, toshop, dtWaiteRxfhed, shop, txnt,toshop);
            }

            // The reverse direction: trshop sends to this shop, and its lines are again selected
            // by trshop, here the sending shop.
            for (int i = 0; i < dtShopHRetn.Rows.Count; i++)
            {
                string frshop = dtShopHRetn.Rows[i]["trshop"].ToString();
                string toshop = shop;
                GenSkxfoh(frshop, toshop, dtWaiteHRetn, shop, txnt,frshop);
            }

            // The header is reloaded rather than read from dsConfirm and is marked confirmed only
            // after every document has been created; if a GenSkxfoh call throws, the header keeps
            // its old status.
            ReturnTxntDS ds = new ReturnTxntDS();
            ReturnTxntDS.vjrtnhDataTable dt = ds.vjrtnh;

            ReturnTxntDSTableAdapters.vjrtnhTableAdapter _vjrtnhtAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtnhTableAdapter();

            _vjrtnhtAdapter.Fill(dt, shop, txnt);
            // dt[0] throws when no header exists for the shop and order.
            dt[0].rhcdat = DateTime.Today;
            dt[0].rhstat = "Y";
            _vjrtnhtAdapter.Update(dt);
        }

        
        /// <summary>
        /// 确认退货请求(该单据为非订单退货！)
        /// </summary>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet ConfirmRetn(string shop, string rtxnt)
        {
            /**
            * 处理vjrtnh表
            * **/
            ReturnTxntDS ds = new ReturnTxntDS();
            ReturnTxntDS.vjrtnhDataTable dt = ds.vjrtnh;

            ReturnTxntDSTableAdapters.vjrtnhTableAdapter _vjrtnhtAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtnhTableAdapter();
            _vjrtnhtAdapter.Fill(dt, shop, rtxnt);
            // Here the header is stamped and saved before any outbound document is built, unlike
            // in ConfirmData.
            dt[0].rhcdat = DateTime.Today;
            dt[0].rhstat = "Y";

            _vjrtnhtAdapter.Update(dt);

            // Stays null when the order has no lines, so a caller of ConfirmRetn can receive null.
            DataSet dsCreateTunhxfhd = null;
            /**
            * 生成查询以后发货的临时表**
            * *
            * **/
            string sql = @"vj_getvjrtnd '" + SqlEscape(shop) + "','" + SqlEscape(rtxnt) + "'";
            DataSet dsvjrtnd = DBClient.GetDBData(sql);
            if (dsvjrtnd.Tables[0].Rows.Count > 0)
            {
                // Two-column cache layout, SKU then quantity as text, which is the same layout
                // GenSkxfoh builds.
                DataTable dtData = SystemFunction.MakeCacheTable(2);
                for (int i = 0; i < dsvjrtnd.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = dtData.NewRow();
                    dr[0] = dsvjrtnd.Tables[0].Rows[i]["rdskun"].ToString();
                    dr[1] = dsvjrtnd.Tables[0].Rows[i]["rdquty"].ToString();
                    dtData.Rows.Add(dr);
                }

                /**
                * 后面一个参数给个新的单号！
                * *
                * **/
                string connstr = DBConnectString.GetConnectionByShop(shop);
                // Passed as the second argument of es_vj_RT_out, the slot that GenSkxfoh fills
                // with the receiving shop.
                string tempKey = "CA19B";
                // The cache rows and es_vj_RT_out both use the shop's own connection, so the
                // procedure can find the staged rows by key.
                int key= SystemFunction.SaveCacheTable(dtData, connstr);
                sql= @"es_vj_RT_out '" + SqlEscape(shop) + "','"+tempKey+"'," + key.ToString();
                dsCreateTunhxfhd = DBClient.GetDBData(sql,connstr);

                // The new outbound number comes back in column tttxnt. es_vj_RT_Updatevjrxfh then
                // ties it to the return order, with this shop as both the order shop and the
                // sending shop, and runs on the default connection.
                string ohtxnt=dsCreateTunhxfhd.Tables[0].Rows[0]["tttxnt"].ToString();
                //最后更新出货单号
                sql=@"es_vj_RT_Updatevjrxfh '"+SqlEscape(shop)+"','"+SqlEscape(rtxnt)+"','"+SqlEscape(shop)+"','"+SqlEscape(ohtxnt)+"'";
                DBClient.GetDBData(sql);

            }
            return dsCreateTunhxfhd;
        }

        
        /// <summary>
        /// 根据进出货单拆分Confirm
        /// </summary>
        /// <param name="txnt"></param>
        /// <returns></returns>
        private DataSet GenSkxfoh(String frshop, String toshop,DataTable dtData,String pshop,String ptxnt,String searchShop)
        {
            // Keeps only one shop's lines, sorted by trskun; e.g. searchShop B2 keeps the rows
            // with trshop='B2'. The value is quote-doubled because Select filter strings use the
            // same '...' literal syntax.
            DataRow[] drs = dtData.Select("trshop='" + SqlEscape(searchShop) + "'","trskun");
            DataTable dtTmpSkxfod = SystemFunction.MakeCacheTable(2);
            for (int i = 0; i < drs.Length; i++)
            {
                DataRow dr = dtTmpSkxfod.NewRow();
                dr[0] = drs[i]["trskun"].ToString();
                // Quantities are staged as text, matching the two-column layout that ConfirmRetn
                // also uses.
                dr[1] = drs[i]["trtqty"].ToString();
                dtTmpSkxfod.Rows.Add(dr);
            }

            /**
            * 后面一个参数给个新的单号！
            * *
            * **/
            string connstr =DBConnectString.GetConnectionByShop(frshop);
            // The cache table and es_vj_RT_out use the connection chosen for the sending shop, so
            // the outbound document is created there.
            int key = SystemFunction.SaveCacheTable(dtTmpSkxfod,connstr);
            string sql = @"es_vj_RT_out '" + SqlEscape(frshop) + "','" + SqlEscape(toshop) + "'," + key.ToString();
            DataSet dsCreateTunhxfhd = DBClient.GetDBData(sql,connstr);

            // Throws when the procedure returns no row.
            string ohtxnt = dsCreateTunhxfhd.Tables[0].Rows[0]["tttxnt"].ToString();
            //最后更新出货单号
            sql = @"es_vj_RT_Updatevjrxfh '" + SqlEscape(pshop) + "','" + SqlEscape(ptxnt) + "','" + SqlEscape(frshop) + "','" + SqlEscape(ohtxnt) + "'";
            // Records the new number against the parent return order (pshop, ptxnt) and the
            // sending shop; this runs on the default connection, not the sending shop's.
            DBClient.GetDBData(sql);
            return dsCreateTunhxfhd;
        }


        /// <summary>
        /// 换存临时的退货单到实现定义的CACHE表里面
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        private int SaveTmpvjrtnd(string shop, string txnt, string connstr)
        {
            int key = 0;
            ReturnTxntDS.vjrtndDataTable dt = GetVjrtnd(shop, txnt);
            // Three-column layout: SKU, type and quantity as text.
            DataTable dtTmp = SystemFunction.MakeCacheTable(3);
            for (int i = 0; i < dt.Count; i++)
            {

                //区分一下是否库存范围传过去做检查
                if (dt[i].rdinvy == "Y")
                {
                        DataRow dr = dtTmp.NewRow();
                        dr[0] = dt[i].rdskun;
                        dr[1] = dt[i].rdtype;
                        dr[2] = dt[i].rdquty.ToString();
                        dtTmp.Rows.Add(dr);
                }
            }
            // The table is saved even when no line qualified, and whatever key comes back is
            // passed on.
            key = SystemFunction.SaveCacheTable(dtTmp, connstr);

            return key;
        }

        /// <summary>
        /// 把RXFHED里面要的来之VJRTND里的数据放到临时表里面去准备查询用
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        private int SaveTmpSkxfh(string shop, string txnt, string connstr)
        {
            int key = 0;
            // Runs on the default connection; each toxfih value it returns becomes one row of a
            // one-column cache table stored through connstr.
            string sql = @"es_vj_RT_Getskxfh '" + SqlEscape(shop) + @"', '" + SqlEscape(txnt) + @"'";
            DataSet ds = DBClient.GetDBData(sql);

            DataTable dtTmp = SystemFunction.MakeCacheTable(1);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = dtTmp.NewRow();
                dr[0] = ds.Tables[0].Rows[i]["toxfih"].ToString();
                dtTmp.Rows.Add(dr);
            }

            key = SystemFunction.SaveCacheTable(dtTmp, connstr);

            return key;
        }



        /// <summary>
        /// 获取出货订单头
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet GetSkxfoh(string shop, string txnt)
        {
            string sql = @"es_vj_RT_GetRxfh '" + SqlEscape(shop) + @"', '" + SqlEscape(txnt) + @"'";
            return DBClient.GetDBData(sql);
        }
        /// <summary>
        /// 获取出货订单明细
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet GetSkxfod(string ohshop, string ohtxnt)
        {
            string sql = @"es_vj_RT_GetRxfd '" + SqlEscape(ohshop) + @"', '" + SqlEscape(ohtxnt) + @"'";
            // Unlike GetSkxfoh, this reads through the configured Tiger0ConnectString connection,
            // the same one GetConfirmData uses.
            return DBClient.GetDBData(sql, Tiger.Common.Properties.Settings.Default.Tiger0ConnectString);
        }
        /// <summary>
        /// 获取退货订单的退货联系单
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet GetRtxntSummary(String shop, String txnt)
        {
            string sql = @"es_vj_RT_GetSummary '" + SqlEscape(shop) + @"','" + SqlEscape(txnt) + @"'";
            return DBClient.GetDBData(sql);
        }
        /// <summary>
        /// 获取退货订单的退货联系单
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet GetMallTxnt(String shop, String malltxnt)
        {
            // Queries by the malltxnt argument instead of a return order number.
            string sql = @"es_vj_RT_GetMallTxnt '"+SqlEscape(shop)+@"','"+SqlEscape(malltxnt)+@"'";
            return DBClient.GetDBData(sql);
        }


        /// <summary>
        /// 退货订单号校验
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="ptxnt"></param>
        /// <param name="rtxnt"></param>
        /// <returns></returns>
        public int PikdValidating(string shop,string ptxnt,string rtxnt)
        {
            string sql = @"es_vj_RT_PikdValidating '" + SqlEscape(shop) + @"','" + SqlEscape(ptxnt) + @"','" + SqlEscape(rtxnt) + @"'";
            DataSet ds = DBClient.GetDBData(sql);
            // The first row's rst value is parsed as an int; a DBNull becomes "" and, like any
            // non-numeric text, makes Convert.ToInt32 throw.
            int rst = Convert.ToInt32(ds.Tables[0].Rows[0]["rst"].ToString());
            return rst;
        }

        /// <summary>
        /// Rebuilds the caller's detail lines from the current worksheet in memory only; nothing
        /// reaches the database until the table is saved.
        /// </summary>
        public void ImportExcel(String fileName,ReturnTxntDS _curTxntDS,String shop,String txnt)
        {
            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);

            // Clear removes the rows outright instead of marking them Deleted, so a later
            // SaveVjrtnd does not delete stored lines; CleanVjrtnd does that.
            _curTxntDS.vjrtnd.Clear();
            Microsoft.Office.Interop.Excel.Range range = null;

            Microsoft.Office.Interop.Excel.Range rngVjSku = null;
            Microsoft.Office.Interop.Excel.Range rngGSku = null;
            Microsoft.Office.Interop.Excel.Range rngType = null;
            Microsoft.Office.Interop.Excel.Range rngQty = null;

            Microsoft.Office.Interop.Excel._Worksheet ws = _excelObj.CurrentWorksheet;
            // Columns 1 to 4 are the defaults. Header text in row 1, lower-cased and not trimmed,
            // overrides them; e.g. a row 1 of Qty, Type, VJSKU, GSKU maps qty to 1, type to 2,
            // vjsku to 3 and gsku to 4.
            int iVjSkuCol = 1;
            int iGskuCol = 2;
            int iTypeCol = 3;
            int iQtyCol = 4;

            for (int i = 1; i <=4; i++)
            {
                range = (Microsoft.Office.Interop.Excel.Range)ws.Cells[1, i];
                if (range.Value2 == null)
                    continue;
                string headString = range.Value2.ToString().ToLower();

                switch (headString)
                {
                    case "vjsku":
                        iVjSkuCol = i;
                        break;
                    case "gsku":
                        iGskuCol = i;
                        break;
                    case "type":
                        iTypeCol = i;
                        break;
                    case "qty":
                        iQtyCol = i;
                        break;
                    default:
                        break;
                }
            }

            //检查5条空行
            int iEmptyCount = 0;
            //开始循环内容
            for (int i = 2; i < ws.Rows.Count; i++)
            {
                rngVjSku = (Microsoft.Office.Interop.Excel.Range)ws.Cells[i, iVjSkuCol];
                rngGSku = (Microsoft.Office.Interop.Excel.Range)ws.Cells[i, iGskuCol];
                // A row is blank when both SKU cells are empty; the type and quantity cells are
                // not read for this test.
                if (rngVjSku.Value2 == null && rngGSku.Value2 == null)
                {
                    iEmptyCount++;
                    if (iEmptyCount > 4)
                    {
                        return;
                    }
                    else
                        continue;
                }
                string gsku = string.Empty;
                string vjsku = string.Empty;
                if (rngVjSku.Value2 != null)
                    vjsku = rngVjSku.Value2.ToString().Trim();
                if (rngGSku.Value2 != null)
                    gsku = rngGSku.Value2.ToString().Trim();

                // Cells holding only spaces trim to empty and also count toward the blank-row
                // limit.
                if (gsku.Length == 0 && vjsku.Length == 0)
                {
                    iEmptyCount++;
                    if (iEmptyCount > 4)
                    {
                        return;
                    }
                    else
                        continue;
                }


                string type = string.Empty;
                int qty = 0;
                rngType = (Microsoft.Office.Interop.Excel.Range)ws.Cells[i, iTypeCol];
                rngQty = (Microsoft.Office.Interop.Excel.Range)ws.Cells[i, iQtyCol];
                if (rngType.Value2 != null)
                    type = rngType.Value2.ToString().Trim();
                if (rngQty.Value2 != null)
                {
                    // A value that is not a whole number leaves qty at 0, because TryParse sets
                    // its out value to 0 on failure; e.g. 3.5 still adds a line with quantity 0.
                    if (int.TryParse(rngQty.Value2.ToString().Trim(), out qty))
                    {
                    }
                }

                // Only types R and I, in either case, are kept; the type is stored exactly as
                // written in the cell.
                if (type.ToUpper() != "R"
                    && type.ToUpper() != "I")
                    continue;

                //先判断这2个都MOD里面有无值，如果有任何一个没有，那么就是没有的需要转换
                String curSql = @"es_vj_RT_ChangeSKU '" + SqlEscape(shop) + "','" + SqlEscape(gsku) + "','" + SqlEscape(vjsku) + "'";
                // The procedure maps the gsku/vjsku pair to one SKU in column tskun; rows it
                // cannot map are skipped without notice.
                DataSet ds = DBClient.GetDBData(curSql);
                if (ds.Tables[0].Rows.Count <= 0)
                {
                    continue;
                }

                String sku = ds.Tables[0].Rows[0]["tskun"].ToString();

                //判断重复

                ReturnTxntDS.vjrtndRow curRow = _curTxntDS.vjrtnd.FindByrdshoprdtxntrdskunrdtype(shop, txnt, sku, type);
                // Lines with the same shop, order, SKU and type are merged; e.g. two rows of one
                // SKU with type R and quantities 2 and 3 give a single line of 5.
                if (curRow == null)
                {
                    curRow = _curTxntDS.vjrtnd.NewvjrtndRow();
                    curRow.rdshop = shop;
                    curRow.rdtxnt = txnt;
                    curRow.rdskun = sku;
                    curRow.rdtype = type;
                    curRow.rdquty = qty;

                    _curTxntDS.vjrtnd.AddvjrtndRow(curRow);
                }
                else
                {
                    curRow.rdquty += qty;
                }

            }

        }

        /// <summary>
        /// Uses the same mapping and merging as ImportExcel, but reads Sheet1 through DoOleSql by
        /// column name, with no R/I type filter and no blank-row stop.
        /// </summary>
        private void ImportExcelByOleDB(String fileName, ReturnTxntDS _curTxntDS, String shop, String txnt)
        {
            String sqlSelect = @"select * from [Sheet1$]";
            DataSet ds = DoOleSql(sqlSelect, fileName);

            _curTxntDS.vjrtnd.Clear();


            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow curRow = ds.Tables[0].Rows[i];
                // Columns are read by name, so a sheet without the gsku, vjsku, type or qty
                // headers makes the indexer throw.
                String gsku = curRow["gsku"].ToString();
                String vjsku = curRow["vjsku"].ToString();
                String type = curRow["type"].ToString();

                int qty = 0;
                // An empty or DBNull cell becomes "" and leaves qty at 0.
                if (int.TryParse(curRow["qty"].ToString(), out qty))
                {
                }

                //先判断这2个都MOD里面有无值，如果有任何一个没有，那么就是没有的需要转换
                String curSql = @"es_vj_RT_ChangeSKU '" + SqlEscape(shop) + "','" + SqlEscape(gsku) + "','" + SqlEscape(vjsku) + "'";
                DataSet dsSku = DBClient.GetDBData(curSql);
                if (dsSku.Tables[0].Rows.Count <= 0)
                {
                    continue;
                }

                String sku = dsSku.Tables[0].Rows[0]["tskun"].ToString();

                //判断重复

                ReturnTxntDS.vjrtndRow rtnRow = _curTxntDS.vjrtnd.FindByrdshoprdtxntrdskunrdtype(
                    shop, txnt, sku, type);
                if (rtnRow == null)
                {
                    rtnRow = _curTxntDS.vjrtnd.NewvjrtndRow();
                    rtnRow.rdshop = shop;
                    rtnRow.rdtxnt = txnt;
                    rtnRow.rdskun = sku;
                    rtnRow.rdtype = type;
                    rtnRow.rdquty = qty;

                    _curTxntDS.vjrtnd.AddvjrtndRow(rtnRow);
                }
                else
                {
                    rtnRow.rdquty += qty;
                }

            }

        }

        protected DataSet DoOleSql(string sql, string filename)
        {
            // HDR=yes means the first row names the columns (gsku, vjsku, type, qty) that
            // ImportExcelByOleDB reads.
            string strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename + "; Extended Properties='Excel 8.0;HDR=yes;IMEX=0'";

            // Fill opens and closes the OleDb connection itself.
            System.Data.OleDb.OleDbDataAdapter myCommand = new System.Data.OleDb.OleDbDataAdapter(sql, strCon);
            DataSet myDataSet = new DataSet();
            try
            {
                myCommand.Fill(myDataSet, "ExcelInfo");
            }
            catch (Exception ex)
            {
                // The error is written to the console and then rethrown with its original stack.
                Console.WriteLine(ex.ToString());
                throw;
            }
            return myDataSet;
        }

        /**
        * Confrim
        * 流程说明：1修改shipping的pikh/pikd状态为R2O 2生成vjrtnh/d pkn信息
        * 3生成Confirm出货单据（发送VJ）
        * 
        * 
        * 
        * **/
           /// <summary>
        /// [Confrim]获取出货订单明细（给Confrim画面用的）
        /// </summary>
        /// <param name="?"></param>
        /// <param name="?"></param>
        /// <returns></returns>
        public DataSet Confirm_Getskxfod(string shop, string pikn)
        {
            string sql = @"es_vj_xfconfirm_Getskxfod '" + SqlEscape(shop) + @"','" + SqlEscape(pikn) + @"'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }

        /// <summary>
        /// [Confrim]获取出货订单头（给Confrim画面用的）
        /// </summary>
        /// <param name="?"></param>
        /// <param name="?"></param>
        /// <returns></returns>
        public DataSet Confirm_GetRxfh(string shop, string pikn)
        {
            string sql = @"es_vj_xfconfirm_GetRxfh '" + SqlEscape(shop) + @"','" + SqlEscape(pikn) + @"'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }

        /// <summary>
        /// [Confirm]获取当前拣货单的退货订单号
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="pikn"></param>
        /// <returns></returns>
        public string GetConfrimTxnt(string shop, string pikn)
        {
            string DBSql = @"es_vj_xfconfirm_GetRetnTxnt '" + SqlEscape(shop) + "','" + SqlEscape(pikn) + "'";
            // Reads the first column of the first row. NewConfirmTxnt treats an empty string as
            // having no order yet, while a result with no row at all throws.
            string txnt = DBClient.GetDBData(DBSql).Tables[0].Rows[0][0].ToString();
            return txnt;
        }

        /// <summary>
        /// [Confirm]确认产生新出货单
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="pikn"></param>
        public void ConfrimSkxfTxnt(string shop, string pikn)
        {

            // The return order number is looked up from the pick number, and both
            // es_vj_RT_getdata and ConfirmData are given that number.
            string rtxnt = GetConfrimTxnt(shop,pikn);  //退货订单号
            //创建出货订单

            DataSet dsTmp = Instance.GetConfirmData(shop, rtxnt);
            // GetConfirmData must run first, because the tables it returns are what ConfirmData
            // splits into outbound documents.
            Instance.ConfirmData(shop, rtxnt, dsTmp);
        }

        /// <summary>
        /// [Confirm]建立新的退货订单号
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public string NewConfirmTxnt(string shop, string pikn)
        {
            // Reuses the order already tied to this pick when one exists, so repeated calls return
            // the same number instead of creating another order.
            string txnt = GetConfrimTxnt(shop,pikn);
            if (txnt.Trim().Length == 0)
            {
                // NewTxnt creates the header row, which is then reloaded to set rhtype to "1" and
                // rhuser to an empty string.
                txnt = NewTxnt(shop);
                ReturnTxntDSTableAdapters.vjrtnhTableAdapter vjrtnhAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrtnhTableAdapter();
                ReturnTxntDS.vjrtnhDataTable dt = new ReturnTxntDS.vjrtnhDataTable();
                vjrtnhAdapter.Fill(dt, shop, txnt);
                dt[0].rhtype = "1";
                dt[0].rhuser = "";
                vjrtnhAdapter.Update(dt);

                ReturnTxntDS.vjrpknDataTable _vjrpkn = new ReturnTxntDS.vjrpknDataTable();
                ReturnTxntDSTableAdapters.vjrpknTableAdapter _vjrpknAdapter = new DALRAFEN.ReturnTxntDSTableAdapters.vjrpknTableAdapter();
                // Filled first so the new link joins any rows already stored; only the added row
                // has RowState Added and is inserted by SaveVjrpkn.
                _vjrpknAdapter.Fill(_vjrpkn, shop, txnt);

                ReturnTxntDS.vjrpknRow _vjrpknRow = _vjrpkn.NewvjrpknRow();
                _vjrpknRow.rpshop = shop;
                _vjrpknRow.rprtxt = txnt;
                _vjrpknRow.rppikn = pikn;

                _vjrpkn.AddvjrpknRow(_vjrpknRow);

                this.SaveVjrpkn(_vjrpkn);

            }
            return txnt;
        }

        /// <summary>
        /// [Confirm]保存退货订单单号和明细
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="pikn"></param>
        /// <param name="dtVjrtnd"></param>
        public string SaveConfirmTxnt(string shop, string pikn,ReturnTxntDS.vjrtndDataTable dtVjrtnd)
        {
            string txnt = GetConfrimTxnt(shop, pikn);

            // The order matters: stored lines are removed before SaveVjrtnd inserts dtVjrtnd,
            // whose rows carry their own rdshop and rdtxnt rather than the txnt looked up here.
            Instance.CleanVjrtnd(shop, txnt);
            Instance.CleanVjrpkn(shop, txnt);

            SaveVjrtnd(dtVjrtnd);

            return txnt;

        }

    }
}
