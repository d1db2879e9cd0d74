/*
 * Holds a per-shop SKU mapping in a typed DataSet with one table, and loads or saves it through
 * vjlskuTableAdapter. The field initializer creates the table, and the constructor registers it.
 * The table constructor declares five string columns and then a two-column key. Typed rows read
 * and write those columns by name. The adapter fills the whole table and saves it by passing the
 * set's table to the inherited Update.
 */
using System;
using System.Data;

namespace DALRAFEN
{
    /// <summary>
    /// 分店条码对照：vjlsku
    /// </summary>
    public class VJLsku : DataSet
    {
        /// <summary>
        /// Created once for each DataSet; the vjlsku property and Tables hold this same instance.
        /// </summary>
        private readonly vjlskuDataTable _vjlsku = new vjlskuDataTable();

        public VJLsku()
        {
            DataSetName = "VJLsku";
            Tables.Add(_vjlsku);
        }

        public vjlskuDataTable vjlsku { get { return _vjlsku; } }

        /// <summary>条码对照，主键 vlshop+vlgsku（我方 SKU）</summary>
        public class vjlskuDataTable : TypedTable<vjlskuRow>
        {
            public vjlskuDataTable() : base("vjlsku", b => new vjlskuRow(b))
            {
                Col("vlshop", typeof(string));
                Col("vlgsku", typeof(string));
                Col("vljsku", typeof(string));
                Col("vlname", typeof(string));
                Col("vljean", typeof(string));
                Key("vlshop", "vlgsku");
            }

            /// <summary>
            /// The arguments go to FindByKey in the same order the columns were passed to Key, shop
            /// first, so swapping them looks up a different pair.
            /// </summary>
            public vjlskuRow FindByvlshopvlgsku(string vlshop, string vlgsku) { return FindByKey(vlshop, vlgsku); }
            public vjlskuRow NewvjlskuRow() { return NewTypedRow(); }
            public void AddvjlskuRow(vjlskuRow row) { AddTypedRow(row); }
        }

        public class vjlskuRow : TypedRow
        {
            internal vjlskuRow(DataRowBuilder builder) : base(builder) { }

            public string vlshop { get { return Get<string>("vlshop"); } set { Set("vlshop", value); } }
            public string vlgsku { get { return Get<string>("vlgsku"); } set { Set("vlgsku", value); } }
            public string vljsku { get { return Get<string>("vljsku"); } set { Set("vljsku", value); } }
            public string vlname { get { return Get<string>("vlname"); } set { Set("vlname", value); } }
            public string vljean { get { return Get<string>("vljean"); } set { Set("vljean", value); } }
        }
    }
}

namespace DALRAFEN.VJLskuTableAdapters
{
    public class vjlskuTableAdapter : TypedTableAdapter<VJLsku.vjlskuDataTable>
    {
        /// <summary>全表</summary>
        public int Fill(VJLsku.vjlskuDataTable dataTable)
        {
            return FillBy(dataTable, null);
        }

        /// <summary>保存数据集中的 vjlsku 表</summary>
        public int Update(VJLsku dataSet)
        {
            // Only the vjlsku table is passed on, and a null dataSet throws NullReferenceException
            // before anything is saved.
            return Update(dataSet.vjlsku);
        }
    }
}
