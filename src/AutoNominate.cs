/*
 * Wraps the stored procedures that automatically generate nominations for a shop. They read and
 * save the shop's category setting, list generated headers and their details, record an export,
 * and start generation. Each method escapes its text arguments with SqlText.Escape and sends one
 * positional procedure call through DBClient, and the class keeps no state beyond the shared
 * Instance.
 */
using System.Collections.Generic;
using System.Data;
using Tiger.Common;

namespace DALRAFEN
{
    public class AutoNominate
    {
        public static readonly AutoNominate Instance = new AutoNominate();
        #region 正常款跳码自动生成
        /// <summary>
        /// 得到设置了的分类
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public List<string> LoadSettingCate(string shop)
        {
            List<string> listCate = new List<string>();
            // Only the first row's vtcate is read, so any further rows are ignored.
            string sql = "es_vj_genNominate_loadCateByShop '" + SqlText.Escape(shop) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            if (ds.Tables[0].Rows.Count > 0)
            {
                string cate = ds.Tables[0].Rows[0]["vtcate"].ToString().Trim();
                // The comma list is split without trimming each piece, and repeats are dropped
                // while first-seen order is kept: "a,b,a" gives [a, b], while an empty vtcate
                // gives a list holding one empty string.
                string[] arrCate = cate.Split(",".ToCharArray());
                for (int i = 0; i < arrCate.Length; i++)
                {
                    if (!listCate.Contains(arrCate[i]))
                        listCate.Add(arrCate[i]);
                }
            }
            return listCate;
        }

        /// <summary>
        /// 保存分类设置
        /// </summary>
        /// <param name="cate"></param>
        public void SaveCate(string shop, string cate)
        {
            // The whole comma-joined category string is stored as one argument, and
            // LoadSettingCate later splits it back.
            string sql = "es_vj_genNominate_SaveCate '" + SqlText.Escape(shop) + "','" + SqlText.Escape(cate) + "'";
            DBClient.NonQuery(sql);
        }
        /// <summary>
        /// 获取头部信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetHeadTxnt(string shop)
        {
            string sql = "es_vj_genNominate_GetHeadTxnt '" + SqlText.Escape(shop) + "'";
            return DBClient.GetDBData(sql);
        }
        /// <summary>
        /// 获取详细信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetDetail(string shop, string txnt)
        {
            string sql = "es_vj_genNominate_GetDetail '" + SqlText.Escape(shop) + "','" + SqlText.Escape(txnt) + "'";
            return DBClient.GetDBData(sql);
        }
        /// <summary>
        /// 保存打印日期
        /// </summary>
        /// <returns></returns>
        public void SaveExportDate(string shop, string txnt, string userName)
        {
            string sql = "es_vj_genNominate_SaveExportDate '" + SqlText.Escape(shop) + "','" + SqlText.Escape(txnt) + "','" + SqlText.Escape(userName) + "'";
            DBClient.GetDBData(sql);
        }
        /// <summary>
        /// 自动生成
        /// </summary>
        /// <param name="shop"></param>
        public string GenNominate(string shop)
        {
            string sql = "es_vj_genNominate_autoGen '" + SqlText.Escape(shop) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            // Returns the first cell of the first row as text; an empty result set throws here
            // instead of returning.
            string ret = ds.Tables[0].Rows[0][0].ToString();
            return ret;
        }
        #endregion
    }
}
