// Stand-in for Excel Interop: no Excel process; sheets, cells and pictures are read and written through NPOI.
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Worksheet
    {
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Shapes Shapes { get; }
        void SaveAs(string fileName, object a2 = null, object a3 = null, object a4 = null, object a5 = null,
            object a6 = null, object a7 = null, object a8 = null, object a9 = null, object a10 = null);
    }

    public class Worksheet : _Worksheet
    {
        internal readonly Workbook Book;
        internal readonly ISheet Sheet;
        internal readonly int MaxRows, MaxCols;

        internal Worksheet(Workbook book, ISheet sheet)
        {
            Book = book;
            Sheet = sheet;
            MaxRows = book.Book.SpreadsheetVersion.MaxRows;
            MaxCols = book.Book.SpreadsheetVersion.MaxColumns;
        }

        public Range Cells { get { return new Range(this, 1, 1, (long)MaxRows * MaxCols); } }
        public Range Rows { get { return new Range(this, 1, 1, MaxRows); } }
        public Range Columns { get { return new Range(this, 1, 1, MaxCols); } }
        public Shapes Shapes { get { return new Shapes(this); } }

        /// <summary>Saves the whole workbook; see Workbook.SaveAs.</summary>
        public void SaveAs(string fileName, object a2 = null, object a3 = null, object a4 = null, object a5 = null,
            object a6 = null, object a7 = null, object a8 = null, object a9 = null, object a10 = null)
        {
            Book.SaveAs(fileName);
        }

        /// <summary>Width (col) or height (row) in points of a 0-based column or row.</summary>
        internal double Size(int index, bool col)
        {
            if (col)
                return Sheet.IsColumnHidden(index) ? 0 : Sheet.GetColumnWidthInPixels(index) * 0.75;
            IRow r = Sheet.GetRow(index);
            return r == null ? Sheet.DefaultRowHeightInPoints : r.ZeroHeight ? 0 : r.HeightInPoints;
        }

        /// <summary>Points from the sheet edge to the start of a 0-based column or row.</summary>
        internal double Offset(int index, bool col)
        {
            double sum = 0;
            for (int i = 0; i < index; i++)
                sum += Size(i, col);
            return sum;
        }

        /// <summary>The 0-based column or row holding a position in points, and the offset inside it.</summary>
        internal int Locate(double pos, bool col, out double inside, out double size)
        {
            int last = (col ? MaxCols : MaxRows) - 1;
            double sum = 0;
            for (int i = 0; ; i++)
            {
                size = Size(i, col);
                // 0.001 of slack because callers pass positions as float.
                if (pos + 0.001 < sum + size || i == last)
                {
                    inside = Math.Max(0, Math.Min(pos - sum, size));
                    return i;
                }
                sum += size;
            }
        }
    }

    /// <summary>A cell, or a block of cells starting at (Row, Column), both 1-based.</summary>
    public class Range
    {
        private static readonly DataFormatter Formatter = new DataFormatter();
        private readonly Worksheet _ws;
        private readonly long _count;
        private readonly int Row, Column;

        internal Range(Worksheet ws, int row, int col, long count)
        {
            _ws = ws;
            Row = row;
            Column = col;
            _count = count;
        }

        /// <summary>As in Excel, a range of more cells than an int holds (a whole .xlsx sheet) throws.</summary>
        public int Count { get { return checked((int)_count); } }

        /// <summary>1-based, relative to this range; the column may be a number or letters such as "L".</summary>
        public Range this[object rowIndex, object columnIndex]
        {
            get
            {
                string s = columnIndex as string;
                int c = s != null && s.Length > 0 && char.IsLetter(s[0])
                    ? CellReference.ConvertColStringToIndex(s.Trim()) + 1
                    : Convert.ToInt32(columnIndex, CultureInfo.InvariantCulture);
                int r = Row + Convert.ToInt32(rowIndex, CultureInfo.InvariantCulture) - 1;
                c += Column - 1;
                if (r < 1 || r > _ws.MaxRows || c < 1 || c > _ws.MaxCols)
                    throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
                return new Range(_ws, r, c, 1);
            }
        }

        private ICell Cell(bool create)
        {
            IRow r = _ws.Sheet.GetRow(Row - 1);
            if (r == null)
            {
                if (!create)
                    return null;
                r = _ws.Sheet.CreateRow(Row - 1);
            }
            ICell c = r.GetCell(Column - 1);
            return c == null && create ? r.CreateCell(Column - 1) : c;
        }

        /// <summary>null when empty; string, double (dates too, as OLE serials), bool, or an int error code.
        /// Callers set strings and numbers; null or "" clears the cell.</summary>
        public object Value2
        {
            get { return ValueOf(Cell(false)); }
            set
            {
                if (value == null || value is DBNull || value as string == "")
                {
                    ICell old = Cell(false);
                    if (old != null)
                        old.SetBlank();
                    return;
                }
                ICell c = Cell(true);
                if (c.CellType == CellType.Formula)
                    c.SetBlank();
                if (value is string)
                    c.SetCellValue((string)value);
                else
                    c.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
        }

        internal static object ValueOf(ICell c)
        {
            if (c == null)
                return null;
            switch (c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType)
            {
                case CellType.String: return c.StringCellValue;
                case CellType.Numeric: return c.NumericCellValue;
                case CellType.Boolean: return c.BooleanCellValue;
                case CellType.Error: return unchecked((int)0x800A07D0) + c.ErrorCellValue;
                default: return null;
            }
        }

        /// <summary>The displayed text ("" when empty), formatted by the cell's number format; formulas show
        /// their cached result.</summary>
        public object Text
        {
            get
            {
                ICell c = Cell(false);
                if (c == null)
                    return "";
                if (c.CellType != CellType.Formula)
                    return Formatter.FormatCellValue(c);
                switch (c.CachedFormulaResultType)
                {
                    case CellType.Numeric:
                        return Formatter.FormatRawCellContents(c.NumericCellValue, c.CellStyle.DataFormat,
                            c.CellStyle.GetDataFormatString());
                    case CellType.String: return c.StringCellValue;
                    case CellType.Boolean: return c.BooleanCellValue ? "TRUE" : "FALSE";
                    case CellType.Error: return FormulaError.ForInt(c.ErrorCellValue).String;
                    default: return "";
                }
            }
        }

        /// <summary>Points from the left edge of the sheet to this range.</summary>
        public double Left { get { return _ws.Offset(Column - 1, true); } }

        /// <summary>Points from the top edge of the sheet to this range.</summary>
        public double Top { get { return _ws.Offset(Row - 1, false); } }

        /// <summary>Makes the top-left cell the sheet's active cell.</summary>
        public object Select()
        {
            _ws.Sheet.ActiveCell = new CellAddress(Row - 1, Column - 1);
            return true;
        }
    }

    public class Shapes
    {
        private readonly Worksheet _ws;
        internal Shapes(Worksheet ws)
        {
            _ws = ws;
        }

        /// <summary>Loads the picture from an http(s) URL or a file and anchors it over the cells covering
        /// (left, top, width, height) in points. Links are never kept: the bytes go into the workbook.</summary>
        public object AddPicture(string fileName, MsoTriState linkToFile, MsoTriState saveWithDocument,
            float left, float top, float width, float height)
        {
            byte[] data;
            Uri uri;
            if (Uri.TryCreate(fileName, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                using (WebClient wc = new WebClient())
                {
                    data = wc.DownloadData(uri);
                }
            }
            else
                data = File.ReadAllBytes(fileName);

            PictureType type = PictureType.PNG;
            if (data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8)
                type = PictureType.JPEG;
            else if (!(data.Length > 4 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'))
                data = ToPng(data); // GIF, BMP and anything else System.Drawing reads

            IWorkbook wb = _ws.Book.Book;
            int pic = wb.AddPicture(data, type);
            IDrawing drawing = _ws.Sheet.DrawingPatriarch ?? _ws.Sheet.CreateDrawingPatriarch();
            bool hssf = wb is HSSFWorkbook;
            double ix1, sx1, iy1, sy1, ix2, sx2, iy2, sy2;
            int c1 = _ws.Locate(left, true, out ix1, out sx1);
            int r1 = _ws.Locate(top, false, out iy1, out sy1);
            int c2 = _ws.Locate(left + width, true, out ix2, out sx2);
            int r2 = _ws.Locate(top + height, false, out iy2, out sy2);
            // HSSF offsets are fractions of the cell (1024 across, 256 down); XSSF offsets are EMUs.
            Func<double, double, int, int> off = (inside, size, scale) =>
                hssf ? (size > 0 ? (int)(inside / size * (scale - 1)) : 0) : (int)(inside * 12700);
            IClientAnchor anchor = drawing.CreateAnchor(off(ix1, sx1, 1024), off(iy1, sy1, 256), off(ix2, sx2, 1024),
                off(iy2, sy2, 256), c1, r1, c2, r2);
            return drawing.CreatePicture(anchor, pic);
        }

        private static byte[] ToPng(byte[] data)
        {
            using (MemoryStream input = new MemoryStream(data))
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(input))
            using (MemoryStream output = new MemoryStream())
            {
                image.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }
    }
}
