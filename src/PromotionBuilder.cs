/*
 * Reads and saves promotion headers and their per-item detail rows, through stored procedures
 * built as SQL text and through typed table adapters over the same tables. ImportExcelForAmazon
 * opens a worksheet through the shared adapter field, checks that it belongs to the given shop and
 * promotion, and copies dates, quantities and amounts into rows already loaded from the database
 * before writing them back. Callers go through the shared Instance, so the Excel field is state
 * shared by every caller of that object.
 */
using System;
using System.Data;
using Tiger.Common;
using DALRAFEN.VJPromotionTableAdapters;

namespace DALRAFEN
{
    public class PromotionBuilder
    {
        /// <summary>
        /// The adapter is created lazily on each import and cleared at the end of every run.
        /// It lives on the shared Instance, so concurrent imports would share it.
        /// </summary>
        ExcelAdpter _excelObj;

        public static readonly PromotionBuilder Instance = new PromotionBuilder();

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil; null becomes an empty string rather than failing.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        #region query

        /// <summary>
        /// The stored procedure returns the new number as column phtxnt of the first row of the
        /// first table; an empty result makes Rows[0] throw instead of returning null.
        /// </summary>
        public string GenPromotionID(string shop)
        {
            DataSet ds = DBClient.GetDBData("es_vj_GenPromotionID '" + Quote(shop) + "'");
            string newTxnt = ds.Tables[0].Rows[0]["phtxnt"].ToString();
            return newTxnt;
        }

        public DataSet GetPromotionHead(string shop)
        {
            string sql = "es_vj_GetPromotionHead '" + Quote(shop) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }

        public DataSet GetPromotionDetail(string shop,string txnt)
        {
            string sql = "es_vj_GetPromotionDetail '" + Quote(shop) + "','" + Quote(txnt) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }

        public DataSet GetPromotionForAmazon(string shop, string txnt)
        {
            string sql = "es_vj_AmazonExportPromo '" + Quote(shop) + "','" + Quote(txnt) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }

        /// <summary>
        /// Unlike the overload above, this one returns a typed table filled by the adapter, so
        /// callers get typed rows that can later go back through Update.
        /// </summary>
        public VJPromotion.vjprmhDataTable GetPromotionHead(string shop, string txnt)
        {
            DALRAFEN.VJPromotionTableAdapters.vjprmhTableAdapter ada = new DALRAFEN.VJPromotionTableAdapters.vjprmhTableAdapter();
            VJPromotion ds = new VJPromotion();
            VJPromotion.vjprmhDataTable dt = ds.vjprmh;
            ada.FillByShopTxnt(dt, shop, txnt);

            return dt;
        }

        public VJPromotion.vjpstaDataTable GetPromotionState()
        {
            DALRAFEN.VJPromotionTableAdapters.vjpstaTableAdapter ada = new DALRAFEN.VJPromotionTableAdapters.vjpstaTableAdapter();
            VJPromotion ds = new VJPromotion();
            VJPromotion.vjpstaDataTable dt = ds.vjpsta;
            ada.Fill(dt);
            return dt;
        }

        #endregion

        #region save

