/*
 * Runs the shop's replenishment, SKU-mapping and PO data work by building stored-procedure calls
 * whose string arguments pass through SqlText, then sending them with DBClient. Replenishment
 * lines are added or changed in the shared VJRepl dataset, keyed by shop, transaction, target shop
 * and SKU, and written back through its table adapter. Input comes from Excel sheets read cell by
 * cell through one reused ExcelAdpter, from an OLE DB query on a sheet, or from XML. Each sheet
 * reader finds its columns from a header row, reads until a stop row, then closes the workbook.
 * Confirmation and shipping XML files are built from procedure results and saved next to a given
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using Microsoft.Office.Interop.Excel;
using System.IO;
using Tiger.Common;
using DALRAFEN.Properties;

using System.Xml;
using ImageEit;
using DataTable = System.Data.DataTable;


namespace DALRAFEN
{
    /// <summary>
    /// Keeps state across calls: the typed repl dataset and its adapter, and the Excel adapter. A
    /// shared Instance exists, but the constructor is public, so any other instance gets its own
    /// dataset and adapter.
    /// </summary>
    public class ReplBuilder
    {
        /// <summary>
        /// Every caller that goes through this shared instance also shares dsrepl and _excelObj. A
        /// table returned by GetVjreplByShopTxnt is therefore cleared and refilled by the next
        /// caller's load.
        /// </summary>
        public static readonly ReplBuilder Instance = new ReplBuilder();
        /// <summary>
        /// Created on first use by whichever Excel reader runs first, then reused. Each reader
        /// opens its workbook into this object and, on the normal path, closes that workbook before
        /// returning.
        /// </summary>
        ExcelAdpter _excelObj;

        /// <summary>
        /// Typed dataset whose vjrepl table GetVjreplByShopTxnt clears and refills. The import
        /// methods add or change rows in that same table, and ad.Update then writes them back.
        /// </summary>
        VJRepl dsrepl;
        DALRAFEN.VJReplTableAdapters.vjreplTableAdapter ad;
        /// <summary>
        /// Both fields are still null when a new instance is built, so these checks always create a
        /// fresh dataset and adapter.
        /// </summary>
        public ReplBuilder()
        {
            if (dsrepl == null) dsrepl = new VJRepl();
            if (ad == null) ad = new VJReplTableAdapters.vjreplTableAdapter();
        }

        /// <summary>
        /// Returns the procedure's result set unchanged. The shop code is escaped and quoted, so a
        /// code containing a quote is still sent as a single argument.
        /// </summary>
        public DataSet GetReplTxnts(string shop)
        {
            string Sql = "es_vj_GetReplTxnts '" + SqlText(shop) + "'";
            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;

        }

        /// <summary>
        /// Reads the first cell of the first row over the eshop connection and trims it. An empty
        /// result becomes null, so callers must test for null rather than empty. The procedure must
        /// return at least one row, because Rows[0] is read without a check.
        /// </summary>
        public string checkskun(string styl)
        {
            string ret = string.Empty;
            string Sql = "es_vj_checkskun '" + SqlText(styl) + "'";
            ret = DBClient.GetDBData(Sql, Settings.Default.eshopConnectionString).Tables[0].Rows[0][0].ToString().Trim();
            if (ret == "") return null;
            else
                return ret;
        }

        /// <summary>
        /// Both shared tables are emptied first so that rows from an earlier shop or transaction
        /// cannot mix in; only vjrepl is refilled. The returned object is the shared dsrepl table
        /// itself, so a caller holding it across another call to this method sees it cleared and
        /// reloaded.
        /// </summary>
        public VJRepl.vjreplDataTable GetVjreplByShopTxnt(string shop, string txnt)
        {
            dsrepl.vjreph.Clear();
            dsrepl.vjrepl.Clear();
            ad.FillByShopTxnt(dsrepl.vjrepl, shop, txnt);

            VJRepl.vjreplDataTable rdt = dsrepl.vjrepl;
            return rdt;
        }

        /// <summary>
        /// Calls the same procedure as GetM18ReplSummary with a final flag of 'Y'. That flag is the
        /// only difference between the two methods.
        /// </summary>
        public DataSet GetM18NewSummary(string shop, string txnt)
        {
            string Sql = "es_vj_M18_GenNewSummary '" + SqlText(shop) + "','" + SqlText(txnt) + "','Y'";
            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        /// <summary>
        /// 同步原始单
        /// </summary>
        public DataSet GetM18ReplSummary(string shop, string txnt)
        {
            // Same procedure and arguments as GetM18NewSummary, but with the last flag set to 'N'.
            string Sql = "es_vj_M18_GenNewSummary '" + SqlText(shop) + "','" + SqlText(txnt) + "','N'";
            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GetShopList()
        {
            string Sql = "es_vj_GetShopList";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        /// <summary>
        /// Runs es_vj_CompleteSKUN and discards any scalar it returns. SaveVjreph runs the same
        /// procedure after it saves its lines.
        /// </summary>
        public void CompleteSKUN(string shop, string newTxnt)
        {

            string Sql = "es_vj_CompleteSKUN '" + SqlText(shop) + "','" + SqlText(newTxnt) + "'";

            DBClient.GetScalar(Sql);

        }

        /// <summary>
        /// Asks the database for a new transaction for the shop. Whatever result sets the procedure
        /// produces are returned unread.
        /// </summary>
        public DataSet GenNewReplhTxnt(string shop)
        {
            System.Data.DataSet ret = DBClient.GetDBData("es_vj_newtxnt '" + SqlText(shop) + "'");
            return ret;
        }

        public System.Data.DataSet GetRephInfo(string shop, string txnt)
        {
            string Sql = "es_vj_getreph '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet retDs = DBClient.GetDBData(Sql);
            return retDs;
        }

        public DataSet GenNewSummary(string shop, string txnt)
        {
            string Sql = "es_vj_GenNewSummary_t '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GenNewInfo(string shop, string txnt)
        {
            string Sql = "";

             Sql = "es_vj_GenNewInfo '" + SqlText(shop) + "','" + SqlText(txnt) + "'";


            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GenNewInfoForVJ(string shop, string txnt)
        {
            string Sql = "es_vj_GenNewInfoForVJ '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GenReplish(string shop, string txnt)
        {
            string Sql = "es_vj_GenReplish '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        /// <summary>
        /// Chooses a procedure by shop code, then appends the escaped shop and transaction. For
        /// CID02 and CIA02, cid2 true overrides type; otherwise type 0 and type 1 pick two
        /// variants, and any other value (for example 2 or -1) picks the third. type and cid2 have
        /// no effect for the other listed shops.
        /// </summary>
        public DataSet GenProductsInfo(string shop, string txnt, int type = 0, bool cid2 = false)
        {
            string Sql = "";

            if (shop == "CA138")
            {
                    Sql = "es_vj_yihaodianProduct";
            }
            else if (shop == "CID02" || shop == "CIA02")
            {
                if (!cid2)
                {
                    if (type == 0)
                        Sql = "es_vj_amazoneproducts_C";
                    else if (type == 1)
                        Sql = "es_vj_amazoneproducts_S";
                    else
                        Sql = "Es_vj_amazoneproducts_B";
                }
                else
                    Sql = "es_vj_amazoneproducts"; 

            }
            else if (shop == "CID05")
            {
                Sql = "es_vj_YaoDianproducts";
            }
            else if (shop == "CID06")
            {
                Sql = "es_vj_Suningproducts";
            }
            else if (shop == "CID07")
            {
                Sql = "es_vj_GetOKBuyProduct";
            }
            else if (shop == "CID11")
            {
                Sql = "Es_vj_getyougouproduct";
            }

            Sql = Sql + " '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        /// <summary>
        /// This method and the next three each wrap one product-list procedure. Each takes the same
        /// escaped shop and transaction pair and returns the result set unchanged.
        /// </summary>
        public DataSet GenSuningElement(string shop, string txnt)
        {
            string Sql = "es_vj_GetSuningElement '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GenSuningShirt(string shop, string txnt)
        {
            string Sql = "es_vj_getSuningShirtProducts '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GenSunningPants(string shop, string txnt)
        {
            string Sql = "es_vj_getSunningPantsProducts '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GenSunningShoes(string shop, string txnt)
        {
            string Sql = "es_vj_getSunningShoesProducts '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GenSunningHose(string shop, string txnt)
        {
            string Sql = "es_vj_GetSunningHoseProducts '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        /// <summary>
        /// Replaces the unprocessed lines of one transaction with the rows in dt, keeps lines
        /// already marked processed, then runs the completion and header-save procedures. dt must
        /// have toshop, skun and qty columns, and every qty must convert to Int32.
        /// </summary>
        public void SaveVjreph(string shop, string txnt, DataTable dt, bool isUpdate, string remark)
        {
            // Only lines whose vlproc is not 'Y' are deleted. Processed lines survive and are
            // reloaded next, so a dt row that matches one of them by target shop and SKU is
            // skipped and the stored quantity stays as it is.
            string Sql = "delete vjrepl where vlshop='" + SqlText(shop) + "' and vltxnt='" + SqlText(txnt) + "' and vlproc<>'Y'";
            DBClient.GetScalar(Sql);

            // The reload comes after the delete so that the in-memory table matches the database
            // and FindBy sees only the surviving rows.
            VJRepl.vjreplDataTable rdt = GetVjreplByShopTxnt(shop, txnt);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                string toshop = row["toshop"].ToString();
                string sku = row["skun"].ToString();
                int quty = Convert.ToInt32(row["qty"]);

                // Looks up the key of shop, transaction, target shop and SKU. A second dt row with
                // the same toshop and skun finds the row added for the first one and is ignored,
                // so quantities are not summed here, unlike in the Import*Txnt methods.
                VJRepl.vjreplRow rRow = rdt.FindByvlshopvltxntvltshpvlskun(shop, txnt, toshop, sku);

                if (rRow == null)
                {
                    rRow = rdt.NewvjreplRow();
                    rRow.vlshop = shop;
                    rRow.vltxnt = txnt;
                    rRow.vltshp = toshop;
                    rRow.vlskun = sku;
                    rRow.vlquty = quty;
                    rdt.AddvjreplRow(rRow);
                }
            }
            // Sends the new rows to the database as inserts. This must happen before the two
            // procedures below, which are called with the same shop and transaction.
            ad.Update(rdt);


            Sql = "es_vj_CompleteSKUN '" + SqlText(shop) + "','" + SqlText(txnt) + "'";
            DBClient.GetScalar(Sql);

            // isUpdate true sends 'Y' and false sends an empty string. The remark goes out as an
            // N-prefixed literal so that non-ASCII text keeps its characters.
            Sql = "es_vj_savereph '" + SqlText(shop) + "','" + SqlText(txnt) + "','" + (isUpdate ? "Y" : "") + "',N'" + SqlText(remark) + "'";
            DBClient.GetScalar(Sql);
        }

        /// <summary>
        /// Maps each uid from the sheet to an internal SKU in vjskun. The whole vjskun table is
        /// loaded, rows are added or updated in memory, all of them are saved with one Update, and
        /// then es_vj_FillUnskun runs for the shop.
        /// </summary>
        public void ImportSku(string shop, string fileName)
        {
            DataSet dsSku = ImportSkunByExcel(fileName, shop);

            DALRAFEN.VJSkunTableAdapters.vjskunTableAdapter ad = new DALRAFEN.VJSkunTableAdapters.vjskunTableAdapter();
            VJSkun ds = new VJSkun();

            ad.Fill(ds.vjskun);
            VJSkun.vjskunDataTable dt = ds.vjskun;
            for (Int32 i = 0; i < dsSku.Tables[0].Rows.Count; i++)
            {
                DataRow row = dsSku.Tables[0].Rows[i];

                string uid = row["uid"].ToString();
                string gsku = row["giosku"].ToString();
                // Rows with a blank giosku are skipped, so they neither add nor change a mapping.
                if (gsku.Trim().Length == 0) continue;

                VJSkun.vjskunRow sRow;

                // The lookup is by uid alone, not by shop. An existing row for that uid is
                // updated, and its vjshop is overwritten with this shop.
                sRow = dt.FindByvjjsku(uid);

                if (sRow == null)
                {
                    sRow = dt.NewvjskunRow();

                    sRow.vjjsku = uid;
                    // For CIA02, CID02 and CID01 the name comes from the parent_asin column; for
                    // CID01, ImportSkunByExcel fills that column from the sid header. Every other
                    // shop gets an empty name.
                    sRow.vjname = shop.Equals("CIA02") || shop.Equals("CID02") ||shop.Equals("CID01")? row["parent_asin"].ToString(): "";
                    if (shop != "CID07")
                    {
                        // Except for CID07, the first 8 characters of giosku are looked up. A
                        // match gives that style followed by the last 4 characters. With no match,
                        // for example, ABCDEFGH1234 becomes ABCDEFGH0011234. CID07 stores giosku
                        // exactly as read.
                        DataTable dtPhoto = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(SystemFunction.Left(gsku, 8)) + "'", Settings.Default.eshopConnectionString).Tables[0];

                        if (dtPhoto.Rows.Count > 0)
                        {
                            sRow.vjgsku = dtPhoto.Rows[0][0].ToString().Trim() + SystemFunction.Right(gsku, 4);
                        }
                        else
                            sRow.vjgsku = SystemFunction.Left(gsku, 8) + "001" + SystemFunction.Right(gsku, 4);
                    }
                    else
                    {
                        sRow.vjgsku = gsku;
                    }

                    sRow.vjshop = shop;

                    dt.AddvjskunRow(sRow);
                }

                else
                {
                    sRow.vjname = shop.Equals("CIA02") || shop.Equals("CID02") || shop.Equals("CID01") ? row["parent_asin"].ToString() : "";
                    if (shop != "CID07")
                    {
                        DataTable dtPhoto = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(SystemFunction.Left(gsku, 8)) + "'", Settings.Default.eshopConnectionString).Tables[0];

                        if (dtPhoto.Rows.Count > 0)
                        {
                            sRow.vjgsku = dtPhoto.Rows[0][0].ToString().Trim() + SystemFunction.Right(gsku, 4);
                        }
                        else
                            sRow.vjgsku = SystemFunction.Left(gsku, 8) + "001" + SystemFunction.Right(gsku, 4);
                    }
                    else
                        sRow.vjgsku = gsku;

                    sRow.vjshop = shop;

                }
            }
            // One Update writes every added and changed row after the loop. An exception in a
            // lookup midway therefore stops the method before anything is written to vjskun.
            ad.Update(dt);

            // Runs after the mapping rows are saved and receives only the shop code.
            DBClient.NonQuery("es_vj_FillUnskun '" + SqlText(shop) + "'");



        }

        /// <summary>
        /// Returns the trimmed first cell read over the eshop connection. Unlike checkskun, an
        /// empty value comes back as an empty string, not null. At least one row must come back.
        /// </summary>
        public string getAmzLTxnt(string shop, string po)
        {
            string sql = "es_vj_amazon_getltxnt '" + SqlText(shop) + "','" + SqlText(po) + "'";
            string ret = string.Empty;
            ret = DBClient.GetDBData(sql, Settings.Default.eshopConnectionString).Tables[0].Rows[0][0].ToString().Trim();
            return ret;
        }

        /// <summary>
        /// Returns one pair per result row, with toshop as Key and ptxnt as Value, both trimmed. A
        /// null DataSet or zero rows gives null rather than an empty list. A list holds the pairs,
        /// so row order and duplicate toshop values are kept.
        /// </summary>
        public List<KeyValuePair<string, string>> getpickhead(string shop, string atxnt)
        {
            List<KeyValuePair<string, string>> ret = new List<KeyValuePair<string, string>>();
            string connectionstring = Settings.Default.eshopConnectionString;
            string sql = "es_vj_amazone_getpickhead '" + SqlText(shop) + "','" + SqlText(atxnt) + "'";
            DataSet ds = DBClient.GetDBData(sql, connectionstring);
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                ret = null;
            }
            else
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    KeyValuePair<string, string> oo = new KeyValuePair<string, string>(ds.Tables[0].Rows[i]["toshop"].ToString().Trim(), ds.Tables[0].Rows[i]["ptxnt"].ToString().Trim());
                    ret.Add(oo);
                }
            }
            
            return ret;
        }

        /// <summary>
        /// The connection is chosen from the warehouse code, not from the eshop setting. The result
        /// is returned only when the first row's khupdt is 'Y' after trimming; any other value
        /// returns null. The first table must contain at least one row.
        /// </summary>
        public DataSet getpicklist(string warehouse ,string ptxnt,string toshop)
        {
            DataSet retds = new DataSet();
            string connectionstring = DBConnectString.GetConnectionByShop(warehouse);
            string sql = "es_vj_amazon_getpicklist '" + SqlText(warehouse) + "','" + SqlText(ptxnt) + "','" + SqlText(toshop) + "'";
            retds = DBClient.GetDBData(sql,connectionstring);
            if (  retds.Tables[0].Rows[0]["khupdt"].ToString().Trim() != "Y")
            {
                return null;
            }
            return retds;

        }

        public DataSet GenAmazonRefID(string shop, string txnt)
        {
            string Sql = "es_vj_GetAmazonRefID '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }

        public DataSet GetProductDetailDesc(string styl,string colr)
        {
            string Sql = "PaiPai_Product_GetDetailDesc '" + SqlText(styl) + "','" + SqlText(colr) + "'";

            DataSet retDs = DBClient.GetDBData(Sql);

            return retDs;
        }


        public DataSet GetVjSkun(string shop, string style, string parentAsin)
        {
            string Sql = "es_vj_GetSkun '" + SqlText(shop) + "','" + SqlText(style) + "','" + SqlText(parentAsin) + "'";
            DataSet retDs = DBClient.GetDBData(Sql);
            return retDs;
        }

        /// <summary>
        /// Runs the same call as GetVjSkun and returns only its first table.
        /// </summary>
        public DataTable GetVjSkundt(string shop, string style, string parentAsin)
        {
            string Sql = "es_vj_GetSkun '" + SqlText(shop) + "','" + SqlText(style) + "','" + SqlText(parentAsin) + "'";
            DataTable retDt = DBClient.GetDBData(Sql).Tables[0];
            return retDt;
        }

        /// <summary>
        /// Reads style and matching-style pairs from the sheet and stages them on the eshop
        /// connection with SaveCacheTable. The integer id that comes back is the only link between
        /// the staged rows and the procedure, and it is sent unquoted. The procedure itself runs on
        /// DBClient's default connection.
        /// </summary>
        public DataSet GetParenAsin(string shop, string fileName)
        {
            DataSet ds = this.ImportExcel(fileName);
            string cstring = Settings.Default.eshopConnectionString;

            int dtid = SystemFunction.SaveCacheTable(ds.Tables[0], cstring);

            string Sql = "es_vj_GetParentAsin " + dtid.ToString() + ",'" + SqlText(shop) + "'";

            return DBClient.GetDBData(Sql);
        }

        /// <summary>
        /// AlterProductName, AlterProductDescription and amazondomainhtml follow one pattern. Each
        /// stages the table on the eshop connection, then calls a procedure with the escaped shop
        /// first and the numeric cache id second.
        /// </summary>
        public DataSet AlterProductName(string shop, DataTable dtStyle)
        {
            string cstring = Settings.Default.eshopConnectionString;

            int dtid = SystemFunction.SaveCacheTable(dtStyle, cstring);

            string Sql = "es_vj_AlterProductName '" + SqlText(shop) + "'," + dtid.ToString();

            return DBClient.GetDBData(Sql);
        }

        public DataSet AlterProductDescription(string shop, DataTable dtStyle)
        {
            string cstring = Settings.Default.eshopConnectionString;

            int dtid = SystemFunction.SaveCacheTable(dtStyle, cstring);

            string Sql = "es_vj_AlterProductDescription '" + SqlText(shop) + "'," + dtid.ToString();

            return DBClient.GetDBData(Sql);
        }

        /// <summary>
        /// Stages the two tables separately and sends both ids as quoted strings after the shop.
        /// The first id belongs to dt1 and the second to dt2, so the argument order matters.
        /// </summary>
        public DataSet MatchStyle(string shop, DataTable dt1, DataTable dt2)
        {
           
        
            string cstring = Settings.Default.eshopConnectionString;

            int dtid1 = SystemFunction.SaveCacheTable(dt1, cstring);

            int dtid2 = SystemFunction.SaveCacheTable(dt2, cstring);

            string Sql = "ex_vj_MatchStyle '" + SqlText(shop) + "','" + dtid1.ToString() + "','" + dtid2.ToString() + "'";

            return DBClient.GetDBData(Sql);
        }

        public DataSet GetDetailHtmlTop(string style)
        {
            string Sql = "es_vj_GetDetailHtmlTop '" + SqlText(style) + "'";
            return DBClient.GetDBData(Sql);
        }

        /// <summary>
        /// Returns false only when the first cell is exactly "1", and the value is not trimmed. "
        /// 1", an empty string or any other value returns true.
        /// </summary>
        public bool checksaveAmzReph_ID(string shop, string vtxnt, string atxnt)
        {
            bool retBool = false;
            string cstring = Settings.Default.eshopConnectionString;
            string Sql = "es_vj_amazon_checkid '" + SqlText(shop) + "','" + SqlText(vtxnt) + "','" + SqlText(atxnt) + "'";
            string ret = DBClient.GetDBData(Sql, cstring).Tables[0].Rows[0][0].ToString();
            if (ret == "1") retBool = false;
            else retBool = true;
            return retBool;
        }

        /// <summary>
        /// Runs the procedure over the eshop connection and ignores its result.
        /// </summary>
        public void SavePOsendzore(string shop, string txnt)
        {
            string cstring = Settings.Default.eshopConnectionString;
            string Sql = "es_vj_amazon_saveposendzore '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            DBClient.GetDBData(Sql, cstring);

        }

        public DataSet amazondomainhtml(string shop, DataTable dtStyle)
        {
            string cstring = Settings.Default.eshopConnectionString;

            int dtid = SystemFunction.SaveCacheTable(dtStyle, cstring);

            string Sql = "es_vj_amazon_pcid '" + SqlText(shop) + "'," + dtid.ToString();

            return DBClient.GetDBData(Sql);
        }

        /// <summary>
        /// Passes 'A' as a second argument to es_photojob_getstyle, unlike the SKU conversions
        /// elsewhere, and returns the trimmed first cell. With no row it falls back to the first 8
        /// characters plus "001", so ABCDEFGH1234 gives ABCDEFGH001.
        /// </summary>
        public string GetAmazonTrueStyleID(string style)
        {
            string ret = "";
            DataTable dt = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(style) + "','A'", Settings.Default.eshopConnectionString).Tables[0];
            if (dt.Rows.Count > 0)
            {
                ret = dt.Rows[0][0].ToString().Trim();
            }
            else
                ret = SystemFunction.Left(style, 8) + "001";
            return ret;
        }

        public void Amzrepltemp(string shop, string fileName)
        {
            DataSet ds = ImportCID02Excel(fileName);

            // Only the detail table (PO, SKU, quantity and price per line) is staged. Copy
            // detaches it from ds so it can be passed on by itself.
            DataTable dt = ds.Tables[1].Copy();

            string cstring = Settings.Default.eshopConnectionString;
            int tid= SystemFunction.SaveCacheTable(dt, cstring);

            string Sql = "es_vj_amz_GenReph_temp "+tid.ToString();
            DBClient.GetDBData(Sql, cstring);
        }

        /// <summary>
        /// Imports each PO found in the sheet. es_vj_amz_CheckReph is asked about the shop and file
        /// name, and only an answer of "N" leads to staging that PO's lines and creating its
        /// document.
        /// </summary>
        public void AmzReplImport(string shop, string fileName)
        {
            DataSet ds = ImportCID02Excel(fileName);
            foreach (DataRow row in ds.Tables[0].Rows)
            {


                string dPO = row["colPPO"].ToString();
                string file = row["colFile"].ToString();

                DataSet ds1 = DBClient.GetDBData("es_vj_amz_CheckReph '" + SqlText(shop) + "',N'" + SqlText(file) + "'");
                if (ds1.Tables[0].Rows[0][0].ToString() == "N")
                {
                    // Every PO row in Tables[0] was added together with at least one detail row,
                    // so this Select always returns rows, and CopyToDataTable, which throws on an
                    // empty sequence, gets data.
                    DataRow[] dRows = ds.Tables[1].Select("colDPO='" + dPO + "'");

                    // Clone copies the schema without any rows, and Merge then brings in the
                    // selected rows. The result is a table holding only this PO's lines, with the
                    // detail columns.
                    DataTable dt = ds.Tables[1].Clone();

                    dt.Merge(dRows.CopyToDataTable<DataRow>());

                    string cstring = Settings.Default.eshopConnectionString;
                    int dtid = SystemFunction.SaveCacheTable(dt, cstring);
                    string Sql = "es_vj_amz_GenReph '" + SqlText(shop) + "','" + SqlText(dPO) + "',N'" + SqlText(file) + "'," + dtid.ToString();
                    DBClient.GetDBData(Sql);

                }

            }

        }

        /// <summary>
        /// 比普通的分货单导入多了很多字段
        /// </summary>
        public string AmzReplImport_EDI(string shop, string fileName)
        {
            // Follows the same flow as AmzReplImport but reads an EDI XML file. It also sends the
            // header's creation date, purchaser ID and address as extra arguments, with the
            // address as an N literal.
            DataSet ds = ImportCID02_EDI(fileName);
            string dPO = "";
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                dPO = row["colPPO"].ToString();
                string file = row["colFile"].ToString();
                string createdate = row["createdate"].ToString();
                string createID = row["createID"].ToString();
                string addr = row["addr"].ToString();

                DataSet ds1 = DBClient.GetDBData("es_vj_amz_CheckReph '" + SqlText(shop) + "',N'" + SqlText(file) + "'");
                if (ds1.Tables[0].Rows[0][0].ToString() == "N")
                {
                    DataRow[] dRows = ds.Tables[1].Select("colDPO='" + dPO + "'");

                    DataTable dt = ds.Tables[1].Clone();

                    dt.Merge(dRows.CopyToDataTable<DataRow>());

                    string cstring = Settings.Default.eshopConnectionString;
                    int dtid = SystemFunction.SaveCacheTable(dt, cstring);
                    string Sql = "es_vj_amz_GenReph '" + SqlText(shop) + "','" + SqlText(dPO) + "',N'" + SqlText(file) + "'," + dtid.ToString() + ",'" + SqlText(createdate) + "','" + SqlText(createID) + "',N'" + SqlText(addr) + "'";
                    DBClient.GetDBData(Sql);

                }

            }

            // Returns the PO of the last header row, whether or not that PO was imported. Returns
            // an empty string when the file had no detail entries.
            return dPO;

        }
        /// <summary>
        /// 调用EDI接口产生确认单xml
        /// </summary>
        /// <param name="shop">店铺</param>
        /// <param name="path">生成目录</param>
        /// <param name="POname">PO单号</param>
        /// <param name="errmsg">错误信息</param>
        public string AmzComfirmPO_EDI(string shop, string path, string POname, ref string errmsg)
        {
            // The result tables are used by position: 0 holds the status, 1 a consistency flag, 2
            // the lines and 3 the header values. The query runs over the eshop connection.
            DataSet ds = DBClient.GetDBData("ES_VJ_amazon_newGetPOComfirm '" + SqlText(shop) + "','" + SqlText(POname) + "'", Settings.Default.eshopConnectionString);
            string retCheck = ds.Tables[0].Rows[0][0].ToString().Trim();
            // Status "1" stops before any XML is built and is returned along with a message. Any
            // other status continues and is itself returned at the end.
            if (retCheck == "1")
            {

                errmsg = "该PO单还没有生成分货单号!错误";
                return retCheck;
            }
            // An "N" flag only sets errmsg. The document is still built and saved, so the caller
            // gets both a message and a file.
            if (ds.Tables[1].Rows[0][0].ToString().Trim() == "N")
            {
                errmsg = "该PO单包含数据不一";
            }

            XmlDocument XmlDoc = new XmlDocument();
            XmlElement root = null;
            XmlElement node1 = null;
            XmlElement node2 = null;
            XmlElement node3 = null;
            XmlElement node = null;

            DateTime dt = System.DateTime.Now;

            string supplierid = "WELLATIX";
            string filename = "";

            // The supplier ID and the file prefix depend only on whether the path text contains
            // "WELLATIX". Every other path gets AAY0Z.
            if (path.Contains("WELLATIX"))
            {
                // The file ID is prefix + timestamp to the second + PO. For example,
                // "POA_WELLATIX_20240101093000" followed by the PO number. Two calls in the same
                // second for the same PO produce the same name.
                filename = "POA_WELLATIX_" + dt.ToString("yyyyMMddHHmmss") + POname;
                supplierid = "WELLATIX";
            }
            else
                {
                filename = "POA_AAY0Z_" + dt.ToString("yyyyMMddHHmmss") + POname;
                supplierid = "AAY0Z";
            }
            


            // The declaration names GB2312, and XmlDocument.Save writes the file in the encoding
            // named there. The Chinese element names and text are stored in that encoding.
            XmlNode head = XmlDoc.CreateXmlDeclaration("1.0", "GB2312", null);
            XmlDoc.AppendChild(head);
            root = XmlDoc.CreateElement("采购确认单据信息"); //创建一个根节点
            XmlDoc.AppendChild(root); //将上面创建的根节点添加到文档的根元素下

            node1 = XmlDoc.CreateElement("传送标题");
            node = XmlDoc.CreateElement("数据标识");
            node.InnerText = "Title";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("传送文件ID");
            node.InnerText = filename;
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("传送标识");
            node.InnerText = "首次";
            node1.AppendChild(node);

            node = XmlDoc.CreateElement("数据传送方");
            node.InnerText = "示例贸易(示例品牌)";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("数据接收方");
            node.InnerText = "示例商城有限公司";
            node1.AppendChild(node);

            node = XmlDoc.CreateElement("供货商ID");
            node.InnerText = supplierid;
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("供货商名称");
            node.InnerText = "示例贸易(示例品牌)";
            node1.AppendChild(node);

            node = XmlDoc.CreateElement("采购商ID");
            // Purchaser values and counts come from the first row of table 3. The same qty value
            // fills both the record count here and the variety total in the catalogue block below.
            node.InnerText = ds.Tables[3].Rows[0]["ID"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("采购商名称");
            node.InnerText = ds.Tables[3].Rows[0]["nid"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("传送记录数量");
            node.InnerText = ds.Tables[3].Rows[0]["qty"].ToString();
            node1.AppendChild(node);

            node = XmlDoc.CreateElement("数据产生时间");
            node.InnerText = dt.ToString("yyyy-MM-dd HH:mm:ss");
            node1.AppendChild(node);


            root.AppendChild(node1);

            node1 = XmlDoc.CreateElement("采购确认单据总目");

            node = XmlDoc.CreateElement("数据标识");
            node.InnerText = "Order Catalogue";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("单据号码");
            node.InnerText = ds.Tables[3].Rows[0]["po"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("合计品种");
            node.InnerText = ds.Tables[3].Rows[0]["qty"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("合计数量");
            node.InnerText = ds.Tables[3].Rows[0]["total"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("总实际金额");
            node.InnerText = ds.Tables[3].Rows[0]["smoney"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("备注");
            node.InnerText = "";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("采购日期");
            node.InnerText = ds.Tables[3].Rows[0]["createdate"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("采购依据");
            node.InnerText = "";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("采购人");
            node.InnerText = "示例商城";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("收货地址");
            node.InnerText = "";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("运输方式");
            node.InnerText = "";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("到站");
            node.InnerText = "";
            node1.AppendChild(node);

            root.AppendChild(node1);

            foreach (DataRow row in ds.Tables[2].Rows)
            {
                node2 = XmlDoc.CreateElement("采购确认单据细目");

                node3 = XmlDoc.CreateElement("数据标识");
                node3.InnerText = "Order";
                node2.AppendChild(node3);
                node3 = XmlDoc.CreateElement("商品代码");
                node3.InnerText = row["rasin"].ToString();
                node2.AppendChild(node3);
               
                node3 = XmlDoc.CreateElement("供货商商品ID");
                node3.InnerText = row["rbarc"].ToString();
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("商品名称");
                node3.InnerText = row["rname"].ToString();
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("单据号码");
                node3.InnerText = row["rtxnt"].ToString();
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("数量");
                // Lines whose rtype is OS report the ordered quantity roqty, and every other type
                // reports rpqty. roqty is still written separately as the ordered quantity.
                node3.InnerText = row["rtype"].ToString() == "OS" ? row["roqty"].ToString() : row["rpqty"].ToString();
                node2.AppendChild(node3); 

                node3 = XmlDoc.CreateElement("销售单价");
                // rcost is parsed as a decimal in the current culture and written with two
                // decimals, so 12.5 becomes 12.50. A blank or non-numeric rcost throws.
                node3.InnerText = decimal.Parse(row["rcost"].ToString()).ToString("f2");
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("订货数量");
                node3.InnerText = row["roqty"].ToString();
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("应答代码");
                node3.InnerText = row["rtype"].ToString();
                node2.AppendChild(node3);

                root.AppendChild(node2);
            }

             
            // The output folder is the directory of path with every COMFIRM in it replaced by
            // UPLOAD. For example, a path of X\COMFIRM\po.xml saves to X\UPLOAD\ plus the file ID
            // and .xml. That folder must already exist.
            FileInfo fi = new FileInfo(path);

            string frmfolder = fi.DirectoryName.Replace("COMFIRM", "UPLOAD")+"\\";

            XmlDoc.Save(frmfolder + filename + ".xml");
            return retCheck;

        }
        /// <summary>
        /// 保存发货单xml
        /// </summary>
        public void AmzSendComfirmPO_EDI(string shop, string path, string POname, ref string errmsg)
        {
            // Builds the shipping notice from the same procedure as AmzComfirmPO_EDI, using two
            // more tables: 4 for the document number and 5 for the package lines.
            DataSet ds = DBClient.GetDBData("ES_VJ_amazon_newGetPOComfirm '" + SqlText(shop) + "','" + SqlText(POname) + "'", Settings.Default.eshopConnectionString);
            // Status "1" returns with an error message, and status "2" returns with errmsg
            // cleared. Neither writes a file.
            if (ds.Tables[0].Rows[0][0].ToString().Trim() == "1")
            {

                errmsg = "该PO单还没有生成分货单号!错误";
                return;
            }
            if(ds.Tables[0].Rows[0][0].ToString().Trim() == "2")
            {
                errmsg = "";
                return;
            }

            // As in the confirmation method, an "N" flag only sets a message. A later check can
            // overwrite that message, and if no later check stops the method, the file is still
            // written.
            if (ds.Tables[1].Rows[0][0].ToString().Trim() == "N")
            {
                errmsg = "该PO单包含数据不一";
            }

            // Status "4" is checked after the flag, so its message replaces the flag's message.
            if (ds.Tables[0].Rows[0][0].ToString().Trim() == "4")
            {
                errmsg = "错误";
                return;
            }

            DateTime senddate = DateTime.Parse(ds.Tables[3].Rows[0]["senddate"].ToString());

            // The planned send time must be more than 12 hours ahead. With senddate at 20:00 and
            // now at 09:00 on the same day, 20:00 minus 12 hours is 08:00, which is before 09:00,
            // so the method stops with an error. senddate is parsed from text in the current
            // culture.
            if (senddate.AddHours(-12) < DateTime.Now)
            {
                errmsg = "该PO单的预约发货日期有误!错误";
                return;
            }

            XmlDocument XmlDoc = new XmlDocument();
            XmlElement root = null;
            XmlElement node1 = null;
            XmlElement node2 = null;
            XmlElement node3 = null;
            XmlElement node = null;
    

            DateTime dt = System.DateTime.Now;

            DataTable dtdel = ds.Tables[4];

            string docID = "";
            // docID comes from the first row of table 4, which must exist.
            docID = dtdel.Rows[0]["ttxnt"].ToString();

            string supplierid = "WELLATIX";
            string filename = "";

            if (path.Contains("WELLATIX"))
            {
                filename = "ASN_WELLATIX_" + dt.ToString("yyyyMMddHHmmss") + POname;
                supplierid = "WELLATIX";
            }
            else
            {
                filename = "ASN_AAY0Z_" + dt.ToString("yyyyMMddHHmmss") + POname;
                supplierid = "AAY0Z";
            }
            XmlNode head = XmlDoc.CreateXmlDeclaration("1.0", "GB2312", null);
            XmlDoc.AppendChild(head);
            root = XmlDoc.CreateElement("发货单据信息"); //创建一个根节点
            XmlDoc.AppendChild(root); //将上面创建的根节点添加到文档的根元素下

            node1 = XmlDoc.CreateElement("传送标题");
            node = XmlDoc.CreateElement("数据标识");
            node.InnerText = "Title";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("传送文件ID");
            node.InnerText = filename;
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("供货商ID");
            node.InnerText = supplierid;
            node1.AppendChild(node);
            root.AppendChild(node1);

            node1 = XmlDoc.CreateElement("发货单据总目");

            node = XmlDoc.CreateElement("单据号码");
            node.InnerText = docID;
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("采购依据");
            node.InnerText = ds.Tables[3].Rows[0]["po"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("发货日期");
            node.InnerText = senddate.ToString("yyyy-MM-dd");
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("收货地址及单位");
            node.InnerText = ds.Tables[3].Rows[0]["address"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("件数");
            node.InnerText = ds.Tables[3].Rows[0]["total"].ToString();
            node1.AppendChild(node);
            
            node = XmlDoc.CreateElement("发货总体积");
            // Total volume is written as 0.09 times BoxCount, formatted as a double, so 10 boxes
            // give 0.9. BoxCount must parse as an int.
            node.InnerText = (0.09 * int.Parse(ds.Tables[3].Rows[0]["BoxCount"].ToString())).ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("发货总重量");
            node.InnerText = ds.Tables[3].Rows[0]["weight"].ToString();
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("供货商联系人");
            node.InnerText = "示例联系人";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("供货商联系人电话");
            node.InnerText = "000-00000000";
            node1.AppendChild(node);
            node = XmlDoc.CreateElement("发货地址");
            node.InnerText = "示例省示例市示例区示例路1号示例仓库网上商店";
            node1.AppendChild(node);


            root.AppendChild(node1);

            // This element goes directly under the root, after the header block and outside it.
            node = XmlDoc.CreateElement("数据产生时间");
            node.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            root.AppendChild(node);

            // Only lines with rtype AC are shipped, and each one reports rpqty as its quantity.
            DataRow[] dr = ds.Tables[2].Select("rtype='AC'");

            foreach (DataRow row in dr)
            {
                node2 = XmlDoc.CreateElement("发货单据细目");
                
                node3 = XmlDoc.CreateElement("供货商商品ID");
                node3.InnerText = row["rbarc"].ToString();
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("销售单价");
                node3.InnerText = decimal.Parse(row["rcost"].ToString()).ToString("f2");
                node2.AppendChild(node3);


                node3 = XmlDoc.CreateElement("数量");
                node3.InnerText = row["rpqty"].ToString();
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("采购依据");
                node3.InnerText = row["rtxnt"].ToString();
                node2.AppendChild(node3);

                node3 = XmlDoc.CreateElement("包号信息");
                
                // Gets the package rows for this line's rosku, sorted by odtxnt and then odcart.
                // With no match, the package-info element is left empty.
                DataRow[] pk = ds.Tables[5].Select("odskun='" + row["rosku"].ToString() + "'", "odtxnt,odcart");
                for (int i = 0; i < pk.Length; i++)
                {
                    node = XmlDoc.CreateElement("包号明细");
                    node1 = XmlDoc.CreateElement("包号");
                    // The package number is characters 2–4 of odtxnt, then odtxnt from index 6 on,
                    // then odcart from index 3 on. For example, odtxnt P1234567 and odcart CTN0005
                    // give 123 + 67 + 0005 = 123670005. odtxnt needs at least 6 characters and
                    // odcart at least 3, or Substring throws.
                    node1.InnerText = pk[i]["odtxnt"].ToString().Substring(1, 3) + pk[i]["odtxnt"].ToString().Substring(6) + pk[i]["odcart"].ToString().Substring(3);
                    node.AppendChild(node1);
                    node1 = XmlDoc.CreateElement("数量");
                    node1.InnerText = pk[i]["odoqty"].ToString();
                    node.AppendChild(node1);
                    node1 = XmlDoc.CreateElement("采购依据");
                    node1.InnerText = POname;
                    node.AppendChild(node1);
                    node3.AppendChild(node);
                }
                node2.AppendChild(node3);
             
                root.AppendChild(node2);
            }
             
            FileInfo fi = new FileInfo(path);
           
            // Saves under path's directory with SENGDGOODS replaced by UPLOAD, in the same way the
            // confirmation method replaces COMFIRM.
            string frmfolder = fi.DirectoryName.Replace("SENGDGOODS", "UPLOAD") + "\\";

            XmlDoc.Save(frmfolder + filename + ".xml");
             

        }

        public void AmzSavePOComfirm_EDI()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("PO");
            dt.Columns.Add("skun");
            dt.Columns.Add("qty");
        }

        public DataSet GetRephList(string shop)
        {
            string Sql = "es_vj_amz_GetRephList '" + SqlText(shop) + "'";

            return DBClient.GetDBData(Sql);
        }

        public DataSet GetReplDetail(string shop, string txnt)
        {

            string Sql = "es_vj_amz_GetRepl '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            return DBClient.GetDBData(Sql);
        }

        /// <summary>
        /// haveID chooses the _haveID procedure. Both procedures get the arrival date as eight
        /// digits in yyyyMMdd form with no separators, plus the staged table's id. The returned
        /// DataSet is not read.
        /// </summary>
        public void SaveAmzReph(string shop, string txnt,DateTime arriveDate, DataTable dt, string fileName, string toFolder, bool haveID = false)
        {
            string cstring = Settings.Default.eshopConnectionString;

            int tid = SystemFunction.SaveCacheTable(dt, cstring);

            string Sql = string.Empty;
            if (haveID)
                Sql = "es_vj_amz_saveReph_haveID '" + SqlText(shop) + "','" + SqlText(txnt) + "','"+arriveDate.ToString("yyyyMMdd")+"'," + tid.ToString();
            else
                Sql = "es_vj_amz_saveReph '" + SqlText(shop) + "','" + SqlText(txnt) + "','" + arriveDate.ToString("yyyyMMdd") + "'," + tid.ToString();

            DataSet ds = DBClient.GetDBData(Sql);

        }

        /// <summary>
        /// Returns true only when the trimmed first cell is "0". Any other value, including an
        /// empty one, gives false.
        /// </summary>
        public bool CheckamzStatPick(string shop, string txnt)
        {
            bool retBool = false;
            string Sql = "es_vj_amz_CheckStatPick '" + SqlText(shop) + "','" + SqlText(txnt) + "'";

            string ret=DBClient.GetDBData(Sql).Tables[0].Rows[0][0].ToString().Trim();

            if (ret == "0")
                retBool = true;
            else
                retBool = false;

            return retBool;
        }

        /// <summary>
        /// Changes the status through the procedure. Then, for each returned row, it makes sure a
        /// folder named with today's yyyyMMdd exists under tofolder. tofolder is joined without a
        /// separator, so it needs to end with one.
        /// </summary>
        public void ChangeAmzRephToPick(string shop, string vhrhTxnt, string folder, string tofolder)
        {
            string Sql = "es_vj_amz_ChangeStatToPick '" + SqlText(shop) + "','" + SqlText(vhrhTxnt) + "'";
            DataSet ds = DBClient.GetDBData(Sql);

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                string fileName = row["ahfile"].ToString().Trim();

                string[] files = Directory.GetFiles(folder, fileName);

                string folderName = DateTime.Now.ToString("yyyyMMdd");
                if (!Directory.Exists(tofolder + folderName))
                    Directory.CreateDirectory(tofolder + folderName);
            }


            
        }

        /// <summary>
        /// Adds barcode and quantity lines from a fixed-layout sheet to the given transaction, all
        /// under target shop CA199. The new lines merge with the lines already stored for that
        /// transaction.
        /// </summary>
        public void ImportCID08Txnt(string shop, string newtxnt, string fileName)
        {

            VJRepl.vjreplDataTable replTable = GetVjreplByShopTxnt(shop, newtxnt);

            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngMe = null;
            Microsoft.Office.Interop.Excel.Range rngQty = null;
            Microsoft.Office.Interop.Excel.Range rngA1 = null;
            Microsoft.Office.Interop.Excel.Range rng = null;
            _Worksheet sheet = _excelObj.CurrentWorksheet;
            string NewTxnt = string.Empty;

            int pRow = 5;
            int pCol = 4;

            // Searches row 12 for headers until both the barcode and quantity headers are found.
            // Data starts on row 13.
            int nStartRow = 12;

            int colME = -1;
            int colQty = -1;
            rng = sheet.Cells[pRow, pCol];
            if (rng.Text != null)
                NewTxnt = rng.Text.ToString().Trim();

            for (int i = 1; i < sheet.Columns.Count; i++)
            {
                rng = sheet.Cells[nStartRow, i];
                if (rng.Text != null)
                {
                    switch (rng.Text.ToString().ToLower().Trim())
                    {
                        case "商品条形码":
                            colME = i;
                            break;
                        case "数量":
                            colQty = i;
                            break;
                        default:
                            break;

                    }
                    if (colME != -1 && colQty != -1)
                        break;
                }
            }

            int nNextRow = 13;
            for (int i = nNextRow; i < sheet.Rows.Count; i++)
            {
                rngMe = sheet.Cells[i, colME];
                rngQty = sheet.Cells[i, colQty];

                rngA1 = sheet.Cells[i, 1];

                // Reading stops at the row whose first cell reads 合计. There is no blank-row limit
                // here, so without that row the loop runs to the sheet's full row count.
                if (rngA1.Text.ToString().ToLower().Trim() == "合计")
                {
                    break;
                }

                string MerchantSKU = string.Empty;
                // A blank or non-numeric quantity stays -1.
                int QTY = -1;

                if (rngMe.Value2 != null)
                    MerchantSKU = rngMe.Text.ToString().Trim();
                if (rngQty.Value2 != null)
                {
                    string tmp = rngQty.Text.ToString().Trim();
                    if (SystemFunction.IsNumeric(tmp))
                        QTY = Convert.ToInt32(tmp);
                }

                // Lines without a barcode or a numeric quantity are skipped.
                if (MerchantSKU.Length == 0 || QTY == -1)
                    continue;

                string fromShop = "CA199";
                string sku = string.Empty;
                
                // Every barcode is converted with the 8 + "001" + 4 rule and without the style
                // lookup used in ImportSku, so ABCDEFGH1234 becomes ABCDEFGH0011234.
                sku = SystemFunction.Left(MerchantSKU, 8) + "001" + SystemFunction.Right(MerchantSKU, 4);
                    
                // When a line with the same key is already stored, or was added earlier from this
                // file, the quantity is added to it, so two rows of 3 and 2 give 5.
                VJRepl.vjreplRow rp = replTable.FindByvlshopvltxntvltshpvlskun(shop, newtxnt, fromShop, sku);

                if (rp == null)
                {
                    rp = replTable.NewvjreplRow();
                    rp.vlshop = shop;
                    rp.vltxnt = newtxnt;
                    rp.vltshp = fromShop;
                    rp.vlskun = sku;
                    rp.vlquty = QTY;
                    rp.vlnews = "";

                    replTable.AddvjreplRow(rp);
                }
                else
                {
                    rp.vlquty += QTY;
                }

            }


            // Update runs before the workbook is closed. Both happen only if every row was read
            // without an exception.
            ad.Update(replTable);

            _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);

        }

        public void ImportNormalTxnt(string shop, string newtxnt, string fileName)
        {
            // Merges lines into the transaction's stored lines. Each sheet row's FromShop becomes
            // the target shop, and Tnew is kept only when a new line is created.
            VJRepl.vjreplDataTable replTable = GetVjreplByShopTxnt(shop, newtxnt);


            // The first sheet must be named Sheet1. If the OLE DB query fails, DoOleSql passes the
            // provider's error on.
            string strSql = "select * from [Sheet1$]";
            DataSet dsExcel = DoOleSql(strSql, fileName);

            for (Int32 i = 0; i < dsExcel.Tables[0].Rows.Count; i++)
            {
                DataRow row = dsExcel.Tables[0].Rows[i];

                string fromShop = row["FromShop"].ToString();
                string sku = row["Tsku"].ToString();

                Int32 quty = 0;
                // TryParse sets quty to 0 when Tquty is not an integer. Such a row then adds a
                // line with quantity 0, or leaves an existing line's quantity unchanged.
                if (Int32.TryParse(row["Tquty"].ToString(), out quty))
                {

                }
                string news = row["Tnew"].ToString();

                // Duplicate keys, whether in the sheet or already stored, add their quantities
                // together, so 4 stored plus 6 read gives 10.
                VJRepl.vjreplRow rp = replTable.FindByvlshopvltxntvltshpvlskun(shop, newtxnt, fromShop, sku);

                if (rp == null)
                {
                    rp = replTable.NewvjreplRow();
                    rp.vlshop = shop;
                    rp.vltxnt = newtxnt;
                    rp.vltshp = fromShop;
                    rp.vlskun = sku;
                    rp.vlquty = quty;
                    rp.vlnews = news;

                    replTable.AddvjreplRow(rp);
                }
                else
                {
                    rp.vlquty += quty;
                }
            }

            ad.Update(replTable);
        }

        /// <summary>
        /// Imports an automatic replenishment sheet. It reads the start date, end date and position
        /// from column B, rows 3 to 5, and validates the dates. It then merges barcode and quantity
        /// lines into the transaction under CA199, records the dates, generates picking and updates
        /// the order.
        /// </summary>
        public void ImportAutoTxnt(string shop, string newtxnt, string fileName)
        {
            VJRepl.vjreplDataTable replTable = GetVjreplByShopTxnt(shop, newtxnt);


            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngShopID = null;
            Microsoft.Office.Interop.Excel.Range rngGSKU = null;
            Microsoft.Office.Interop.Excel.Range rngA1 = null;
            Microsoft.Office.Interop.Excel.Range rng = null;
            _Worksheet sheet = _excelObj.CurrentWorksheet;
            string BeginDate = string.Empty;
            string EndDate = string.Empty;
            DateTime dt1, dt2;
            string postion = string.Empty;

            int nBeginDateRow = 3;
            int nBeginDateCol = 2;

            int nEndDateRow = 4;
            int nEndDateCol = 2;

            int nPositionRow = 5;
            int nPositionCol = 2;

            rng = sheet.Cells[nBeginDateRow, nBeginDateCol];
            if (rng.Text != null)
            {
                BeginDate = rng.Text.ToString().Trim();
            }

            rng = sheet.Cells[nEndDateRow, nEndDateCol];
            if (rng.Text != null)
            {
                EndDate = rng.Text.ToString().Trim();
            }

            rng = sheet.Cells[nPositionRow, nPositionCol];
            if (rng.Text != null)
            {
                postion = rng.Text.ToString().Trim();
            }

            // Each validation failure closes the workbook without saving before it throws, so the
            // shared Excel adapter does not keep this file open.
            if (BeginDate.Length == 0 || EndDate.Length == 0)
            {
                _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
                throw new Exception("找不到开始时间 或 结束时间， 请检查导入到excel文件");
            }

            if (!SystemFunction.IsDate(BeginDate))
            {
                _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
                throw new Exception("无效开始时间， 请检查导入到excel文件");
            }

            dt1 = Convert.ToDateTime(BeginDate);

            if (!SystemFunction.IsDate(EndDate))
            {
                _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
                throw new Exception("无效结束时间， 请检查导入到excel文件");
            }

            dt2 = Convert.ToDateTime(EndDate);


            int shopidCol = -1;
            int quantyCol = -1;

            int nStartRow = 8;

            // Only columns 1 to 10 of header row 8 are searched, so a header further to the right
            // is not found.
            for (int i = 1; i <= 10; i++)
            {
                rng = sheet.Cells[nStartRow, i];
                if (rng.Text != null)
                {
                    switch (rng.Text.ToString().ToLower().Trim())
                    {
                        case "条形码":
                            shopidCol = i;
                            break;
                        case "数量":
                            quantyCol = i;
                            break;
                        default:
                            break;

                    }
                    if (shopidCol != -1 && quantyCol != -1)
                        break;
                }
            }

            // iBlankRow is never reset. The fifth row with a missing cell, counted across the
            // whole sheet, ends the scan even if data rows lie between the blanks.
            int iBlankRow = 0;
            int nNextRow = nStartRow + 1;
            for (int i = nNextRow; i < sheet.Rows.Count; i++)
            {
                rngShopID = sheet.Cells[i, shopidCol];
                rngGSKU = sheet.Cells[i, quantyCol];

                if (rngShopID.Value2 == null || rngGSKU.Value2 == null)
                {
                    iBlankRow++;
                    if (iBlankRow < 5)
                        continue;
                    else
                        break;
                }

                string ShopID = string.Empty;
                int QTY = -1;

                if (rngShopID.Value2 != null)
                    ShopID = rngShopID.Text.ToString().Trim();
                if (rngGSKU.Value2 != null)
                {
                    string tmp = rngGSKU.Text.ToString().Trim();
                    if (SystemFunction.IsNumeric(tmp))
                        QTY = Convert.ToInt32(tmp);
                }

                // A bad SKU or quantity on any row closes the workbook and throws. Nothing has been
                // saved at that point.
                if (ShopID.Length == 0)
                {
                    _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
                    throw new Exception("行" + i.ToString() + " 无效sku， 请检查导入到excel文件");
                }

                if (QTY == -1)
                {
                    _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
                    throw new Exception("行" + i.ToString() + " 无效件数， 请检查导入到excel文件");
                }

                string fromShop = "CA199";
                string sku = string.Empty;
                // Only 12-character codes are converted, for example ABCDEFGH1234 to
                // ABCDEFGH0011234. Codes of any other length are stored as read.
                if (ShopID.Length == 12)
                    sku = SystemFunction.Left(ShopID, 8) + "001" + SystemFunction.Right(ShopID, 4);
                else
                    sku = ShopID;

                VJRepl.vjreplRow rp = replTable.FindByvlshopvltxntvltshpvlskun(shop, newtxnt, fromShop, sku);

                if (rp == null)
                {
                    rp = replTable.NewvjreplRow();
                    rp.vlshop = shop;
                    rp.vltxnt = newtxnt;
                    rp.vltshp = fromShop;
                    rp.vlskun = sku;
                    rp.vlquty = QTY;
                    rp.vlnews = "";

                    replTable.AddvjreplRow(rp);
                }
                else
                {
                    rp.vlquty += QTY;
                }
            }
            // The workbook is closed and the lines saved before the procedures run. The procedures
            // below receive only the shop, transaction and sheet values.
            _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
            ad.Update(replTable);

            // The dates are written as yyyy-MM-dd HH:mm:ss, whatever the current culture.
            string Sql = "es_vj_UpdateAutoTxnt '" + SqlText(shop) + "', '" + SqlText(newtxnt) + "', '" + dt1.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + dt2.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            DBClient.NonQuery(Sql);

            // Picking is generated after the date range is written and before the order update
            // that receives the position read from the sheet.
            PickingBuilder.Instance.GenPicking(shop, newtxnt, "Y");


            Sql = "es_vj_UpdateOrder '" + SqlText(shop) + "','" + SqlText(newtxnt) + "','" + SqlText(postion) + "'";
            DBClient.NonQuery(Sql);
        }

        /// <summary>
        /// 导入苏宁巴柯分店的条码
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="fileName"></param>
        public void ImportBarCodeForSuNing(string shop, string fileName)
        {
            // Loads the whole vjlsku and vjskun tables and adds or updates each sheet row in both.
            // vjlsku is keyed by shop and internal SKU; vjskun is keyed by the external snsku.
            DataSet dsSku = this.ImportEAN(fileName);

            DALRAFEN.VJLskuTableAdapters.vjlskuTableAdapter ad = new DALRAFEN.VJLskuTableAdapters.vjlskuTableAdapter();
            VJLsku ds = new VJLsku();
            ad.Fill(ds.vjlsku);
            VJLsku.vjlskuDataTable dt = ds.vjlsku;

            DALRAFEN.VJSkunTableAdapters.vjskunTableAdapter ad1 = new DALRAFEN.VJSkunTableAdapters.vjskunTableAdapter();
            VJSkun ds1 = new VJSkun();
            ad1.Fill(ds1.vjskun);
            VJSkun.vjskunDataTable dt1 = ds1.vjskun;
            for (Int32 i = 0; i < dsSku.Tables[0].Rows.Count; i++)
            {
                DataRow row = dsSku.Tables[0].Rows[i];

                string snSku = row["snsku"].ToString();
                string name= row["name"].ToString();
                string skun = row["skun"].ToString();
                string ean = row["ean"].ToString();
                
                // Rows with a blank skun are skipped. ImportEAN has already dropped rows that lack
                // snsku, name or skun.
                if (skun.Trim().Length == 0) continue;
              
                VJLsku.vjlskuRow sRow;

                sRow = dt.FindByvlshopvlgsku(shop, skun);

                if (sRow == null)
                {
                    sRow = dt.NewvjlskuRow();

                    sRow.vlgsku = skun.Trim();
                    sRow.vljsku = snSku.Trim();
                    sRow.vlname = name.Trim();
                    sRow.vljean = ean.Trim();
                    sRow.vlshop = shop;

                    dt.AddvjlskuRow(sRow);

                }

                else
                {
                    sRow.vljsku = snSku.Trim();
                    sRow.vlname = name.Trim();
                    sRow.vljean = ean.Trim();
                    sRow.vlshop = shop;

                }

                // The vjskun mapping always gets an empty name and is assigned to this shop, even
                // if the snsku was mapped under another shop before.
                VJSkun.vjskunRow srow1;
                srow1 = dt1.FindByvjjsku(snSku);
                if (srow1 == null)
                {
                    srow1 = dt1.NewvjskunRow();

                    srow1.vjjsku = snSku;
                    srow1.vjname = "";
                    srow1.vjgsku = skun.Trim();

                    srow1.vjshop = shop;

                    dt1.AddvjskunRow(srow1);
                }
                else
                {
                    srow1.vjname = "";
                    srow1.vjgsku = skun.Trim();

                    srow1.vjshop = shop;

                }

            }
            // vjlsku is saved first, then vjskun, and es_vj_FillUnskun runs last, with just the
            // shop code.
            ad.Update(ds);
            ad1.Update(dt1);
            DBClient.NonQuery("es_vj_FillUnskun '" + SqlText(shop) + "'");

        }

        /// <summary>
        /// Returns one table of uid, giosku and parent_asin read from the current sheet. Header row
        /// 1 is matched without regard to case and with asterisks removed, so *UID matches uid.
        /// </summary>
        private DataSet ImportSkunByExcel(string fileName, string shop)
        {
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();
            dt.Columns.Add("uid");
            dt.Columns.Add("giosku");
            dt.Columns.Add("parent_asin");

            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngFile = null;
            Microsoft.Office.Interop.Excel.Range rng = null;
            Microsoft.Office.Interop.Excel.Range rng1 = null;
            _Worksheet sheet = _excelObj.CurrentWorksheet;

            int nStartRow = 1;

            int uidCol = -1;
            int gioskuCol = -1;
            int parentIDCol = -1;
            int sidCol = -1;

            for (int i = 1; i <= sheet.Columns.Count; i++)
            {
                rng = sheet.Cells[nStartRow, i];
                if (rng.Text != null)
                {
                    switch (rng.Text.ToString().ToLower().Trim().Replace("*", ""))
                    {
                        case "uid":
                            uidCol = i;
                            break;
                        case "giosku":
                            gioskuCol = i;
                            break;
                        case "parent_asin":
                            parentIDCol = i;
                            break;
                        case "sid":
                            sidCol = i;
                            break;
                       }

                    // The header scan stops once the columns this shop needs are known. CID02 and
                    // CIA02 need uid, giosku and parent_asin; CID01 needs uid, giosku and sid;
                    // every other shop needs just uid and giosku.
                    if (shop == "CID02" || shop == "CIA02")
                    {
                        if (uidCol != -1 && gioskuCol != -1 && parentIDCol != -1)
                            break;
                    }
                    else if (shop == "CID01")
                    {
                        if (uidCol != -1 && gioskuCol != -1 && sidCol != -1)
                            break;
                    }
                    else
                    {
                        if (uidCol != -1 && gioskuCol != -1)
                            break;
                    }
                }
            }

            int iBlankRow = 0;
            string uid = string.Empty;
            string giosku = string.Empty;
            string parentID = string.Empty;

            int nNextRow = nStartRow + 1;


            for (int i = nNextRow ; i < sheet.Rows.Count; i++)
            {
                rng = sheet.Cells[i, uidCol];
                rng1 = sheet.Cells[i, gioskuCol];

                if (shop == "CID02" || shop == "CIA02")
                    rngFile = sheet.Cells[i, parentIDCol];
                else if (shop == "CID01")
                    rngFile = sheet.Cells[i, sidCol];

                // A row missing uid or giosku counts as blank. The fifth such row, counted across
                // the whole sheet, ends reading.
                if (rng.Value2 == null || rng1.Value2 == null )
                {
                    iBlankRow++;
                    if (iBlankRow < 5)
                        continue;
                    else
                        break;
                }

                if (rng.Value2 != null)
                    uid = rng.Text.ToString().Trim();

                if (rng1.Value2 != null)
                    giosku = rng1.Text.ToString().Trim();

                // parentID is cleared for each row, so an empty parent cell stays empty.
                parentID = string.Empty;
                if (shop == "CID02" || shop == "CIA02")
                {
                        if (rngFile.Value2 != null)
                            parentID = rngFile.Text.ToString().Trim();
                }
                else if (shop == "CID01")
                {
                        if (rngFile.Value2 != null)
                            parentID = rngFile.Text.ToString().Trim();
                }

                // Only CID02 and CIA02 require a parent value. For CID01 the sid goes into
                // parent_asin and may be empty, and every other shop always gets an empty
                // parent_asin.
                if ((shop == "CID02" || shop == "CIA02") && (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(giosku)
                    || string.IsNullOrEmpty(parentID)))
                    continue;


                DataRow dr = dt.NewRow();
                dr["uid"] = uid;
                dr["giosku"] = giosku;

                dr["parent_asin"] = parentID;

                dt.Rows.Add(dr);
            }
            _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);

            ds.Tables.Add(dt);

            return ds;
        }

        /// <summary>
        /// 导入排排网苏宁巴柯分店的条码
        /// </summary>
        /// <param name="fileName"></param>
        private DataSet ImportEAN(string fileName)
        {
            // Returns a table of snsku, name, skun and ean, with headers on row 1. The header scan
            // ends early only after all four headers have been seen.
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();
            dt.Columns.Add("snsku");
            dt.Columns.Add("name");
            dt.Columns.Add("skun");
            dt.Columns.Add("ean");

            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngEan = null;
            Microsoft.Office.Interop.Excel.Range rngName = null;
            Microsoft.Office.Interop.Excel.Range rngSkun = null;
            Microsoft.Office.Interop.Excel.Range rngSnSku = null;

            _Worksheet sheet = _excelObj.CurrentWorksheet;

            int nStartRow = 1;

            int snskuCol = -1;
            int nameCol = -1;
            int skunCol = -1;
            int eanCol = -1;

            for (int i = 1; i <= sheet.Columns.Count; i++)
            {
                rngEan = sheet.Cells[nStartRow, i];
                if (rngEan.Text != null)
                {
                    switch (rngEan.Text.ToString().ToLower().Trim())
                    {
                        case "snsku":
                            snskuCol = i;
                            break;
                        case "name":
                            nameCol = i;
                            break;
                        case "skun":
                            skunCol = i;
                            break;
                        case "ean":
                            eanCol = i;
                            break;
                       }
                    if (snskuCol != -1 && nameCol != -1 && skunCol != -1 && eanCol != -1)
                        break;
                }
            }

            int iBlankRow = 0;
            string snsku = string.Empty; ;
            string name = string.Empty;
           string skun = string.Empty;
            string ean = string.Empty;

            int nNextRow = nStartRow + 1;

            for (int i = nNextRow; i < sheet.Rows.Count; i++)
            {
                rngSnSku = sheet.Cells[i, snskuCol];
                rngName = sheet.Cells[i, nameCol];

                rngSkun = sheet.Cells[i, skunCol];
                rngEan = sheet.Cells[i, eanCol];
                   

                // A row needs snsku, name and skun, and ean may be empty.
                if (rngSnSku.Value2 == null || rngName.Value2 == null || rngSkun.Value2==null)
                {
                    iBlankRow++;
                    if (iBlankRow < 5)
                        continue;
                    else
                        break;
                }

                if (rngSnSku.Value2 != null)
                    snsku = rngSnSku.Text.ToString().Trim();

                if (rngName.Value2 != null)
                    name = rngName.Text.ToString().Trim();

                if (rngSkun.Value2 != null)
                    skun = rngSkun.Text.ToString().Trim();
                // ean is cleared for each row, so an empty ean cell does not keep the previous
                // row's value.
                ean = string.Empty;
                if (rngEan.Value2 != null)
                    ean = rngEan.Text.ToString().Trim();


                if (string.IsNullOrEmpty(snsku) || string.IsNullOrEmpty(name)
                    || string.IsNullOrEmpty(skun))
                    continue;


                DataRow dr = dt.NewRow();
                dr["snsku"] = snsku;
                dr["name"] = name;

                dr["skun"] = skun;
                dr["ean"] = ean;

                dt.Rows.Add(dr);
            }
            _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);

            ds.Tables.Add(dt);

            return ds;
        }

        /// <summary>
        /// Returns style and skun pairs read from the columns headed 款号 and 搭配款号. The parent_asin
        /// and child_asin output columns are always written empty.
        /// </summary>
        private   DataSet ImportExcel(string fileName)
        {
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();
            dt.Columns.Add("style");
            dt.Columns.Add("parent_asin");
            dt.Columns.Add("skun");
            dt.Columns.Add("child_asin");

            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngFile = null;
            Microsoft.Office.Interop.Excel.Range rng = null;
            Microsoft.Office.Interop.Excel.Range rng3 = null;


            _Worksheet sheet = _excelObj.CurrentWorksheet;

            int nStartRow = 1;

            int styCol = -1;
            int parCol = -1;
            int chilCol = -1;
            int skCol = -1;

            // Headers are compared in upper case, and the scan has no early exit, so it visits
            // every column of the sheet.
            for (int i = 1; i <= sheet.Columns.Count; i++)
            {
                rng = sheet.Cells[nStartRow, i];
                if (rng.Text != null)
                {
                    switch (rng.Text.ToString().ToUpper().Trim())
                    {
                        case "款号":
                            styCol = i;
                            break;
                        case "PARENT_ASIN":
                            parCol = i;
                            break;
                        case "搭配款号":
                            skCol = i;
                            break;
                        case "CHILD_ASIN":
                            chilCol = i;
                            break;
                    }
                }
            }

            int iBlankRow = 0;
            string stlye = string.Empty;
            string sk = string.Empty;

            int nNextRow = nStartRow + 1;

            for (int i = nNextRow; i < sheet.Rows.Count; i++)
            {
                rngFile = sheet.Cells[i, styCol];
                rng3 = sheet.Cells[i, skCol];

                // A row missing either cell counts toward the limit of five blank rows.
                if (rngFile.Value2 == null || rng3.Value2 == null)
                {
                    iBlankRow++;
                    if (iBlankRow < 5)
                        continue;
                    else
                        break;
                }

                stlye = rngFile.Text.ToString().Trim();

                sk = rng3.Text.ToString().Trim();

                DataRow dr = dt.NewRow();
                dr["style"] = stlye;
                dr["parent_asin"] = "";

                dr["skun"] = sk;

                dr["child_asin"] = "";

                dt.Rows.Add(dr);
            }
            _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);

            ds.Tables.Add(dt);

            return ds;
        }

        /// <summary>
        /// Parses an EDI purchase XML into two tables. The first has one row per PO, with the file
        /// name and header values. The second has one row per PO and SKU, holding the summed
        /// quantity, the first line's price and name, and zero in colca and coldisc.
        /// </summary>
        private DataSet ImportCID02_EDI(string fileName)
        {
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();
            dt.Columns.Add("colPPO");
            dt.Columns.Add("colFile");
            dt.Columns.Add("createdate");
            dt.Columns.Add("createID");
            dt.Columns.Add("addr");
            ds.Tables.Add(dt);

            DataTable dt1 = new DataTable();
            dt1.Columns.Add("colDPO");
            dt1.Columns.Add("colDSku");
            dt1.Columns.Add("colDQty");
            dt1.Columns.Add("colca");
            dt1.Columns.Add("coldisc");
            dt1.Columns.Add("colcain");
            dt1.Columns.Add("colname");
            ds.Tables.Add(dt1);

            FileInfo fiExcel = new FileInfo(fileName);

            //读取XML文件
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver set, external DTDs and entities referenced by the file are not
            // fetched.
            xmldoc.XmlResolver = null;
            xmldoc.Load(fileName);

            // SelectSingleNode returns null when the root or a header element is missing, so such
            // a file ends in a NullReferenceException.
            XmlNodeList xmlnode = xmldoc.SelectSingleNode("商品流通信息").SelectNodes("采购单据细目");
            string createdate = xmldoc.SelectSingleNode("商品流通信息").SelectSingleNode("传送标题").SelectSingleNode("数据产生时间").InnerText;

            string dPO = string.Empty;
            string dSku = string.Empty;
            int dQty = 0;
            decimal dcain = 0;
            string dname = string.Empty;

            string createID = xmldoc.SelectSingleNode("商品流通信息").SelectSingleNode("传送标题").SelectSingleNode("采购商ID").InnerText;
            string addr = xmldoc.SelectSingleNode("商品流通信息").SelectSingleNode("采购单据总目").SelectSingleNode("收货地址及单位").InnerText;
            
            for (int i = 0; i < xmlnode.Count; i++)
            {

                dPO = xmlnode[i]["单据号码"].InnerText.Trim();
                dSku = xmlnode[i]["供货商商品ID"].InnerText.Trim();
                // Quantity and price must parse in the current culture, or the import stops with
                // an exception.
                dQty = Convert.ToInt32(xmlnode[i]["数量"].InnerText.Trim());
                dcain = decimal.Parse(xmlnode[i]["销售单价"].InnerText.Trim());
                dname = xmlnode[i]["商品名称"].InnerText.Trim();

                DataRow[] dRows = dt.Select("colPPO='" + dPO + "'");

                if (dRows.Length == 0)
                {
                    DataRow row = dt.NewRow();
                    row["colPPO"] = dPO;
                    row["colFile"] = fiExcel.Name;
                    row["createdate"] = createdate;
                    row["createID"] = createID;
                    row["addr"] = addr;

                    dt.Rows.Add(row);
                }

                // Only 12-character SKUs go through the style lookup. A match gives that style
                // plus the last 4 characters; otherwise the first 8 characters, 001 and the last 4
                // are used.
                if (dSku.Length == 12)
                {
                    DataTable dtPhoto = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(SystemFunction.Left(dSku, 8)) + "'", Settings.Default.eshopConnectionString).Tables[0];

                    if (dtPhoto.Rows.Count > 0)
                    {
                        dSku = dtPhoto.Rows[0][0].ToString().Trim() + SystemFunction.Right(dSku, 4);
                    }
                    else
                        dSku = SystemFunction.Left(dSku, 8) + "001" + SystemFunction.Right(dSku, 4);
                }

                dRows = dt1.Select("colDPO='" + dPO + "' and  colDSku='" + dSku + "'");

                if (dRows.Length == 0)
                {
                    DataRow row = dt1.NewRow();

                    row["colDPO"] = dPO;
                    row["colDSku"] = dSku;
                    row["colDQty"] = dQty;
                    row["colca"] = 0;
                    row["coldisc"] = 0;
                    row["colcain"] = dcain;
                    row["colname"] = dname;
                    dt1.Rows.Add(row);
                }
                else
                {
                    // A repeated PO and SKU pair adds its quantity, so 2 then 3 gives 5. The price
                    // and name from the pair's first line are kept.
                    dRows[0]["colDQty"] = Convert.ToInt32(dRows[0]["colDQty"]) + dQty;
                }

            }

            return ds;
        }

        /// <summary>
        /// Builds the same two tables as ImportCID02_EDI from a sheet with headers on row 4. It has
        /// no creation date, purchaser, address or name columns.
        /// </summary>
        private DataSet ImportCID02Excel(string fileName)
        {
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();
            dt.Columns.Add("colPPO");
            dt.Columns.Add("colFile");
            ds.Tables.Add(dt);

            DataTable dt1 = new DataTable();
            dt1.Columns.Add("colDPO");
            dt1.Columns.Add("colDSku");
            dt1.Columns.Add("colDQty");
            dt1.Columns.Add("colca");
            dt1.Columns.Add("coldisc");
            dt1.Columns.Add("colcain");
            ds.Tables.Add(dt1);

            // filename is the part after the last backslash, so C:\in\po.xls gives po.xls. With no
            // backslash, LastIndexOf returns -1 and the whole trimmed name is kept.
            int i1 = fileName.Trim().LastIndexOf("\\", fileName.Length);
            string filename = SystemFunction.Right(fileName.Trim(), fileName.Length - i1 - 1);

            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngM50 = null;
            Microsoft.Office.Interop.Excel.Range rngSKU = null;
            Microsoft.Office.Interop.Excel.Range rngQty = null;
            Microsoft.Office.Interop.Excel.Range rngSTC = null;
            Microsoft.Office.Interop.Excel._Worksheet sheet = _excelObj.CurrentWorksheet;



            int nStartRow = 4;

            int BrushDocKey = -1;
            int BarCode = -1;
            int OrderQty = -1;
            int UnitPrice = -1;


            for (int i = 1; i <= sheet.Columns.Count; i++)
            {
                rngM50 = sheet.Cells[nStartRow, i];
                if (rngM50.Text != null)
                {
                    switch (rngM50.Text.ToString().ToUpper().Trim())
                    {

                        case "采购单号":
                            BrushDocKey = i;
                            break;
                        case "产品外码":
                            BarCode = i;
                            break;
                        case "订购数量":
                            OrderQty = i;
                            break;
                        case "采购价格":
                            UnitPrice = i;
                            break;

                    }
                    if (BrushDocKey != -1 && BarCode != -1 && OrderQty != -1 && UnitPrice != -1)
                        break;
                }
            }


            int iBlankRow = 0;
            string colPPO = "";
            string colDSku = "";
            int colDQty = 0;
            decimal colcain = 0;
            int NextRow = nStartRow + 1;
            for (int i = NextRow; i < sheet.Rows.Count; i++)
            {
                rngM50 = sheet.Cells[i, BrushDocKey];
                rngSKU = sheet.Cells[i, BarCode];
                rngQty = sheet.Cells[i, OrderQty];
                rngSTC = sheet.Cells[i, UnitPrice];
                // This blank-row test uses > 5, so the sixth missing PO or SKU cell ends reading,
                // one more than the other readers allow.
                if (rngM50.Value2 == null || rngSKU.Value2 == null)
                {
                    iBlankRow++;
                    if (iBlankRow > 5)
                        break;
                    else
                        continue;
                }
                else
                {
                    colPPO = rngM50.Value2.ToString();

                    colDSku = rngSKU.Value2.ToString();
                    // Convert.ToInt32 on a null cell gives 0, so an empty quantity cell adds
                    // nothing.
                    colDQty = Convert.ToInt32(rngQty.Value2);

                    // The ￥ sign is removed before the price is parsed. Any other symbol or text
                    // in the cell makes decimal.Parse throw.
                    colcain = decimal.Parse((rngSTC.Value2.ToString().Replace("￥", "")));
                  
                    DataRow[] dRows = dt.Select("colPPO='" + colPPO + "'");
                    if (dRows.Length == 0)
                    {
                        DataRow row = dt.NewRow();
                        row["colPPO"] = colPPO;

                        row["colFile"] = filename;

                        dt.Rows.Add(row);
                    }

                    if (colDSku.Length == 12)
                    {
                        DataTable dtPhoto = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(SystemFunction.Left(colDSku, 8)) + "'", Settings.Default.eshopConnectionString).Tables[0];

                        if (dtPhoto.Rows.Count > 0)
                        {
                            colDSku = dtPhoto.Rows[0][0].ToString().Trim() + SystemFunction.Right(colDSku, 4);
                        }
                        else
                            colDSku = SystemFunction.Left(colDSku, 8) + "001" + SystemFunction.Right(colDSku, 4);
                    }

                    dRows = dt1.Select("colDPO='" + colPPO + "' and  colDSku='" + colDSku + "'");

                    if (dRows.Length == 0)
                    {
                        DataRow row = dt1.NewRow();

                        row["colDPO"] = colPPO;
                        row["colDSku"] = colDSku;
                        row["colDQty"] = colDQty;
                        row["colca"] = 0;
                        row["coldisc"] = 0;
                        row["colcain"] = colcain;
                        dt1.Rows.Add(row);
                    }
                    else
                    {
                        dRows[0]["colDQty"] = Convert.ToInt32(dRows[0]["colDQty"]) + colDQty;
                    }


                }

            }
            _excelObj.CurrentWorkbook.Close(false,fileName, _excelObj._objOpt);
            return ds;
        }


        /// <summary>
        /// Writes accepted quantities and delivery dates from dt into the sheet's confirmation
        /// columns, saves the workbook, then moves the file. File.Move treats toFolder as the full
        /// destination file name.
        /// </summary>
        private void FillConfirmReplQty(string fileName, DataTable dt, string toFolder)
        {
            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngM50 = null;
            Microsoft.Office.Interop.Excel.Range rngSKU = null;
            Microsoft.Office.Interop.Excel.Range rngY1 = null;
            Microsoft.Office.Interop.Excel.Range rngZ1 = null;
            Microsoft.Office.Interop.Excel._Worksheet sheet = _excelObj.CurrentWorksheet;

            int nStartRow = 4;

            int BrushDocKey = -1;
            int BarCode = -1;
            int Accept = -1;
            int deliveryDate = -1;


            for (int i = 1; i <= sheet.Columns.Count; i++)
            {
                rngM50 = sheet.Cells[nStartRow, i];
                if (rngM50.Text != null)
                {
                    switch (rngM50.Text.ToString().ToUpper().Trim())
                    {

                        case "采购单号":
                            BrushDocKey = i;
                            break;
                        case "产品外码":
                            BarCode = i;
                            break;
                        case "供应商确认可送货数量":
                            Accept = i;
                            break;
                        case "预计送达时间":
                            deliveryDate = i;
                            break;

                    }
                    if (BrushDocKey != -1 && BarCode != -1 && Accept != -1 && deliveryDate != -1)
                        break;
                }
            }


            int iBlankRow = 0;
            string col_PPO = "";
            string col_DSku = "";
            Int32 col_DQty = 0;
            string col_altxdt = "";
            int NextRow = nStartRow + 1;
            for (int i = NextRow; i < sheet.Rows.Count; i++)
            {
                rngM50 = sheet.Cells[i, BrushDocKey];
                rngSKU = sheet.Cells[i, BarCode];
                rngY1 = sheet.Cells[i, Accept];
                rngZ1 = sheet.Cells[i, deliveryDate];
                if (rngM50.Value2 == null || rngSKU.Value2 == null)
                {
                    iBlankRow++;
                    if (iBlankRow > 5)
                        break;
                    else
                        continue;
                }
                else
                {
                    col_PPO = rngM50.Value2.ToString();
                    col_DSku = rngSKU.Value2.ToString();

                    // The sheet barcode is converted with the fixed 8 + 001 + 4 rule, without a
                    // style lookup, and matched against vlskun. altxdt is written as yyyy/MM/dd.
                    DataRow[] temp = dt.Select("vlskun='" + SystemFunction.Left(col_DSku, 8) + "001" + SystemFunction.Right(col_DSku.Trim(), 4) + "'");

                    if (temp.Length != 0)
                    {
                        col_DQty = Convert.ToInt32(temp[0]["vlquty"]);
                        col_altxdt = Convert.ToDateTime(temp[0]["altxdt"]).ToString("yyyy/MM/dd");
                    }
                    rngY1.Value2 = col_DQty;
                    rngZ1.Value2 = col_altxdt;
                }
            }

            _excelObj.CurrentWorkbook.Save();
            _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);

            File.Move(fileName, toFolder);
        }

        /// <summary>
        /// Works like FillConfirmReplQty, but quantities come from kdskun and kdpqty in dt, and the
        /// date is looked up per PO in the database.
        /// </summary>
        public void FillConfirmReplQty2(string fileName, DataTable dt, string toFolder, string shop)
        {
            if (_excelObj == null)
                _excelObj = new ExcelAdpter();
            _excelObj.Open(fileName);
            Microsoft.Office.Interop.Excel.Range rngM50 = null;
            Microsoft.Office.Interop.Excel.Range rngSKU = null;
            Microsoft.Office.Interop.Excel.Range rngY1 = null;
            Microsoft.Office.Interop.Excel.Range rngZ1 = null;
            Microsoft.Office.Interop.Excel._Worksheet sheet = _excelObj.CurrentWorksheet;

            int nStartRow = 4;

            int BrushDocKey = -1;
            int BarCode = -1;
            int Accept = -1;
            int deliveryDate = -1;


            for (int i = 1; i <= sheet.Columns.Count; i++)
            {
                rngM50 = sheet.Cells[nStartRow, i];
                if (rngM50.Text != null)
                {
                    switch (rngM50.Text.ToString().ToUpper().Trim())
                    {

                        case "采购单号":
                            BrushDocKey = i;
                            break;
                        case "产品外码":
                            BarCode = i;
                            break;
                        case "供应商确认可送货数量":
                            Accept = i;
                            break;
                        case "预计送达时间":
                            deliveryDate = i;
                            break;

                    }
                    if (BrushDocKey != -1 && BarCode != -1 && Accept != -1 && deliveryDate != -1)
                        break;
                }
            }


            int iBlankRow = 0;
            string col_PPO = "";
            string col_DSku = "";
            Int32 col_DQty = 0;

            string col_pc = string.Empty;
            DateTime  col_pcdate = DateTime.Parse("1980/01/01");
            
            int NextRow = nStartRow + 1;
            for (int i = NextRow; i < sheet.Rows.Count; i++)
            {
                rngM50 = sheet.Cells[i, BrushDocKey];
                rngSKU = sheet.Cells[i, BarCode];
                rngY1 = sheet.Cells[i, Accept];
                rngZ1 = sheet.Cells[i, deliveryDate];
                if (rngM50.Value2 == null || rngSKU.Value2 == null)
                {
                    iBlankRow++;
                    if (iBlankRow > 5)
                        break;
                    else
                        continue;
                }
                else
                {
                    col_PPO = rngM50.Value2.ToString();
                    col_DSku = rngSKU.Value2.ToString();

                    // The date is fetched only when the PO differs from the previous row's, so
                    // consecutive rows of one PO share one query. The cast requires the first cell
                    // to hold a DateTime.
                    if (col_PPO != col_pc)
                    {
                        col_pc = col_PPO;
                        col_pcdate = (DateTime)DBClient.GetDBData("es_vj_amazon_getrdate '" + SqlText(shop) + "','" + SqlText(col_PPO) + "'", Settings.Default.eshopConnectionString).Tables[0].Rows[0][0];
                       
                    }
                    if (col_DSku.Length == 12)
                    {
                        DataTable dtPhoto = DBClient.GetDBData("es_photojob_getstyle '" + SqlText(SystemFunction.Left(col_DSku, 8)) + "'", Settings.Default.eshopConnectionString).Tables[0];

                        if (dtPhoto.Rows.Count > 0)
                        {
                            col_DSku = dtPhoto.Rows[0][0].ToString().Trim() + SystemFunction.Right(col_DSku, 4);
                        }
                        else
                            col_DSku = SystemFunction.Left(col_DSku, 8) + "001" + SystemFunction.Right(col_DSku, 4);
                    }

                    // A SKU absent from dt gets a quantity of 0 written to its row.
                    DataRow[] temp = dt.Select("kdskun='" + col_DSku + "'");

                    if (temp.Length != 0)
                    {
                        col_DQty = Convert.ToInt32(temp[0]["kdpqty"]);
                    }
                    else
                    {
                        col_DQty = 0;
                    }

                    rngY1.Value2 = col_DQty;
                    rngZ1.Value2 = col_pcdate.ToString("yyyy/MM/dd");
                    col_DQty = 0;
                }
                
               
            }

            _excelObj.CurrentWorkbook.Save();
            _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
            // File.Move runs after Save and Close, and it throws if a file already exists at
            // toFolder.
            File.Move(fileName, toFolder);
        }


        protected DataSet DoOleSql(string sql, string filename)
        {
            // Jet 4.0 opens only the old .xls format. HDR=yes means the first row names the
            // columns (FromShop, Tsku, Tquty, Tnew) that ImportNormalTxnt reads.
            string strPath = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename +
                        "; Extended Properties='Excel 8.0;HDR=yes;IMEX=0'";

            // Fill opens and closes the connection itself. The filled table is named ExcelInfo,
            // and callers read it as Tables[0].
            OleDbDataAdapter da = new OleDbDataAdapter(sql, strPath);
            DataSet ds = new DataSet();
            try
            {
                // Errors are written to the console and passed on to the caller.
                da.Fill(ds, "ExcelInfo");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
            return ds;
        }

        /// <summary>
        /// Doubles every single quote so that a value stays inside its quoted SQL literal; for
        /// example, it's becomes it''s. null stays null, and string concatenation then turns it
        /// into an empty argument ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Returns the path of an image that fits targetsize KB as measured here. That is the
        /// original when it is small enough; otherwise it is a JPEG copy at the given width, which
        /// is reused if it already exists.
        /// </summary>
        public  string CheckSize(string filename, int targetsize = 300,int width=800)
        {

            

            FileInfo fi = new FileInfo(filename);
            // Size in KB is bytes / 1024 plus a margin of 5. For example, 250,000 bytes gives 244
            // + 5 = 249, which fits the default 300, so the original is returned.
            long size = long.Parse(fi.Length.ToString()) / 1024 + 5;

            // The target name puts the size before the extension. For example, "a.jpg" or "a.JPG"
            // with 300 becomes "a_300K.jpg".
            string targetfile = Path.ChangeExtension(filename, null) + "_" + targetsize + "K.jpg";

            int qua = 95;
            // An existing target file is returned without its size being checked.
            if (File.Exists(targetfile))
            {
                return targetfile;
            }
            else
            {
                if (size > targetsize)
                {

                    ImageChange imgtool = new ImageChange();
                    // The copy is made at the given width with quality 95, then measured with a
                    // margin of 3 instead of 5.
                    imgtool.Thumbnail(filename, targetfile, 0, width, qua, ImageChange.ImgThumbnailType.ByWidth);
                  
                    fi = new FileInfo(targetfile);
                    size = long.Parse(fi.Length.ToString()) / 1024 + 3;

                    // Each pass lowers quality by 5 and rebuilds from the original (95, 90, 85 and
                    // so on) until the measured size fits the target.
                    while (size > targetsize)
                    {
                        qua -= 5;
                        fi = new FileInfo(targetfile);

                        if (size > targetsize)
                        {
                            
                            imgtool.Thumbnail(filename, targetfile, 0, width, qua, ImageChange.ImgThumbnailType.ByWidth);
                        }

                        fi = new FileInfo(targetfile);
                        size = long.Parse(fi.Length.ToString()) / 1024 + 3;

                    }

                }
                else
                    targetfile = filename;

                return targetfile;



            }
        }



    }
}
