/*
 * Applies filters to WPF BitmapSource images. Each filter copies or allocates a result of the same
 * size, DPI and format, then edits its pixels through raw pointers from WPFUtil.BitmapBuffer.
 * Every pixel loop assumes at least three bytes per pixel, with blue, green and red at offsets 0,
 * 1 and 2, and steps rows by each buffer's Stride. BlackWhite, Sepia and ContrastAndBrightness
 * mirror ImageEditor; RedEye lowers offset 2 of flagged pixels inside a rectangle; Sharpness feeds
 * UnsharpMask, which sharpens luma only. AutoAdjust chains histogram, mapping and stretch helpers
 * that pass arrays through static fields, replaced on every call.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using WPFUtil;

namespace  Nokia.NokiaPhotos.ContentTypes
{

    #region ImageEditorParams

    #region ImageEditorWPF
    public static class ImageEditorWPF
    {
        public const int BLUE_PIXEL = 0;
        public const int GREEN_PIXEL = 1;
        public const int RED_PIXEL = 2;
        /// <summary>
        /// Scratch arrays shared by AutoAdjust's helpers. The Gather methods assign m_Hist, m_Limit
        /// and m_Hist_Y, and the MakeMapping methods assign m_Map and m_Map_Y. AutoAdjust passes
        /// m_Limit_Y as the out argument of GatherHistogram_Y.
        /// </summary>
        private static int[,] m_Hist;
        private static int[] m_Hist_Y;
        private static int[] m_Limit;
        private static int[,] m_Map;
        private static int[] m_Map_Y;
        private static int m_Limit_Y;
        #region Filters

        public static unsafe BitmapSource BlackWhite(BitmapSource bmap)
        {
            // A zero-filled array sized without row padding gives a blank result of the source's
            // size and format; the stride argument matches that packed layout.
            Byte[] bytesOfImage = new byte[bmap.PixelHeight * bmap.PixelWidth * bmap.Format.BitsPerPixel / 8];
            BitmapSource bmImageResult = BitmapSource.Create(bmap.PixelWidth, bmap.PixelHeight, bmap.DpiX,
                bmap.DpiY, bmap.Format, null, bytesOfImage, bmap.PixelWidth * bmap.Format.BitsPerPixel / 8);
            bytesOfImage = null;
            // Pixels are written through bufResult's pointer and bmImageResult is returned, so the
            // method relies on that pointer addressing the result's own pixel memory.
            WPFUtil.BitmapBuffer bufResult = new BitmapBuffer(bmImageResult);
            WPFUtil.BitmapBuffer bufSource = new BitmapBuffer(bmap);
            byte* pOriginal = (byte*)(void*)bufSource.BufferPointer;
            byte* pDest = (byte*)(void*)bufResult.BufferPointer;

            // Integer division, so the format must have whole bytes per pixel, at least three, for
            // the offsets 0 to 2 and the pointer steps to line up.
            int nOriginalPixelSize = bmap.Format.BitsPerPixel / 8;
            int nGrayValue;
            for (int f = 0; f < bmap.PixelHeight; ++f)
            {
                for (int i = 0; i < bmap.PixelWidth; ++i)
                {
                    // Same 77/150/29 luma as ImageEditor, reading offsets 2, 1 and 0 as red, green
                    // and blue.
                    nGrayValue = (77 * *(pOriginal + 2) + 150 * *(pOriginal + 1) + 29 * (*pOriginal)) >> 8;
                    *pDest = (byte)nGrayValue;
                    *(pDest + 1) = (byte)nGrayValue;
                    *(pDest + 2) = (byte)nGrayValue;
                    pOriginal += nOriginalPixelSize;
                    pDest += nOriginalPixelSize;
                }
                // Source padding comes from bufSource.Stride and destination padding from
                // bufResult.Stride, since the two buffers may pad rows differently.
                pOriginal += (bufSource.Stride - bmap.PixelWidth * nOriginalPixelSize);
                pDest += (bufResult.Stride - bmap.PixelWidth * nOriginalPixelSize);
            }
            return bmImageResult;
        }
 
        public static unsafe BitmapSource Sepia(BitmapSource bmap)
        {
            Byte[] bytesOfImage = new byte[bmap.PixelHeight * bmap.PixelWidth * bmap.Format.BitsPerPixel / 8];
            BitmapSource bmImageResult = BitmapSource.Create(bmap.PixelWidth, bmap.PixelHeight, bmap.DpiX,
                bmap.DpiY, bmap.Format, null, bytesOfImage, bmap.PixelWidth * bmap.Format.BitsPerPixel / 8);
            bytesOfImage = null;
            WPFUtil.BitmapBuffer bufResult = new BitmapBuffer(bmImageResult);
            WPFUtil.BitmapBuffer bufSource = new BitmapBuffer(bmap);
            byte* pOriginal = (byte*)(void*)bufSource.BufferPointer;
            byte* pDest = (byte*)(void*)bufResult.BufferPointer;
            int nOriginalPixelSize = bmap.Format.BitsPerPixel / 8;
            int nGrayValue, nSepiaRed, nSepiaBlue, nSepiaGreen;
            for (int f = 0; f < bmap.PixelHeight; ++f)
            {
                for (int i = 0; i < bmap.PixelWidth; ++i)
                {
                    nGrayValue = (77 * (*(pOriginal + 2)) + 150 * (*(pOriginal + 1)) + 29 * (*pOriginal)) >> 8;
                    //Sepia colores para sacar el valor esperado.
                    nSepiaRed = nGrayValue;
                    // Same sepia curve as ImageEditor.Sepia: red saturates above 206 and the other
                    // two values floor at 0. The 56-reduced value goes to offset 0 and the
                    // 14-reduced value to offset 1.
                    if (nSepiaRed > 206) { nSepiaRed = 255; }
                    else { nSepiaRed = nSepiaRed + (255 - 206); }

                    nSepiaBlue = nGrayValue;
                    if (nSepiaBlue < 14) { nSepiaBlue = 0; }
                    else { nSepiaBlue = nSepiaBlue - 14; }

                    nSepiaGreen = nGrayValue;
                    if (nSepiaGreen < 56) { nSepiaGreen = 0; }
                    else { nSepiaGreen = nSepiaGreen - 56; }

                    *pDest = (byte)nSepiaGreen;
                    *(pDest + 1) = (byte)nSepiaBlue;
                    *(pDest + 2) = (byte)nSepiaRed;
                    pOriginal += nOriginalPixelSize;
                    pDest += nOriginalPixelSize;
                }
                pOriginal += (bufSource.Stride - bmap.PixelWidth * nOriginalPixelSize);
                pDest += (bufResult.Stride - bmap.PixelWidth * nOriginalPixelSize);
            }
            return bmImageResult;
        }

        public static unsafe BitmapSource ContrastAndBrightness(BitmapSource bmap, double contrast, double brightness)
        {
            // Same per-channel mapping as ImageEditor.ContrastAndBrightness, applied to offsets 0
            // to 2 only.
            double factor = ((100.0 + contrast) / 100.0);
            Byte[] bytesOfImage = new byte[bmap.PixelHeight * bmap.PixelWidth * bmap.Format.BitsPerPixel / 8];
            BitmapSource bmImageResult = BitmapSource.Create(bmap.PixelWidth, bmap.PixelHeight, bmap.DpiX,
                bmap.DpiY, bmap.Format, null, bytesOfImage, bmap.PixelWidth * bmap.Format.BitsPerPixel / 8);
            bytesOfImage = null;

            WPFUtil.BitmapBuffer bufernew = new BitmapBuffer(bmImageResult);
            WPFUtil.BitmapBuffer bufer = new BitmapBuffer(bmap);
            byte* pOriginal = (byte*)(void*)bufer.BufferPointer;
            byte* pDest = (byte*)(void*)bufernew.BufferPointer;
            int nOriginalPixelSize = bmap.Format.BitsPerPixel / 8;

            for (int f = 0; f < bmap.PixelHeight; ++f)
            {
                for (int i = 0; i < bmap.PixelWidth; ++i)
                {
                    //Lo mismo para 3 colores
                    *pDest = (byte)Math.Min(255.0, Math.Max(0.0, (((double)*pOriginal / 255.0 - 0.5) * factor + 0.5) * 255 + brightness));
                    *(pDest + 1) = (byte)Math.Min(255.0, Math.Max(0.0, (((double)*(pOriginal + 1) / 255.0 - 0.5) * factor + 0.5) * 255 + brightness));
                    *(pDest + 2) = (byte)Math.Min(255.0, Math.Max(0.0, (((double)*(pOriginal + 2) / 255.0 - 0.5) * factor + 0.5) * 255 + brightness));
                    pOriginal += nOriginalPixelSize;
                    pDest += nOriginalPixelSize;
                }
                pOriginal += (bufer.Stride - bmap.PixelWidth * nOriginalPixelSize);
                pDest += (bufernew.Stride - bmap.PixelWidth * nOriginalPixelSize);
            }
            return bmImageResult;
        }

        public static unsafe BitmapSource RedEye(BitmapSource bmap, Int32Rect rcArea, int nSens)
        {
            int bw = bmap.PixelWidth;
            int r = 0, g = 0, b = 0;
            int h = 0;
            int ex = 0, ey = 0, rr = 0;
            int ptrColR = 0, ptrColG = 0, ptrColB = 0;
            PixelFormat format = bmap.Format;
            // Rows are copied packed, with bytes per pixel rounded up, so tempBitmap starts as an
            // exact copy and pixels outside the rectangle keep their values.
            int rawStride = bw * ((format.BitsPerPixel + 7) / 8);
            byte[] myPixels = new byte[bmap.PixelHeight * rawStride];
            bmap.CopyPixels(myPixels, rawStride, 0);
            BitmapSource tempBitmap = BitmapSource.Create(bmap.PixelWidth, bmap.PixelHeight,
             bmap.DpiX, bmap.DpiY, bmap.Format, null, myPixels, rawStride);
            myPixels = null;

            WPFUtil.BitmapBuffer bufernew = new BitmapBuffer(tempBitmap);
            WPFUtil.BitmapBuffer bufer = new BitmapBuffer(bmap);
            // The rectangle is clamped to the image, and the long arithmetic keeps X + Width from
            // overflowing int. Both loops stop before xEnd and yEnd, so X=10, Width=5 visits
            // columns 10 to 13. A rectangle lying wholly right of or below the image gives no
            // iterations.
            int xStart = Math.Max(0, rcArea.X);
            int yStart = Math.Max(0, rcArea.Y);
            int xEnd = (int)Math.Min((long)bw, (long)rcArea.X + rcArea.Width - 1);
            int yEnd = (int)Math.Min((long)bmap.PixelHeight, (long)rcArea.Y + rcArea.Height - 1);
            ey = yStart;
            int bytesPerPixelImg = bmap.Format.BitsPerPixel / 8;

            while (ey < yEnd)
            {
                ex = xStart;
                while (ex < xEnd)
                {
                    ptrColR = 0;
                    ptrColG = 0;
                    ptrColB = 0;
                    // Each pixel is read from the source buffer, so values written into tempBitmap
                    // never feed later tests.
                    byte* pSrc2 = (byte*)(void*)bufer.BufferPointer;
                    pSrc2 = (pSrc2 + ey * bufer.Stride + ex * (bytesPerPixelImg));
                    // ptrColR receives byte 1, ptrColG byte 0 and b byte 2 of the pixel.
                    ptrColR = ptrColR + *(pSrc2 + 1);
                    ptrColG = ptrColG + *(pSrc2);
                    b = *(pSrc2 + 2);
                    // rr is how far byte 2 exceeds the larger of the other two, floored at 0.
                    rr = (b - (Math.Max(ptrColR, ptrColG)));
                    if (rr < 0) { rr = 0; }
                    r = ptrColR;
                    g = ptrColG;
                    // The b != 0 test guards the division. The score, rr squared over byte 2, uses
                    // integer division and must exceed nSens. Example bytes 2, 1, 0 = 200, 40, 30:
                    // rr = 160 and 25600/200 = 128, so the pixel is flagged when nSens is below
                    // 128.
                    if ((b != 0) && (((rr * rr) / b) > nSens))
                    {
                        // The replacement is a weighted mean of byte 1 (weight 1) and byte 0
                        // (weight 0.1952), so it cannot exceed 255. For 40 and 30 it is
                        // 45.856/1.1952 = 38.37, stored as 38 at offset 2 of the copy.
                        b = (int)((r + g * ImageEditor.BLUE_FACTOR) / (ImageEditor.GREEN_FACTOR + ImageEditor.BLUE_FACTOR));
                        byte* pSrc1 = (byte*)bufernew.BufferPointer;
                        pSrc1 = pSrc1 + ey * bufernew.Stride + ex * (bytesPerPixelImg);
                        *(pSrc1 + 2) = (byte)b;
                    }
                    ex++;
                }
                ey++;
            }
            return tempBitmap;
        }

        /// <summary>
        /// nSrp is scaled to a gain of nSrp/200, so 100 gives 0.5. Width 0.5 yields a 5x5 kernel in
        /// UnsharpMask, and responses below 2 in magnitude are ignored.
        /// </summary>
        public static BitmapSource Sharpness(BitmapSource bmap, int nSrp)
        {
            SharpneningParams m_ParamsSharp = new SharpneningParams();
            m_ParamsSharp.Unsharp_Mask_Gain = (double)nSrp / 200.0;
            m_ParamsSharp.Unsharp_Mask_width = 0.5;
            m_ParamsSharp.Unsharp_Mask_Clip = 2;

            return UnsharpMask(bmap, m_ParamsSharp);
        }

        public static unsafe BitmapSource UnsharpMask(BitmapSource bmap, SharpneningParams m_ParamsSharp)
        {
            int i, j;
            double r;
            double mask_d = m_ParamsSharp.Unsharp_Mask_width;
            // symm. matrix: dist = sqrt((x^2)+(y^2)) [pythagoras]
            int kernel = Math.Min(5, (int)(3.35 * Math.Sqrt(mask_d) + .33));//For mask width=2, kernel will be 5
            int c = kernel + kernel + 1;//For mask width=2, c will be 11
            // kernel is capped at 5, so c is at most 11 and the fixed 11x11 array always fits.
            // Width 0.5 gives kernel (int)(3.35*0.707+0.33) = 2 and c = 5.
            double[,] mask = new double[11, 11];
            double sum = (double)0.0;
            double max = (double)0.0;
            for (i = 0; i < c; i++)
                for (j = 0; j < c; j++)
                {
                    r = (i - kernel) * (i - kernel) + (j - kernel) * (j - kernel);
                    // r is the squared distance from the center. The weight is negative where r <
                    // 2*mask_d and positive in the ring beyond, a Laplacian-of-Gaussian shape; for
                    // width 0.5 the center weight is -5.66.
                    mask[i, j] = Math.Sqrt(1 / mask_d) * (r - 2 * mask_d) / (mask_d * mask_d) * Math.Exp(-r / (2 * mask_d));
                    sum += mask[i, j];
                    if (mask[i, j] > max) max = mask[i, j];
                }
            // sum becomes the mean of mask/max over the c*c cells. Dividing by max brings the
            // largest weight to about 1, and subtracting the mean makes the kernel sum to zero, so
            // flat regions give a response of 0.
            sum = sum / (max * (c * c));

            for (i = 0; i < c; i++)
                for (j = 0; j < c; j++)
                {
                    mask[i, j] = (mask[i, j] / max) - sum;
                }
            int nPixelWork = bmap.PixelHeight * bmap.PixelWidth;
            int gainFactor;
            double mask_gain = m_ParamsSharp.Unsharp_Mask_Gain;
            double average, DU, DV;
            int r2, g2, b2, r1, g1, b1, x, y;
            byte[] bytesOfImage = new byte[nPixelWork * bmap.Format.BitsPerPixel / 8];
            // tempBitmap starts as a copy of the source, so pixels whose response falls under the
            // clip threshold keep their original bytes.
            bmap.CopyPixels(bytesOfImage, bmap.PixelWidth * bmap.Format.BitsPerPixel / 8, 0);
            BitmapSource tempBitmap = BitmapSource.Create(bmap.PixelWidth, bmap.PixelHeight,
             bmap.DpiX, bmap.DpiY, bmap.Format, null, bytesOfImage, bmap.PixelWidth * bmap.Format.BitsPerPixel / 8);
            WPFUtil.BitmapBuffer bufernew = new BitmapBuffer(tempBitmap);
            WPFUtil.BitmapBuffer bufer = new BitmapBuffer(bmap);
            byte* pOriginal = (byte*)(void*)bufer.BufferPointer;
            byte* pDest = (byte*)(void*)bufernew.BufferPointer;
            // pori stays at the buffer start for neighbor lookups, while pOriginal and pDest
            // advance one pixel at a time.
            byte* pori = pOriginal;
            int nOriginalPixelSize = bmap.Format.BitsPerPixel / 8;
            // h holds the width and bh the height, so j walks columns and i walks rows.
            int h = bufer.Width;
            int bh = bufer.Height;
            for (i = 0; i < bh; i++)
            {
                for (j = 0; j < h; j++)
                {
                    average = 0.0;
                    for (y = 0; y < c; y++)
                    {
                        for (x = 0; x < c; x++)
                        {
                            // Neighbor coordinates are clamped into the image, so border pixels
                            // are repeated instead of reading outside the buffer.
                            int d = (int)Math.Min(h - 1, Math.Max(0, j + x - kernel));
                            int e = (int)Math.Min(bh - 1, Math.Max(0, i + y - kernel));
                            byte* pnew = (byte*)(pori + (bufer.Stride * e) + (d * nOriginalPixelSize));
                            // The kernel weights each neighbor's luma. mask is symmetric in its
                            // two indices, so the x/y order of mask[x, y] gives the same result.
                            average += mask[x, y] * ((77 * *(pnew + 2) + 150 * *(pnew + 1) + 29 * (*pnew)) >> 8);
                        }
                    }
                    // Responses smaller in magnitude than Unsharp_Mask_Clip are treated as noise,
                    // and the copied pixel is left as it is.
                    if (Math.Abs(average) < m_ParamsSharp.Unsharp_Mask_Clip)
                    {
                        average = (double)0.0;
                    }
                    else
                    {
                        // The pixel is split into luma and the U and V chroma of the YUV model, so
                        // only brightness is sharpened and color is rebuilt from the unchanged
                        // chroma.
                        gainFactor = (77 * *(pOriginal + 2) + 150 * *(pOriginal + 1) + 29 * (*pOriginal)) >> 8;
                        DU = (double)((*(pOriginal) - gainFactor) * 0.492);
                        DV = (double)(((*(pOriginal + 2)) - gainFactor) * 0.877);

                        // The scaled response is limited to ±20 and subtracted. The kernel's
                        // negative center makes a pixel brighter than its neighbors give a
                        // negative response, which raises its luma. Example Y 100, gain 0.5,
                        // response -30 gives 115; response -100 is limited to -20, giving 120.
                        gainFactor = Math.Min(255, Math.Max(0, (int)(gainFactor - (Math.Min(20, Math.Max(-20, (int)(mask_gain * average)))))));
                        *(pDest + 2) = (byte)Math.Min(255.0, Math.Max(0.0, (double)(gainFactor + 1.140 * DV)));
                        *(pDest + 1) = (byte)Math.Min(255.0, Math.Max(0.0, (double)(gainFactor - (0.394 * DU) - (0.581 * DV))));
                        *pDest = (byte)Math.Min(255.0, Math.Max(0.0, (double)(gainFactor + (2.028 * DU))));
                    }
                    pDest += nOriginalPixelSize;
                    pOriginal += nOriginalPixelSize;
                }
                // Padding is skipped per buffer. pDest also advances past pixels under the clip
                // threshold, because the step sits outside the if/else.
                pOriginal += bufer.Stride - bmap.PixelWidth * nOriginalPixelSize;
                pDest += bufernew.Stride - bmap.PixelWidth * nOriginalPixelSize;
            }
            return tempBitmap;
        }

        public static BitmapSource AutoAdjust(BitmapSource bmap)
        {
            Byte[] bytesOfImage = new byte[bmap.PixelHeight * bmap.PixelWidth * bmap.Format.BitsPerPixel / 8];
            BitmapSource bmImageResult = BitmapSource.Create(bmap.PixelWidth, bmap.PixelHeight, bmap.DpiX,
                bmap.DpiY, bmap.Format, null, bytesOfImage, bmap.PixelWidth * bmap.Format.BitsPerPixel / 8);
            bytesOfImage = null;
            WPFUtil.BitmapBuffer bufResult = new BitmapBuffer(bmImageResult);
            WPFUtil.BitmapBuffer bufSource = new BitmapBuffer(bmap);
            int nOriginalPixelSize = bmap.Format.BitsPerPixel / 8;
            // Clips 7 per mille of pixels at the dark end and 10 per mille at the bright end.
            // Keeps an output range of at least 200 levels, raised for images with under 32
            // distinct levels, with the saturation boost off.
            RGBStretchParams m_Params = new RGBStretchParams();
            m_Params.whitepixels = 10;
            m_Params.blackpixels = 7;
            m_Params.limit = 200;
            m_Params.colorlimit = 32;
            m_Params.saturation = false;
            m_Params.satgain = 8;
            // GatherHistogram_RGB also assigns the static m_Limit, so it must run before
            // MakeMapping_RGB reads that field on the next line.
            int[,] RGBHist = GatherHistogram_RGB(bufSource, nOriginalPixelSize, m_Params);
            int[,] RGBMap = MakeMapping_RGB(RGBHist, m_Limit, m_Params);
            // Stretch_RGB and Stretch_Y both read bufSource and write all three color bytes of
            // every pixel in bufResult. The Y histogram is also gathered from the source, and the
            // Y pass runs last.
            Stretch_RGB(bufSource, bufResult, nOriginalPixelSize, RGBMap, m_Params);
            int[] YHist = GatherHistogram_Y(bufSource, nOriginalPixelSize, m_Params, out m_Limit_Y);
            int[] YMap = MakeMapping_Y(YHist, m_Limit_Y, m_Params);
            Stretch_Y(bufSource, bufResult, nOriginalPixelSize, YMap, m_Params);
            return bmImageResult;
        }
        private static unsafe void Stretch_Y(BitmapBuffer imgOriginal, WPFUtil.BitmapBuffer imgResult, int bytesPerPixel, int[] m_Map_Y, RGBStretchParams m_Params)
        {

            byte* pOriginal = (byte*)(void*)imgOriginal.BufferPointer;
            byte* pDest = (byte*)(void*)imgResult.BufferPointer;
            int DtY;
            double DRV, DBU;

            for (int f = 0; f < imgOriginal.Height; ++f)
            {
                for (int i = 0; i < imgOriginal.Width; ++i)
                {
                    // DtY lies in 0..255 because the weights sum to 256, so it is always a valid
                    // index into the 256-entry map.
                    DtY = (77 * *(pOriginal + 2) + 150 * *(pOriginal + 1) + 29 * (*pOriginal)) >> 8;
                    DBU = (*(pOriginal) - DtY) * 0.492;
                    DRV = (*(pOriginal + 2) - DtY) * 0.877;
                    // Only luma is remapped; U and V come from the original pixel, so contrast
                    // changes while chroma is kept. The parameter m_Map_Y is read here, not the
                    // static field of the same name.
                    DtY = m_Map_Y[DtY];

                    *(pDest + 2) = (byte)Math.Min(255.0, Math.Max(0.0, (double)DtY + 1.14 * DRV));
                    *(pDest + 1) = (byte)Math.Min(255.0, Math.Max(0.0, (double)(DtY - (0.394 * DBU) - (0.581 * DRV))));
                    *pDest = (byte)Math.Min(255.0, Math.Max(0.0, (double)(DtY + 2.028 * DBU)));
                    pOriginal += bytesPerPixel;
                    pDest += bytesPerPixel;
                }
                pOriginal += (imgOriginal.Stride - imgOriginal.Width * bytesPerPixel);
                pDest += (imgResult.Stride - imgOriginal.Width * bytesPerPixel);
            }
        }
        private static unsafe void Stretch_RGB(BitmapBuffer imgOriginal, WPFUtil.BitmapBuffer imgResult, int bytesPerPixel, int[,] m_Map, RGBStretchParams m_Params)
        {

            byte* pOriginal = (byte*)(void*)imgOriginal.BufferPointer;
            byte* pDest = (byte*)(void*)imgResult.BufferPointer;
            // Map row 0 is applied to byte 2, row 1 to byte 1 and row 2 to byte 0, matching the
            // rows that GatherHistogram_RGB fills.
            for (int f = 0; f < imgOriginal.Height; ++f)
            {
                for (int i = 0; i < imgOriginal.Width; ++i)
                {

                    *(pDest + 2) = (byte)m_Map[0, *(pOriginal + 2)];
                    *(pDest + 1) = (byte)m_Map[1, *(pOriginal + 1)];
                    *pDest = (byte)m_Map[2, *pOriginal];

                    // With saturation on, each channel moves away from the pixel's mean by
                    // satgain/32 of its distance, in integer arithmetic. Example satgain 8, R=200,
                    // G=100, B=60: mean 120, so red becomes 200 + 8*80/32 = 220.
                    if (m_Params.saturation)
                    {
                        int blue = *pDest;
                        int green = *(pDest + 1);
                        int red = *(pDest + 2);
                        int mean = ((red + green + blue) / 3);
                        int redDiff = ((red - mean));
                        int greenDiff = ((green - mean));
                        int blueDiff = ((blue - mean));
                        *pDest = (byte)Math.Min(255.0, Math.Max(0.0, (double)(blue + ((m_Params.satgain * blueDiff) / 32))));
                        *(pDest + 1) = (byte)Math.Min(255.0, Math.Max(0.0, (double)(green + ((m_Params.satgain * greenDiff) / 32))));
                        *(pDest + 2) = (byte)Math.Min(255.0, Math.Max(0.0, (double)(red + ((m_Params.satgain * redDiff) / 32))));
                    }
                    pOriginal += bytesPerPixel;
                    pDest += bytesPerPixel;
                }
                pOriginal += (imgOriginal.Stride - imgOriginal.Width * bytesPerPixel);
                pDest += (imgResult.Stride - imgOriginal.Width * bytesPerPixel);
            }
        }

        private static unsafe int[,] GatherHistogram_RGB(BitmapBuffer bufSource, int bytesPerPixel, RGBStretchParams m_Params)
        {
            // Fresh arrays on each call; row 0 counts byte 2, row 1 byte 1 and row 2 byte 0.
            m_Hist = new int[3, 256];
            m_Limit = new int[3];
            int EK, i;
            int NCOUNTER = 0;
            byte* pOriginal = (byte*)(void*)bufSource.BufferPointer;
            for (i = 0; i < bufSource.Height; i++)
            {
                for (EK = 0; EK < bufSource.Width; EK++)
                {
                    m_Hist[0, *(pOriginal + 2)]++;
                    m_Hist[1, *(pOriginal + 1)]++;
                    m_Hist[2, *(pOriginal)]++;
                    pOriginal += bytesPerPixel;
                }
                pOriginal += (bufSource.Stride - bufSource.Width * bytesPerPixel);
            }
            for (int DK = 0; DK < 3; DK++)
            {
                // Distinct levels are counted before the prefix sum below, since afterwards every
                // bin past the first non-empty one would be non-zero.
                NCOUNTER = 0;
                for (EK = 0; EK < 256; EK++)
                {
                    if (m_Hist[DK, EK] > 0)
                    {
                        NCOUNTER++;
                    }
                }
                // Channels with fewer than colorlimit distinct levels get a larger minimum range,
                // interpolated toward 255. Example 16 levels, colorlimit 32, limit 200: 0.5*200 +
                // 0.5*255 = 227.5, stored as 227. With 32 or more levels the limit stays 200.
                if (NCOUNTER < m_Params.colorlimit)
                {
                    m_Limit[DK] = (int)((double)NCOUNTER / (double)m_Params.colorlimit * (double)m_Params.limit + (1.0 - (double)NCOUNTER / (double)m_Params.colorlimit) * 255.0);
                }
                else
                {
                    m_Limit[DK] = (int)m_Params.limit;
                }
                // The running sum turns each row into a cumulative histogram, so entry 255 equals
                // the pixel count that MakeMapping_RGB uses as its total.
                for (EK = 1; EK < 256; EK++)
                {
                    m_Hist[DK, EK] += m_Hist[DK, EK - 1];
                }
            }
            return m_Hist;
        }
        /// <summary>
        /// Same scheme as GatherHistogram_RGB, applied to luma. The limit comes back through the
        /// out parameter, which AutoAdjust binds to the static m_Limit_Y.
        /// </summary>
        private static unsafe int[] GatherHistogram_Y(BitmapBuffer bufSource, int bytesPerPixel, RGBStretchParams m_Params, out int m_Limit_Y)
        {
            m_Hist_Y = new int[256];
            int EK, dtY, i, NCOUNTER;
            NCOUNTER = 0;
            byte* pOriginal = (byte*)(void*)bufSource.BufferPointer;
            for (i = 0; i < bufSource.Height; i++)
            {
                for (EK = 0; EK < bufSource.Width; EK++)
                {
                    dtY = (77 * *(pOriginal + 2) + 150 * *(pOriginal + 1) + 29 * (*pOriginal)) >> 8;
                    m_Hist_Y[dtY] += 1;
                    pOriginal += bytesPerPixel;
                }
                pOriginal += (bufSource.Stride - bufSource.Width * bytesPerPixel);
            }
            for (EK = 0; EK < 256; EK++)
            {
                if (m_Hist_Y[EK] > 0)
                {
                    NCOUNTER++;
                }
            }
            if (NCOUNTER < m_Params.colorlimit)
            {
                m_Limit_Y = (int)((double)NCOUNTER / (double)m_Params.colorlimit * (double)m_Params.limit + (1.0 - (double)NCOUNTER / (double)m_Params.colorlimit) * 255.0);
            }
            else
            {
                m_Limit_Y = (int)m_Params.limit;
            }
            for (EK = 1; EK < 256; EK++)
                m_Hist_Y[EK] += m_Hist_Y[EK - 1];
            return m_Hist_Y;
        }

        private static int[,] MakeMapping_RGB(int[,] m_Hist, int[] m_Limit, RGBStretchParams m_Params)
        {
            m_Map = new int[3, 256];
            int st, en;
            for (int f = 0; f < 3; f++)//RGB
            {
                // st becomes the lowest level whose cumulative count reaches blackpixels per mille
                // of all pixels. en becomes the highest level with at least whitepixels per mille
                // of pixels above it. Example 10000 pixels: st is the first level with at least 70
                // counted, en the last with at most 9900.
                st = 0;
                while (st < 255 && m_Hist[f, st] < m_Params.blackpixels * m_Hist[f, 255] / 1000) st++;
                en = 255;
                while (en > 0 && m_Hist[f, en] > m_Hist[f, 255] - m_Params.whitepixels * m_Hist[f, 255] / 1000) en--;

                // A crossed range collapses to zero width before widening.
                if (en < st) en = st;
                // A range narrower than the limit is widened by the shortfall, split between the
                // ends in proportion to the room on each side. Since 255-(en-st) is st + (255-en),
                // it is non-zero while the limit stays at most 255. Example st 100, en 150, limit
                // 200: extra 150, growEnd 76, growStart 73, giving 27 to 226.
                if (en - st < m_Limit[f])
                {
                    int extra = m_Limit[f] - (en - st);
                    int growEnd = (extra * (255 - en)) / (255 - (en - st));
                    int growStart = (extra * st) / (255 - (en - st));
                    st -= growStart;
                    en += growEnd;
                    if (st < 0) st = 0;
                    if (en > 255) en = 255;
                }
                // Fill order matters when st equals en: the 255 loop runs second and wins at that
                // level, and the linear loop is empty, so its division never sees zero. Example st
                // 27, en 226: level 126 maps to 255*99/199 = 126.
                for (int v = 0; v <= st; v++) m_Map[f, v] = 0;
                for (int v = en; v <= 255; v++) m_Map[f, v] = 255;
                for (int v = st + 1; v < en; v++)
                    m_Map[f, v] = (255 * (v - st)) / (en - st);
            }
            return m_Map;
        }

        /// <summary>
        /// Same clipping, widening and linear map as MakeMapping_RGB, for the single luma
        /// histogram.
        /// </summary>
        private static int[] MakeMapping_Y(int[] m_Hist_Y, int m_Limit_Y, RGBStretchParams m_Params)
        {
            m_Map_Y = new int[256];
            int st, en;
            st = 0;
            while (st < 255 && m_Hist_Y[st] < m_Params.blackpixels * m_Hist_Y[255] / 1000) st++;
            en = 255;
            while (en > 0 && m_Hist_Y[en] > m_Hist_Y[255] - m_Params.whitepixels * m_Hist_Y[255] / 1000) en--;

            if (en < st) en = st;
            if (en - st < m_Limit_Y)
            {
                int extra = m_Limit_Y - (en - st);
                int growEnd = (extra * (255 - en)) / (255 - (en - st));
                int growStart = (extra * st) / (255 - (en - st));
                st -= growStart;
                en += growEnd;
                if (st < 0) st = 0;
                if (en > 255) en = 255;
            }
            for (int v = 0; v <= st; v++) m_Map_Y[v] = 0;
            for (int v = en; v <= 255; v++) m_Map_Y[v] = 255;
            for (int v = st + 1; v < en; v++)
                m_Map_Y[v] = (255 * (v - st)) / (en - st);
            return m_Map_Y;
        }
        #endregion
    }

    /// <summary>
    /// Settings for AutoAdjust. whitepixels and blackpixels are per-mille shares of pixels clipped
    /// at each end, and limit is the minimum output range in levels. colorlimit is the
    /// distinct-level count below which that minimum is raised toward 255. satgain is the
    /// saturation boost in 32nds, applied only when saturation is true.
    /// </summary>
    public class RGBStretchParams
    {
        public int whitepixels;
        public int blackpixels;
        public int limit;
        public int colorlimit;
        public bool saturation;
        public int satgain;
    }

    /// <summary>
    /// Settings for UnsharpMask: Unsharp_Mask_width is the kernel spread (mask_d),
    /// Unsharp_Mask_Gain scales the filter response, and responses below Unsharp_Mask_Clip in
    /// magnitude leave the pixel unchanged.
    /// </summary>
    public class SharpneningParams
    {
        public double Unsharp_Mask_Gain;
        public double Unsharp_Mask_width;
        public int Unsharp_Mask_Clip;
    }

    #endregion

    #endregion


}
