/*
 * A typed DataSet of two tables, each with a typed accessor and an adapter that loads it by two
 * column values. The header table's key is shop and transaction, and the detail table adds a third
 * key column. Both tables use the TypedTable and TypedRow base classes, so column and key
 * declarations fix the SQL the adapters generate. Saving goes through the inherited Update.
 */
using System;
using System.Data;

namespace DALRAFEN
{
    /// <summary>
    /// 变价单：表头 vjchph，表身 vjchpd
    /// </summary>
    public class VJChangePrice : DataSet
    {
        private readonly vjchphDataTable _vjchph = new vjchphDataTable();
        private readonly vjchpdDataTable _vjchpd = new vjchpdDataTable();

        public VJChangePrice()
        {
            DataSetName = "VJChangePrice";
            Tables.Add(_vjchph);
            // The order of the Add calls sets the index order in Tables, with vjchph at 0 and
            // vjchpd at 1.
            Tables.Add(_vjchpd);
        }

        public vjchphDataTable vjchph { get { return _vjchph; } }
        public vjchpdDataTable vjchpd { get { return _vjchpd; } }

        /// <summary>变价单头，主键 chshop+chtxnt</summary>
        public class vjchphDataTable : TypedTable<vjchphRow>
        {
            /// <summary>
            /// Column order here is the order used in the adapter's select and insert statements.
            /// </summary>
            public vjchphDataTable() : base("vjchph", b => new vjchphRow(b))
            {
                Col("chshop", typeof(string));
                Col("chtxnt", typeof(string));
                Col("chremk", typeof(string));
                Col("chuser", typeof(string));
                Col("chfdat", typeof(DateTime));
                Col("chtdat", typeof(DateTime));
                Key("chshop", "chtxnt");
            }

            /// <summary>
            /// Arguments follow the Key order. Returns null when no header matches.
            /// </summary>
            public vjchphRow FindBychshopchtxnt(string chshop, string chtxnt) { return FindByKey(chshop, chtxnt); }
            public vjchphRow NewvjchphRow() { return NewTypedRow(); }
            /// <summary>
            /// Rows.Add throws ConstraintException when another row already holds the same two-part
            /// key.
            /// </summary>
            public void AddvjchphRow(vjchphRow row) { AddTypedRow(row); }
        }

        public class vjchphRow : TypedRow
        {
            /// <summary>
            /// The key columns have no typed property in this row class; reading them requires the
            /// indexer.
            /// </summary>
            internal vjchphRow(DataRowBuilder builder) : base(builder) { }

            public string chremk { get { return Get<string>("chremk"); } set { Set("chremk", value); } }
            public string chuser { get { return Get<string>("chuser"); } set { Set("chuser", value); } }
            public DateTime chfdat { get { return Get<DateTime>("chfdat"); } set { Set("chfdat", value); } }
            public DateTime chtdat { get { return Get<DateTime>("chtdat"); } set { Set("chtdat", value); } }
        }

        /// <summary>变价单明细，主键 cdshop+cdtxnt+cdskun</summary>
        public class vjchpdDataTable : TypedTable<vjchpdRow>
        {
            public vjchpdDataTable() : base("vjchpd", b => new vjchpdRow(b))
            {
                Col("cdshop", typeof(string));
                Col("cdtxnt", typeof(string));
                Col("cdskun", typeof(string));
                // Both decimal columns are sent as Decimal parameters when saving.
                Col("cdscpr", typeof(decimal));
                Col("cdcomi", typeof(decimal));
                Key("cdshop", "cdtxnt", "cdskun");
            }

            /// <summary>
            /// Example: ("S1","T1","K1") finds the one detail row with those three values, or null
            /// if there is none.
            /// </summary>
            public vjchpdRow FindBycdshopcdtxntcdskun(string cdshop, string cdtxnt, string cdskun) { return FindByKey(cdshop, cdtxnt, cdskun); }
            public vjchpdRow NewvjchpdRow() { return NewTypedRow(); }
            public void AddvjchpdRow(vjchpdRow row) { AddTypedRow(row); }
        }

        public class vjchpdRow : TypedRow
        {
            internal vjchpdRow(DataRowBuilder builder) : base(builder) { }

            public string cdshop { get { return Get<string>("cdshop"); } set { Set("cdshop", value); } }
            public string cdtxnt { get { return Get<string>("cdtxnt"); } set { Set("cdtxnt", value); } }
            public string cdskun { get { return Get<string>("cdskun"); } set { Set("cdskun", value); } }
            public decimal cdscpr { get { return Get<decimal>("cdscpr"); } set { Set("cdscpr", value); } }
            /// <summary>
            /// Reading a price or commission that is DBNull throws StrongTypingException.
            /// </summary>
            public decimal cdcomi { get { return Get<decimal>("cdcomi"); } set { Set("cdcomi", value); } }
        }
    }
}

namespace DALRAFEN.VJChangePriceTableAdapters
{
    public class vjchphTableAdapter : TypedTableAdapter<VJChangePrice.vjchphDataTable>
    {
        /// <summary>where chshop=@chshop and chtxnt=@chtxnt</summary>
        public int FillByShopTxnt(VJChangePrice.vjchphDataTable dataTable, string shop, string txnt)
        {
            // Loads the headers matching shop and txnt, ordered by chshop, chtxnt, after clearing
            // the table.
            return FillBy(dataTable, "chshop,chtxnt", shop, txnt);
        }
    }

    public class vjchpdTableAdapter : TypedTableAdapter<VJChangePrice.vjchpdDataTable>
    {
        /// <summary>where cdshop=@cdshop and cdtxnt=@cdtxnt</summary>
        public int FillByShopTxnt(VJChangePrice.vjchpdDataTable dataTable, string shop, string txnt)
        {
            // Fills only the detail rows for one shop and txnt, ordered by cdshop, cdtxnt, cdskun,
            // and returns the number of rows loaded.
            return FillBy(dataTable, "cdshop,cdtxnt", shop, txnt);
        }
    }
}
