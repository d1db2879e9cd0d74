/*
 * A typed DataSet that holds four tables and gives each a typed accessor. It also defines one
 * adapter per table that loads rows by two column values. Each table declares its columns and
 * primary key through TypedTable's Col and Key, and its rows read and write through TypedRow's Get
 * and Set. The adapters call FillBy with the column names and values in matching order, and
 * inherit Update from TypedTableAdapter.
 */
using System;
using System.Data;

namespace DALRAFEN
{
    /// <summary>
    /// 退货订单：表头 vjrtnh，明细 vjrtnd，对应拣货单 vjrpkn，退货记录 vjreturn
    /// </summary>
    public class ReturnTxntDS : DataSet
    {
        /// <summary>
        /// The tables are created with the DataSet and are readonly, so each accessor returns the
        /// same instance that sits in Tables.
        /// </summary>
        private readonly vjrtnhDataTable _vjrtnh = new vjrtnhDataTable();
        private readonly vjrtndDataTable _vjrtnd = new vjrtndDataTable();
        private readonly vjrpknDataTable _vjrpkn = new vjrpknDataTable();
        private readonly vjreturnDataTable _vjreturn = new vjreturnDataTable();

        /// <summary>
        /// The order of the Add calls sets the index order in Tables, starting with vjrtnh at 0.
        /// </summary>
        public ReturnTxntDS()
        {
            DataSetName = "ReturnTxntDS";
            Tables.Add(_vjrtnh);
            Tables.Add(_vjrtnd);
            Tables.Add(_vjrpkn);
            Tables.Add(_vjreturn);
        }

        public vjrtnhDataTable vjrtnh { get { return _vjrtnh; } }
        public vjrtndDataTable vjrtnd { get { return _vjrtnd; } }
        public vjrpknDataTable vjrpkn { get { return _vjrpkn; } }
        public vjreturnDataTable vjreturn { get { return _vjreturn; } }

        /// <summary>退货订单头，主键 rhshop+rhtxnt</summary>
        public class vjrtnhDataTable : TypedTable<vjrtnhRow>
        {
            /// <summary>
            /// The lambda lets NewRow build vjrtnhRow instances. The order of the Col calls sets
            /// the column order in the adapter's select and insert statements.
            /// </summary>
            public vjrtnhDataTable() : base("vjrtnh", b => new vjrtnhRow(b))
            {
                Col("rhshop", typeof(string));
                Col("rhtxnt", typeof(string));
                Col("rhcdat", typeof(DateTime));
                Col("rhstat", typeof(string));
                Col("rhtype", typeof(string));
                Col("rhuser", typeof(string));
                // Key looks columns up by name, so it must come after the Col calls that create
                // them.
                Key("rhshop", "rhtxnt");
            }
        }

        /// <summary>
        /// The key columns rhshop and rhtxnt have no typed property and are reached through the
        /// DataRow indexer.
        /// </summary>
        public class vjrtnhRow : TypedRow
        {
            internal vjrtnhRow(DataRowBuilder builder) : base(builder) { }

            public DateTime rhcdat { get { return Get<DateTime>("rhcdat"); } set { Set("rhcdat", value); } }
            public string rhstat { get { return Get<string>("rhstat"); } set { Set("rhstat", value); } }
            public string rhtype { get { return Get<string>("rhtype"); } set { Set("rhtype", value); } }
            public string rhuser { get { return Get<string>("rhuser"); } set { Set("rhuser", value); } }
        }

        /// <summary>退货订单明细，主键 rdshop+rdtxnt+rdskun+rdtype</summary>
        public class vjrtndDataTable : TypedTable<vjrtndRow>
        {
            public vjrtndDataTable() : base("vjrtnd", b => new vjrtndRow(b))
            {
                Col("rdshop", typeof(string));
                Col("rdtxnt", typeof(string));
                Col("rdskun", typeof(string));
                Col("rdtype", typeof(string));
                Col("rdquty", typeof(int));
                Col("rdinvy", typeof(string));
                // The key has four parts, and FindBy takes its values in this same order.
                Key("rdshop", "rdtxnt", "rdskun", "rdtype");
            }

            /// <summary>
            /// Returns null when no row matches all four values. Example: ("S1","T1","K1","A")
            /// finds only the row whose rdshop, rdtxnt, rdskun and rdtype equal those values.
            /// </summary>
            public vjrtndRow FindByrdshoprdtxntrdskunrdtype(string rdshop, string rdtxnt, string rdskun, string rdtype) { return FindByKey(rdshop, rdtxnt, rdskun, rdtype); }
            public vjrtndRow NewvjrtndRow() { return NewTypedRow(); }
            /// <summary>
            /// Rows.Add throws ConstraintException when another row already holds the same
            /// four-part key.
            /// </summary>
            public void AddvjrtndRow(vjrtndRow row) { AddTypedRow(row); }
        }

        public class vjrtndRow : TypedRow
        {
            internal vjrtndRow(DataRowBuilder builder) : base(builder) { }

