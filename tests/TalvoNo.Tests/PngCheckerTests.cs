using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TalvoNo.Preview;
using Xunit;

namespace TalvoNo.Tests
{
    public class PngCheckerTests
    {
        /// <summary>
        /// The preview drops a trailing page whose PNG is all white. Every pixel counts, the last
        /// row's too, and the padding at the end of a 24-bit row is no pixel.
        /// </summary>
        [Theory]
        [InlineData(PixelFormat.Format32bppArgb, 4, false, true)]
        [InlineData(PixelFormat.Format32bppArgb, 4, true, false)]   // the last row is read too
        [InlineData(PixelFormat.Format24bppRgb, 3, false, true)]    // rows padded to 12 bytes
        public void OnlyAnAllWhitePageIsEmpty(PixelFormat format, int width, bool dotInLastRow, bool empty)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (Bitmap bmp = new Bitmap(width, 4, format))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                }
                if (dotInLastRow)
                {
                    bmp.SetPixel(width - 1, 3, Color.Black);
                }
                bmp.Save(path, ImageFormat.Png);
            }
            try
            {
                Assert.Equal(empty, PngChecker.IsEmptyImage(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
