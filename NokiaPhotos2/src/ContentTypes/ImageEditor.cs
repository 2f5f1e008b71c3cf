/*
 * Produces new 32-bit bitmaps from a GDI+ Bitmap by filtering each pixel. The three filters are
 * grayscale, a sepia tone built on that grayscale, and a linear contrast and brightness stretch.
 * Each method locks the source read-only and a freshly created result write-only, both in
 * Format32bppRgb. It then walks both buffers row by row with raw pointers and unlocks both before
 * returning, so the input bitmap is only read. The color weight constants are also read by
 * ImageEditorWPF.RedEye.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;


namespace Nokia.NokiaPhotos.ContentTypes
{
    #region ImageEditor
    public static class ImageEditor
    {

        /// <summary>
        /// Byte offsets of each channel inside one 32bpp pixel: GDI+ keeps these pixels in memory
        /// as blue, green, red, then the fourth byte.
        /// </summary>
        public const int BLUE_PIXEL = 0;
        public const int GREEN_PIXEL = 1;
        public const int RED_PIXEL = 2;
        /// <summary>
        /// ImageEditorWPF.RedEye reads GREEN_FACTOR and BLUE_FACTOR to weight and normalise its
        /// replacement value.
        /// </summary>
        public const double RED_FACTOR = 0.5095;
        public const double GREEN_FACTOR = 1.0000;
        public const double BLUE_FACTOR = 0.1952;
        public static unsafe Bitmap BlackWhite(Bitmap bmap)
        {
            Rectangle rcImage = new Rectangle(0, 0, bmap.Width, bmap.Height);
            // Requesting Format32bppRgb makes GDI+ present the pixels as 4 bytes each, whatever
            // the source's own format, which the fixed channel offsets below rely on.
            BitmapData bmdataOriginal = bmap.LockBits(rcImage, System.Drawing.Imaging.ImageLockMode.ReadOnly,
            System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Bitmap bmImageResult = new Bitmap(bmap.Width, bmap.Height, PixelFormat.Format32bppRgb);
            BitmapData bmdataDest = bmImageResult.LockBits(rcImage, System.Drawing.Imaging.ImageLockMode.WriteOnly,
            System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            byte* pOriginal = (byte*)(void*)bmdataOriginal.Scan0;
            byte* pDest = (byte*)(void*)bmdataDest.Scan0;

            // Always 4 here because both locks ask for 32bpp; it is used for both pointers since
            // source and destination share that format.
            int nOriginalPixelSize = Bitmap.GetPixelFormatSize(bmdataOriginal.PixelFormat) / 8;
            int bR, bG, bB;
            for (int f = 0; f < bmdataOriginal.Height; ++f)
            {
                for (int i = 0; i < bmdataOriginal.Width; ++i)
                {
                    bR = *(pOriginal + RED_PIXEL);
                    bG = *(pOriginal + GREEN_PIXEL);
                    bB = *(pOriginal + BLUE_PIXEL);
                    // Integer luma: the weights sum to 256, so the shift divides by 256 and white
                    // stays 255. Example R=200, G=100, B=50 gives (15400+15000+1450)>>8 = 124.
                    int nGrayValue = (77 * bR + 150 * bG + 29 * bB) >> 8;
                    *pDest = (byte)nGrayValue;
                    *(pDest + GREEN_PIXEL) = (byte)nGrayValue;
                    *(pDest + RED_PIXEL) = (byte)nGrayValue;
                    pOriginal += nOriginalPixelSize;
                    pDest += nOriginalPixelSize;
                }
                // Skips any row padding so the pointer starts the next row at Scan0 +
                // (f+1)*Stride; for 32bpp the padding is usually zero, but Stride is what counts.
                pOriginal += (bmdataOriginal.Stride - bmdataOriginal.Width * nOriginalPixelSize);
                pDest += (bmdataDest.Stride - bmdataDest.Width * nOriginalPixelSize);
            }

            // Both locks must be released, otherwise neither bitmap can be used by further GDI+
            // calls.
            bmImageResult.UnlockBits(bmdataDest);
            bmap.UnlockBits(bmdataOriginal);
            return bmImageResult;
        }

        public static unsafe Bitmap Sepia(Bitmap bmap)
        {
            Rectangle rcImage = new Rectangle(0, 0, bmap.Width, bmap.Height);
            BitmapData bmdataOriginal = bmap.LockBits(rcImage, System.Drawing.Imaging.ImageLockMode.ReadOnly,
            System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Bitmap bmImageResult = new Bitmap(bmap.Width, bmap.Height, PixelFormat.Format32bppRgb);
            BitmapData bmdataDest = bmImageResult.LockBits(rcImage, System.Drawing.Imaging.ImageLockMode.WriteOnly,
            System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            byte* pOriginal = (byte*)(void*)bmdataOriginal.Scan0;
            byte* pDest = (byte*)(void*)bmdataDest.Scan0;
            int nOriginalPixelSize = Bitmap.GetPixelFormatSize(bmdataOriginal.PixelFormat) / 8;
            for (int f = 0; f < bmdataOriginal.Height; ++f)
            {
                for (int i = 0; i < bmdataOriginal.Width; ++i)
                {
                    int bR = *(pOriginal + RED_PIXEL);
                    int bG = *(pOriginal + GREEN_PIXEL);
                    int bB = *(pOriginal + BLUE_PIXEL);

                    int nGrayValue = (77 * bR + 150 * bG + 29 * bB) >> 8;
                    //Sepia colores para sacar el valor esperado.
                    int nRed = nGrayValue;
                    // Red is the gray plus 49 (255-206). Grays above 206 would pass 255 and wrap
                    // in the byte cast, so they saturate instead; the curve stays continuous
                    // because 206+49 is exactly 255.
                    if (nRed > 206) { nRed = 255; }
                    else { nRed = nRed + (255 - 206); }

                    int nBlue = nGrayValue;
                    // Subtraction floors at 0 so the byte cast cannot wrap. Example gray 124 gives
                    // red 173, 110 here and 68 in the 56 branch below.
                    if (nBlue < 14) { nBlue = 0; }
                    else { nBlue = nBlue - 14; }

                    // The value reduced by 56 is stored at offset 0 and the value reduced by 14 at
                    // GREEN_PIXEL, with red at RED_PIXEL.
                    int nGreen = nGrayValue;
                    if (nGreen < 56) { nGreen = 0; }
                    else { nGreen = nGreen - 56; }

                    *pDest = (byte)nGreen;
                    *(pDest + GREEN_PIXEL) = (byte)nBlue;
                    *(pDest + RED_PIXEL) = (byte)nRed;
                    pOriginal += nOriginalPixelSize;
                    pDest += nOriginalPixelSize;
                }
                pOriginal += (bmdataOriginal.Stride - bmdataOriginal.Width * nOriginalPixelSize);
                pDest += (bmdataDest.Stride - bmdataDest.Width * nOriginalPixelSize);
            }

            bmImageResult.UnlockBits(bmdataDest);
            bmap.UnlockBits(bmdataOriginal);
            return bmImageResult;
        }

        public static unsafe Bitmap ContrastAndBrightness(Bitmap bmap, double contrast, double brightness)
        {
            // contrast is a percentage change: 0 gives factor 1 (no change), 50 gives 1.5, and
            // -100 gives 0, which flattens every channel to mid-gray plus brightness.
            double factor = (100.0 + contrast) / 100.0;
            Rectangle rcImage = new Rectangle(0, 0, bmap.Width, bmap.Height);
            BitmapData bmdataOriginal = bmap.LockBits(rcImage, System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            Bitmap bmImageResult = new Bitmap(bmap.Width, bmap.Height, PixelFormat.Format32bppRgb);
            BitmapData bmdataDest = bmImageResult.LockBits(rcImage, System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            byte* pOriginal = (byte*)(void*)bmdataOriginal.Scan0;
            byte* pDest = (byte*)(void*)bmdataDest.Scan0;
            int nOriginalPixelSize = Bitmap.GetPixelFormatSize(bmdataOriginal.PixelFormat) / 8;

            for (int f = 0; f < bmdataOriginal.Height; ++f)
            {
                // Each channel is scaled around the midpoint 0.5, brightness is added in byte
                // units, and the result is clamped to 0..255 before the truncating cast. Example
                // 200 with contrast 50 and brightness 0: (0.784-0.5)*1.5+0.5 = 0.926, times 255 =
                // 236.25, stored as 236.
                for (int i = 0; i < bmdataOriginal.Width; ++i)
                {
                    //Lo mismo para 3 colores
                    *pDest = (byte)Math.Min(255.0, Math.Max(0.0, (((double)* pOriginal / 255.0 - 0.5) * factor + 0.5) * 255 + brightness));
                    *(pDest + GREEN_PIXEL) = (byte)Math.Min(255.0, Math.Max(0.0, (((double)*(pOriginal + GREEN_PIXEL) / 255.0 - 0.5) * factor + 0.5) * 255 + brightness));
                    *(pDest + RED_PIXEL) = (byte)Math.Min(255.0, Math.Max(0.0, (((double)*(pOriginal + RED_PIXEL) / 255.0 - 0.5) * factor + 0.5) * 255 + brightness));
                    pOriginal += nOriginalPixelSize;
                    pDest += nOriginalPixelSize;
                }
                pOriginal += (bmdataOriginal.Stride - bmdataOriginal.Width * nOriginalPixelSize);
                pDest += (bmdataDest.Stride - bmdataDest.Width * nOriginalPixelSize);
            }
            bmImageResult.UnlockBits(bmdataDest);
            bmap.UnlockBits(bmdataOriginal);
            return bmImageResult;
        }
    }
    #endregion
}