        public string ImportExcelForAmazon(string fileName,string shop,string txnt)
        {
            if(_excelObj==null)
                _excelObj = new ExcelAdpter();

            _excelObj.Open(fileName);
            try
            {
            
                Microsoft.Office.Interop.Excel.Range range = null;
                Microsoft.Office.Interop.Excel.Range range2 = null;
                Microsoft.Office.Interop.Excel.Range range3 = null; 
                Microsoft.Office.Interop.Excel.Range range4 = null; 
                Microsoft.Office.Interop.Excel._Worksheet sheet = _excelObj.CurrentWorksheet;
                string startDate = string.Empty; 
                string returnDate = string.Empty;
                string skun = string.Empty; int qty = 0; decimal price = 0.00m; decimal amount = 0.00m;
                int startDateRowIndex = 3;
                int returnDateRowIndex = 4;
                int dataRowIndex = 6;

                string startDateColName = "K";
                string returnDateColName = "K";
                #region 验证文件是否与推广相符

                // Cell L2 must read shop-promotion, for example S01-P100 splits into S01 and P100;
                // if the cell's Text is null the check is skipped and the import goes on.
                range = (Microsoft.Office.Interop.Excel.Range)sheet.Cells[2, "L"];
                if (range.Text != null)
                {
                    string testStr = range.Text.ToString().Trim();
                    string[] temp = testStr.Split('-');
                    if (temp.Length < 2 || temp[0] != shop || temp[1] != txnt)
                    {
                        return "该Excel与当前打开推广单不相符";
                    }
                }

                #endregion


                range = (Microsoft.Office.Interop.Excel.Range)sheet.Cells[startDateRowIndex, startDateColName];
                if (range.Text != null)
                {
                    startDate = range.Text.ToString().Trim();
                }

                range = (Microsoft.Office.Interop.Excel.Range)sheet.Cells[returnDateRowIndex, returnDateColName];
                if (range.Text != null)
                {
                    returnDate = range.Text.ToString().Trim();
                }

                // A date cell that holds only spaces also ends up empty after Trim and stops the
                // import here.
                if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(returnDate))
                    return "找不到开始时间 或 返回时间， 请检查导入到excel文件";


                VJPromotion.vjprmhDataTable dt = new VJPromotion.vjprmhDataTable();
                VJPromotionTableAdapters.vjprmhTableAdapter ada = new vjprmhTableAdapter();
                ada.FillByShopTxnt(dt, shop, txnt);
            
                // dt[0] needs an existing header for this shop and promotion; the text is parsed
                // by Convert.ToDateTime under the current culture, so a cell Excel shows in
                // another date format may throw.
                dt[0].phfrdt = Convert.ToDateTime(startDate);
                dt[0].phtodt = Convert.ToDateTime(returnDate);

           
                #region 读取 skun qty price 价格
                VJPromotion.vjprmdDataTable dq = new VJPromotion.vjprmdDataTable();
                VJPromotionTableAdapters.vjprmdTableAdapter adq = new vjprmdTableAdapter();
                adq.FillByShopTxnt(dq, shop, txnt);

            
                string skunColName = "D";
                string qtyColName = "G";
                string priceColName = "J"; 
                string amountColName = "K";

                int errCount = 0;
                // sheet.Rows.Count is the row count of the whole sheet, so the loop ends mostly
                // through the break below; errCount is never reset, so the fifth row with any
                // empty cell ends the scan. For example, blank rows 6 to 9 are skipped and a blank
                // row 10 stops it.
                for (int i = dataRowIndex; i < sheet.Rows.Count; i++)
                {
                    range = (Microsoft.Office.Interop.Excel.Range)sheet.Cells[i, skunColName];
                    range2 = (Microsoft.Office.Interop.Excel.Range)sheet.Cells[i, qtyColName];
                    range3 = (Microsoft.Office.Interop.Excel.Range)sheet.Cells[i, priceColName];
                    range4 = (Microsoft.Office.Interop.Excel.Range)sheet.Cells[i, amountColName];

                    if (range.Value2 == null || range2.Value2 == null || range3.Value2 == null||range4.Value2==null)
                    {
                        errCount++;
                        if (errCount < 5)
                            continue;
                        else
                            break;
                    }

                    skun = range.Value2.ToString().Trim();
                    // Each value goes through ToString first, so a cell holding 3.5 makes
                    // Convert.ToInt32 throw and the whole import fails with nothing written.
                    qty = Convert.ToInt32(range2.Value2.ToString().Trim());
                    price = decimal.Parse(range3.Value2.ToString().Trim());
                    amount = decimal.Parse(range4.Value2.ToString().Trim());

                    // Only items that already have a detail row are changed; a sheet item with no
                    // matching row is ignored and adds nothing.
                    VJPromotion.vjprmdRow dr = dq.FindBypdshoppdtxntpdskun(shop, txnt, skun);
                    if (dr != null)
                    {
                        dr.pdsqty = qty;
                        dr.pdpamt = amount; 
                    }
                 }
                #endregion

           
             
                // The workbook is closed, without saving, before the database writes, so Excel is
                // released even if an Update throws; with the field set to null, the finally block
                // then has nothing to do.
                _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
                _excelObj.Dispose();
                _excelObj = null;
                // Detail rows are written before the header, so a failure in the header update can
                // leave new quantities saved while the dates are not.
                adq.Update(dq);
                ada.Update(dt);

                return "成功导入！！";
            }
            finally
            {
                // Every other way out (a wrong sheet, missing dates, a missing header row, a value
                // that does not parse) closes the workbook and drops the Excel object too.
                if (_excelObj != null)
                {
                    _excelObj.CurrentWorkbook.Close(false, fileName, _excelObj._objOpt);
                    _excelObj.Dispose();
                    _excelObj = null;
                }
            }
        }


