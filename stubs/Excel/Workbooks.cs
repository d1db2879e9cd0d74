// Stand-in for Excel Interop: no Excel process; workbooks are .xls/.xlsx files read and written through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>Drops every open workbook without saving; the object stays usable.</summary>
        public void Quit() { Workbooks.CloseAll(); }
    }

    public class ApplicationClass : Application { }

    public class Workbooks
    {
        private readonly List<Workbook> _open = new List<Workbook>();

        /// <summary>Only the file name is used; a missing or unreadable file throws.</summary>
        public Workbook Open(string fileName, object a2 = null, object a3 = null, object a4 = null, object a5 = null,
            object a6 = null, object a7 = null, object a8 = null, object a9 = null, object a10 = null,
            object a11 = null, object a12 = null, object a13 = null, object a14 = null, object a15 = null)
        {
            string path = Path.GetFullPath(fileName);
            IWorkbook wb;
            using (var ms = new MemoryStream(File.ReadAllBytes(path)))
                wb = WorkbookFactory.Create(ms);
            var book = new Workbook(this, wb, path);
            _open.Add(book);
            return book;
        }

        internal void Remove(Workbook book) { _open.Remove(book); }

        internal void CloseAll()
        {
            foreach (var b in _open.ToArray()) b.Close(false);
        }
    }

    public interface _Workbook
    {
        Sheets Sheets { get; }
        void Save();
        void Close(object saveChanges = null, object fileName = null, object routeWorkbook = null);
    }

    public class Workbook : _Workbook
    {
        private readonly Workbooks _owner;
        internal IWorkbook Book;
        internal string Path;
        private readonly Sheets _sheets;
        private ICellStyle _dateStyle;

        internal Workbook(Workbooks owner, IWorkbook book, string path)
        {
            _owner = owner; Book = book; Path = path; _sheets = new Sheets(this);
        }

        public Sheets Sheets { get { return _sheets; } }

        /// <summary>Writes the workbook back to the file it came from, in its own format.</summary>
        public void Save() { Write(Book, Path); }

        /// <summary>Saves only when saveChanges is true; the file name and routing arguments are ignored.</summary>
        public void Close(object saveChanges = null, object fileName = null, object routeWorkbook = null)
        {
            if (saveChanges is bool && (bool)saveChanges) Save();
            _owner.Remove(this);
            try { Book.Close(); } catch { }
        }

        /// <summary>Saves to another path. The extension picks .xls or .xlsx; a different format is written as a
        /// converted copy (values and number formats only) and the workbook keeps its old path.</summary>
        internal void SaveAs(string fileName)
        {
            string path = System.IO.Path.GetFullPath(fileName);
            bool wantXls = path.EndsWith(".xls", StringComparison.OrdinalIgnoreCase);
            if (wantXls == (Book is HSSFWorkbook)) { Write(Book, path); Path = path; }
            else Write(Convert(Book, wantXls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook()), path);
        }

        internal ICellStyle DateStyle()
        {
            if (_dateStyle == null)
            {
                _dateStyle = Book.CreateCellStyle();
                _dateStyle.DataFormat = Book.CreateDataFormat().GetFormat("yyyy/m/d");
            }
            return _dateStyle;
        }

        private static void Write(IWorkbook wb, string path)
        {
            using (var ms = new MemoryStream())
            {
                wb.Write(ms, true);
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        private static IWorkbook Convert(IWorkbook src, IWorkbook dst)
        {
            var styles = new Dictionary<string, ICellStyle>();
            for (int s = 0; s < src.NumberOfSheets; s++)
            {
                ISheet a = src.GetSheetAt(s), b = dst.CreateSheet(a.SheetName);
                foreach (IRow ra in a)
                {
                    IRow rb = b.CreateRow(ra.RowNum);
                    foreach (ICell ca in ra)
                    {
                        object v = Range.ValueOf(ca);
                        if (v == null) continue;
                        ICell cb = rb.CreateCell(ca.ColumnIndex);
                        if (v is double)
                        {
                            cb.SetCellValue((double)v);
                            string f = ca.CellStyle.GetDataFormatString();
                            if (string.IsNullOrEmpty(f) || f == "General") continue;
                            ICellStyle st;
                            if (!styles.TryGetValue(f, out st))
                            {
                                st = styles[f] = dst.CreateCellStyle();
                                st.DataFormat = dst.CreateDataFormat().GetFormat(f);
                            }
                            cb.CellStyle = st;
                        }
                        else if (v is bool) cb.SetCellValue((bool)v);
                        else cb.SetCellValue(v.ToString());
                    }
                }
            }
            return dst;
        }
    }

    public class Sheets
    {
        private readonly Workbook _book;
        internal Sheets(Workbook book) { _book = book; }

        /// <summary>A 1-based sheet number or a sheet name.</summary>
        public object this[object index]
        {
            get
            {
                ISheet s = index is string ? _book.Book.GetSheet((string)index)
                    : _book.Book.GetSheetAt(System.Convert.ToInt32(index) - 1);
                if (s == null) throw new ArgumentException("No such sheet: " + index);
                return new Worksheet(_book, s);
            }
        }
    }
}
