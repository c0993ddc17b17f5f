using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace TalvoNo.Preview
{
    /// <summary>
    /// This class is used to detect page images that contain only white pixels.
    /// </summary>
    class PngChecker
    {
        /// <summary>
        /// 指定パスのPNG画像がすべて白塗りを判定します。
        /// </summary>
        /// <param name="targetPath">PNG画像パス</param>
        /// <returns>true：白塗りデータ、false：白塗りでないデータ</returns>
        public static bool IsEmptyImage(string targetPath)
        {
            #region バリデーションチェック

            Bitmap bmp = null;
            BitmapData bmpData = null;
            try
            {
                // A missing file is reported as not blank.
                if (!File.Exists(targetPath))
                {
                    return false;
                }
                #endregion

                bmp = new Bitmap(targetPath);

                // The bits are read as 24-bit RGB whatever the file holds, so a pixel is 3 bytes;
                // each row takes Stride bytes, of which the first width times 3 are pixels.
                bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                IntPtr ptr = bmpData.Scan0;
                int pixelBytes = bmp.Width * 3;

                byte[] rgb = new byte[bmpData.Stride * bmp.Height];

                #region 描画処理

                System.Runtime.InteropServices.Marshal.Copy(ptr, rgb, 0, rgb.Length);
                bool isWhite = true;
                for (int i = 0; i < rgb.Length; i++)
                {
                    // A pixel counts as white only when all three of its channel bytes are 255.
                    if (i % bmpData.Stride < pixelBytes && rgb[i] != 255)
                    {
                        isWhite = false;
                        break;
                    }
                }

                #endregion

                return isWhite;
            }
            catch
            {
                // Any load or read failure is treated as not blank.
                return false;
            }
            finally
            {
                // On every path the bits are unlocked and the file is released.
                if (bmpData != null)
                {
                    bmp.UnlockBits(bmpData);
                }
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }

        }
    }
}
