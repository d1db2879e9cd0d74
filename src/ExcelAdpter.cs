/*
 * Drives Excel through COM interop to open a workbook, add pictures from links in a column, save,
 * and shut Excel down. The Application object is static, so every instance shares one Excel
 * process, created by the first Open and released by Dispose. Open must come before the other
 * members, which use the workbook and first sheet it stores. Dispose releases the sheet, sheets,
 * workbook, workbooks and application, in that order.
 */
using System;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
namespace DALRAFEN
{
    public class ExcelAdpter
    {
        private Microsoft.Office.Interop.Excel.Workbooks _exlWorkbooks = null;
        private Microsoft.Office.Interop.Excel._Workbook _exlWorkbook = null;
        private Microsoft.Office.Interop.Excel.Sheets _exlSheets = null;
        private Microsoft.Office.Interop.Excel._Worksheet _exlSheet = null;
        /// <summary>
        /// Static and shared: Dispose on one instance quits Excel for every instance.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application _exlApp = null;
        public object _objOpt = System.Reflection.Missing.Value;
        private string _fileName;
        private string _sheetname;

        public void Open(string fileName)
        {
            _fileName = fileName;
            if (_exlApp == null)
                _exlApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
            // Turning off alerts keeps Excel from stopping on dialogs while it runs unattended.
            _exlApp.DisplayAlerts = false;
            _exlWorkbooks = _exlApp.Workbooks;
            _exlWorkbook = _exlWorkbooks.Open(_fileName,
                _objOpt, _objOpt, _objOpt,
                _objOpt, _objOpt, _objOpt,
                _objOpt, _objOpt, _objOpt,
                _objOpt, _objOpt, _objOpt,
                _objOpt, _objOpt);
            _exlSheets = _exlWorkbook.Sheets;
            // Sheets are indexed from 1, so this is the first worksheet.
            _exlSheet = (_Worksheet)_exlSheets[1];
        }
        public void SaveAs(string fileName)
        {
            _exlSheet.SaveAs(fileName,
                _objOpt, _objOpt, _objOpt, 
                _objOpt, _objOpt, _objOpt, 
                _objOpt, _objOpt, _objOpt);
        }
        public _Worksheet CurrentWorksheet
        {
            get { return _exlSheet; }
        }
        public _Workbook CurrentWorkbook
        {
            get { return _exlWorkbook; }
        }
        public void ShowExcel()
        {
            _exlApp.Visible = true;
        }
        public void InsertPictures(int pictureCol, int urlCol, int fromRow, int toRow, float width, float height)
        {
            Microsoft.Office.Interop.Excel.Range firstRange = null;
            Microsoft.Office.Interop.Excel.Range urlRange = null;
            Microsoft.Office.Interop.Excel.Range pictureRange = null;

            // Both row bounds are inclusive: fromRow 2 and toRow 4 visit rows 2, 3 and 4.
            for (int i = fromRow; i <= toRow; i++)
            {
                urlRange = (Microsoft.Office.Interop.Excel.Range)_exlSheet.Cells[i, urlCol];
                pictureRange = (Microsoft.Office.Interop.Excel.Range)_exlSheet.Cells[i, pictureCol];

                if (urlRange.Value2 == null) continue;
                string aa = urlRange.Value2.ToString();
                // The link cell is emptied whether or not it holds a web link, so its text is gone
                // after this call.
                urlRange.Value2 = string.Empty;
                // http: and https: links are taken in any case.
                if (string.IsNullOrEmpty(aa) || !(aa.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || aa.StartsWith("https:", StringComparison.OrdinalIgnoreCase))) continue;
                
                pictureRange.Select();
                if (firstRange == null)
                    firstRange = pictureRange;
                float left = Convert.ToSingle(pictureRange.Left);
                float top = Convert.ToSingle(pictureRange.Top);
                try
                {
                    // LinkToFile false and SaveWithDocument true embed a copy of the image at the
                    // picture cell's top-left corner with the given size. A failing load is
                    // swallowed and the loop moves on.
                    _exlSheet.Shapes.AddPicture(aa, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, left, top, width, height);
                }
                catch  //图片不存在，404
                { }
            }
            // Reselects the first cell that received a picture, then saves the workbook in place.
            if (firstRange != null)
                firstRange.Select();
            _exlWorkbook.Save();
        }


        public void close()
        {
            _exlApp.Quit();
        }

        public void Dispose()
        {
            // Quit comes first. Each COM reference is then released and the static reset, so a
            // later Open starts a new Excel, and the forced collection lets leftover interop
            // wrappers finalize.
            _exlApp.Quit();
            ReleaseObj(_exlSheet);
            ReleaseObj(_exlSheets);
            ReleaseObj(_exlWorkbook);
            ReleaseObj(_exlWorkbooks);
            ReleaseObj(_exlApp);
            _exlApp = null;
            GC.Collect();  
            GC.WaitForPendingFinalizers();  

        }
        /// <summary>
        /// 释放一个COM组件的接口（非常重要）
        /// </summary>
        /// <param name="o">要释放的接口</param>
        private void ReleaseObj(Object o)  
        {  
            try  
            {  
                Marshal.ReleaseComObject(o);  
            }  
            catch  
            {  
            }  
            finally  
            {  
                o = null;  
            }  
        }
    }
}
