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

            try
            {
                // A missing file is reported as not blank.
                if (!File.Exists(targetPath))
                {
                    return false;
                }
                #endregion

                Bitmap bmp = new Bitmap(targetPath);

                BitmapData bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
                IntPtr ptr = bmpData.Scan0;

                // The buffer assumes 3 bytes per pixel and no row padding, which matches only
                // 24-bit formats where the stride equals width times 3.
                byte[] rgb = new byte[bmp.Width * bmp.Height * 3];

                #region 描画処理

                System.Runtime.InteropServices.Marshal.Copy(ptr, rgb, 0, bmp.Width * bmp.Height * 3);
                bool isWhite = true;
                for (int i = 0; i < bmp.Width * bmp.Height * 3; i++)
                {
                    // A pixel counts as white only when all three of its channel bytes are 255.
                    if (rgb[i] != 255)
                    {
                        isWhite = false;
                        break;
                    }
                }

                bmp.UnlockBits(bmpData);

                #endregion

                return isWhite;
            }
            catch
            {
                // Any load or read failure is treated as not blank.
                return false;
            }

        }
    }
}
