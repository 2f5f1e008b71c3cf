/*
 * Plays a media item's audio file through a WPF MediaElement named Audio and reports playback
 * progress to the UI. Setting MItem stores the item and calls Load, which reads the item's URI
 * property, checks that the file exists, shows an audio icon, and primes the element with Play
 * then Pause. The result is kept in the validation field that ValidateObject returns. Play, Pause
 * and Stop drive both the element and a one-second timer. Each timer tick, and the MediaOpened and
 * MediaEnded events, raise the bubbling PlayProgress routed event carrying current and total
 * seconds.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LBContentTypeLib;
using LBContentTypeUILib;
using LBResourceLib;
using Nokia.PCFramework.UI.Windows;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;
using NPCOMUtilityObjectsLib;
using System.Windows.Threading;
using Nokia.NokiaPhotos.ClassLibrary;
using System.Threading;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.ContentTypes
{
    public partial class NPCTAudio : UserControl, INPContentType, ILBCTPlay, INPCTSize, INPCTPlayProgress
    {
        /// <summary>
        /// Registered once in the static constructor; PlayProgressChanged wraps AddHandler and
        /// RemoveHandler for it, and because routing is Bubble, handlers on ancestor elements
        /// receive it too.
        /// </summary>
        public static readonly RoutedEvent PlayProgressEvent;

        protected ELBDisplayMode dispMode;
        protected IMItem item = null;
        protected INPConnectionInfo connectionInfo = null;
        protected ILBResourceLoader resourceLoader = null;

        /// <summary>
        /// Fallback total in seconds, used when NaturalDuration has no TimeSpan; set in
        /// Audio_MediaOpened, where it becomes 99999 if the duration is not known yet.
        /// </summary>
        private double totalTime = 0;
        /// <summary>
        /// Changed only by Play, Pause and Stop; reaching the end of the media does not clear it.
        /// </summary>
        private bool playing = false;
        /// <summary>
        /// Returned as is by ValidateObject; reset to OK by each Load that finds its file, and
        /// overwritten on file-not-found or media failure.
        /// </summary>
        private int validation = (int)ELBCTValidate.ELBCTVALIDATE_OK;

        /// <summary>
        /// Shared by all instances and filled once in the static constructor; QueryCapability scans
        /// it linearly.
        /// </summary>
        private static ELBCTCapability[] arSupportedCap;

        /// <summary>
        /// A System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
        /// thread, so progressTimer_Elapsed must go through the Dispatcher before touching the
        /// MediaElement.
        /// </summary>
        private System.Timers.Timer progressTimer = new System.Timers.Timer();

        public NPCTAudio()
        {
            this.InitializeComponent();
            this.Audio.MediaOpened += Audio_MediaOpened;
            this.Audio.MediaEnded += Audio_MediaEnded;
            this.Audio.MediaFailed += Audio_MediaFailed;

            // Interval is in milliseconds, so progress is reported about once a second while
            // playing.
            this.progressTimer.Interval = 1000;
            this.progressTimer.Elapsed += progressTimer_Elapsed;
        }

        static NPCTAudio()
        {

            arSupportedCap = new ELBCTCapability[] 
            { 
                ELBCTCapability.CanPost,
                ELBCTCapability.CanEmail,
                ELBCTCapability.ShowFullDescriptionInDetail,
                ELBCTCapability.EditDescription,
                ELBCTCapability.UserImport,
                ELBCTCapability.CanPlay
            };

            // A routed event name can be registered only once per owner type, so registration
            // belongs in the static constructor rather than the instance one.
            PlayProgressEvent = EventManager.RegisterRoutedEvent(
                "PlayProgress",
                RoutingStrategy.Bubble,
                typeof(PlayProgressEventHandler),
                typeof(NPCTAudio));
        }

        public event PlayProgressEventHandler PlayProgressChanged
        {
            add
            {
                AddHandler(PlayProgressEvent, value);
            }
            remove
            {
                RemoveHandler(PlayProgressEvent, value);
            }
        }

        public delegate void NoParamDelegate();

        void progressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PlayProgressEventArgs args = new PlayProgressEventArgs(PlayProgressEvent, this);
            // Invoke is synchronous: the timer thread waits until the delegate has run on the UI
            // thread.
            Audio.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new NoParamDelegate(delegate()
                {
                    try
                    {
                       /// Updated to use the actual total time as received after the contents gets
                       /// loaded. Intermittently exception occurs when the natural duration is not
                       /// loaded properly due to load on mediaelement control.
                       /// NaturalDuration property gets fired only once. A work around is found 
                       /// by checking for existence of a timespan every second.
                        args.Total = (this.Audio.NaturalDuration.HasTimeSpan) ? 
                                    this.Audio.NaturalDuration.TimeSpan.TotalSeconds : this.totalTime;
                        // Position returns Audio.Position in seconds, including the fractional
                        // part.
                        args.Current = this.Position;
                        RaiseEvent(args);
                    }
                    catch (Exception ex)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                    }
                })
                );
           
        }

        void Audio_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            string str = e.ErrorException.ToString();
            if (e.ErrorException is System.Windows.Media.InvalidWmpVersionException)   //Windows Media Player version 9 or higher is required to playback this file
            {
                // Only for this error is the text replaced by a localized message and the event
                // marked handled; any other error shows the exception's full ToString text.
                str = NPResourceUtilities.GetUIString("IDS_PLAY_INVALID_WMP");
                e.Handled = true;
            }
            
            NMessageBox.Show(Application.Current.MainWindow, str, NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NMessageBoxButtons.OK, NMessageBoxIcon.Error);
            // The next ValidateObject call reports the content as unsuitable, until a later Load
            // resets validation to OK.
            this.validation = (int)ELBCTValidate.ELBCTVALIDATE_ERROR_UNSUITABLE;   
        }

        void Audio_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Stops the ticks so that no further progress update follows this final one, which is
            // flagged with IsEnded.
            this.progressTimer.Stop();
            PlayProgressEventArgs args = new PlayProgressEventArgs(PlayProgressEvent, this);
            args.Total = (this.Audio.NaturalDuration.HasTimeSpan) ?
                            this.Audio.NaturalDuration.TimeSpan.TotalSeconds : this.totalTime;
            args.Current = this.Position;
            args.IsEnded = true;
            RaiseEvent(args);
        }

        void Audio_MediaOpened(object sender, RoutedEventArgs e)
        {
            PlayProgressEventArgs args = new PlayProgressEventArgs(PlayProgressEvent, this);

            // When no duration is known yet, 99999 seconds is reported and kept in totalTime; the
            // timer and MediaEnded handlers use it only until NaturalDuration gains a TimeSpan.
            args.Total = (this.Audio.NaturalDuration.HasTimeSpan) ?
                            this.Audio.NaturalDuration.TimeSpan.TotalSeconds : 99999;
            this.totalTime = args.Total;
            args.Current = this.Position;
            RaiseEvent(args);
        }

        #region INPContentType Members
        public object ConnectionInfo
        {
            set
            {
                // The cast throws InvalidCastException if value is not an INPConnectionInfo; null
                // is accepted.
                this.connectionInfo = (INPConnectionInfo)value;
            }
        }
        public string DescriptiveName
        {
            get { return NPResourceUtilities.GetUIString("IDS_LABEL_AUDIO"); }
        }
        public int DisplayMode
        {
            get { return (int)this.dispMode; }
            set { this.dispMode = (ELBDisplayMode)value; }
        }
        public void ForceUnload()
        {
            // Stopping the timer before clearing Source keeps a pending tick from reading an
            // element whose media is gone; playing keeps its last value.
            this.progressTimer.Stop();
            this.Audio.Source = null;
        }
        public object ImportableExtensions(object varSupportedExtensions)
        {
            return null;
        }
        public object Keywords
        {
            get { return null; }
        }
        public object MItem
        {
            get
            {
                return this.item;
            }
            set
            {
                // Assigning an item loads it at once, so ResourceLoader must already be set,
                // because Load uses it for the audio icon.
                this.item = (IMItem)value;
                this.Load();
            }
        }
        public object PopulateMetaData(int nFlags)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public bool QueryCapability(int cap)
        {
            // Example: CanPlay cast to int returns true; any value not in arSupportedCap, such as
            // one outside the enum, returns false.
            for (int i = 0; i < arSupportedCap.Length; ++i)
            {
                if (arSupportedCap[i] == (ELBCTCapability)cap)
                {
                    return true;
                }
            }
            return false;
        }
        public object Resource
        {
            get { return null; }
        }
        public object ResourceLoader
        {
            set
            {
                this.resourceLoader = (ILBResourceLoader)value;
            }
        }
        public object Thumbnail
        {
            set { } /// As seen from the implementaions in all UI content types, this sets the thumbnail nothing
            /// but loads the thumbnail values ( actually not required ).
        }
        public string TypeName
        {
            get { return "Audio"; }
        }
        public int ValidateObject(bool bRepopulate)
        {
            // bRepopulate is ignored; the result is whatever Load or Audio_MediaFailed last
            // stored.
            return this.validation;
        }
        #endregion
        #region ILBCTPlay Members
        public void Data(out object pData, out int pWidth, out int pHeight, out int pPitch)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public void FastForward(int lSpeed)
        {
            /// Not implemented as not suitable
        }
        public bool IsPlaying
        {
            get { return this.playing; }
        }
        public double Length
        {
            get
            {
                // Returns 0 until the media has opened and reported a duration.
                if (!this.Audio.NaturalDuration.HasTimeSpan)
                    return 0.0;

                return this.Audio.NaturalDuration.TimeSpan.TotalSeconds;
            }
        }
        public void Pause()
        {
            this.progressTimer.Stop();
            this.Audio.Pause();
            this.playing = false;
        }
        public void Play()
        {
            this.Audio.Play();
            this.playing = true;
            this.progressTimer.Start();
        }
        double INPCTSize.Height
        {
            // Both explicit members report the rendered size of the audio icon, which is 0 until
            // layout has run.
            get { return this.audioimage.ActualHeight; }
        }
        double INPCTSize.Width
        {
            get { return this.audioimage.ActualWidth; }
        }
        public double Position
        {
            get
            {
                return this.Audio.Position.TotalSeconds;
            }
            set
            {
                // This TimeSpan constructor takes whole seconds, so the cast drops fractions:
                // setting 12.9 seeks to 12 seconds.
                this.Audio.Position = new TimeSpan(0, 0, (int)value);
            }
        }
        public bool QueryPlayCapability(int cap)
        {
            // The item is reported as video and as using a window handle; pause support comes from
            // the MediaElement's CanPause, and next, previous and end queries are always false.
            switch (cap)
            {
                case (int)ELBCTPlayCap.ELBCTPLAYCAP_CANPLAY:
                    return true;
                case (int)ELBCTPlayCap.ELBCTPLAYCAP_HASNEXT:
                    return false;
                case (int)ELBCTPlayCap.ELBCTPLAYCAP_CANPAUSE:
                    return Audio.CanPause;
                case (int)ELBCTPlayCap.ELBCTPLAYCAP_ISEND:
                    return false;
                case (int)ELBCTPlayCap.ELBCTPLAYCAP_ISVIDEO:
                    return true;
                case (int)ELBCTPlayCap.ELBCTPLAYCAP_USEHWND:
                    return true;
                case (int)ELBCTPlayCap.ELBCTPLAYCAP_HASPREV:
                    return false;
                default:
                    return false;
            }
        }
        public void Rewind(int lSpeed)
        {
            /// Not implemented as not suitable
        }
        public void Stop()
        {
            this.progressTimer.Stop();
            this.Audio.Stop();
            this.playing = false;
        }
        #endregion

        private void Load()
        {
            // The file path is the item's URI property in the MdE namespace; a null path returns
            // early and leaves both Source and validation unchanged.
            string strPath = (string)((IMEnumProperty)this.item.Properties)["URI", "http://sw.nokia.com/MdE"];
            if (strPath == null)
            {
                return;
            }
            
            try
            {
                if (!File.Exists(strPath))
                {
                    // Turns a missing file into the FileNotFoundException handled below, before
                    // any source is assigned.
                    throw new FileNotFoundException();
                }
                validation = (int)ELBCTValidate.ELBCTVALIDATE_OK;
                // A null resourceLoader throws here; only FileNotFoundException is caught below,
                // so that exception propagates to the MItem setter's caller.
                this.audioimage.Source = new BitmapImage(new Uri(this.resourceLoader.GetImagePath((int)ELBImageAssets.ELBIMAGEASSETS_AUDIO)));
                this.Audio.Source = new Uri(strPath);
                // For non-image content we need to pull it through the MediaElement once by calling .Play() because the body is loaded lazily
                // We then re-set it to stop... phew.
                this.Audio.Play();
                // Pausing straight after Play leaves the media loaded but not running; playing and
                // the timer are not touched, so IsPlaying stays false.
                this.Audio.Pause();

            }
            catch (FileNotFoundException)
            {
                string strMsg = NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
                strMsg = strMsg.Replace("<file>", System.IO.Path.GetFileName(strPath));
                strMsg = strMsg.Replace("<folder>", System.IO.Path.GetDirectoryName(strPath));

                // ValidateObject will now report file-not-found, and clearing Source drops any
                // media left from an earlier item.
                validation = (int)ELBCTValidate.ELBCTVALIDATE_ERROR_FILE_NOT_FOUND;
                this.Audio.Source = null;
            }
        }
    }
}