        /// <summary>
        /// Overwrites dates, remark and state on the existing header; dt[0] throws if the shop and
        /// promotion have no header row.
        /// </summary>
        public void SavePromotionInfo(string shop, string txnt, DateTime frdt, DateTime todt, string remk,int stat)
        {
            DALRAFEN.VJPromotionTableAdapters.vjprmhTableAdapter ada = new DALRAFEN.VJPromotionTableAdapters.vjprmhTableAdapter();
            DALRAFEN.VJPromotionTableAdapters.vjpstaTableAdapter adb = new DALRAFEN.VJPromotionTableAdapters.vjpstaTableAdapter();

            VJPromotion ds = new VJPromotion();
            VJPromotion.vjprmhDataTable dt = ds.vjprmh;
            VJPromotion.vjpstaDataTable dt2 = ds.vjpsta;

            ada.FillByShopTxnt(dt, shop, txnt);
            adb.Fill(dt2);

            dt[0].phfrdt  = frdt ;
            dt[0].phtodt = todt;
            dt[0].phremk =  remk;
            dt[0].phstat = stat; 
            ada.Update(dt);
        }

        /// <summary>
        /// Upserts purchase prices by item: an existing detail row only gets pdprch changed, a new
        /// one starts with zero quantity and amount, and detail rows missing from the input are
        /// left as they are.
        /// </summary>
        public void SavePromotionSkun(string shop, string txnt,DataTable dt)
        {
            VJPromotion.vjprmdDataTable pDt = new VJPromotion.vjprmdDataTable();
            VJPromotionTableAdapters.vjprmdTableAdapter pDa = new vjprmdTableAdapter();
            pDa.FillByShopTxnt(pDt,shop,txnt);
           
            for (int i = 1; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];

                string skun = row["skun"].ToString();
                // Convert.ToDecimal throws on a DBNull prch, so one empty price fails the whole
                // call before anything is saved.
                decimal prch = Convert.ToDecimal(row["prch"]);
                // Find also sees rows added earlier in this loop, so an item that appears twice
                // takes its last price instead of causing a duplicate insert.
                VJPromotion.vjprmdRow newRow = pDt.FindBypdshoppdtxntpdskun(shop,txnt, skun);
                if (newRow==null) // 如果没有 就生成新行
                {
                    newRow = pDt.NewvjprmdRow();
                    newRow.pdshop = shop;
                    newRow.pdtxnt = txnt;
                    newRow.pdskun = skun;
                    newRow.pdprch = prch;
                    newRow.pdsqty = 0;
                    newRow.pdpamt = 0.00m;
                    pDt.AddvjprmdRow(newRow);
                }
                else
                { 
                    newRow.pdprch = prch;
                }
            }
            // One Update sends both inserts and changes; a rejected row stops it, and rows sent
            // before it may already be written.
            pDa.Update(pDt);

        }

        #endregion
    }
}
