/*
 * Builds and tracks picking orders for replenishment orders by calling stored procedures across
 * several SQL Server databases: the default one, eshop, Tiger0, Tiger132 and a per-warehouse
 * database chosen by shop code. Most methods follow one pattern. Rows go into a cache table,
 * SaveCacheTable stores it in a database, and the returned index is passed to a procedure on that
 * same database, whose first result cell is often the new document number. GenPicking splits 'W'
 * source lines into batches per warehouse through GenWareHousePicking and sends all 'S' lines in
 * one call. AutoGenPicking writes an order from a SKU table, runs GenPicking on it, compares the
 * quantities from GetPickingByReph and mails a summary. The class holds no fields, and every query
 * text is built by concatenation with values passed through SqlText.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Tiger.Common;
using DALRAFEN.Properties;
using System.Collections.Generic;
using System.Data.Common;
using System.Security.Cryptography;
namespace DALRAFEN
{
    /// <summary>
    /// VJ执货单生成
    /// </summary>
    public class PickingBuilder
    {
        #region 执货单生成

        /// <summary>
        /// Quantity threshold at which GenPicking sends a warehouse batch. It is checked after a
        /// line is added, so one batch can go above it.
        /// </summary>
        private const int MAXPICKCOUNT = 3000;

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal in the built SQL
        /// text, e.g. O'Neil becomes O''Neil. Null returns null, which concatenation turns into an
        /// empty literal ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public void GenPicking(string psshop, string psreph)
        {
            // Passes "N" as the third procedure argument; AutoGenPicking calls the three-argument
            // overload with "Y" instead.
            GenPicking(psshop, psreph, "N");
        }

        public void GenPicking(string psshop, string psreph,string isVj)
        {
            // The procedure must return three tables in this order: head rows (thindx, thremk),
            // source rows (trtype, trshop) and detail lines (tlindx, tlshop, tlskun, tlquty,
            // tlsale, tlinvy). A missing table throws on the lines below.
            string strsql = "es_vj_PB_GetReplDetail '" + SqlText(psshop) + "','" + SqlText(psreph) + "','" + SqlText(isVj) + "'";
            DataSet ds = DBClient.GetDBData(strsql);
            DataTable dtHead = ds.Tables[0];
            DataTable dtRepl = ds.Tables[1];
            DataTable dtDetail = ds.Tables[2];

            // Gets one row per picking created during this call, added by GenWareHousePicking:
            // warehouse, picking number and head index.
            DataTable dtPickingRst = new DataTable();//装载当前工单的picking信息    
            dtPickingRst.Columns.Add("shop", typeof(string));
            dtPickingRst.Columns.Add("picking", typeof(string));
            dtPickingRst.Columns.Add("type", typeof(int));

            for (int i = 0; i < dtHead.Rows.Count; i++)
            {
                // int.Parse throws if thindx is not a plain integer. That ends the run before any
                // later head row is processed.
                int tlindx = int.Parse(dtHead.Rows[i]["thindx"].ToString());
                string repType = dtHead.Rows[i]["thremk"].ToString();

                // The filter does not use the head row, so every head row visits the same 'W'
                // shops. Each one is then narrowed to its own tlindx in the detail select.
                DataRow[] rows = dtRepl.Select("trtype='W'", "trshop");
                if (rows != null && rows.Length > 0)
                {
                    // This loop covers only the trtype 'W' rows in `rows`, sorted by shop.
                    for (int j = 0; j < rows.Length; j++)
                    {
                        string ltw = rows[j]["trshop"].ToString();
                        // Detail lines for this head and this warehouse. The five-column cache
                        // built next is filled as shop, SKU, quantity, tlsale and tlinvy.
                        DataRow[] detailRows = dtDetail.Select("tlindx=" + tlindx.ToString() + " and tlshop='" + ltw + "'");
                        //生成缓存数据
                        DataTable Cache = SystemFunction.MakeCacheTable(5);
                        if (!(detailRows == null || detailRows.Length == 0))
                        {
                            int addqty = 0;  //一个拉货单最多一次生成3000双
                            for (int k = 0; k < detailRows.Length; k++)
                            {
                                DataRow newcacheRow = Cache.NewRow();
                                newcacheRow[0] = ltw; newcacheRow[1] = detailRows[k]["tlskun"].ToString();
                                newcacheRow[2] = detailRows[k]["tlquty"].ToString();
                                newcacheRow[3] = detailRows[k]["tlsale"].ToString();
                                newcacheRow[4] = detailRows[k]["tlinvy"].ToString();
                                Cache.Rows.Add(newcacheRow);
                                // Worked example with line quantities 1200, 1500, 800 and 600.
                                // After the third line addqty is 3500, so those three lines go out
                                // as one picking. The fourth line is the last one and goes out
                                // alone as a second picking.
                                addqty += Convert.ToInt32(detailRows[k]["tlquty"]);
                                //批量生成执货单，当总数大于3000双或者到数据最底部的时候就提交存储过程生成执货单
                                if (addqty >= MAXPICKCOUNT || k >= detailRows.Length - 1)
                                {
                                    if (Cache.Rows.Count > 0)
                                    {
                                        GenWareHousePicking(psshop, psreph, dtPickingRst, tlindx, ltw, Cache);
                                        // Clearing the cache after each send, and resetting addqty
                                        // below, makes every batch start empty. Without both,
                                        // lines already sent would be sent again and the 3000
                                        // count would carry over.
                                        Cache.Rows.Clear();                                    
                                    }
                                    addqty = 0;
                                }
                            }
                        }
                    }
                }

                #region 配货自动生成VJ订单

                // 'S' shops are gathered into one IN list. All their lines for this head go to a
                // single procedure call, with no 3000 split.
                rows = dtRepl.Select("trtype='S'", "trshop");
                if (rows != null && rows.Length > 0)
                {
                    List<string> fromWare = new List<string>();
                    for (int j = 0; j < rows.Length; j++)
                    {
                        // Each shop is wrapped in single quotes so the joined text forms an IN
                        // list such as 'A1','B2'.
                        fromWare.Add("'" + rows[j]["trshop"].ToString() + "'");
                    }
                    string fromware = string.Join(",", fromWare.ToArray());
                    // Lines are sorted by SKU, so the cache below is in SKU order rather than shop
                    // order.
                    DataRow[] detailRows = dtDetail.Select("tlindx=" + tlindx.ToString() + " and tlshop in (" + fromware + ")", "tlskun");                    

                    if (!(detailRows == null || detailRows.Length == 0))
                    {
                        // Three columns, filled as shop, SKU and quantity.
                        DataTable Cache = SystemFunction.MakeCacheTable(3);
                        for (int j = 0; j < detailRows.Length; j++)
                        {
                            DataRow newcacheRow = Cache.NewRow();
                            newcacheRow[0] = detailRows[j]["tlshop"].ToString();
                            newcacheRow[1] = detailRows[j]["tlskun"].ToString(); newcacheRow[2] = detailRows[j]["tlquty"].ToString();
                            Cache.Rows.Add(newcacheRow);
                        }
                        string connectionstring = Settings.Default.Tiger0ConnectString;
                        // The same rows are saved to Tiger0 and to eshop, and each save returns
                        // its own index. Each index is passed only to a procedure on the database
                        // it came from.
                        int tableIndex = SystemFunction.SaveCacheTable(Cache, connectionstring);
                        int tableIndex32 = SystemFunction.SaveCacheTable(Cache, Settings.Default.eshopConnectionString);
                        strsql = "es_vj_PB_GenCon '" + SqlText(psreph) + "'," + tableIndex.ToString() + ",'" + SqlText(psshop) + "'," + tlindx.ToString();
                        try
                        {
                            // es_vj_PB_GenCon runs on Tiger0 first. es_vj_PB_UpdateReplCon on
                            // eshop runs only if it succeeds.
                            DataSet dsResult = DBClient.GetDBData(strsql, connectionstring);
                            strsql = "es_vj_PB_UpdateReplCon '" + SqlText(psshop) + "', '" + SqlText(psreph) + "'," + tableIndex32.ToString();
                            DBClient.NonQuery(strsql, Settings.Default.eshopConnectionString);
                        }
                        catch (Exception ex)
                        {
                            // Rethrowing ends the head loop, so head rows after the failing one
                            // are not processed. Work already written for earlier rows stays in
                            // place.
                            throw ex;
                        }
                    }

                }
                #endregion
            }
        }

        /// <summary>
        /// 根据不同仓库生成对应的执货单
        /// </summary>
        /// <param name="psshop"></param>
        /// <param name="dtPickingRst"></param>
        /// <param name="index"></param>
        /// <param name="warehouse"></param>
        /// <param name="dtCach"></param>
        private void GenWareHousePicking(string psshop, string psreph, DataTable dtPickingRst, int index, string warehouse, DataTable dtCach)
        {
            // The warehouse's own database is picked from its shop code. The picking is generated
            // there.
            string connectionstring = DBConnectString.GetConnectionByShop(warehouse);
            int tableIndex = SystemFunction.SaveCacheTable(dtCach, connectionstring);
            // A second copy goes to eshop so es_vj_PB_UpdateReplPick, which runs there, can read
            // the same lines by its own index.
            int tableIndex32 = SystemFunction.SaveCacheTable(dtCach, Settings.Default.eshopConnectionString);
            string strsql = "es_vj_PB_GenPicking '" + SqlText(warehouse) + "','" + SqlText(psshop) + "'," + tableIndex.ToString();
            try
            {
                DataSet dsResult = DBClient.GetDBData(strsql, connectionstring);
                // The first cell of the first result table is taken as the new picking number. An
                // empty result throws, and the catch below passes it on.
                string picking = dsResult.Tables[0].Rows[0][0].ToString();                
                // Records warehouse, picking number and head index in the caller's table, one row
                // per batch sent.
                dtPickingRst.Rows.Add(new object[]
                    {
                        warehouse,
                        picking,
                        index
                    });
                // Writes the picking number back in eshop against shop, order, warehouse and head
                // index, passing the eshop copy's index.
                strsql = "es_vj_PB_UpdateReplPick '" + SqlText(psshop) + "','" + SqlText(psreph) + "','" + SqlText(warehouse) + "','" + SqlText(picking) + "'," + tableIndex32.ToString()
                                + "," + index.ToString();
                DBClient.NonQuery(strsql, Settings.Default.eshopConnectionString);
            }
            catch (Exception)
            { 
                // The bare throw passes any failure from either procedure to GenPicking with its
                // stack intact.
                throw;
            }
        }

        public DataSet GetPickingByReph(string psshop, string psreph)
        {
            // Returns a DataSet holding one table with these eight columns, one row per picking of
            // the order.
            DataSet ds = new DataSet();
            DataTable dtPick = new DataTable();
            dtPick.Columns.Add("picking", typeof(string));
            dtPick.Columns.Add("warehouse", typeof(string));
            dtPick.Columns.Add("rqty", typeof(int));
            dtPick.Columns.Add("oqty", typeof(int));
            dtPick.Columns.Add("stat", typeof(string));
            dtPick.Columns.Add("pikn", typeof(string));
            dtPick.Columns.Add("mallordn", typeof(string));
            dtPick.Columns.Add("repltype", typeof(int));
            ds.Tables.Add(dtPick);
            string strsql = "es_vj_PB_GetPickingByReph '" + SqlText(psshop) + "','" + SqlText(psreph) + "'";           
            // Lists the order's pickings from the default connection: picking (rpppkn), warehouse
            // (rppshp), rppikn, phordn and rprtyp.
            DataSet dt = Tiger.Common.DBClient.GetDBData(strsql);
            for (int i = 0; i < dt.Tables[0].Rows.Count; i++)
            {
                DataRow _r = dt.Tables[0].Rows[i];
                DataRow newrow = dtPick.NewRow();
                newrow["picking"] = _r["rpppkn"].ToString();
                newrow["warehouse"] = _r["rppshp"].ToString();
                // These zero and empty defaults stay when the warehouse lookup below finds no row
                // or throws.
                newrow["rqty"] = 0;
                newrow["oqty"] = 0;
                newrow["stat"] = "";
                newrow["pikn"] = _r["rppikn"].ToString();
                newrow["mallordn"] = _r["phordn"].ToString();
                newrow["repltype"] = Convert.ToInt32(_r["rprtyp"]);
            
                // Each picking's quantities come from its own warehouse database, so there is one
                // query per listed picking.
                string conn = DBConnectString.GetConnectionByShop(newrow["warehouse"].ToString());
                strsql = "es_vj_PB_GetPicking '" + SqlText(newrow["warehouse"].ToString()) + "','" + SqlText(newrow["picking"].ToString()) + "'";
                try
                {
                    // Any exception here is dropped and the row is still added with the defaults.
                    // AutoGenPicking then counts that picking as zero requested.
                    DataSet dsResult = DBClient.GetDBData(strsql, conn);
                    if (dsResult.Tables[0].Rows.Count > 0)
                    {
                        // Only the first result row is used: khrqty fills rqty, khpqty fills oqty
                        // and khupdt fills stat.
                        newrow["rqty"] = Convert.ToInt32(dsResult.Tables[0].Rows[0]["khrqty"]);
                        newrow["oqty"] = Convert.ToInt32(dsResult.Tables[0].Rows[0]["khpqty"]);
                        newrow["stat"] = dsResult.Tables[0].Rows[0]["khupdt"].ToString();
                    }
                }
                catch
                { }

                // Every listed picking gets a row, whether or not its warehouse lookup succeeded.
                dtPick.Rows.Add(newrow);
            }

            return ds;

        }

        public DataSet GetConByReph(string psshop, string psreph)
        {
            string strsql = "es_vj_PB_GetCons '" + SqlText(psshop) + "','" + SqlText(psreph) + "'";
            // Contract rows are read from Tiger0, where GenPicking wrote them through
            // es_vj_PB_GenCon.
            string connectionString = Settings.Default.Tiger0ConnectString;
            DataSet ds = DBClient.GetDBData(strsql, connectionString);
            return ds;
        }

        #region 根据送货单生成VJ执货单
        public void GenPickingBySkxfih(string psshop, string psreph, DataTable dtskxfih)
        {
            // dtskxfih is saved once to eshop. This one index goes to es_vj_PB_GenskxfohPick and
            // to every es_vj_PB_Updatevjconh call below.
            int tableIndex32 = SystemFunction.SaveCacheTable(dtskxfih, Settings.Default.eshopConnectionString);
            string strsql = "es_vj_PB_GenskxfohPick '" + SqlText(psshop) + "','" + SqlText(psreph) + "'," + tableIndex32.ToString();
            // Expects the same three-table shape as es_vj_PB_GetReplDetail in GenPicking.
            DataSet ds = DBClient.GetDBData(strsql);
            DataTable dtHead = ds.Tables[0];
            DataTable dtRepl = ds.Tables[1];
            DataTable dtDetail = ds.Tables[2];

            DataTable dtPickingRst = new DataTable();//装载当前工单的picking信息    
            dtPickingRst.Columns.Add("shop", typeof(string));
            dtPickingRst.Columns.Add("picking", typeof(string));
            dtPickingRst.Columns.Add("type", typeof(int));
            for (int i = 0; i < dtHead.Rows.Count; i++)
            {
                int tlindx = int.Parse(dtHead.Rows[i]["thindx"].ToString());
                string repType = dtHead.Rows[i]["thremk"].ToString();

                // Only 'W' rows are handled here. There is no 3000 split, so each warehouse gets
                // one picking per head row holding all its lines.
                DataRow[] rows = dtRepl.Select("trtype='W'", "trshop");
                if (rows != null && rows.Length > 0)
                {
                    for (int j = 0; j < rows.Length; j++)
                    {
                        string ltw = rows[j]["trshop"].ToString();
                        DataRow[] detailRows = dtDetail.Select("tlindx=" + tlindx.ToString() + " and tlshop='" + ltw + "'");
                        //生成缓存数据
                        DataTable Cache = SystemFunction.MakeCacheTable(3);
                        if (!(detailRows == null || detailRows.Length == 0))
                        {
                            for (int k = 0; k < detailRows.Length; k++)
                            {
                                DataRow newcacheRow = Cache.NewRow();
                                newcacheRow[0] = ltw; newcacheRow[1] = detailRows[k]["tlskun"].ToString(); newcacheRow[2] = detailRows[k]["tlquty"].ToString();
                                Cache.Rows.Add(newcacheRow);
                            }

                            // Same save-twice steps as GenWareHousePicking: a warehouse copy for
                            // es_vj_PB_GenPicking and an eshop copy for es_vj_PB_UpdateReplPick.
                            string connectionstring = DBConnectString.GetConnectionByShop(ltw);
                            int tableIndex = SystemFunction.SaveCacheTable(Cache, connectionstring);
                            int tableIndex32Pick = SystemFunction.SaveCacheTable(Cache, Settings.Default.eshopConnectionString);
                            strsql = "es_vj_PB_GenPicking '" + SqlText(ltw) + "','" + SqlText(psshop) + "'," + tableIndex.ToString();
                            try
                            {
                                DataSet dsResult = DBClient.GetDBData(strsql, connectionstring);
                                string picking = dsResult.Tables[0].Rows[0][0].ToString();
                                
                                dtPickingRst.Rows.Add(new object[]
                                    {
                                        ltw,
                                        picking,
                                        tlindx
                                    });
                                // tableIndex32Pick holds this warehouse's lines, while
                                // tableIndex32 further down holds the whole dtskxfih table. The
                                // two indexes are not interchangeable.
                                strsql = "es_vj_PB_UpdateReplPick '" + SqlText(psshop) + "','" + SqlText(psreph) + "','" + SqlText(ltw) + "','" + SqlText(picking) + "'," + tableIndex32Pick.ToString()
                                    + "," + tlindx.ToString();
                                DBClient.NonQuery(strsql, Settings.Default.eshopConnectionString);
                                // This runs only after es_vj_PB_UpdateReplPick succeeds; any
                                // failure in the try is passed on to the caller.
                                strsql = "es_vj_PB_Updatevjconh '" + SqlText(psshop) + "','" + SqlText(psreph) + "'," + tableIndex32.ToString() + "," + tlindx.ToString()
                                    + ",'" + SqlText(picking) + "'";
                                DBClient.NonQuery(strsql, Settings.Default.eshopConnectionString);
                            }
                            catch (Exception) { throw; }
                        }
                    }
                }
            }
        }
        #endregion

        #endregion

        #region  调货，订货管理
        /// <summary>
        /// 根据执货单补充送货单箱号明细
        /// </summary>
        /// <param name="_shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public bool FillPikn(string _shop,string txnt)
        {
            // Turns true once any new detail line is added, and stays true for all later pickings
            // in the loop.
            bool result = false;
            // Finds the rows in eshop whose rprshp and rppikn match the shop and document. Each
            // row names one picking and its warehouse.
            string sql = "select * from vjrprl where rprshp='" + SqlText(_shop) + "' and rppikn='" + SqlText(txnt) + "'";

            DataSet dsrepl = DBClient.GetDBData(sql, Settings.Default.eshopConnectionString);

            // Returns false at once when no picking is linked to this document.
            if (dsrepl.Tables[0].Rows.Count == 0)
                return false;

            foreach (DataRow _dr in dsrepl.Tables[0].Rows)
            {
                string picking = _dr["rpppkn"].ToString();                
                string warehouse = _dr["rppshp"].ToString();                

                string conn = DBConnectString.GetConnectionByShop(warehouse);
                sql = " es_vj_PB_GetPiknSkxfoh '" + SqlText(warehouse) + "','" + SqlText(picking) + "'";

                DataSet ds = null;
                // A failing warehouse query returns the current result straight away. Saves made
                // for earlier pickings in the loop stay written.
                try
                {
                    ds = Tiger.Common.DBClient.GetDBData(sql, conn);
                }
                catch (Exception) { return result; }
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    DALRAFEN.VJPickTableAdapters.vjpikdTableAdapter vjpikda = new DALRAFEN.VJPickTableAdapters.vjpikdTableAdapter();
                    VJPick vp = new VJPick();
                    VJPick.vjpikhDataTable vjpikh = vp.vjpikh;
                    VJPick.vjpikdDataTable vjpikd = vp.vjpikd;
                    // Loads the document's existing detail lines so new cartons can be numbered
                    // after them and duplicates skipped.
                    vjpikda.FillByShop(vjpikd, _shop, txnt);
                    // Worked example: existing phcart values 1, 2 and 5 give max 5, raised to 6
                    // below, so new lines get 6, 7 and so on. With no existing lines, numbering
                    // starts at 1. Non-numeric phcart values are skipped.
                    int max = 1;
                    foreach (VJPick.vjpikdRow vr in vjpikd) 
                    { 
                        int temp = 0;
                        if (int.TryParse(vr.phcart, out temp)) 
                        {
                            if (max < temp)
                                max = temp;
                        }
                    }
                     if (vjpikd.Count > 0)
                        max = max + 1;

                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow r2 = ds.Tables[0].Rows[i];

                        // A line is matched on shop, document, odtxnt and odcart. Matched lines
                        // keep their carton number, and only unmatched ones get a new number from
                        // max.
                        VJPick.vjpikdRow vr = vjpikd.FindBypdshoppdtxntphxfihphocar(_shop, txnt, r2["odtxnt"].ToString(), r2["odcart"].ToString());
                        if (vr == null)
                        {
                            vr = vjpikd.NewvjpikdRow();
                            vr.pdshop = _shop;
                            vr.pdtxnt = txnt;
                            vr.phxfih = r2["odtxnt"].ToString();
                            vr.phocar = r2["odcart"].ToString();
                            vr.phcart = max.ToString();
                            vjpikd.AddvjpikdRow(vr);
                            result = true;
                            max++;
                        }
                    }
                    // Because result is shared across pickings, this also runs for a later picking
                    // that added nothing. It then rewrites the header with the current highest
                    // number.
                    if (result)
                    {
                        DALRAFEN.VJPickTableAdapters.vjpikhTableAdapter vjpikha = new DALRAFEN.VJPickTableAdapters.vjpikhTableAdapter();
                        vjpikha.FillByShop(vjpikh, _shop, txnt);
                        // max - 1 is the last carton number handed out. vjpikh[0] needs the header
                        // row for shop and document to exist.
                        vjpikh[0].phcart = max - 1;
                        // Detail lines are saved before the header, each through its own adapter.
                        vjpikda.Update(vjpikd);
                        vjpikha.Update(vjpikh);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills quantity and status columns of ds.Tables[0] in place. Rows need tpikn, tppshp,
        /// tpprqt, tppoqt, tppsts and tqty columns.
        /// </summary>
        public void FillPickh(ref DataSet ds)
        {
            List<string> lstShop = new List<string>();
            DataTable dt = new DataTable();
            dt.Columns.Add("shop", typeof(string));            
            dt.Columns.Add("pikn", typeof(string));
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow r = ds.Tables[0].Rows[i];
                // Rows with a blank tpikn are skipped and keep their values.
                if (r["tpikn"].ToString().Trim().Length > 0)
                {
                    // Shops are trimmed and upper-cased, and lstShop keeps each shop once so there
                    // is one database round trip per shop.
                    string shop = r["tppshp"].ToString().Trim().ToUpper();
                    string pikn = r["tpikn"].ToString().Trim();                   
                    if (!lstShop.Contains(shop))
                        lstShop.Add(shop);
                    dt.Rows.Add(new object[] { shop, pikn });
                }
            }
            for (int k = 0; k < lstShop.Count; k++)
            {
                // An exception skips the rest of that shop's rows, but the loop goes on to the
                // next shop.
                try
                {
                    string shop = lstShop[k];
                    DataRow[] drs = dt.Select("shop='" + shop + "'");
                    string conn = DBConnectString.GetConnectionByShop(shop);
                    // One-column cache of this shop's picking numbers, saved to the shop's own
                    // database for es_vj_PB_GetPickh.
                    DataTable Cache = SystemFunction.MakeCacheTable(1);
                    for (int i = 0; i < drs.Length; i++)
                    {
                        Cache.Rows.Add(new object[] { drs[i]["pikn"].ToString() });
                    }
                    int tableIndex = SystemFunction.SaveCacheTable(Cache, conn);
                    string sql = "es_vj_PB_GetPickh '" + SqlText(shop) + "'," + tableIndex.ToString();

                    DataSet dspi = Tiger.Common.DBClient.GetDBData(sql, conn);
                    for (int i = 0; i < dspi.Tables[0].Rows.Count; i++)
                    {
                        DataRow r = dspi.Tables[0].Rows[i];
                        string tpikn = r["thpikn"].ToString();
                        // Each result row is matched back by shop and thpikn. When nothing
                        // matches, drs2[0] throws and ends this shop's pass.
                        DataRow[] drs2 = ds.Tables[0].Select("tppshp='" + shop + "' and tpikn='" + tpikn + "'");
                        drs2[0]["tpprqt"] = Convert.ToInt32(r["thrqty"]);
                        drs2[0]["tppoqt"] = Convert.ToInt32(r["thoqty"]);
                        drs2[0]["tppsts"] = r["thupdt"].ToString().Trim();
                        // tqty is only raised, never lowered, e.g. tppoqt 12 with tqty 10 sets
                        // tqty to 12, while tppoqt 8 leaves it at 10.
                        if (Convert.ToInt32(drs2[0]["tppoqt"]) > Convert.ToInt32(drs2[0]["tqty"]))
                            drs2[0]["tqty"] = Convert.ToInt32(drs2[0]["tppoqt"]);
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion
          

        #region  新随货箱号

        /// <summary>
        /// 返回送货单明细
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet GetSkxfid(string shop, string txnt)
        {
            DataSet ds = null;
            string sql = "es_vj_GetSkxfid '" + SqlText(shop) + "', '" + SqlText(txnt) + "'";
            ds = Tiger.Common.DBClient.GetDBData(sql, Settings.Default.Tiger0ConnectString);
            return ds;
        }

        public bool IsSkxfihUpdate(string shop, string txnt)
        {
            bool flag = false;
            string sql = "es_vj_CheckSkxfih '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql, Settings.Default.Tiger0ConnectString);
            // Only an exact "Y" in the first cell gives true. An empty first table throws.
            if (ds.Tables[0].Rows[0][0].ToString() == "Y")
                flag = true;
            return flag;
        }

        public void UpdateSkxfid(string shop, string txnt, DataTable dt,int piknStat)
        {
            // dt is saved to Tiger0 and its index goes to es_vj_UpdateSkxfid together with
            // piknStat.
            int tableIndex = SystemFunction.SaveCacheTable(dt, Settings.Default.Tiger0ConnectString);
            string sql = "es_vj_UpdateSkxfid '" + SqlText(shop) + "','" + SqlText(txnt) + "'," + tableIndex.ToString()
                + "," + piknStat.ToString();
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql, Settings.Default.Tiger0ConnectString);
        }
        #endregion

        #region  查库存
        /// <summary>
        /// 查库存
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="date"></param>
        /// <param name="search"></param>
        /// <param name="allStyle"></param>
        /// <returns></returns>
        public DataSet GetInvy(string shop, string date, string search, string allStyle)
        {
            string sql = "es_vj_invy '" + SqlText(shop) + "','" + SqlText(date) + "','"
                + SqlText(search) + "','" + SqlText(allStyle) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql, Settings.Default.Tiger0ConnectString);
            return ds;
        }
        #endregion

        #region  计算在途

        /// <summary>
        /// 补货员收货完自动补货
        /// </summary>
        /// <param name="shopID">商城</param>
        /// <param name="warehouseID">仓库</param>
        public void AutoGenPicking(string shopID, string warehouseID, DateTime startTime, DateTime endTime, string orderTxnt, DataTable dt)
        {
            // Passes an empty prop, so the mail subject gets nothing added between shop and
            // suffix.
            AutoGenPicking(shopID, warehouseID, startTime, endTime, orderTxnt, dt, "");
        }

        public void AutoGenPicking(string shopID,string warehouseID,DateTime startTime,DateTime endTime,string orderTxnt,DataTable dt,string prop)
        {
            try
            {
                // An empty shopID ends the call with nothing written. An empty warehouse falls
                // back to "CA199".
                if (string.IsNullOrEmpty(shopID)) return;
                if (string.IsNullOrEmpty(warehouseID))                
                    warehouseID = "CA199";
                //第一步：生成vj订单

                //获取vj订单号
                int dqty = 0;
                // A fresh order number comes from the first row's vhtxnt. All rows below are
                // written under it.
                DataSet ds = DBClient.GetDBData("es_vj_newtxnt '" + SqlText(shopID) + "'");
                string txnt = ds.Tables[0].Rows[0]["vhtxnt"].ToString();
                VJRepl vl = new VJRepl();
                DALRAFEN.VJReplTableAdapters.vjreplTableAdapter vta = new DALRAFEN.VJReplTableAdapters.vjreplTableAdapter();                
                // Loads any rows already under the new number so repeated SKUs merge instead of
                // clashing on the key.
                vta.FillByShopTxnt(vl.vjrepl, shopID, txnt);                
                VJRepl.vjreplDataTable gsDt = vl.vjrepl;

                foreach (DataRow dr in dt.Rows)
                {
                    string sku = dr["sku"].ToString();
                    int qty = Convert.ToInt32(dr["qty"]);
                    // A 12-character SKU is rebuilt from its Left 8 and Right 4 parts. If
                    // es_photojob_getstyle finds a style, the style replaces the first part;
                    // otherwise "001" is put between the parts, e.g. ABCDEFGH1234 becomes
                    // ABCDEFGH0011234.
                    if (sku.Length == 12)
                    {                       
                        DataTable trueskn = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(SystemFunction.Left(sku, 8)) + "'", Settings.Default.eshopConnectionString).Tables[0];
                        if (trueskn.Rows.Count > 0)
                        {
                            sku = trueskn.Rows[0][0].ToString().Trim() + SystemFunction.Right(sku, 4);
                        }
                        else
                            sku = SystemFunction.Left(sku, 8) + "001" + SystemFunction.Right(sku, 4);
                    }
                    // Rows are keyed by shop, order, warehouse and SKU. For example, two input
                    // rows of the same SKU with 3 and 4 make one row of 7, and dqty grows by 7 as
                    // well.
                    VJRepl.vjreplRow _row = gsDt.FindByvlshopvltxntvltshpvlskun(shopID, txnt, warehouseID, sku);
                    if (_row == null)
                    {
                        _row = gsDt.NewvjreplRow();
                        _row.vlshop = shopID;
                        _row.vltxnt = txnt;
                        _row.vltshp = warehouseID;//仓库
                        _row.vlskun = sku;
                        _row.vlquty = qty;
                        _row.vlnews = "";
                        gsDt.AddvjreplRow(_row);
                    }
                    else
                    {
                        _row.vlquty += qty;
                    }
                    dqty += qty;
                }

                // The order rows are saved before the procedures below, which read them.
                vta.Update(gsDt);
                
                // The times are written as yyyy-MM-dd HH:mm:ss, whatever the current culture.
                string strsql = "es_vj_UpdateAutoTxnt '" + SqlText(shopID) + "', '" + SqlText(txnt) + "', '" + startTime.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + endTime.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                DBClient.NonQuery(strsql);               
                // Order of steps: mark the order with the time range, generate pickings with "Y",
                // link the order to orderTxnt, then read the pickings back.
                GenPicking(shopID, txnt, "Y");
                strsql = "es_vj_UpdateOrder '" + SqlText(shopID) + "','" + SqlText(txnt) + "','" + SqlText(orderTxnt) + "'";
                DBClient.NonQuery(strsql);
                DataSet _dsPick = GetPickingByReph(shopID, txnt);                
                string pickings = string.Empty;;
                int rqty = 0;
                foreach (DataRow _r in _dsPick.Tables[0].Rows)
                {
                    // Picking numbers are joined with commas, and the same string is sent to
                    // es_vj_getDifference.
                    pickings += (pickings.Length > 0 ? "," : "") + _r["picking"].ToString();
                    // rqty sums the requested quantity of every picking. A picking whose warehouse
                    // lookup failed adds 0, which shows up as a difference below.
                    rqty += Convert.ToInt32(_r["rqty"]);
                }
                string erros = string.Empty;
                // When ordered and requested totals differ, es_vj_getDifference is asked for the
                // lines that account for it.
                if (dqty != rqty)
                {
                    DataSet dssql = DBClient.GetDBData("es_vj_getDifference '" + SqlText(shopID) + "','" + SqlText(txnt) + "','" + SqlText(pickings) + "'");
                    erros = "差异数据<br>";
                    foreach (DataRow _r in dssql.Tables[0].Rows)
                    {
                        // Each difference line is SKU, quantity and type separated by spaces,
                        // ending with <br> because the mail body is HTML.
                        erros = erros + _r["rskun"].ToString() + "    " + _r["rquty"].ToString() + "    " + _r["rtype"].ToString() + "<br>";
                    }
                }
                // A mail goes out only when at least one picking was created.
                if (!string.IsNullOrEmpty(pickings))
                {
                    string sendStr = "商城进货单号：" + orderTxnt + "<br>拉单件数：" + dqty.ToString() + "<br>已生成执货单：<br>" + pickings + "<br>"
                        + "执货单请求数：" + rqty.ToString() + "<br>" + erros;
                    DataSet mailDs = DBClient.GetDBData("es_vj_getMailUser '" + SqlText(shopID) + "'");
                    string subject = "";
                    string sendTo = "";
                    string subCC = "";
                    // Recipients come from the first es_vj_getMailUser row. Without one, the
                    // subject is the shop code and a fixed recipient and copy list is used.
                    if (mailDs.Tables[0].Rows.Count > 0)
                    {
                        subject = mailDs.Tables[0].Rows[0]["shop"].ToString().Trim();
                        sendTo = mailDs.Tables[0].Rows[0]["sendTo"].ToString().Trim();
                        subCC = mailDs.Tables[0].Rows[0]["sendCC"].ToString().Trim();
                    }
                    else
                    {
                        subject = shopID;
                        sendTo = "warehouse@retailer.example";
                        subCC = "ops1@retailer.example;ops2@retailer.example;ops3@retailer.example;ops4@retailer.example;ops5@retailer.example";
                    }

                    // The subject is built from the subject, then prop, then the fixed suffix.
                    SystemFunction.SendMail("eshopmail@retailer.example", sendTo, subCC, subject + prop + " 自动补货", sendStr);
                }

            }
            catch (Exception ex)
            {             
                // Rethrowing passes any failure to the caller. Steps already written, such as the
                // saved order rows, are not undone.
                throw ex;
            }

        }
        #endregion
        #region Outlet生成配货单
        /// <summary>
        /// Outlet生成配货单
        /// </summary>
        /// <param name="warehouse"></param>
        /// <param name="psreph"></param>
        /// <param name="dt"></param>
        public string GenPickForOutLet(string warehouse, string psreph, DataTable dt)
        {
            // dt is saved to eshop. Its index is used by es_outletmanage_GetDetailToPick and later
            // by es_outletmanage_UpdateOgsout.
            int tableIndex = SystemFunction.SaveCacheTable(dt, Settings.Default.eshopConnectionString);
            DataSet dsDetail = DBClient.GetDBData("es_outletmanage_GetDetailToPick " + tableIndex.ToString());
            
            string connectionstring = DBConnectString.GetConnectionByShop(warehouse);
            // The detail rows returned are copied into the warehouse database so
            // es_outletmanage_GenPick there can read them.
            int _indx = SystemFunction.SaveCacheTable(dsDetail.Tables[0], connectionstring);
            
            DataSet dsResult = DBClient.GetDBData("es_outletmanage_GenPick '" + SqlText(warehouse) + "','" + SqlText(psreph) + "'," + _indx.ToString(), connectionstring);
            // The picking number is the first cell of the first result. It is written back with
            // the first index and also returned.
            string picking = dsResult.Tables[0].Rows[0][0].ToString();
            DBClient.NonQuery("es_outletmanage_UpdateOgsout "+tableIndex.ToString()+",'"+SqlText(picking)+"'");          
            return picking;
        }
        #endregion

        #region 生成新执货单

        /// <summary>
        /// 生成新执货单，返回生成的单号
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public string GenNewPickOrder(string shop)
        {
            string sql = "es_vj_newpick '" + SqlText(shop) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql);
            // Returns phtxnt from the first row. An empty result throws.
            return ds.Tables[0].Rows[0]["phtxnt"].ToString();
        }
        #endregion

        #region 填充执货单的dateset

        /// <summary>
        /// 填充执货单的dateset
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public VJPick FillData(string shop, string txnt)
        {
            DALRAFEN.VJPickTableAdapters.vjpikhTableAdapter vta = new DALRAFEN.VJPickTableAdapters.vjpikhTableAdapter();
            DALRAFEN.VJPickTableAdapters.vjpikdTableAdapter vda = new DALRAFEN.VJPickTableAdapters.vjpikdTableAdapter();
            VJPick vds = new VJPick();
            VJPick.vjpikhDataTable vjpikh = vds.vjpikh;
            VJPick.vjpikdDataTable vjpikd = vds.vjpikd;
            vta.FillByShop(vjpikh, shop, txnt);
            vda.FillByShop(vjpikd, shop, txnt);
            // FillPikn may add detail lines in the database. Only when it reports true is the
            // detail table loaded again to show them.
            if (FillPikn(shop, txnt))
                vda.FillByShop(vjpikd, shop, txnt);

            // Defaults let rows the caller adds later carry this shop and document without setting
            // them.
            vjpikd.Columns["pdshop"].DefaultValue = shop;
            vjpikd.Columns["pdtxnt"].DefaultValue = txnt;
            return vds;
        }
        #endregion

        #region 表头表身数据存储用于保存按钮
        /// <summary>
        /// 保存表头表身数据
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <param name="date"></param>
        /// <param name="tran"></param>
        /// <param name="contect"></param>
        /// <param name="cart"></param>
        /// <param name="ordn"></param>
        /// <param name="remark"></param>
        /// <param name="stat"></param>
        /// <param name="booking"></param>
        /// <param name="dtPickd"></param>
        public void SavePick(string shop, string txnt, DateTime date, string tran, string contect,
            int cart, string ordn, string remark, int stat, DateTime booking, VJPick.vjpikdDataTable dtPickd,int curstat)
        {

            DALRAFEN.VJPickTableAdapters.vjpikhTableAdapter vta = new DALRAFEN.VJPickTableAdapters.vjpikhTableAdapter();
            DALRAFEN.VJPickTableAdapters.vjpikdTableAdapter vda = new DALRAFEN.VJPickTableAdapters.vjpikdTableAdapter();
            DALRAFEN.VJPickTableAdapters.vjstatTableAdapter vsa = new DALRAFEN.VJPickTableAdapters.vjstatTableAdapter();
            VJPick vds = new VJPick();
            VJPick.vjpikhDataTable vjpikh = vds.vjpikh;
            VJPick.vjstatDataTable vjstat = vds.vjstat;
            // The status list is loaded so the header's new status can be compared with its last
            // entry further down.
            vsa.Fill(vjstat);
            vta.FillByShop(vjpikh, shop, txnt);
            // Date, remark, status and booking are always written. Transport, contact and order
            // number are written only when non-empty, and cart only when positive. A null string
            // throws on Length.
            vjpikh[0].phdate = date;
            if (tran.Length > 0) vjpikh[0].phtran = tran;
            if (contect.Length > 0) vjpikh[0].phcont = contect;
            if (cart > 0) vjpikh[0].phcart = cart;
            if (ordn.Length > 0) vjpikh[0].phordn = ordn;
            vjpikh[0].phremk = remark;
            vjpikh[0].phstat = stat;
            vjpikh[0].phrdat = booking;
            vta.Update(vjpikh);
            // A log entry is written only when the saved status differs from curstat.
            if (vjpikh[0].phstat != curstat)
            {
                string logSql = "es_vj_UpdatePikhLog '" + SqlText(shop) + "','" + SqlText(txnt) + "'," + vjpikh[0].phstat.ToString();
                DBClient.GetScalar(logSql);
            }


            if (dtPickd != null)
            {
                // When dtPickd is null, detail lines are left as they are.
                vda.Update(dtPickd);
            }
            #region 更新送货单状态
            // Runs when the status equals the psiden of the last vjstat row in loaded order. Each
            // distinct phxfih in dtPickd is then confirmed once; with no dtPickd nothing is
            // confirmed.
            if (vjstat[vjstat.Count - 1].psiden == vjpikh[0].phstat)
            {
                string constr = Settings.Default.Tiger0ConnectString;
                // Shop "CA19C" confirms through Tiger132, and every other shop through Tiger0.
                if (shop == "CA19C")
                    constr = Settings.Default.Tiger132ConnectString;
                List<string> lstXfih = new List<string>();
                if (dtPickd != null)
                {
                    for (int i = 0; i < dtPickd.Count; i++)
                    {
                        VJPick.vjpikdRow vr = dtPickd[i];
                        string xfih = vr.phxfih;
                        // A document number already confirmed in this call is skipped.
                        if (lstXfih.Contains(xfih))
                            continue;
                        else
                            lstXfih.Add(xfih);
                        string strsql = "es_vj_confirmxfih '" + SqlText(shop) + "','" + SqlText(xfih) + "'";
                        DBClient.GetScalar(strsql, constr);
                    }
                }
            }
            #endregion 
            if (shop == "CID26")
            {
                // Only shop "CID26" gets this extra eshop procedure call after the save.
                string tranSql = "vipjit_Updatetranorderlist '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
                DBClient.GetDBData(tranSql, Settings.Default.eshopConnectionString);
            }
        }


        #region 
        /// <summary>
        /// 根据shop 款号返回关联执货单
        /// </summary>
        /// <param name="shop">shop 编号</param>
        /// <param name="style">款号</param> 
        /// <returns></returns>
        public DataSet GetPickhList(string shop, string style)
        {
            string sql = "es_vj_GetpickhList '" + SqlText(shop) + "','" + SqlText(style) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql);
            return ds;
        }
        #endregion

        #region 得到当前执货单的执货数量
        public DataSet GetPickdQtyTTl(string shop, string txnt)
        {

            string sql = "es_vj_getpickdQtyTTl '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql);
            return ds;
        }
        #endregion

        #region 得到执货单箱号列表
        public DataSet GetCartonList(string shop, string txnt) 
        {
            string sql = "es_vj_getcartonlist '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql);
            return ds;
        }
        #endregion
        #endregion

        #region 得到执货单的状态
        /// <summary>
        /// 得到执货单的状态
        /// </summary>
        /// <returns></returns>
        public VJPick.vjstatDataTable GetVjStat()
        {
            DALRAFEN.VJPickTableAdapters.vjstatTableAdapter vsa = new DALRAFEN.VJPickTableAdapters.vjstatTableAdapter();
            VJPick vds = new VJPick();
            VJPick.vjstatDataTable vjstat = vds.vjstat;
            vsa.Fill(vjstat);
            return vjstat;
        }
        #endregion

        #region 根据单号查信息 
        /// <summary>
        /// 根据单据单号查相关信息
        /// </summary>
        /// <param name="ihtxnt"></param>
        /// <returns></returns>
        public DataSet GetSkxfihByTxnt(string ihtxnt)
        {
            // The nolock hint reads skxfih without waiting on locks.
            string sql = "select * from skxfih(nolock) where ihtxnt='" + SqlText(ihtxnt) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql, Settings.Default.Tiger0ConnectString);
            return ds;
        }
        #endregion

        #region 得到箱号列表
        public DataSet GetCarton(string ihshop, string xfih)
        {
            string sql = "es_vj_GetCartton '" + SqlText(ihshop) + "','" + SqlText(xfih) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql, Settings.Default.Tiger0ConnectString);
            return ds;
        }
        #endregion

        #region 根据条件查询执货单
        /// <summary>
        /// 根据条件查询执货单
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet GetPiknDetail(string shop, string txnt)
        {
            string sql = "es_vj_GetPiknDetail '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql);
            return ds;

        }
        #endregion

        #region 获取M18条码
        public DataSet GetM18BarCode(string shop, string txnt)
        {
            string sql = "es_vj_GetM18BarCode '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet ds = Tiger.Common.DBClient.GetDBData(sql);
            return ds;
        }
        #endregion

        #region 获取真实款号 根据款号
        /// <summary>
        /// 获取款号
        /// </summary>
        /// <param name="gsku">真实款号</param>
        /// <param name="type">类型：TRUE是真款 ACTUAL是暂款 两者被自左对比 默认是真款</param>
        /// <returns></returns>
        public DataTable GetTrueStyle(string gsku,string type="T")
        {
            // type defaults to "T" and is passed to es_photojob_getstyle as its second argument.
            DataTable dtTrueStyle = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(gsku) +"','"+SqlText(type)+"'", Settings.Default.eshopConnectionString).Tables[0];
            return dtTrueStyle;
        }
        #endregion

        #region 获取码托明细
        public DataTable GetTranslateDetail(string pick, string cart)
        {
            // This detail is read from Tiger132, not from the default connection.
            DataTable dt = DBClient.GetDBData("vj_gettranslatedetail '" + SqlText(pick) + "','" + SqlText(cart) + "'", Settings.Default.Tiger132ConnectString).Tables[0];
            return dt;
        }
        #endregion

        public PickingBuilder()
        {
        }
        /// <summary>
        /// The class has no fields, so this shared instance and any new one behave the same and
        /// carry no state between calls.
        /// </summary>
        public readonly static PickingBuilder Instance = new PickingBuilder();        
    }
}
