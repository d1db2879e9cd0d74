// Stand-in for Excel Interop: no Excel process; workbooks are .xls/.xlsx files read and written through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        private readonly Workbooks _workbooks = new Workbooks();

        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get { return _workbooks; } }

        /// <summary>Drops every open workbook without saving; the object stays usable.</summary>
        public void Quit()
        {
            _workbooks.CloseAll();
        }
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
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            {
                wb = WorkbookFactory.Create(ms);
            }
            Workbook book = new Workbook(this, wb, path);
            _open.Add(book);
            return book;
        }

        internal void Remove(Workbook book)
        {
            _open.Remove(book);
        }

        internal void CloseAll()
        {
            foreach (Workbook b in _open.ToArray())
            {
                b.Close(false);
            }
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
        private readonly Sheets _sheets;
        internal IWorkbook Book;
        internal string Path;

        internal Workbook(Workbooks owner, IWorkbook book, string path)
        {
            _owner = owner;
            Book = book;
            Path = path;
            _sheets = new Sheets(this);
        }

        public Sheets Sheets { get { return _sheets; } }

        /// <summary>Writes the workbook back to the file it came from, in its own format.</summary>
        public void Save()
        {
            SaveAs(Path);
        }

        /// <summary>Saves only when saveChanges is true; the file name and routing arguments are ignored.</summary>
        public void Close(object saveChanges = null, object fileName = null, object routeWorkbook = null)
        {
            if (saveChanges is bool && (bool)saveChanges)
            {
                Save();
            }
            _owner.Remove(this);
            try
            {
                Book.Close();
            }
            catch { }
        }

        /// <summary>Writes the workbook as it is (its own format, pictures included) to the path, which
        /// becomes the workbook's path, as Excel does when no file format is given.</summary>
        internal void SaveAs(string fileName)
        {
            string path = System.IO.Path.GetFullPath(fileName);
            using (MemoryStream ms = new MemoryStream())
            {
                Book.Write(ms, true);
                File.WriteAllBytes(path, ms.ToArray());
            }
            Path = path;
        }
    }

    public class Sheets
    {
        private readonly Workbook _book;

        internal Sheets(Workbook book)
        {
            _book = book;
        }

        /// <summary>A 1-based sheet number.</summary>
        public object this[object index]
        {
            get
            {
                ISheet s = _book.Book.GetSheetAt(Convert.ToInt32(index) - 1);
                return new Worksheet(_book, s);
            }
        }
    }
}
