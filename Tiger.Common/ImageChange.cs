/*
 * Loads an image, scales it to a given width while keeping its aspect ratio, and saves the result
 * as a JPEG at a chosen quality. The source image, the bitmap and the graphics object are each
 * disposed when their block ends.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ImageEit
{
    /// <summary>
    /// 图片处理：生成缩略图
    /// </summary>
    public class ImageChange
    {
        public enum ImgThumbnailType
        {
            /// <summary>按宽度等比缩放</summary>
            ByWidth
        }

        /// <summary>
        /// 按宽度等比生成缩略图，以 JPEG 按给定质量（0-100）保存到目标文件
        /// </summary>
        public void Thumbnail(string sourceFile, string targetFile, int height, int width, int quality, ImgThumbnailType type)
        {
            using (Image src = Image.FromFile(sourceFile))
            {
                // Height is recomputed from the source ratio, so the height argument passed in is
                // replaced. For an 800x600 source and width 200: 600*200/800 = 150, and integer
                // division truncates any fraction.
                height = src.Height * width / src.Width;

                using (Bitmap bmp = new Bitmap(width, height))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, 0, 0, width, height);
                    }
                    ImageCodecInfo jpeg = null;
                    foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                        if (codec.FormatID == ImageFormat.Jpeg.Guid) jpeg = codec;
                    EncoderParameters ep = new EncoderParameters(1);
                    // The Quality encoder parameter takes a long, hence the cast. The value is
                    // expected in the 0 to 100 range.
                    ep.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                    bmp.Save(targetFile, jpeg, ep);
                }
            }
        }
    }
}
