/*
 * Plays the video file named by an item's URI property inside a canvas and gives the host play,
 * pause, seek, zoom, drag-panning and rotation. Setting MItem runs Load, which checks the file,
 * sets the Video source and the validation code, reads any stored rotation steps and opens the
 * media. MediaOpened records the total duration and applies the rotation. While playing, a
 * one-second timer raises PlayProgress events on the UI thread, and MediaEnded raises a last one
 * with IsEnded set. Zooming and panning share the videoScale and videoMove transforms, and
 * CheckPan re-aligns the pan after every zoom change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Timers;
using LBContentTypeLib;
using LBResourceLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Windows;
using LBContentTypeUILib;
using NPCOMUtilityObjectsLib;

namespace Nokia.NokiaPhotos.ContentTypes
{
    public partial class NPCTVideo : System.Windows.Controls.UserControl, LBContentTypeLib.INPContentType, LBContentTypeLib.ILBCTPlay, LBContentTypeLib.ILBCTZoom, INPCTSize, INPCTPlayProgress, ILBCTRotate
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler must marshal
        /// onto the Video dispatcher before reading the element.
        /// </summary>
        private Timer progressTimer = new Timer();
        protected ELBDisplayMode dispMode;
        protected IMItem item;
        protected INPConnectionInfo connectionInfo;
        protected ILBResourceLoader resourceLoader;
        /// <summary>
        /// Bubbling routed event that carries PlayProgressEventArgs; it is raised when media opens,
        /// on each timer tick and when playback ends.
        /// </summary>
        public static readonly RoutedEvent PlayProgressEvent = EventManager.RegisterRoutedEvent("PlayProgress", RoutingStrategy.Bubble, typeof(PlayProgressEventHandler), typeof(NPCTVideo));
        /// <summary>
        /// Duration in seconds captured in Video_MediaOpened; tick handlers use it as Total
        /// whenever NaturalDuration has no time span.
        /// </summary>
        private double totalTime;
        private Point lastMouse = new Point();
        private Cursor oldCursor;

        /// <summary>
        /// Quarter-turn count applied by Rotate; any nonzero value stops canvas_MouseLeftButtonDown
        /// from starting a drag pan.
        /// </summary>
        private int rotateSteps;
        private bool playing;
        /// <summary>
        /// Returned by ValidateObject: Load sets 0 when the file exists and 1 when it is missing,
        /// and Video_MediaFailed sets 2.
        /// </summary>
        private int validation;

        /// <summary>
        /// Capabilities reported by QueryCapability, which compares each entry's integer value with
        /// the requested one.
        /// </summary>
        private static ELBCTCapability[] arSupportedCap = new ELBCTCapability[] {
            ELBCTCapability.CanPost,
            ELBCTCapability.CanEmail,
            ELBCTCapability.Zoom,
            ELBCTCapability.ShowFullDescriptionInDetail,
            ELBCTCapability.EditDescription,
            ELBCTCapability.UserImport,
            ELBCTCapability.CanPlay,
            ELBCTCapability.CanPlayInTimeline
        };

        public delegate void NoParamDelegate();
        

		public NPCTVideo()
        {
            this.InitializeComponent();
            canvas.MouseLeftButtonDown += new MouseButtonEventHandler(canvas_MouseLeftButtonDown);
            canvas.MouseLeftButtonUp += new MouseButtonEventHandler(canvas_MouseLeftButtonUp);
            canvas.MouseMove += new MouseEventHandler(canvas_MouseMove);
            Video.MediaOpened += new RoutedEventHandler(Video_MediaOpened);
            Video.MediaEnded += new RoutedEventHandler(Video_MediaEnded);
            Video.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(Video_MediaFailed);
            // Interval is in milliseconds, so progress is reported about once a second; the timer
            // runs only between Play and Pause, Stop, ForceUnload or media end.
            progressTimer.Interval = 1000.0;
            progressTimer.Elapsed += new ElapsedEventHandler(progressTimer_Elapsed);
        }

        /// <summary>
        /// PlayProgress event routed up
        /// </summary>
        public event PlayProgressEventHandler PlayProgressChanged
        {
            add { this.AddHandler(PlayProgressEvent, value); }
            remove { this.RemoveHandler(PlayProgressEvent, value); }
        }

        void progressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PlayProgressEventArgs playProgress = new PlayProgressEventArgs(PlayProgressEvent, this);
            // Invoke is synchronous, so the timer thread blocks until the UI thread has built and
            // raised the event.
            Video.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)(new NoParamDelegate(() =>
            {
                try
                {
                    // Falls back to totalTime, which is the 99999 placeholder from
                    // Video_MediaOpened when the media reported no duration.
                    playProgress.Total = Video.NaturalDuration.HasTimeSpan ? Video.NaturalDuration.TimeSpan.TotalSeconds : totalTime;
                    playProgress.Current = Position;
                    this.RaiseEvent(playProgress);
                }
                catch (Exception ex)
                {
                    // Exceptions on a tick are only logged, so a failing tick never escapes onto
                    // the timer thread.
                    Nokia.NokiaPhotos.ClassLibrary.NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex); 
                    /// we only need log the unhandled exception when timer elapsed, because it's be invoked by timer thread,
                    /// not by buisiness logic which ensure we need process the overall unhandled exceptions. 
                }
            })
            ));
        }

        /// <summary>
        /// An invalid Windows Media Player version gets a localized message and is marked handled;
        /// any other failure shows the full exception text.
        /// </summary>
        void Video_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            string errMsg = e.ErrorException.ToString();
            if (e.ErrorException is InvalidWmpVersionException)
            {
                errMsg = (NPResourceUtilities.GetUIString("IDS_PLAY_INVALID_WMP"));
                e.Handled = true;
            }
            NMessageBox.Show(System.Windows.Application.Current.MainWindow, errMsg,
                NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NMessageBoxButtons.OK, NMessageBoxIcon.Exclamation);
            // Marks the item as failed for ValidateObject after the message box call returns.
            validation = 2;
        }

        void Video_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer first ensures no further tick arrives after the end event is
            // raised.
            progressTimer.Stop();
            PlayProgressEventArgs playProgress = new PlayProgressEventArgs(PlayProgressEvent, this);
            playProgress.Total = Video.NaturalDuration.HasTimeSpan ? Video.NaturalDuration.TimeSpan.TotalSeconds : totalTime;
            playProgress.Current = Position;
            playProgress.IsEnded = true;
            this.RaiseEvent(playProgress);

        }

        void Video_MediaOpened(object sender, RoutedEventArgs e)
        {
            PlayProgressEventArgs playProgress = new PlayProgressEventArgs(PlayProgressEvent, this);
            // When the media has no time span, 99999 seconds is reported and stored in totalTime
            // for later ticks.
            playProgress.Total = Video.NaturalDuration.HasTimeSpan ? Video.NaturalDuration.TimeSpan.TotalSeconds : 99999;
            totalTime = playProgress.Total;
            playProgress.Current = Position;
            this.RaiseEvent(playProgress);
            // Rotation waits until the media is open; it reapplies the steps Load read from the
            // item.
            Rotate(rotateSteps);
        }

        public object ConnectionInfo
        {
            set { this.connectionInfo = (INPConnectionInfo)value; }
        }

        public string DescriptiveName
        {
            get { return NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_VIDEO"); }
        }

        public int DisplayMode
        {
            get
            {
                return (int)this.dispMode;
            }
            set
            {
                dispMode = (ELBDisplayMode)value;
            }
        }

        /// <summary>
        /// Stops progress reporting and detaches the media source.
        /// </summary>
        public void ForceUnload()
        {
            progressTimer.Stop();
            Video.Source = null;
        }

        public virtual void Generate(object piEnum, int nFlags) //throws COMException
        {
            throw new NotSupportedException();
        }

        public object ImportableExtensions(object varSupportedExtensions)
        {
            return null;
        }

        public object Keywords
        {
            get { return null; }
        }

        /// <summary>
        /// The setter loads the new item at once, so the item must already be set up with its
        /// Properties.
        /// </summary>
        public object MItem
        {
            get
            {
                return this.item;
            }
            set
            {
                this.item = (IMItem)value;
                Load();
            }
        }

        public object PopulateMetaData(int nFlags)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        #region Quickfix
        /// <summary>
        /// Linear scan over arSupportedCap; any capability not listed returns false.
        /// </summary>
        public bool QueryCapability(int cap)
        {
            for (int i = 0; i < arSupportedCap.Length; i++)
            {
                if (Convert.ToInt32(arSupportedCap[i]) == cap)
                    return true;
            }

            return false;
        }

        public object Resource
        {
            get { return null; }
        }

        public object ResourceLoader
        {
            set { this.resourceLoader = (ILBResourceLoader) value; }
        }

        public object Thumbnail
        {
            set { }
        }

        public string TypeName
        {
            get { return "videos"; }
        }

        public int ValidateObject(bool bRepopulate)
        {
            return validation;
        }
        #endregion Quickfix

        #region ILBCTPlay Members

        public void Data(out object pData, out int pWidth, out int pHeight, out int pPitch)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void FastForward(int lSpeed)
        {

        }

        public bool IsPlaying
        {
            get { return playing; }
        }

        /// <summary>
        /// Returns 0 while the duration is unknown, and the Position setter then ignores every
        /// seek.
        /// </summary>
        public double Length
        {
            get
            {
                Duration duration = Video.NaturalDuration;
                if (!duration.HasTimeSpan) return 0;
                else return Video.NaturalDuration.TimeSpan.TotalSeconds;
            }
        }

        public void Pause()
        {
            progressTimer.Stop();
            Video.Pause();
            playing = false;
        }

        public void Play()
        {
            Video.Play();
            playing = true;
            progressTimer.Start();
        }

        /// <summary>
        /// The value is in seconds; the setter turns it into ticks at 10,000,000 per second.
        /// Example: seeking to 12.5 on a 10 s clip gives 125,000,000 ticks, which exceeds
        /// 100,000,000, so the position is clamped to 10 s.
        /// </summary>
        public double Position
        {
            get
            {
                return Video.Position.TotalSeconds;
            }
            set
            {
                if (Length != 0)
                {
                    long ticks = (long)(value * 10000000);
                    long duration = (long)(Length * 10000000);
                    if (ticks > duration)
                        Video.Position = new TimeSpan(duration); // Erroneously large time becomes -1 sec!
                    else
                        Video.Position = new TimeSpan(ticks);
                }
            }
        }

        /// <summary>
        /// Only play, pause and seeking are reported as supported; pause support follows
        /// Video.CanPause, and stop is always refused.
        /// </summary>
        public bool QueryPlayCapability(int cap)
        {
            switch ((CTCapability2)cap)
            {
                case CTCapability2.CT_CAP_PLAY:
                    return true;
                case CTCapability2.CT_CAP_STOP:
                    return false; // RCT works just play/pause
                case CTCapability2.CT_CAP_PAUSE:
                    return Video.CanPause;
                case CTCapability2.CT_CAP_FIXED: //AKA CHECK_AUDIO
                    return false;
                case CTCapability2.CT_CAP_SEEK_STEP:
                    return true;
                case CTCapability2.CT_CAP_SEEK:
                    return true;
                case CTCapability2.CT_CAP_HANDLE_INVALID_PAN:
                    return false;
                default:
                    return false;
            }
        }

        public void Rewind(int lSpeed)
        {
        }

        public void Stop()
        {
            progressTimer.Stop();
            Video.Stop();
            playing = false;
        }

        #endregion ILBCTPlay Members

        #region ILBCTZoom

        public void FitToWindow(bool bFullScreen)
        {
        }

        public bool LargerThanWindow
        {
            get { return false; }  // not supported
        }

        /// <summary>
        /// Sets the translation absolutely, without the edge checks done by CheckPan or by mouse
        /// panning.
        /// </summary>
        public void Move(int xPos, int yPos)
        {
            this.videoMove.X = xPos;
            this.videoMove.Y = yPos;
        }

        public double ZoomFactor
        {
            get
            {
                return this.videoScale.ScaleX;
            }
            set
            {
                // Scales both axes equally, then re-aligns the pan so no canvas gap is left at the
                // new size.
                this.videoScale.ScaleX = this.videoScale.ScaleY = value;
                CheckPan();
            }
        }

        double INPCTSize.Height
        {
            get { return Video.ActualHeight; }
        }

        double INPCTSize.Width
        {
            get { return Video.ActualWidth; }
        }
        #endregion

        /// <summary>
        /// Maps the video's top-left and bottom-right corners into canvas coordinates and shifts
        /// the translation to close any gap at an edge. Example: a top-left at (20, 0) gives deltaX
        /// = -20, moving the video 20 px left. At a zoom factor of exactly 1 the translation is
        /// reset to zero.
        /// </summary>
        private void CheckPan()
        {
            Point p = new Point(0,0);
            p = Video.TranslatePoint(p, canvas);

            double deltaX = 0;
            double deltaY = 0;

            if (p.X > 0)
            {
                deltaX = -p.X;
            }
            if (p.Y > 0)
            {
                deltaY = -p.Y;
            }

            p = new Point(Video.ActualWidth - 1, Video.ActualHeight - 1);
            p = Video.TranslatePoint(p, canvas);
            if (p.X < canvas.ActualWidth - 1)
            {
                deltaX += (canvas.ActualWidth - 1) - p.X;
            }
            if (p.Y < canvas.ActualHeight - 1)
            {
                deltaY += (canvas.ActualHeight - 1) - p.Y;
            }

            this.videoMove.X += deltaX;
            this.videoMove.Y += deltaY;

            if (ZoomFactor == 1)
                this.videoMove.X = this.videoMove.Y = 0;
        }

		private void Load()
		{
            // With no URI, Load returns at once and leaves the source, rotation and validation
            // unchanged.
            string fileName = (string)item.Properties["URI", "http://sw.nokia.com/MdE"];
            if (fileName == null)
                return;
            try
			{
                // A missing file is turned into FileNotFoundException so the catch below handles
                // it.
                if (!System.IO.File.Exists(fileName))
                    throw new FileNotFoundException();

                validation = 0;
                Video.Source = new Uri(fileName);
                // The rotation steps are read only when the key exists; otherwise the value from
                // any earlier item is kept.
                if (item.Properties.KeyExists("AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"))
                {
                    rotateSteps = MDataStoreUtils.GetIntProperty(item, "AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos");
                }
                // Play followed by Pause opens the media but leaves it paused; the playing flag is
                // not set here.
                Video.Play();
				Video.Pause();
            }
            catch (FileNotFoundException)
            {
                string msg = NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
                msg = msg.Replace("<file>", System.IO.Path.GetFileName(fileName));
                msg = msg.Replace("<folder>", System.IO.Path.GetDirectoryName(fileName));
                // Marks the item as missing for ValidateObject and drops any source left by an
                // earlier item.
                validation = 1;
                Video.Source = null;
            }
		}

        #region ILBCTRotate Members

        public void Rotate(int rotatesteps)
        {
            rotateSteps = rotatesteps;
            // The angle is 360 minus 90 per step: 1 step gives 270, 2 give 180, and 0 gives 360,
            // which looks the same as no rotation.
            videoRotate.Angle = (360 - (rotatesteps*90));
        }

        public int RotateType()
        {
            return 2;
        }

        #endregion

        #region Zoom

        /// <summary>
        /// Acts only while a drag holds mouse capture. The delta is the previous position minus the
        /// current one, so the video follows the pointer. The move is refused when the shifted
        /// top-left corner would enter the canvas, or when the shifted bottom-right corner in
        /// canvas coordinates falls below the video's own actual width or height.
        /// </summary>
        void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (canvas.IsMouseCaptured)
            {
                double deltaX = lastMouse.X - e.GetPosition(canvas).X;
                double deltaY = lastMouse.Y - e.GetPosition(canvas).Y;
                // lastMouse is updated before the checks, so a refused move is not retried on the
                // next event.
                lastMouse = e.GetPosition(canvas);
                Point p2 = new Point(-deltaX, -deltaY);
                p2 = Video.TranslatePoint(p2, canvas);
                if (p2.X > 0 || p2.Y > 0)
                    return;  // no overpan
                p2 = new Point(Video.ActualWidth - deltaX - 1, Video.ActualHeight - deltaY - 1);
                p2 = Video.TranslatePoint(p2, canvas);
                if (p2.X < Video.ActualWidth - 1 || p2.Y < Video.ActualHeight - 1)
                    return;  // no overpan
                videoMove.X -= deltaX;
                videoMove.Y -= deltaY;
            }
        }

        /// <summary>
        /// Restores the saved cursor and releases capture, but only when zoomed in, which mirrors
        /// the condition that began the drag.
        /// </summary>
        void canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ZoomFactor > 1)
            {
                this.Cursor = oldCursor;
                e.Handled = true;
                canvas.ReleaseMouseCapture();
            }
        }

        void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag pan starts only when zoomed in and not rotated; the current cursor is saved
            // so the button-up handler can restore it.
            if (ZoomFactor > 1 && rotateSteps == 0)
            {
                e.Handled = true;
                oldCursor = this.Cursor;
                this.Cursor = System.Windows.Input.Cursors.Hand;
                lastMouse = e.GetPosition(canvas);
                canvas.CaptureMouse();
            }

        }
        #endregion
    }
}
