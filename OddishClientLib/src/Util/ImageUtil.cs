using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;

namespace OddishClientLib.Util
{
    public static class ImageUtil
    {
        /// <param name="srcImage">원본 이미지</param>
        /// <returns>원으로 잘린 이미지</returns>
        /// <summary>
        /// 이미지 원으로 자르기
        /// </summary>
        public static Image ClipToCircle(this Image srcImage)
        {
            Image dstImage = new Bitmap(srcImage.Width, srcImage.Height);
            // Integer division: a width of 101 gives centre 50 and radius 50.
            PointF center = new PointF(srcImage.Width / 2, srcImage.Height / 2);
            int radius = srcImage.Width / 2;

            using (var g = Graphics.FromImage(dstImage))
            {
                RectangleF r = new RectangleF((center.X - radius), (center.Y - radius), radius * 2, radius * 2);
                g.SmoothingMode = SmoothingMode.AntiAlias;

                using (GraphicsPath gp = new GraphicsPath())
                {
                    gp.AddEllipse(r);

                    g.SetClip(gp);
                    g.DrawImage(srcImage, 0, 0);
                    return dstImage;
                }
            }
        }

        /**
        * 참조 : https://stackoverflow.com/a/5296465
        */
        public static Icon ToIcon(this Image image)
        {
            Bitmap bmp = new Bitmap(image);
            // Icon.FromHandle does not take ownership of the HICON created by GetHicon.
            return Icon.FromHandle(bmp.GetHicon());
        }

        /**
        *  특정 URL로부터 이미지 불러오기
        */
        public static Image GetImageFromUrl(String imageUrl)
        {
            // The whole image is downloaded into memory before decoding, blocking the caller. The
            // image reads its stream for its whole lifetime, so the stream is left open.
            using (WebClient webClient = new WebClient())
            {
                return Image.FromStream(new MemoryStream(webClient.DownloadData(imageUrl)));
            }
        }
    }
}
