/*
 * Covers ReplBuilder.CheckSize's JPEG shrinking and ExcelAdpter's replacement of URL cells with
 * downloaded pictures. Each test works in its own fresh folder under Db.Dir. The picture test
 * serves the image from a local HttpListener, runs Open, InsertPictures, SaveAs and Dispose in
 * that order, and then reads both workbooks back with NPOI.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DALRAFEN.Tests
{
    public class ExcelAndImageTests
    {
        static string TempDir()
        {
            // A new GUID folder per call keeps the files of different tests and runs apart.
            string dir = Path.Combine(Db.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void SaveNoise(string file, int width, int height)
        {
            // The fixed seed gives the same image on every run, and random pixels compress poorly,
            // so a 1600x1200 JPEG stays well above 300 KB.
            Random rnd = new Random(1);
            using (Bitmap bmp = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256)));
                bmp.Save(file, ImageFormat.Jpeg);
            }
        }

        // J41：超过目标大小的 JPEG 按宽度缩小并降低质量直到够小；小图原样返回
        [Fact]
        public void CheckSize_ShrinksLargeJpegToWidthAndTarget_KeepsSmallOne()
        {
            string dir = TempDir();
            string big = Path.Combine(dir, "big.JPG");
            SaveNoise(big, 1600, 1200);
            // This is a precondition: the image must really be too large before shrinking is
            // checked.
            Assert.True(new FileInfo(big).Length > 300 * 1024);

            string result = ReplBuilder.Instance.CheckSize(big);

            // The result is a new file beside the input, named with the "_300K" suffix and a
            // lowercase ".jpg" extension.
            Assert.Equal(Path.Combine(dir, "big_300K.jpg"), result);
            // Whole kilobytes plus 3 must stay within 300, so the file may reach at most 297 KB.
            Assert.True(new FileInfo(result).Length / 1024 + 3 <= 300);
            using (Image img = Image.FromFile(result))
                Assert.Equal(800, img.Width);

            string small = Path.Combine(dir, "small.jpg");
            SaveNoise(small, 100, 100);
            // An image already under the target gives back its own path.
            Assert.Equal(small, ReplBuilder.Instance.CheckSize(small));
        }

        // J12：URL 列里的 http: 链接变成图片，URL 单元格清空，工作簿保存；SaveAs 的副本原样保存，图片还在
        [Fact]
        public void InsertPictures_PutsHttpPicturesAndClearsUrlCells()
        {
            string dir = TempDir();
            string jpg = Path.Combine(dir, "p.jpg");
            SaveNoise(jpg, 40, 40);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18080/");
            listener.Start();
            // The background thread answers exactly one request. Stopping the listener while
            // GetContext still waits raises HttpListenerException, which is swallowed so the
            // thread ends quietly.
            new Thread(delegate ()
            {
                try
                {
                    HttpListenerContext ctx = listener.GetContext();
                    byte[] data = File.ReadAllBytes(jpg);
                    ctx.Response.ContentType = "image/jpeg";
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
                catch (HttpListenerException) { }
            }) { IsBackground = true }.Start();

            string book = Path.Combine(dir, "pictures.xlsx");
            XSSFWorkbook wb = new XSSFWorkbook();
            ISheet sheet = wb.CreateSheet("Sheet1");
            sheet.CreateRow(0).CreateCell(1).SetCellValue("http://127.0.0.1:18080/p.jpg");
            // The https link in row 1 is cleared like the http one, yet the saved book holds just
            // one picture, so only the http link is downloaded.
            sheet.CreateRow(1).CreateCell(1).SetCellValue("https://127.0.0.1:18443/q.jpg");
            sheet.CreateRow(2).CreateCell(1).SetCellValue("keep");
            using (FileStream fs = File.Create(book)) wb.Write(fs);

            ExcelAdpter excel = new ExcelAdpter();
            excel.Open(book);
            excel.InsertPictures(1, 2, 1, 2, 40, 40);
            string copy = Path.Combine(dir, "copy.xls");
            // The copy is saved as .xls; WorkbookFactory detects its format when it is read back
            // below.
            excel.SaveAs(copy);
            excel.Dispose();
            listener.Stop();

            using (FileStream fs = File.OpenRead(book))
            {
                XSSFWorkbook saved = new XSSFWorkbook(fs);
                Assert.Equal(1, saved.GetAllPictures().Count);
                ISheet s = saved.GetSheetAt(0);
                Assert.Equal("", s.GetRow(0).GetCell(1) == null ? "" : s.GetRow(0).GetCell(1).ToString());
                Assert.Equal("", s.GetRow(1).GetCell(1) == null ? "" : s.GetRow(1).GetCell(1).ToString());
                Assert.Equal("keep", s.GetRow(2).GetCell(1).StringCellValue);
            }
            using (FileStream fs = File.OpenRead(copy))
                Assert.Equal(1, WorkbookFactory.Create(fs).GetAllPictures().Count);
        }
    }
}
