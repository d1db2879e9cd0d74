/*
 * Creates price-change documents for a shop and reads or fills them. A procedure issues a new
 * document number, other procedures return its head table and export rows, and typed table
 * adapters load and save the head and detail rows. SaveChangePricInfo expects the number, from
 * GenChangePriceID or an existing one, to already have a head row, since it edits that row after
 * saving the details. Each call opens its own adapters and tables, so nothing is shared between
 * calls.
 */
using System;
using System.Data;
using Tiger.Common;
using DALRAFEN.VJChangePriceTableAdapters;


namespace DALRAFEN
{
    public class ChangePriceBuilder
    {
        public static readonly ChangePriceBuilder Instance = new ChangePriceBuilder();
        /// <summary>
        /// 生成ChangePriceId
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public string GenChangePriceID(string shop, string startTime, string endTime)
        {
            DataSet ds = DBClient.GetDBData("es_vj_GenChangePriceID '" + SqlText.Escape(shop) + "','" + SqlText.Escape(startTime) + "','" + SqlText.Escape(endTime) + "'");
            // The new number is read from chtxnt in the first row; an empty result throws here.
            string txnt = ds.Tables[0].Rows[0]["chtxnt"].ToString();

            return txnt;
        }
        /// <summary>
        /// 得到变价单的具体信息，用于导出到excel
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <returns></returns>
        public DataSet ExportChangePrice(string shop, string txnt)
        {
            string sql = "es_vj_VjExportChangePrice '" + SqlText.Escape(shop) + "','" + SqlText.Escape(txnt) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 获得排序号码承载表
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public DataTable GetChangePriceHead(string shop)
        {
            string sql = "es_vj_GetChangePriceHead '" + SqlText.Escape(shop) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            // Only the first result table is returned, and any others are dropped.
            DataTable dt = ds.Tables[0];
            return dt;
        }
        /// <summary>
        /// 从excel中保存变价信息,包含了变价表头
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="txnt"></param>
        /// <param name="dt"></param>
        public void SaveChangePricInfo(string shop, string txnt, DataTable dt,string remk,string user,DateTime frdt,DateTime todt)
        {
            VJChangePrice.vjchphDataTable vchp = new VJChangePrice.vjchphDataTable();
            vjchphTableAdapter ph = new vjchphTableAdapter();
            //装表头
            ph.FillByShopTxnt(vchp, shop, txnt);
            //装表身
            VJChangePrice.vjchpdDataTable vcpd = new VJChangePrice.vjchpdDataTable();
            vjchpdTableAdapter pd = new vjchpdTableAdapter();
            pd.FillByShopTxnt(vcpd, shop, txnt);
            // Starts at index 1, so row 0 of dt is never read. Each later row needs skun, pric and
            // comi columns, and a pric or comi that cannot convert to decimal throws.
            for (int i = 1; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                string cdskun = dr["skun"].ToString();
                decimal cdscpr = Convert.ToDecimal(dr["pric"]);
                decimal cdcomi = Convert.ToDecimal(dr["comi"]);
                //如果存在这个记录，则只更改这个记录的价格
                VJChangePrice.vjchpdRow detailRow = vcpd.FindBycdshopcdtxntcdskun(shop, txnt, cdskun);
                if (detailRow == null)
                {
                    detailRow = vcpd.NewvjchpdRow();
                    detailRow.cdshop = shop;
                    detailRow.cdtxnt = txnt;
                    detailRow.cdskun = cdskun;
                    detailRow.cdscpr = cdscpr;
                    detailRow.cdcomi = cdcomi;
                    vcpd.AddvjchpdRow(detailRow);
                }
                else
                {
                    detailRow.cdscpr = cdscpr;
                    detailRow.cdcomi = cdcomi;
                }
            }
            // Details are written before the head is touched. If no head row exists, headRow is
            // null, the next line throws, and the saved details stay.
            pd.Update(vcpd);
            VJChangePrice.vjchphRow headRow = vchp.FindBychshopchtxnt(shop, txnt);
            headRow.chremk = remk;
            headRow.chuser = user;
            headRow.chfdat = frdt;
            headRow.chtdat = todt;
            ph.Update(vchp);
        }

        public VJChangePrice.vjchphDataTable GetVjchph(string shop, string txnt)
        {
            vjchphTableAdapter adapter = new vjchphTableAdapter();
            // A fresh typed dataset on each call means the returned table is not shared with other
            // callers.
            VJChangePrice dataSet = new VJChangePrice();
            VJChangePrice.vjchphDataTable dataTable = dataSet.vjchph;
            adapter.FillByShopTxnt(dataTable,shop,txnt);

            return dataTable;
        
        }

        public VJChangePrice.vjchpdDataTable GetVjchpd(string shop, string txnt)
        {
            vjchpdTableAdapter adapter = new vjchpdTableAdapter();
            VJChangePrice dataSet = new VJChangePrice();
            VJChangePrice.vjchpdDataTable dataTable = dataSet.vjchpd;
            adapter.FillByShopTxnt(dataTable, shop, txnt);

            return dataTable;

        }
    }
}