            public string rdshop { get { return Get<string>("rdshop"); } set { Set("rdshop", value); } }
            public string rdtxnt { get { return Get<string>("rdtxnt"); } set { Set("rdtxnt", value); } }
            public string rdskun { get { return Get<string>("rdskun"); } set { Set("rdskun", value); } }
            public string rdtype { get { return Get<string>("rdtype"); } set { Set("rdtype", value); } }
            /// <summary>
            /// Reading this property throws when the column holds DBNull, so rows loaded with a
            /// NULL quantity fail here.
            /// </summary>
            public int rdquty { get { return Get<int>("rdquty"); } set { Set("rdquty", value); } }
            /// <summary>是否在库存范围检查（'Y'）；导入的行不设此列，空值当空串</summary>
            public string rdinvy { get { return GetText("rdinvy"); } set { Set("rdinvy", value); } }
        }

        /// <summary>退货订单对应的拣货单，主键 rpshop+rprtxt+rppikn</summary>
        public class vjrpknDataTable : TypedTable<vjrpknRow>
        {
            public vjrpknDataTable() : base("vjrpkn", b => new vjrpknRow(b))
            {
                Col("rpshop", typeof(string));
                Col("rprtxt", typeof(string));
                Col("rppikn", typeof(string));
                // This table has no FindBy helper; rows are reached by index or through Rows.Find.
                Key("rpshop", "rprtxt", "rppikn");
            }

            public vjrpknRow NewvjrpknRow() { return NewTypedRow(); }
            public void AddvjrpknRow(vjrpknRow row) { AddTypedRow(row); }
        }

        public class vjrpknRow : TypedRow
        {
            internal vjrpknRow(DataRowBuilder builder) : base(builder) { }

            public string rpshop { get { return Get<string>("rpshop"); } set { Set("rpshop", value); } }
            public string rprtxt { get { return Get<string>("rprtxt"); } set { Set("rprtxt", value); } }
            public string rppikn { get { return Get<string>("rppikn"); } set { Set("rppikn", value); } }
        }

        /// <summary>退货记录，主键 rtshop+rttxnt+rtskun</summary>
        public class vjreturnDataTable : TypedTable<vjreturnRow>
        {
            /// <summary>
            /// Unlike the other tables, this table has no New or Add helper, and its row class
            /// below has no typed properties.
            /// </summary>
            public vjreturnDataTable() : base("vjreturn", b => new vjreturnRow(b))
            {
                Col("rtshop", typeof(string));
                Col("rttxnt", typeof(string));
                Col("rtskun", typeof(string));
                Col("rtquty", typeof(int));
                Key("rtshop", "rttxnt", "rtskun");
            }
        }

        public class vjreturnRow : TypedRow
        {
            /// <summary>
            /// Values of this row are read and written only through the DataRow indexer.
            /// </summary>
            internal vjreturnRow(DataRowBuilder builder) : base(builder) { }
        }
    }
}

namespace DALRAFEN.ReturnTxntDSTableAdapters
{
    /// <summary>
    /// Every adapter here pairs a two-column name list with the two arguments in the same order.
    /// </summary>
    public class vjrtnhTableAdapter : TypedTableAdapter<ReturnTxntDS.vjrtnhDataTable>
    {
        /// <summary>where rhshop=@rhshop and rhtxnt=@rhtxnt</summary>
        public int Fill(ReturnTxntDS.vjrtnhDataTable dataTable, string shop, string txnt)
        {
            // Example: Fill(dt, "S1", "T9") runs "select rhshop,rhtxnt,rhcdat,rhstat,rhtype,rhuser
            // from vjrtnh where rhshop=@rhshop and rhtxnt=@rhtxnt order by rhshop,rhtxnt". It
            // first clears dt and returns the number of rows loaded.
            return FillBy(dataTable, "rhshop,rhtxnt", shop, txnt);
        }
    }

    public class vjrtndTableAdapter : TypedTableAdapter<ReturnTxntDS.vjrtndDataTable>
    {
        /// <summary>where rdshop=@rdshop and rdtxnt=@rdtxnt</summary>
        public int Fill(ReturnTxntDS.vjrtndDataTable dataTable, string shop, string txnt)
        {
            return FillBy(dataTable, "rdshop,rdtxnt", shop, txnt);
        }
    }

    public class vjrpknTableAdapter : TypedTableAdapter<ReturnTxntDS.vjrpknDataTable>
    {
        /// <summary>where rpshop=@rpshop and rprtxt=@rprtxt</summary>
        public int Fill(ReturnTxntDS.vjrpknDataTable dataTable, string shop, string txnt)
        {
            // The txnt argument is matched against rprtxt, the second column in this table's key.
            return FillBy(dataTable, "rpshop,rprtxt", shop, txnt);
        }
    }

    public class vjreturnTableAdapter : TypedTableAdapter<ReturnTxntDS.vjreturnDataTable>
    {
        /// <summary>where rtshop=@rtshop and rttxnt=@rttxnt</summary>
        public int Fill(ReturnTxntDS.vjreturnDataTable dataTable, string shop, string txnt)
        {
            // Saving goes through the inherited Update, which locates changed and deleted rows by
            // the three-part key declared in vjreturnDataTable.
            return FillBy(dataTable, "rtshop,rttxnt", shop, txnt);
        }
    }
}
