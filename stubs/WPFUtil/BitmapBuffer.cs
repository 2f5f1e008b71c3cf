// Stand-in for WPFUtil.BitmapBuffer: a pointer to the pixel memory of a WPF bitmap, which the image
// filters read and write in place. A WriteableBitmap gives its back buffer; a bitmap made by
// BitmapSource.Create (a WIC memory bitmap) is locked through WPF's own WIC calls, so writes land in
// the bitmap that the filter returns. Any other bitmap (decoded frames, only read by the filters)
// gets a pinned copy of its pixels.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WPFUtil
{
    public class BitmapBuffer
    {
        private const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        private readonly BitmapSource _source;
        private object _wicLock;
        private GCHandle _pinned;

        public BitmapBuffer(BitmapSource source)
        {
            _source = source;
            Width = source.PixelWidth;
            Height = source.PixelHeight;
            WriteableBitmap writeable = source as WriteableBitmap;
            if (writeable != null)
            {
                BufferPointer = writeable.BackBuffer;
                Stride = writeable.BackBufferStride;
            }
            else if (!LockWicBitmap())
            {
                Stride = (Width * source.Format.BitsPerPixel + 7) / 8;
                byte[] pixels = new byte[Stride * Height];
                source.CopyPixels(pixels, Stride, 0);
                _pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                BufferPointer = _pinned.AddrOfPinnedObject();
            }
        }

        ~BitmapBuffer()
        {
            if (_pinned.IsAllocated)
            {
                _pinned.Free();
            }
        }

        public IntPtr BufferPointer { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }

        /// <summary>
        /// IWICBitmap::Lock (read and write) on the bitmap's WIC handle, then the lock's stride and
        /// data pointer; false when the bitmap is not a WIC bitmap that can be locked.
        /// </summary>
        private bool LockWicBitmap()
        {
            try
            {
                Assembly core = typeof(BitmapSource).Assembly;
                Type wicBitmap = core.GetType("MS.Win32.PresentationCore.UnsafeNativeMethods+WICBitmap");
                Type wicBitmapLock = core.GetType("MS.Win32.PresentationCore.UnsafeNativeMethods+WICBitmapLock");
                PropertyInfo handleProperty = typeof(BitmapSource).GetProperty("WicSourceHandle", BindingFlags.Instance | BindingFlags.NonPublic);
                if (wicBitmap == null || wicBitmapLock == null || handleProperty == null)
                {
                    return false;
                }
                object handle = handleProperty.GetValue(_source, null);
                MethodInfo lockMethod = wicBitmap.GetMethod("Lock", Static);
                ParameterInfo[] parameters = lockMethod.GetParameters();
                object[] args = new object[]
                {
                    handle,
                    new Int32Rect(0, 0, Width, Height),
                    parameters[2].ParameterType.IsEnum ? Enum.ToObject(parameters[2].ParameterType, 3) : (object)3,
                    null
                };
                if ((int)lockMethod.Invoke(null, args) < 0 || args[3] == null)
                {
                    return false;
                }
                _wicLock = args[3];

                object[] strideArgs = new object[] { _wicLock, 0u };
                wicBitmapLock.GetMethod("GetStride", Static).Invoke(null, strideArgs);
                object[] dataArgs = new object[] { _wicLock, 0u, IntPtr.Zero };
                wicBitmapLock.GetMethod("GetDataPointer", Static).Invoke(null, dataArgs);
                Stride = (int)(uint)strideArgs[1];
                BufferPointer = (IntPtr)dataArgs[2];
                return BufferPointer != IntPtr.Zero;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
