/*
 * Supplies MainWindow's delegate types and its Win32 interop layer: structs laid out to match
 * native structures, plus P/Invoke entry points for window lookup, messaging and font loading.
 * NPMenuItem rebuilds its submenu through the main window's MenuController whenever its access key
 * fires, then focuses the first enabled child. NPButtonBarDropTarget serves one toolbar button set
 * through TargetUI and turns a drop of photo or device items into an action chosen by that
 * button's Name. Some of those actions run at once; others are queued on the main window's
 * Dispatcher through static delegate fields shared by all instances.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Utilities;
using System.Windows.Media.Effects;

namespace Nokia.NokiaPhotos
{
    public partial class MainWindow : Window, INPCancelInterface
    {
        /// <summary>
        /// These are delegate shapes for calls marshalled through a Dispatcher, which takes a
        /// Delegate and so needs a concrete type.
        /// </summary>
        public delegate void RenderDelegate();
        private delegate void LoadMainDelegate();
        private delegate void NoParamDelegate();
        public delegate void ShowInfoNoteDelegate(string msg);

        /// <summary>
        /// The field order follows the Win32 MINMAXINFO layout of five POINTs. No StructLayout
        /// attribute is given, but C# structs default to sequential layout.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        /// <summary>
        /// As with the Win32 MONITORINFO, cbSize must hold the struct's byte size before it is
        /// passed to the native API. rcMonitor is the full monitor area, while rcWork excludes
        /// space such as the taskbar.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        };

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// True only when all four coordinates are zero. A zero-area rectangle such as left=10,
            /// right=10 is not empty by this test.
            /// </summary>
            public bool isEmpty
            {
                get
                {
                    return left == 0 && top == 0 && right == 0 && bottom == 0;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// These are raw native entry points. SetLastError on FindWindow lets
        /// Marshal.GetLastWin32Error report why a lookup returned IntPtr.Zero.
        /// </summary>
        internal class Win32PInvoke
        {
            [DllImport("User32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.SysUInt)]
            internal static extern IntPtr FindWindow(string ClassName, string WindowName);

            /// <summary>
            /// SendMessage blocks until the target window's procedure has handled the message.
            /// </summary>
            [DllImport("User32.dll")]
            [return: MarshalAs(UnmanagedType.U8)]
            internal static extern ulong SendMessage(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// AddFontResourceEx returns the number of fonts added, or 0 on failure.
            /// </summary>
            [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
            internal static extern int AddFontResourceEx(string lpszFilename, int fl, int pdv);

            /// <summary>
            /// AddFontMemResourceEx loads fonts from a memory buffer and reports the count in
            /// pcFonts. It returns a zero handle on failure.
            /// </summary>
            [DllImport("gdi32.dll")]
            internal static extern IntPtr AddFontMemResourceEx
                (IntPtr pbFont, uint cbFont, IntPtr pdv, [System.Runtime.InteropServices.In] ref uint pcFonts);
        }
    }

    /// <summary>
    /// Menu Item class so we can do lazy loading of menu items
    /// </summary>
    public class NPMenuItem : MenuItem
    {
        private bool _isConfigured = false;
        public bool IsConfigured
        {
            get { return _isConfigured; }
            set { _isConfigured = value; }
        }
        /// <summary>
        /// Each access-key activation rebuilds the menu with empty days hidden and passes whether
        /// the timeline view is current. IsConfigured is only set here, never checked before
        /// rebuilding.
        /// </summary>
        protected override void OnAccessKey(AccessKeyEventArgs e)
        {
            //Lazy load menu
            NPUIGlobals.MainWindow.MenuController.ShowEmptyDays = false;
            NPUIGlobals.MainWindow.MenuController.ConfigureMenus(NPUIGlobals.MainWindow.TheMainMenu, (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView), this, "");
            _isConfigured = true;

            //Manually Focus on first submenu Item
            for (int i = 0; i < Items.Count; i++)
            {
                // Focus goes to the first child that is an enabled MenuItem, so separators and
                // disabled items are skipped. If none qualifies, nothing is focused.
                if (Items[i] is MenuItem && ((MenuItem)Items[i]).IsEnabled == true)
                {
                    ((MenuItem)Items[i]).Focus();
                    break;
                }
            }

            // Base handling runs last, after the items are rebuilt and focus is set.
            base.OnAccessKey(e);
        }
    }



    public class NPButtonBarDropTarget : INPDropTarget
    {
        #region INPDropTarget Members

        private delegate void NoParamDelegate();

        UIElement uiElem;
        /// <summary>
        /// These fields are static, so all instances share them, and each keeps only the most
        /// recently queued action of its kind.
        /// </summary>
        private static NoParamDelegate _deferredDelete = null;
        private static NoParamDelegate _deferredPostToWeb = null;
        private static NoParamDelegate _deferredOrderPrints = null;
        private static NoParamDelegate _deferredMakeTalmedor = null;
        public bool IsValidDataObject(System.Windows.IDataObject data)
        {
            // The photo clipboard format is accepted on any button, but the device format only on
            // btnTrash. Device items dropped on btnMail, for example, are rejected.
            bool bValid = data.GetDataPresent(NPClipBoardData.Format.Name);
            if (this.TargetUI is Button && ((this.TargetUI as Button).Name == "btnTrash"))
            {
                bValid = bValid || data.GetDataPresent(NPDeviceClipBoardData.Format.Name);
            }
            return bValid;
        }

        public void OnDropCompleted(System.Windows.IDataObject data, Point dropPoint)
        {
            List<string> szGuids = null;
            // The photo format is read first, and device data only when that yields null. If
            // neither is present, szGuids stays null and the drop does nothing.
            NPClipBoardData dragData = (NPClipBoardData)data.GetData(NPClipBoardData.Format.Name);
            if (dragData != null)
            {
                szGuids = new List<string>(dragData.Guids);
            }
            else
            {
                NPDeviceClipBoardData devicedragData = (NPDeviceClipBoardData)data.GetData(NPDeviceClipBoardData.Format.Name);
                if (devicedragData != null)
                {
                    szGuids = new List<string>(devicedragData.Guids);
                }
            }

            Button theButton = this.TargetUI as Button;
            if (theButton != null && szGuids != null)
            {
                // The hover highlight is faded out before the action runs.
                OnDragLeave();

                switch (theButton.Name)
                {
                    case "btnTrash":
                        {
                            // Delete, post-to-web, order-prints and the Talmedor action are queued
                            // with BeginInvoke at Normal priority, so they run after this handler
                            // returns. Their exceptions are only logged. Delete passes no GUIDs;
                            // the command's handler on the main window decides what is removed.
                            _deferredDelete = new NoParamDelegate(delegate
                            {
                                try
                                {
                                    ApplicationCommands.Delete.Execute(null, NPUIGlobals.MainWindow);
                                }
                                catch (Exception ex)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                }
                            });

                            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, _deferredDelete);
                        }
                        break;

                    case "btnBurnDVD":
                        {
                            // Burn, mail, print and slide show receive the dropped GUIDs and run
                            // synchronously inside the drop handler.
                            NPUIGlobals.MainWindow.BurnDVD(szGuids);
                        }
                        break;
                    case "btnMail":
                        {
                            NPUIGlobals.MainWindow.MailItems(szGuids);
                        }
                        break;
                    case "btnPrint":
                        {
                            NPUIGlobals.MainWindow.PrintItems(szGuids);
                        }
                        break;
                    case "btnSlideShow":
                        {
                            NPUIGlobals.MainWindow.SlideShow(szGuids, "");
                        }
                        break;
                    case "btnRotateLeft":
                        {
                            // The rotate calls take no arguments, so the dropped GUIDs are not
                            // passed to them.
                            NPUIGlobals.MainWindow.RotateSelectedLeft();
                        }
                        break;
                    case "btnRotateRight":
                        {
                            NPUIGlobals.MainWindow.RotateSelectedRight();
                        }
                        break;
                    case "btnPostToWeb":
                        {
                            _deferredPostToWeb = new NoParamDelegate(delegate
                            {
                                try
                                {
                                    NPUIGlobals.MainWindow.PostSelectedToWeb();
                                }
                                catch (Exception ex)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                }
                            });
                            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, _deferredPostToWeb);
                        }
                        break;
                    case "btnOrderPrints":
                        {
                            _deferredOrderPrints = new NoParamDelegate(delegate
                            {
                                try
                                {
                                    NPUIGlobals.MainWindow.OrderSelectedItemPrints();
                                }
                                catch (Exception ex)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                }
                            });
                            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, _deferredOrderPrints);
                        }
                        break;
                    case "btnMakeTalmedor":
                        {
                            _deferredMakeTalmedor = new NoParamDelegate(delegate
                            {
                                try
                                {
                                    NPUIGlobals.MainWindow.MakeTalmedorOnSelectedItems();
                                }
                                catch (Exception ex)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                }
                            });
                            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, _deferredMakeTalmedor);
                        }
                        break;
                }
            }
        }

        public UIElement GetVisualFeedback(System.Windows.IDataObject data)
        {
            // Null means this target supplies no custom drag visual.
            return null;
        }

        public System.Windows.Point GetOffsetPoint(System.Windows.IDataObject data)
        {
            System.Windows.Point returnPoint = new Point();
            // Returns the mouse point stored with the drag data under NPMousePoint, or (0,0) when
            // it is absent.
            if (data.GetDataPresent(NPDnDDataFormats.NPMousePoint))
            {
                returnPoint = (System.Windows.Point)data.GetData(NPDnDDataFormats.NPMousePoint);
            }
            return returnPoint;
        }

        public void OnDragEnter(System.Windows.IDataObject data)
        {
            // The highlight is a child Border named dragdropHover inside the button, faded to full
            // opacity over 100 ms. A button without one gets no feedback.
            Border dragDropHoverBorder = ApplicationUtilities.FindNextChildElement(typeof(Border), TargetUI, "dragdropHover") as Border;
            if (dragDropHoverBorder != null)
            {
                dragDropHoverBorder.BeginAnimation(Border.OpacityProperty, new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(100))));
            }
            return;
        }

        public void OnDragLeave()
        {
            Border dragDropHoverBorder = ApplicationUtilities.FindNextChildElement(typeof(Border), TargetUI, "dragdropHover") as Border;
            if (dragDropHoverBorder != null)
            {
                // The fade-out takes 10 ms against the 100 ms fade-in, so the highlight disappears
                // almost at once on leave or drop.
                dragDropHoverBorder.BeginAnimation(Border.OpacityProperty, new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(10))));
            }
            return;
        }

        public UIElement TargetUI
        {
            get
            {
                return uiElem;
            }
            set
            {
                uiElem = value;
            }
        }
        #endregion
    }
}
