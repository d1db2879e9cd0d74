/*
 * Data access for the e-shop buying analysis: the report itself, weekly actions per style, action
 * groups with their targets and events, stock and SKU inventory lookups, category lists, and
 * per-user report settings. Each method builds one positional stored-procedure call or query
 * string, escaping text arguments with SqlText.Escape. It then either returns the DataSet from
 * DBClient.GetDBData untouched or runs DBClient.NonQuery. Because arguments are positional, their
 * order in each string must match the procedure's parameter list. The class keeps no state beyond
 * the shared Instance, so calls can come in any order.
 */
using System;
using System.Data;
using System.Collections;
using Tiger.Common;
namespace DALRAFEN
{
    public class BuyingReport
    {
        public static readonly BuyingReport Instance = new BuyingReport();
        /// <summary>
        /// Returns every result table from the report procedure as one DataSet; no rows are
        /// reshaped here.
        /// </summary>
        public DataSet GetReportDate(string channel, string searchStyle,string filter,bool refresh)
        {
            // Seven pipe-separated identifiers are always sent as the category argument; the
            // caller cannot choose them.
            string cate = "9B1E40AD-92AE-69FA-59C1-C1BFB818B760|AFA7144F-03CA-6A48-75DF-02B104ABA87A|62E25F84-5A64-6B3B-D216-720328F9D9BA|AE2755BB-E6EE-6C61-A10C-F9F4C2A6DEF8|5D68F007-5552-644D-2E09-7FA65F215661|8EC43A81-9A34-65F4-AD2A-EFB9D49B70EF|2C0B5D5A-4D6B-6F66-8FE8-6B32D7F0E346";
            // The call starts with a fixed numeric first argument, then channel and the category
            // list. A refresh flag follows, sent as 'Y' when refresh is true and as an empty
            // string otherwise, then searchStyle and filter.
            string sql = "aspx_eshopbuying_analyse_bk 6687," + "'" + SqlText.Escape(channel) + "'," + "'" + cate + "'," + (refresh ? "'Y'" : "''") + ",'" + SqlText.Escape(searchStyle) + "','" + SqlText.Escape(filter) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 得到Action
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataSet GetActionByChannel(string channel, string date)
        {
            string sql = "aspx_eshopbuying_GetActionByChannel '" + SqlText.Escape(channel) + "','" + SqlText.Escape(date) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 某款的入库情况和当前库存情况，用来判断目前的货品情况
        /// </summary>
        /// <param name="frdt"></param>
        /// <param name="todt"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        public DataSet GetStyleOnStock(string frdt, string todt, string style)
        {
            // The dates arrive as strings and are passed through as quoted text, so their format
            // is whatever the procedure accepts.
            string sql = "aspx_eshopbuying_StyleOnStock '" + SqlText.Escape(frdt) + "','" + SqlText.Escape(todt) + "','" + SqlText.Escape(style) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 得到Action
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataSet GetActionDate(string date)
        {
            string sql = "aspx_eshopbuying_GetAtcionDate '" + SqlText.Escape(date) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 更新每周Action
        /// </summary>
        /// <param name="style"></param>
        /// <param name="frdt"></param>
        /// <param name="todt"></param>
        public void UpdateAction(string channel, string style, string frdt, string todt, string stgresg, string stgpidx, string stgprch, string stgprom, string stgres2, string stgres3, string stgprdt, string stgrepl, string stgtagt)
        {
            // Delegates to the full overload with an empty eviden, so callers without an event
            // identifier still send every parameter.
            UpdateAction(channel, style, frdt, todt, stgresg, stgpidx, stgprch, stgprom, stgres2, stgres3, stgprdt, stgrepl, stgtagt, "");
        }
        /// <summary>
        /// 更新每周Action
        /// </summary>
        /// <param name="style"></param>
        /// <param name="frdt"></param>
        /// <param name="todt"></param>
        /// <param name="stgresg"></param>
        /// <param name="stgpidx"></param>
        /// <param name="stgprch"></param>
        /// <param name="stgprom"></param>
        /// <param name="stgres2"></param>
        /// <param name="stgres3"></param>
        /// <param name="stgprdt"></param>
        /// <param name="stgrepl"></param>
        /// <param name="stgtagt"></param>
        public void UpdateAction(string channel, string style, string frdt, string todt, string stgresg, string stgpidx, string stgprch, string stgprom, string stgres2, string stgres3, string stgprdt, string stgrepl, string stgtagt, string eviden)
        {
            // Text fields prefixed with N go out as Unicode string literals in SQL Server, which
            // keeps non-Latin text; channel, style, the dates, stgtagt and eviden are sent as
            // plain literals. The frdt and todt values are each sent twice, filling four date
            // positions, and an empty literal follows them.
            string sql = "aspx_eshopbuying_UpdateAction '" + SqlText.Escape(channel) + "','" + SqlText.Escape(style) + "','" + SqlText.Escape(frdt) + "','" + SqlText.Escape(todt) + "','" + SqlText.Escape(frdt) + "','" + SqlText.Escape(todt) + "','',N'" + SqlText.Escape(stgresg) + "',N'" + SqlText.Escape(stgpidx) + "',N'" + SqlText.Escape(stgprch) + "',N'" + SqlText.Escape(stgprom) + "',N'" + SqlText.Escape(stgres2) + "',N'" + SqlText.Escape(stgres3) + "',N'" + SqlText.Escape(stgprdt) + "',N'" + SqlText.Escape(stgrepl) + "','" + SqlText.Escape(stgtagt) + "','" + SqlText.Escape(eviden) + "'";
            // Any value NonQuery returns is ignored here, so the caller learns nothing about
            // affected rows.
            DBClient.NonQuery(sql);
        }
        /// <summary>
        /// 得到Cate 下拉菜单
        /// </summary>
        /// <returns></returns>
        public DataSet GetDrpCate()
        {
            // Runs the same query as GetCate and returns each distinct category group with its
            // description.
            string sql = "select distinct categorygroup,Description from Olap.categorygroup";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 得到Report的设置
        /// </summary>
        /// <param name="user"></param>
        /// <param name="program"></param>
        /// <returns></returns>
        public Hashtable GetSetting(string user, string program)
        {
            // The user and program name pick which saved settings are loaded; SaveSetting writes
            // them under the same pair.
            string sql = "eo_setting_GetSetting '" + SqlText.Escape(user) + "','" + SqlText.Escape(program) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            Hashtable setting = new Hashtable();
            // Each row becomes one entry, keyed by the trimmed usprop and holding the trimmed
            // usvalu. A repeated usprop makes Hashtable.Add throw ArgumentException, and no rows
            // give an empty table.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                setting.Add(dr["usprop"].ToString().Trim(), dr["usvalu"].ToString().Trim());
            }
            return setting;
        }
        /// <summary>
        /// 保存Report的设置
        /// </summary>
        /// <param name="user"></param>
        /// <param name="program"></param>
        /// <param name="cachid"></param>
        public void SaveSetting(string user, string program,int cachid)
        {
            // cachid is written as a bare number, so it needs no quoting or escaping.
            string sql = "eo_setting_SaveSetting '" + SqlText.Escape(user) + "','" + SqlText.Escape(program) + "'," + cachid.ToString();
            DBClient.NonQuery(sql);
        }
        #region ActionGroup 按Action分组统计-运营分析实现

        /// <summary>
        /// 得到Action分组汇总数据
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public DataSet GetActionGroup(string channel)
        {
            // Only the channel filters the summary, and the result is passed back without
            // inspection.
            string sql = "aspx_eshopbuying_GetActionGroup '" + SqlText.Escape(channel) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 得到Action的详细数据
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="style"></param>
        /// <param name="selfrdt"></param>
        /// <param name="seltodt"></param>
        /// <returns></returns>
        public DataSet GetActionDetail(string channel, string style,string selfrdt, string seltodt)
        {
            string sql = "aspx_eshopbuying_GetActionDetail '" + SqlText.Escape(channel) + "','" + SqlText.Escape(style) + "'," + "'" + SqlText.Escape(selfrdt) + "'," + "'" + SqlText.Escape(seltodt) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }

        /// <summary>
        /// 得到单款的Action列表
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        public DataSet GetActionList(string channel, string style)
        {
            // Lists one style's actions in a channel; channel comes before style in the call.
            string sql = "aspx_eshopbuying_GetActionList '" + SqlText.Escape(channel) + "','" + SqlText.Escape(style) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 更新ActionGroup
        /// </summary>
        /// <param name="frdate"></param>
        /// <param name="todate"></param>
        public void UpdateActionGroup(string channel, string frdate, string todate, string name, string target,string iden)
        {
            // target is parsed with Convert.ToDecimal and written unquoted: "12.5" goes out as
            // 12.5, a null string becomes 0, and non-numeric text throws FormatException before
            // anything is sent. The name is sent as a Unicode literal.
            string sql = "aspx_eshopbuying_updateActionGroup '" + SqlText.Escape(channel) + "','" + SqlText.Escape(frdate) + "','" + SqlText.Escape(todate) + "',N'" + SqlText.Escape(name) + "'," + Convert.ToDecimal(target).ToString() + ",'" + SqlText.Escape(iden) + "'";
            DBClient.NonQuery(sql);
        }
        /// <summary>
        /// 删除ActionGroup
        /// </summary>
        /// <param name="iden"></param>
        public void DeleteActionGroup(string channel, string iden)
        {
            // Here iden comes before channel, the reverse of the other action-group calls, so the
            // two arguments must not be swapped.
            string sql = "aspx_eshopbuying_DeleteActionGroup " + "'" + SqlText.Escape(iden) + "'" + ",'" + SqlText.Escape(channel) + "'";
            DBClient.NonQuery(sql);
        }

        /// <summary>
        /// 根据ActionGroup得到该单款在这个分组内的数据汇总
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="iden"></param>
        /// <returns></returns>
        public DataSet GetStyleActionListByGroup(string channel, string iden)
        {
            // Channel and group identifier, in that order, select the per-style summary for one
            // group.
            string sql = "aspx_eshopbuying_GetStyleActionListByGroup '" + SqlText.Escape(channel) + "','" + SqlText.Escape(iden) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }

        /// <summary>
        /// 得到单品的具体数量等信息
        /// </summary>
        /// <param name="styleCode"></param>
        /// <param name="colorCode"></param>
        /// <returns></returns>
        public DataSet GetInvyBySku(string styleCode, string colorCode)
        {
            // Both codes are escaped separately and sent style first, colour second.
            string sql = "aspx_eshopbuying_skuinvy '" + SqlText.Escape(styleCode) + "','" + SqlText.Escape(colorCode) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        #endregion

        #region 配置
        /// <summary>
        /// 得到Event的配置
        /// </summary>
        /// <param name="iden"></param>
        /// <returns></returns>
        public DataSet GetEvesByActionGroup(string iden)
        {
            // Takes only the group identifier, with no channel, unlike the other group calls.
            string sql = "aspx_eshopbuying_GetEvesByActionGroup " + "'" + SqlText.Escape(iden) + "'";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// 得到Cate
        /// </summary>
        /// <returns></returns>
        public DataSet GetCate()
        {
            string sql = "select distinct categorygroup,Description from Olap.categorygroup";
            DataSet ds = DBClient.GetDBData(sql);
            return ds;
        }
        /// <summary>
        /// Save Event
        /// </summary>
        /// <param name="eviden"></param>
        /// <param name="type"></param>
        /// <param name="detail"></param>
        public void SaveEvents(string eviden, string type,string detail,string name,int amntTarget,int qtyTarget,int gppTarget) 
        {
            // The three integer targets are appended unquoted via ToString, after eviden, type,
            // detail and a Unicode name, in that order.
            string sql = "aspx_eshopbuying_SaveEvents " + "'" + SqlText.Escape(eviden) + "'" + ",'" + SqlText.Escape(type) + "','" + SqlText.Escape(detail) + "',N'" + SqlText.Escape(name) + "'," + amntTarget.ToString() + "," + qtyTarget.ToString() + "," + gppTarget.ToString();
            DBClient.NonQuery(sql);
        }
        #endregion
    }
}
