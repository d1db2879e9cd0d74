/*
 * Models a replenishment order as a typed DataSet with a header table and a detail table. Detail
 * lines are loaded by shop and transaction, and they can be found, created and added through typed
 * helpers. The detail table tracks processing with vlproc, and new rows get 'N' there from the
 * column default. The header table has no adapter or typed helpers of its own.
 */
using System;
using System.Data;

namespace DALRAFEN
{
    /// <summary>
    /// 补货单：表头 vjreph，明细 vjrepl
    /// </summary>
    public class VJRepl : DataSet
    {
        private readonly vjrephDataTable _vjreph = new vjrephDataTable();
        private readonly vjreplDataTable _vjrepl = new vjreplDataTable();

        public VJRepl()
        {
            DataSetName = "VJRepl";
            Tables.Add(_vjreph);
            Tables.Add(_vjrepl);
        }

        public vjrephDataTable vjreph { get { return _vjreph; } }
        public vjreplDataTable vjrepl { get { return _vjrepl; } }

        /// <summary>补货单头，主键 vhshop+vhtxnt</summary>
        public class vjrephDataTable : TypedTable<vjrephRow>
        {
            public vjrephDataTable() : base("vjreph", b => new vjrephRow(b))
            {
                Col("vhshop", typeof(string));
                Col("vhtxnt", typeof(string));
                Key("vhshop", "vhtxnt");
            }
        }

        public class vjrephRow : TypedRow
        {
            internal vjrephRow(DataRowBuilder builder) : base(builder) { }
        }

        /// <summary>
        /// 补货单明细，主键 vlshop+vltxnt+vltshp+vlskun；vlproc='Y' 为已处理，新行默认 'N'
        /// </summary>
        public class vjreplDataTable : TypedTable<vjreplRow>
        {
            public vjreplDataTable() : base("vjrepl", b => new vjreplRow(b))
            {
                Col("vlshop", typeof(string));
                Col("vltxnt", typeof(string));
                Col("vltshp", typeof(string));
                Col("vlskun", typeof(string));
                Col("vlquty", typeof(int));
                Col("vlnews", typeof(string));
                Col("vlproc", typeof(string));
                // This line must follow the Col call for vlproc, because Columns["vlproc"] returns
                // null before that column exists and setting DefaultValue would then throw. A row
                // created by NewRow starts with 'N' here instead of DBNull.
                Columns["vlproc"].DefaultValue = "N";
                // The four-column key lets the same SKU appear once for each vltshp value within
                // an order. For example, one SKU under two vltshp values makes two lines.
                Key("vlshop", "vltxnt", "vltshp", "vlskun");
            }

            public vjreplRow FindByvlshopvltxntvltshpvlskun(string vlshop, string vltxnt, string vltshp, string vlskun) { return FindByKey(vlshop, vltxnt, vltshp, vlskun); }
            public vjreplRow NewvjreplRow() { return NewTypedRow(); }
            public void AddvjreplRow(vjreplRow row) { AddTypedRow(row); }
        }

        /// <summary>
        /// The row has no vlproc accessor, so new rows get that flag from the column default.
        /// </summary>
        public class vjreplRow : TypedRow
        {
            internal vjreplRow(DataRowBuilder builder) : base(builder) { }

            public string vlshop { get { return Get<string>("vlshop"); } set { Set("vlshop", value); } }
            public string vltxnt { get { return Get<string>("vltxnt"); } set { Set("vltxnt", value); } }
            public string vltshp { get { return Get<string>("vltshp"); } set { Set("vltshp", value); } }
            public string vlskun { get { return Get<string>("vlskun"); } set { Set("vlskun", value); } }
            public int vlquty { get { return Get<int>("vlquty"); } set { Set("vlquty", value); } }
            public string vlnews { get { return Get<string>("vlnews"); } set { Set("vlnews", value); } }
        }
    }
}

namespace DALRAFEN.VJReplTableAdapters
{
    public class vjreplTableAdapter : TypedTableAdapter<VJRepl.vjreplDataTable>
    {
        /// <summary>where vlshop=@vlshop and vltxnt=@vltxnt</summary>
        public int FillByShopTxnt(VJRepl.vjreplDataTable dataTable, string shop, string txnt)
        {
            // Filters on the first two key columns, so the fill brings every line of the order
            // across all vltshp values and SKUs.
            return FillBy(dataTable, "vlshop,vltxnt", shop, txnt);
        }
    }
}
