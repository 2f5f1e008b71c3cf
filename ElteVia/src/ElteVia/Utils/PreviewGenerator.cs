/*
 * Hosts a Win32 child window inside WPF and hands it to a TalmedorGenerator, which plays a style
 * preview into it. When WPF builds the host, the window is created at the size given to the
 * constructor, any earlier preview is cleaned up, the generator is bound to the window and
 * playback starts. Play, Pause and Stop record the requested mode and forward it; volume, position
 * and completion pass straight through to the generator.
 */
using System;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using VeltaDex;

namespace ElteVia.Utils
{
    class PreviewGenerator : HwndHost
    {
        internal const int  WS_CHILD       = 0x40000000;
        internal const int  WS_VISIBLE     = 0x10000000;
        internal const int  LBS_NOTIFY     = 0x00000001;
        internal const int  HOST_ID        = 0x00000002;
        internal const int  LISTBOX_ID     = 0x00000001;
        internal const int WS_VSCROLL = 0x00200000;
        internal const int WS_EX_TOPMOST = 0x00000008;
        internal const int WS_SYSMENU = 0x00080000;
        internal const int WS_BORDER = 0x00800000;
        /// <summary>
        /// Preview engine; every playback call and property forwards to it.
        /// </summary>
        private TalmedorGenerator _muveee = null;
        private IntPtr hwndHost = IntPtr.Zero;
        private int hostHeight, hostWidth;
        
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateWindowEx(
                                    int dwExStyle, 
                                    string lpszClassName, 
                                    string lpszWindowName, 
                                    int style, 
                                    int x, 
                                    int y, 
                                    int width, 
                                    int height, 
                                    IntPtr hwndParent, 
                                    IntPtr hMenu, 
                                    IntPtr hInst, 
                                    [MarshalAs(UnmanagedType.AsAny)] 
                                    object pvParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool DestroyWindow(IntPtr hwnd);

        /// <summary>
        /// Last mode requested through this class, not a state read back from the engine, so
        /// IsPlaying reflects only what was asked.
        /// </summary>
        private PreviewMode _mode = PreviewMode.PreviewMode_Stop;
        public PreviewGenerator(TalmedorGenerator muveee, int width, int height)
        {
            _muveee = muveee;
            hostWidth = width;
            hostHeight = height;
        }

        /// <summary>
        /// Called by WPF when the host is placed; the width and height stored by the constructor
        /// are read only here, so changing them later does not resize the window.
        /// </summary>
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            MVRet ret = new MVRetClass();
            ret.xPos = 0;
            ret.yPos = 0;
            ret.Width = hostWidth;
            ret.Height = hostHeight;
            hwndHost = IntPtr.Zero;
            // A plain static control is enough as a drawing surface; HOST_ID goes in the menu
            // parameter, which for a child window is its control identifier.
            hwndHost = CreateWindowEx(0, "static",
                                      "",
                                      WS_CHILD | WS_VISIBLE ,
                                      0, 0,
                                      hostWidth, hostHeight,
                                      hwndParent.Handle,
                                      (IntPtr)HOST_ID,
                                      IntPtr.Zero,
                                      0);

            // Cleanup runs before the new window is bound so the generator drops any preview tied
            // to an earlier window.
            _muveee.CleanupPreview();
            _muveee.SetupPlayerWnd((int) hwndHost, ret, (int)hwndHost);
            _muveee.SetupStylePreview();
            Play();
            return new HandleRef(this, hwndHost);
        }

        /// <summary>
        /// Destroys the child window created in BuildWindowCore.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }

        public bool IsPlaying 
        { 
            get 
            { 
                return (PreviewMode.PreviewMode_Play == _mode); 
            } 
        }

        public void Pause() 
        {
            _mode = PreviewMode.PreviewMode_Pause;
            _muveee.Preview(_mode); 
        }

        public void Stop()
        {
            _mode = PreviewMode.PreviewMode_Stop;
            _muveee.Preview(_mode);
        }

        public void Play()
        {
            _mode = PreviewMode.PreviewMode_Play;
            _muveee.Preview(_mode);
        }

        public int Volume
        {
            get
            {
                return _muveee.PreviewVolume;
            }
            set
            {
                _muveee.PreviewVolume = value;
            }
        }

        public double Position
        {
            get
            {
                return _muveee.PreviewMediaPosition;
            }
            set
            {
                _muveee.PreviewMediaPosition = value;
            }
        }

        public bool IsPreviewDone
        {
            get
            {
                // The generator reports completion as an integer; any nonzero value counts as
                // done.
                return (_muveee.IsPreviewDone() != 0);
            }
        }
    }
}
