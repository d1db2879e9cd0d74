/*
 * Models a pick order as a typed DataSet of three tables: a header, a carton-mapping detail and a
 * status list, each with its own adapter. The constructor adds the tables in header, detail,
 * status order, and each table constructor declares its columns before its key. Headers and detail
 * lines are filled by the same shop and transaction pair, so one pair brings a header together
 * with its carton lines. The status table is loaded whole. The header's phcart is an int column,
 * while the detail's phcart is a string column read as text.
 */
using System;
using System.Data;

namespace DALRAFEN
{
    /// <summary>
    /// 执货单：表头 vjpikh，箱号明细 vjpikd，状态表 vjstat
    /// </summary>
    public class VJPick : DataSet
    {
        private readonly vjpikhDataTable _vjpikh = new vjpikhDataTable();
        private readonly vjpikdDataTable _vjpikd = new vjpikdDataTable();
        private readonly vjstatDataTable _vjstat = new vjstatDataTable();

        public VJPick()
        {
            DataSetName = "VJPick";
            Tables.Add(_vjpikh);
            Tables.Add(_vjpikd);
            Tables.Add(_vjstat);
        }

        public vjpikhDataTable vjpikh { get { return _vjpikh; } }
        public vjpikdDataTable vjpikd { get { return _vjpikd; } }
        public vjstatDataTable vjstat { get { return _vjstat; } }

        /// <summary>执货单头，主键 phshop+phtxnt</summary>
        public class vjpikhDataTable : TypedTable<vjpikhRow>
        {
            public vjpikhDataTable() : base("vjpikh", b => new vjpikhRow(b))
            {
                Col("phshop", typeof(string));
                Col("phtxnt", typeof(string));
                Col("phdate", typeof(DateTime));
                Col("phtran", typeof(string));
                Col("phcont", typeof(string));
                Col("phcart", typeof(int));
                Col("phordn", typeof(string));
                Col("phremk", typeof(string));
                Col("phstat", typeof(int));
                Col("phrdat", typeof(DateTime));
                // The table has no typed find or add helpers, and its key pair is the same shop
                // and transaction pair that FillByShop filters on.
                Key("phshop", "phtxnt");
            }
        }

        /// <summary>
        /// Typed properties exist only for the non-key columns; phshop and phtxnt have none.
        /// </summary>
        public class vjpikhRow : TypedRow
        {
            internal vjpikhRow(DataRowBuilder builder) : base(builder) { }

            public DateTime phdate { get { return Get<DateTime>("phdate"); } set { Set("phdate", value); } }
            public string phtran { get { return Get<string>("phtran"); } set { Set("phtran", value); } }
            public string phcont { get { return Get<string>("phcont"); } set { Set("phcont", value); } }
            public int phcart { get { return Get<int>("phcart"); } set { Set("phcart", value); } }
            public string phordn { get { return Get<string>("phordn"); } set { Set("phordn", value); } }
            public string phremk { get { return Get<string>("phremk"); } set { Set("phremk", value); } }
            public int phstat { get { return Get<int>("phstat"); } set { Set("phstat", value); } }
            public DateTime phrdat { get { return Get<DateTime>("phrdat"); } set { Set("phrdat", value); } }
        }

        /// <summary>执货单箱号明细（送货单 phxfih + 原箱号 phocar → 新箱号 phcart），主键 pdshop+pdtxnt+phxfih+phocar</summary>
        public class vjpikdDataTable : TypedTable<vjpikdRow>
        {
            public vjpikdDataTable() : base("vjpikd", b => new vjpikdRow(b))
            {
                Col("pdshop", typeof(string));
                Col("pdtxnt", typeof(string));
                Col("phxfih", typeof(string));
                Col("phocar", typeof(string));
                Col("phcart", typeof(string));
                // The four-column key gives one line for each original carton within a delivery
                // note of a pick order. The new carton number lies outside the key, so several
                // original cartons may point to the same new carton.
                Key("pdshop", "pdtxnt", "phxfih", "phocar");
            }

            /// <summary>
            /// The arguments follow the order of the Key call: shop, transaction, delivery note,
            /// original carton.
            /// </summary>
            public vjpikdRow FindBypdshoppdtxntphxfihphocar(string pdshop, string pdtxnt, string phxfih, string phocar) { return FindByKey(pdshop, pdtxnt, phxfih, phocar); }
            public vjpikdRow NewvjpikdRow() { return NewTypedRow(); }
            public void AddvjpikdRow(vjpikdRow row) { AddTypedRow(row); }
        }

        public class vjpikdRow : TypedRow
        {
            internal vjpikdRow(DataRowBuilder builder) : base(builder) { }

            public string pdshop { get { return Get<string>("pdshop"); } set { Set("pdshop", value); } }
            public string pdtxnt { get { return Get<string>("pdtxnt"); } set { Set("pdtxnt", value); } }
            public string phxfih { get { return Get<string>("phxfih"); } set { Set("phxfih", value); } }
            public string phocar { get { return Get<string>("phocar"); } set { Set("phocar", value); } }
            /// <summary>新箱号（文本）；空值当空串，FillPikn 逐行 TryParse</summary>
            public string phcart { get { return GetText("phcart"); } set { Set("phcart", value); } }
        }

        /// <summary>执货单状态，按 psiden 排序，最后一行为最终状态</summary>
        public class vjstatDataTable : TypedTable<vjstatRow>
        {
            public vjstatDataTable() : base("vjstat", b => new vjstatRow(b))
            {
                Col("psiden", typeof(int));
                Col("psdesc", typeof(string));
                // psiden alone is the key, so each status id appears once.
                Key("psiden");
            }
        }

        public class vjstatRow : TypedRow
        {
            internal vjstatRow(DataRowBuilder builder) : base(builder) { }

            public int psiden { get { return Get<int>("psiden"); } set { Set("psiden", value); } }
        }
    }
}

namespace DALRAFEN.VJPickTableAdapters
{
    public class vjpikhTableAdapter : TypedTableAdapter<VJPick.vjpikhDataTable>
    {
        /// <summary>where phshop=@phshop and phtxnt=@phtxnt</summary>
        public int FillByShop(VJPick.vjpikhDataTable dataTable, string shop, string txnt)
        {
            // Both header key columns are given, so the fill targets the single header of that
            // pick order. The column list and the values pair up by position.
            return FillBy(dataTable, "phshop,phtxnt", shop, txnt);
        }
    }

    public class vjpikdTableAdapter : TypedTableAdapter<VJPick.vjpikdDataTable>
    {
        /// <summary>where pdshop=@pdshop and pdtxnt=@pdtxnt</summary>
        public int FillByShop(VJPick.vjpikdDataTable dataTable, string shop, string txnt)
        {
            // Only the first two of the four key columns are filtered, so every carton line of the
            // pick order is loaded.
            return FillBy(dataTable, "pdshop,pdtxnt", shop, txnt);
        }
    }

    public class vjstatTableAdapter : TypedTableAdapter<VJPick.vjstatDataTable>
    {
        /// <summary>全表，按 psiden 排序</summary>
        public int Fill(VJPick.vjstatDataTable dataTable)
        {
            // Passes a null column list and no values, so no filter applies and the whole status
            // table is loaded.
            return FillBy(dataTable, null);
        }
    }
}
