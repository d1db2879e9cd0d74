/*
 * Models a promotion order as a typed DataSet with a header, a per-SKU detail and a status list,
 * each loaded by its own adapter. The field initializers create the three tables, and the
 * constructor registers them. Each table constructor declares its columns and then its key. Header
 * and detail are filled by the same shop and transaction pair, so one pair brings a header
 * together with all of its SKU lines, while the status table is read whole. Detail rows can be
 * found, created and added through typed helpers; the header and status tables have none.
 */
using System;
using System.Data;

namespace DALRAFEN
{
    /// <summary>
    /// 推广单：表头 vjprmh，明细 vjprmd，状态表 vjpsta
    /// </summary>
    public class VJPromotion : DataSet
    {
        private readonly vjprmhDataTable _vjprmh = new vjprmhDataTable();
        private readonly vjprmdDataTable _vjprmd = new vjprmdDataTable();
        private readonly vjpstaDataTable _vjpsta = new vjpstaDataTable();

        public VJPromotion()
        {
            DataSetName = "VJPromotion";
            Tables.Add(_vjprmh);
            Tables.Add(_vjprmd);
            Tables.Add(_vjpsta);
        }

        public vjprmhDataTable vjprmh { get { return _vjprmh; } }
        public vjprmdDataTable vjprmd { get { return _vjprmd; } }
        public vjpstaDataTable vjpsta { get { return _vjpsta; } }

        /// <summary>推广单头，主键 phshop+phtxnt</summary>
        public class vjprmhDataTable : TypedTable<vjprmhRow>
        {
            public vjprmhDataTable() : base("vjprmh", b => new vjprmhRow(b))
            {
                Col("phshop", typeof(string));
                Col("phtxnt", typeof(string));
                Col("phfrdt", typeof(DateTime));
                Col("phtodt", typeof(DateTime));
                Col("phremk", typeof(string));
                Col("phstat", typeof(int));
                // The key pair matches the columns that FillByShopTxnt filters on, so that fill
                // targets one header.
                Key("phshop", "phtxnt");
            }
        }

        public class vjprmhRow : TypedRow
        {
            internal vjprmhRow(DataRowBuilder builder) : base(builder) { }

            public DateTime phfrdt { get { return Get<DateTime>("phfrdt"); } set { Set("phfrdt", value); } }
            public DateTime phtodt { get { return Get<DateTime>("phtodt"); } set { Set("phtodt", value); } }
            public string phremk { get { return Get<string>("phremk"); } set { Set("phremk", value); } }
            public int phstat { get { return Get<int>("phstat"); } set { Set("phstat", value); } }
        }

        /// <summary>推广单明细，主键 pdshop+pdtxnt+pdskun</summary>
        public class vjprmdDataTable : TypedTable<vjprmdRow>
        {
            public vjprmdDataTable() : base("vjprmd", b => new vjprmdRow(b))
            {
                Col("pdshop", typeof(string));
                Col("pdtxnt", typeof(string));
                Col("pdskun", typeof(string));
                // pdprch and pdpamt are decimal and pdsqty is int. The row accessors below name
                // the same types, so a column type and its accessor type go together.
                Col("pdprch", typeof(decimal));
                Col("pdsqty", typeof(int));
                Col("pdpamt", typeof(decimal));
                // The three-column key means each SKU appears once in each promotion order. The
                // quantity and amount columns are plain values outside the key.
                Key("pdshop", "pdtxnt", "pdskun");
            }

            /// <summary>
            /// The arguments follow the Key order: shop, transaction, SKU.
            /// </summary>
            public vjprmdRow FindBypdshoppdtxntpdskun(string pdshop, string pdtxnt, string pdskun) { return FindByKey(pdshop, pdtxnt, pdskun); }
            public vjprmdRow NewvjprmdRow() { return NewTypedRow(); }
            public void AddvjprmdRow(vjprmdRow row) { AddTypedRow(row); }
        }

        public class vjprmdRow : TypedRow
        {
            internal vjprmdRow(DataRowBuilder builder) : base(builder) { }

            public string pdshop { get { return Get<string>("pdshop"); } set { Set("pdshop", value); } }
            public string pdtxnt { get { return Get<string>("pdtxnt"); } set { Set("pdtxnt", value); } }
            public string pdskun { get { return Get<string>("pdskun"); } set { Set("pdskun", value); } }
            public decimal pdprch { get { return Get<decimal>("pdprch"); } set { Set("pdprch", value); } }
            public int pdsqty { get { return Get<int>("pdsqty"); } set { Set("pdsqty", value); } }
            public decimal pdpamt { get { return Get<decimal>("pdpamt"); } set { Set("pdpamt", value); } }
        }

        /// <summary>推广单状态，主键 psiden</summary>
        public class vjpstaDataTable : TypedTable<vjpstaRow>
        {
            public vjpstaDataTable() : base("vjpsta", b => new vjpstaRow(b))
            {
                Col("psiden", typeof(int));
                Col("psdesc", typeof(string));
                Key("psiden");
            }
        }

        public class vjpstaRow : TypedRow
        {
            /// <summary>
            /// The status row has no typed accessors; psiden and psdesc are declared only on the
            /// table.
            /// </summary>
            internal vjpstaRow(DataRowBuilder builder) : base(builder) { }
        }
    }
}

namespace DALRAFEN.VJPromotionTableAdapters
{
    public class vjprmhTableAdapter : TypedTableAdapter<VJPromotion.vjprmhDataTable>
    {
        /// <summary>where phshop=@phshop and phtxnt=@phtxnt</summary>
        public int FillByShopTxnt(VJPromotion.vjprmhDataTable dataTable, string shop, string txnt)
        {
            // Filters on both header key columns, passed by position as shop and then transaction.
            return FillBy(dataTable, "phshop,phtxnt", shop, txnt);
        }
    }

    public class vjprmdTableAdapter : TypedTableAdapter<VJPromotion.vjprmdDataTable>
    {
        /// <summary>where pdshop=@pdshop and pdtxnt=@pdtxnt</summary>
        public int FillByShopTxnt(VJPromotion.vjprmdDataTable dataTable, string shop, string txnt)
        {
            // Filters only on the first two key columns, so every SKU line of the promotion order
            // is loaded.
            return FillBy(dataTable, "pdshop,pdtxnt", shop, txnt);
        }
    }

    public class vjpstaTableAdapter : TypedTableAdapter<VJPromotion.vjpstaDataTable>
    {
        /// <summary>全表，按 psiden 排序</summary>
        public int Fill(VJPromotion.vjpstaDataTable dataTable)
        {
            // Passes no column list, so no filter applies and all status rows are loaded.
            return FillBy(dataTable, null);
        }
    }
}
