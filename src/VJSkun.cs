/*
 * Maps platform SKUs to our SKUs in a typed DataSet with one table, which vjskunTableAdapter loads
 * whole. The table is keyed by vjjsku alone, so FindByvjjsku looks up a platform SKU without a
 * shop, and vjshop is a plain column.
 */
using System;
using System.Data;

namespace DALRAFEN
{
    /// <summary>
    /// 平台 SKU 与我方 SKU 对照：vjskun
    /// </summary>
    public class VJSkun : DataSet
    {
        private readonly vjskunDataTable _vjskun = new vjskunDataTable();

        public VJSkun()
        {
            DataSetName = "VJSkun";
            Tables.Add(_vjskun);
        }

        public vjskunDataTable vjskun { get { return _vjskun; } }

        /// <summary>对照表，主键 vjjsku（平台 SKU）</summary>
        public class vjskunDataTable : TypedTable<vjskunRow>
        {
            public vjskunDataTable() : base("vjskun", b => new vjskunRow(b))
            {
                Col("vjjsku", typeof(string));
                Col("vjname", typeof(string));
                Col("vjgsku", typeof(string));
                Col("vjshop", typeof(string));
                // vjshop is outside the key, so the same platform SKU cannot have a separate row
                // for each shop. A second row with the same vjjsku under another shop would repeat
                // the key value.
                Key("vjjsku");
            }

            /// <summary>
            /// The only key column is vjjsku, so this single value is the whole lookup.
            /// </summary>
            public vjskunRow FindByvjjsku(string vjjsku) { return FindByKey(vjjsku); }
            public vjskunRow NewvjskunRow() { return NewTypedRow(); }
            public void AddvjskunRow(vjskunRow row) { AddTypedRow(row); }
        }

        public class vjskunRow : TypedRow
        {
            internal vjskunRow(DataRowBuilder builder) : base(builder) { }

            public string vjjsku { get { return Get<string>("vjjsku"); } set { Set("vjjsku", value); } }
            public string vjname { get { return Get<string>("vjname"); } set { Set("vjname", value); } }
            public string vjgsku { get { return Get<string>("vjgsku"); } set { Set("vjgsku", value); } }
            public string vjshop { get { return Get<string>("vjshop"); } set { Set("vjshop", value); } }
        }
    }
}

namespace DALRAFEN.VJSkunTableAdapters
{
    public class vjskunTableAdapter : TypedTableAdapter<VJSkun.vjskunDataTable>
    {
        /// <summary>全表：平台 SKU 在哪个店下都只有一行</summary>
        public int Fill(VJSkun.vjskunDataTable dataTable)
        {
            // Passes a null column list and no values, so no filter is applied.
            return FillBy(dataTable, null);
        }
    }
}
