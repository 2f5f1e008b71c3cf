using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Windows;

namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// Represent Event Arguments for Contrast, Brightness Sharpness event
    /// </summary>
    /// <threadsafety>Not thread safe</threadsafety>
    public class ContrastBrightnessSharpnessEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Constructor for ContrastBrightnessSharpnessEventArgs
        /// </summary>
        public ContrastBrightnessSharpnessEventArgs(RoutedEvent routedEvent, Object source)
            : base(routedEvent, source)
        {
        }

        /// <summary>
        ///The field for sharpness level
        /// </summary>
        private double sharpness;

        /// <summary>
        ///The field for brightness level
        /// </summary>
        private double brightness;

        /// <summary>
        ///The field for contrast level
        /// </summary>
        private double contrast;

        /// <summary>
        ///Contrast level
        /// </summary>
        public double Contrast
        {
            get
            {
                return this.contrast;
            }
            set
            {
                this.contrast = value;
            }
        }

        /// <summary>
        ///Brightness level
        /// </summary>
        public double Brightness
        {
            get
            {
                return this.brightness;
            }
            set
            {
                this.brightness = value;
            }
        }


        /// <summary>
        ///Sharpness level
        /// </summary>
        public double Sharpness
        {
            get
            {
                return this.sharpness;
            }
            set
            {
                this.sharpness = value;
            }
        }
    }


    /// <summary>
    /// Represent values conatined in a Slider control when used as a custom object
    /// </summary>
    /// <threadsafety>Not thread safe</threadsafety>
    public class ContrastBrightnessSharpnessValues : DependencyObject
    {
        /// <summary>
        ///declaring Contrast Dependencyproperty
        /// </summary>
        public static readonly DependencyProperty ContrastProperty; 

        /// <summary>
        ///declaring Brightness Dependencyproperty
        /// </summary>
        public static readonly DependencyProperty BrightnessProperty; 

        /// <summary>
        ///declaring Sharpness Dependencyproperty
        /// </summary>
        public static readonly DependencyProperty SharpnessProperty;

        /// <summary>
        ///Static constructor for ContrastBrightnessSharpnessValues to register the Dependency properties
        /// </summary>
        static ContrastBrightnessSharpnessValues()
        {
            // Registered with no metadata, so each property's default is 0.0, the default value of
            // double.
            ContrastProperty =   DependencyProperty.Register(
                "Contrast",
                typeof(double),
                typeof(ContrastBrightnessSharpnessValues));

            BrightnessProperty =   DependencyProperty.Register(
            "Brightness",
            typeof(double),
            typeof(ContrastBrightnessSharpnessValues));

            SharpnessProperty =   DependencyProperty.Register(
            "Sharpness",
            typeof(double),
            typeof(ContrastBrightnessSharpnessValues));
        }

        /// <summary>
        ///constructor for ContrastBrightnessSharpnessValues
        /// </summary>
        public ContrastBrightnessSharpnessValues(ContrastBrightnessSharpnessValues sliderVal)
        {
            // Copies the three values into a new DependencyObject, so later changes to either
            // instance do not affect the other.
            this.Contrast = sliderVal.Contrast;
            this.Brightness = sliderVal.Brightness;
            this.Sharpness = sliderVal.Sharpness;
        }

        /// <summary>
        ///constructor for ContrastBrightnessSharpnessValues
        /// </summary>
        public ContrastBrightnessSharpnessValues(double cont,double bright,double sharp)
        {
            this.Contrast = cont;
            this.Brightness = bright;
            this.Sharpness = sharp;
        }

        /// <summary>
        ///constructor for ContrastBrightnessSharpnessValues
        /// </summary>
        public ContrastBrightnessSharpnessValues()
        {
            // Zero for all three values gives a neutral set of slider values.
            this.Contrast = 0;
            this.Brightness = 0;
            this.Sharpness = 0;
        }

        /// <summary>
        ///Contrast level
        /// </summary>
        public double Contrast
        {
            get
            {
                // The cast is valid because the property is registered as double.
                return (double)GetValue(ContrastProperty);
            }

            set
            {
                SetValue(ContrastProperty, value);
            }
        }

        /// <summary>
        ///Brightness level
        /// </summary>
        public double Brightness
        {
            get
            {
                return (double)GetValue(BrightnessProperty);
            }
            set
            {
                SetValue(BrightnessProperty, value);
            }
        }

        /// <summary>
        ///Sharpness Level
        /// </summary>
        public double Sharpness
        {
            get
            {
                return (double)GetValue(SharpnessProperty);
            }

            set
            {
                SetValue(SharpnessProperty, value);
            }
        }
    }

    /// <summary>
    /// Converts Bitmap to BitmapSource and vice-versa.
    /// </summary>
    public static class BitmapConverter
    {
        /// <summary>
        ///Managed stream for image
        /// </summary>
        static byte[] bits;

        /// <summary>
        ///Deletes a GDI object handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        ///Converts BitmapSource to Bitmap.
        /// </summary>
        /// <param name="source">the BitmapSource to convert</param>
        /// <returns>the converted Bitmap</returns>
        public static unsafe System.Drawing.Bitmap ConvertBitmapSourceToBitmap(BitmapSource source)
        {
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            // Computes bytes per pixel rounded up, with no row padding. For example, a width of
            // 100 at 32 bpp gives a stride of 400. The Format32bppRgb bitmap below assumes 4 bytes
            // per pixel.
            if (source.Format.BitsPerPixel != 32)
            {
                source = new FormatConvertedBitmap(source, PixelFormats.Bgr32, null, 0);
            }
            int stride = width * ((source.Format.BitsPerPixel + 7) / 8);

            // The pixel buffer is kept in a static field so it is still referenced after this
            // method returns. A second conversion replaces it.
            bits = new byte[height * stride];
            source.CopyPixels(bits, stride, 0);

            // The Bitmap built from a pointer reads from this buffer, so it is copied into a new
            // Bitmap while the buffer is pinned inside the fixed block.
            fixed (byte* pB = bits)
            {
                IntPtr ptr = new IntPtr(pB);
                using (System.Drawing.Bitmap view = new System.Drawing.Bitmap(width, height, stride,
                            System.Drawing.Imaging.PixelFormat.Format32bppRgb, ptr))
                {
                    return new System.Drawing.Bitmap(view);
                }
            }
        }

        /// <summary>
        ///Converts a Bitmap to BitmapSource.
        /// </summary>
        /// <param name="bitmap">the Bitmap to convert</param>
        /// <returns>the converted BitmapSource</returns>
        public static BitmapSource ConvertBitmapToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap creates a GDI bitmap handle, and it is deleted once the conversion
            // has copied it.
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
    }
}
