/*
 * Provides the base classes for the typed DataSets. TypedTable declares columns and keys and makes
 * the DataTable create rows of the subclass type. TypedRow converts between column values and
 * typed properties. TypedTableAdapter builds parameterized SQL from the table's own name, columns
 * and primary key, so a table's Col and Key declarations fix the text of every select, insert,
 * update and delete. Each adapter call opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace DALRAFEN
{
    /// <summary>
    /// 强类型表基类：定义列和主键，按下标取行，按主键查找
    /// </summary>
    public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : TypedRow
    {
        /// <summary>
        /// The factory is supplied by each subclass and called from NewRowFromBuilder whenever the
        /// DataTable creates a row.
        /// </summary>
        private readonly Func<DataRowBuilder, TRow> _create;

        protected TypedTable(string tableName, Func<DataRowBuilder, TRow> create)
        {
            TableName = tableName;
            _create = create;
        }

        /// <summary>加一列</summary>
        protected void Col(string name, Type type)
        {
            // Column order here becomes the order in the adapters' column lists.
            Columns.Add(name, type);
        }

        /// <summary>设主键（FindBy 用，适配器按它更新、删除）</summary>
        protected void Key(params string[] names)
        {
            // The order of the names sets the order of FindByKey's values and of the adapter's
            // order-by clause.
            DataColumn[] keys = new DataColumn[names.Length];
            for (int i = 0; i < names.Length; i++)
                keys[i] = Columns[names[i]];
            PrimaryKey = keys;
        }

        public TRow this[int index]
        {
            // The cast holds because every row is built by _create. An out-of-range index throws.
            get { return (TRow)Rows[index]; }
        }

        public int Count
        {
            // The count includes rows marked deleted but not yet saved.
            get { return Rows.Count; }
        }

        protected TRow FindByKey(params object[] keys)
        {
            // Returns null when no row matches, and throws MissingPrimaryKeyException if Key was
            // never called.
            return (TRow)Rows.Find(keys);
        }

        protected TRow NewTypedRow()
        {
            // The new row is detached and becomes part of the table only after AddTypedRow.
            return (TRow)NewRow();
        }

        protected void AddTypedRow(TRow row)
        {
            Rows.Add(row);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return _create(builder);
        }

        /// <summary>
        /// Tells the DataTable which row type it holds.
        /// </summary>
        protected override Type GetRowType()
        {
            return typeof(TRow);
        }
    }

    /// <summary>
    /// 强类型行基类：取值为 DBNull 时抛 StrongTypingException
    /// </summary>
    public abstract class TypedRow : DataRow
    {
        protected TypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        protected T Get<T>(string column)
        {
            object value = this[column];
            if (value == DBNull.Value)
                throw new StrongTypingException("表“" + Table.TableName + "”中列“" + column + "”的值为 DBNull。", null);
            // The cast unboxes, so T must match the column's type exactly; Get<long> on an int
            // column throws InvalidCastException.
            return (T)value;
        }

        /// <summary>字符串列，DBNull 当空串</summary>
        protected string GetText(string column)
        {
            object value = this[column];
            // DBNull becomes an empty string, so this getter never throws for a missing value.
            return value == DBNull.Value ? string.Empty : (string)value;
        }

        protected void Set(string column, object value)
        {
            // Null becomes DBNull, so string setters can clear a column.
            this[column] = value ?? DBNull.Value;
        }
    }

    /// <summary>
    /// 适配器基类：连 eshop 库，按表的列和主键生成 select/insert/update/delete（全部参数化）
    /// </summary>
    public abstract class TypedTableAdapter<TTable> where TTable : DataTable
    {
        private static SqlConnection NewConnection()
        {
            // A new connection is created on each call from the eshop setting.
            return new SqlConnection(Properties.Settings.Default.eshopConnectionString);
        }

        /// <summary>
        /// select 表的全部列 from 表 [where 列1=@列1 and ...] order by 主键
        /// </summary>
        /// <param name="whereColumns">条件列，逗号分隔；null 取全表</param>
        protected int FillBy(TTable dataTable, string whereColumns, params object[] values)
        {
            // Clearing first makes a fill replace the table's rows rather than add to them.
            dataTable.Clear();
            StringBuilder sql = new StringBuilder("select ");
            sql.Append(ColumnList(dataTable, "")).Append(" from ").Append(dataTable.TableName);
            using (SqlConnection conn = NewConnection())
            using (SqlCommand cmd = new SqlCommand())
            {
                if (!string.IsNullOrEmpty(whereColumns))
                {
                    // Names are used verbatim as column names and parameter suffixes, so the list
                    // must have no spaces. Values must hold at least as many entries as there are
                    // names, matched by position.
                    string[] names = whereColumns.Split(',');
                    for (int i = 0; i < names.Length; i++)
                    {
                        sql.Append(i == 0 ? " where " : " and ").Append(names[i]).Append("=@").Append(names[i]);
                        // Null becomes DBNull. With SQL Server's default ANSI_NULLS, "column=NULL"
                        // matches no row.
                        cmd.Parameters.AddWithValue("@" + names[i], values[i] ?? DBNull.Value);
                    }
                }
                if (dataTable.PrimaryKey.Length > 0)
                {
                    sql.Append(" order by ");
                    for (int i = 0; i < dataTable.PrimaryKey.Length; i++)
                        sql.Append(i == 0 ? "" : ",").Append(dataTable.PrimaryKey[i].ColumnName);
                }
                cmd.CommandText = sql.ToString();
                cmd.Connection = conn;
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    // Fill opens and closes the connection itself and returns the number of rows
                    // added.
                    return da.Fill(dataTable);
                }
            }
        }

        /// <summary>
        /// 保存新增、修改、删除的行，返回影响的行数；修改、删除按原主键定位
        /// </summary>
        public virtual int Update(TTable dataTable)
        {
            DataColumn[] keys = dataTable.PrimaryKey;
            string table = dataTable.TableName;
            StringBuilder where = new StringBuilder();
            for (int i = 0; i < keys.Length; i++)
                where.Append(i == 0 ? " where " : " and ").Append(keys[i].ColumnName).Append("=@Original_").Append(keys[i].ColumnName);
            StringBuilder set = new StringBuilder();
            foreach (DataColumn c in dataTable.Columns)
                set.Append(set.Length == 0 ? "" : ",").Append(c.ColumnName).Append("=@").Append(c.ColumnName);

            using (SqlConnection conn = NewConnection())
            using (SqlDataAdapter da = new SqlDataAdapter())
            {
                da.InsertCommand = new SqlCommand("insert into " + table + " (" + ColumnList(dataTable, "")
                    + ") values (" + ColumnList(dataTable, "@") + ")", conn);
                da.UpdateCommand = new SqlCommand("update " + table + " set " + set + where, conn);
                da.DeleteCommand = new SqlCommand("delete from " + table + where, conn);
                foreach (DataColumn c in dataTable.Columns)
                {
                    da.InsertCommand.Parameters.Add(Param(c, "@", DataRowVersion.Current));
                    da.UpdateCommand.Parameters.Add(Param(c, "@", DataRowVersion.Current));
                }
                foreach (DataColumn c in keys)
                {
                    da.UpdateCommand.Parameters.Add(Param(c, "@Original_", DataRowVersion.Original));
                    da.DeleteCommand.Parameters.Add(Param(c, "@Original_", DataRowVersion.Original));
                }
                // No values are read back from the database into the row after an insert or
                // update.
                da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                // The adapter runs insert, update or delete per row according to its RowState and
                // accepts each saved row's changes. An update or delete that affects no row raises
                // DBConcurrencyException.
                return da.Update(dataTable);
            }
        }

        private static string ColumnList(DataTable dataTable, string prefix)
        {
            StringBuilder s = new StringBuilder();
            foreach (DataColumn c in dataTable.Columns)
                s.Append(s.Length == 0 ? "" : ",").Append(prefix).Append(c.ColumnName);
            return s.ToString();
        }

        private static SqlParameter Param(DataColumn column, string prefix, DataRowVersion version)
        {
            // Only int, decimal and DateTime columns get matching SQL types; every other column
            // type is sent as NVarChar.
            SqlDbType type = SqlDbType.NVarChar;
            if (column.DataType == typeof(int)) type = SqlDbType.Int;
            else if (column.DataType == typeof(decimal)) type = SqlDbType.Decimal;
            else if (column.DataType == typeof(DateTime)) type = SqlDbType.DateTime;
            SqlParameter p = new SqlParameter(prefix + column.ColumnName, type);
            // SourceColumn and SourceVersion tell the adapter which value of which row version to
            // bind for each row.
            p.SourceColumn = column.ColumnName;
            p.SourceVersion = version;
            return p;
        }
    }
}
