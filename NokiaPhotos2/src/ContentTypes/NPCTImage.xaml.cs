/*
 * A WPF control that shows one image item, lets the user zoom and drag-pan it on a canvas, and
 * runs an in-place edit session with undo. The edits are black and white, sepia, auto-correct,
 * contrast/brightness, sharpness, crop and red-eye. Setting MItem calls Load, which decodes the
 * file named by the item's URI property, rotates it by the item's Orientation property and resets
 * edit state through Init. SetEditMode must succeed before any edit takes effect. Each edit pushes
 * the previous bitmap and the slider values onto two parallel stacks for Undo and
 * ShowOriginalImage, and refreshes the base bitmaps that later slider adjustments start from.
 * Save, SaveAs and Rotate write to disk, update the data store where needed and reload, while
 * routed events report dirty, slider and tracker changes to the host.
 */
namespace Nokia.NokiaPhotos.ContentTypes
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Runtime;
    using System.Linq;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Media;
    using System.Windows;
    using System.Windows.Controls;


    using LBContentTypeLib;

    using LBContentTypeUILib;
    using LBEnumLib;

    using LBResourceLib;
    using Nokia.MPlatform.MItems;
    using Nokia.NokiaPhotos.ClassLibrary;
    using Nokia.NokiaPhotos.DataStoreLib;
    using Nokia.NokiaPhotos.NPSyncLib;
    using Nokia.NokiaPhotos.Utilities;

    using NPCOMUtilityObjectsLib;
    using Nokia.PCFramework.UI.Windows;
    using Nokia.NokiaPhotos.NPResources;



 

    /// <summary>
    /// Interaction logic for NPCTImage.xaml
    /// </summary>
    public partial class NPCTImage : UserControl, INPContentType, ILBCTZoom, ILBCTEdit, INPCTEditImage, ILBCTRotate, INPCTSize, INPCTMessage, INPCTCancellable, ILBCTExport
    {

        /// <summary>
        /// Event raised when dirty state of edited image changes
        /// </summary>
        public static readonly RoutedEvent DirtyStateChangedEvent = EventManager.RegisterRoutedEvent(
            name: "DirtyStateChanged",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(NPCTImage));
        /// <summary>
        /// CLR wrapper over the routed event. SetDirty raises it on every call, even when the flag
        /// keeps its value, so handlers should read IsDirty rather than assume a change.
        /// </summary>
        public event RoutedEventHandler DirtyStateChanged
        {
            add { AddHandler(DirtyStateChangedEvent, value); }
            remove { RemoveHandler(DirtyStateChangedEvent, value); }
        }

        /// <summary>
        /// Event raised when contrast, brightness or sharpness values change
        /// </summary>
        public static readonly RoutedEvent ContrastBrightnessSharpnessChangedEvent = EventManager.RegisterRoutedEvent(
            name: "ContrastBrightnessSharpnessChanged",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(NPCTImage));
        /// <summary>
        /// Raised only by Undo, with a ContrastBrightnessSharpnessEventArgs carrying the restored
        /// values, so handlers can cast the args to resync their sliders.
        /// </summary>
        public event RoutedEventHandler ContrastBrightnessSharpnessChanged
        {
            add { AddHandler(ContrastBrightnessSharpnessChangedEvent, value); }
            remove { RemoveHandler(ContrastBrightnessSharpnessChangedEvent, value); }
        }


        /// <summary>
        /// Event raised when tracker changes
        /// </summary>
        public static readonly RoutedEvent TrackerChangedEvent = EventManager.RegisterRoutedEvent(
            name: "TrackerChanged",
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(NPCTImage));
        /// <summary>
        /// Raised whenever the tracker created in InitTracker reports a change; the tracker's own
        /// args are not passed on.
        /// </summary>
        public event RoutedEventHandler TrackerChanged
        {
            add { AddHandler(TrackerChangedEvent, value); }
            remove { RemoveHandler(TrackerChangedEvent, value); }
        }

        protected ELBDisplayMode dispMode;
        protected IMItem thumbnail;



        /// <summary>
        /// The data store item shown by this control; its URI property names the file that Load,
        /// Save, Rotate and GetSingleFileForExport work on.
        /// </summary>
        protected IMItem item;


        protected INPConnectionInfo connectionInfo;

        protected ILBResourceLoader resourceLoader;

        protected LBCTResourceClass resource;

        /// <summary>
        /// True only between a SetEditMode call that found a loaded image and the next Init; the
        /// edit methods return at once while it is false.
        /// </summary>
        bool editing = false;
        /// <summary>
        /// Changed only through SetDirty, except for Init, which clears it without raising
        /// DirtyStateChanged.
        /// </summary>
        bool isDirty = false;
        /// <summary>
        /// Created lazily by InitTracker. Init only drops the reference, while ForceUnload also
        /// disables it and detaches the handler.
        /// </summary>
        NPRectTracker Tracker = null;
        /// <summary>
        /// Bitmap that contrast and brightness are computed from, so repeated slider moves restart
        /// from the same pixels instead of compounding.
        /// </summary>
        BitmapSource ContrastBrightnessBase = null;
        /// <summary>
        /// Bitmap that sharpness is computed from; a committed contrast/brightness change replaces
        /// it with its result, so sharpening is applied on top of that change.
        /// </summary>
        BitmapSource SharpnessBase = null;
        /// <summary>
        /// The bitmap as decoded and rotated by Load; ShowOriginalImage puts it back on screen.
        /// </summary>
        BitmapSource originalImage = null;
        /// <summary>
        /// Captured by StoreDragBase at the start of a slider drag, so that the undo entry pushed
        /// on commit holds the pixels from before the drag, not a preview frame.
        /// </summary>
        BitmapSource BeforeDragImage = null;
        bool canPan = true;

        /// <summary>
        /// Undo history of previous bitmaps. Every push here is paired with a push onto the next
        /// stack, so Undo and ShowOriginalImage pop both in step.
        /// </summary>
        Stack<BitmapSource> images = new Stack<BitmapSource>();
        Stack<ContrastBrightnessSharpnessValues> contrastBrightnessSharpnessValues = new Stack<ContrastBrightnessSharpnessValues>();

        /// <summary>
        /// Cursor saved when a pan starts and put back when the button is released.
        /// </summary>
        Cursor oldCursor;
        //used for panning
        Point lastMouse = new Point();
        Point CenterPoint = new Point();

        /// <summary>
        /// Cloned from the decoded frame in Load and written into the encoded frame by SaveImage,
        /// together with the color contexts below.
        /// </summary>
        BitmapMetadata metadata = null;
        ReadOnlyCollection<ColorContext> colorcontexts = null;

        /// <summary>
        /// The values recorded with each filter, crop or red-eye undo entry; Undo and
        /// ShowOriginalImage replace it with the popped values.
        /// </summary>
        ContrastBrightnessSharpnessValues contrastBrightnessSharpnessCurrent = new ContrastBrightnessSharpnessValues();

        /// <summary>
        /// Preview events tunnel, so these handlers see mouse input before the canvas children such
        /// as the tracker. Marking the event handled while panning keeps the click from reaching
        /// them.
        /// </summary>
        public NPCTImage()
        {
            InitializeComponent();
            canvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(canvas_PreviewMouseLeftButtonDown);
            canvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(canvas_PreviewMouseLeftButtonUp);
            canvas.PreviewMouseMove += new MouseEventHandler(canvas_PreviewMouseMove);
        }



        #region INPContentType Members

        public object ConnectionInfo
        {
            set
            {
                // The cast throws InvalidCastException if the host passes anything that does not
                // implement INPConnectionInfo.
                connectionInfo = (INPConnectionInfo)value;
            }

        }

        public string DescriptiveName
        {
            get { return NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_IMAGE"); }
        }

        public int DisplayMode
        {
            get
            {
                return (int)dispMode;
            }
            set
            {
                dispMode = (ELBDisplayMode)value;

            }
        }

        /// <summary>
        /// Drops every bitmap reference, the undo history and the tracker, then forces a
        /// collection. Save, SaveAs and Rotate go through here before rewriting a file.
        /// </summary>
        public void ForceUnload()
        {
            originalImage = null;
            BeforeDragImage = null;
            image.Source = null;
            if (Tracker != null)
            {

                Tracker.IsEnabled = false;
                Tracker.TrackerChanged -= new EventHandler<TrackerArgs>(Tracker_TrackerChanged);
                Tracker = null;
            }
            images.Clear();
            // Clearing the canvas also removes any tracker visuals; the image element is added
            // back so the canvas still holds it for the next load.
            canvas.Children.Clear();
            canvas.Children.Add(this.image);
            contrastBrightnessSharpnessValues.Clear();
            ContrastBrightnessBase = null;
            SharpnessBase = null;

            GC.Collect(); // force all memory back to OS
        }


        /// <summary>
        /// Generation not used for images
        /// </summary>
        /// <param name="piEnum"></param>
        /// <param name="nFlags"></param>
        public virtual void Generate(object piEnum, int nFlags)
        {
            // Always throws; image items are never generated.
            throw new Exception("The method or operation is not implemented.");

        }

        public object ImportableExtensions(object varSupportedExtensions)
        {

            return null;
        }

        /// <summary>
        /// Not used for images
        /// </summary>
        public object Keywords
        {
            get { return null; }
        }

        public object MItem
        {
            get
            {
                return item;

            }
            set
            {

                item = (IMItem)value;

                // Assigning an item loads its file immediately, which replaces the shown bitmap
                // and, through Init, discards any edit state and undo history.
                Load();

            }
        }

        public object PopulateMetaData(int nFlags)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Includes the enum's default (zero) value, so QueryCapability also answers true for 0.
        /// </summary>
        static ELBCTCapability[] arSupportedCap = 
        { default(ELBCTCapability), ELBCTCapability.Zoom, ELBCTCapability.CanPost, ELBCTCapability.CanEmail, ELBCTCapability.ShowFullDescriptionInDetail, ELBCTCapability.EditDescription, 
          ELBCTCapability.UserImport, 
          ELBCTCapability.CanRotate, ELBCTCapability.CanCopy, ELBCTCapability.CanEdit, 
          ELBCTCapability.ViewInSlideshow
        };

        /// <summary>
        /// Zero until Load marks the file valid or invalid; ValidateObject returns it as it stands
        /// and ignores its argument.
        /// </summary>
        int validation = 0;
        /// <summary>
        /// Linear scan over the capability table, comparing the integer values of the enum entries.
        /// </summary>
        public bool QueryCapability(int cap)
        {
            for (int i = 0; i < arSupportedCap.Length; ++i)
                if ((int)arSupportedCap[i] == cap)
                    return true;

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
                resourceLoader = (ILBResourceLoader)value;
            }
        }

        /// <summary>
        /// The setter ignores the value; this control never shows a separate thumbnail.
        /// </summary>
        public object Thumbnail
        {
            set
            {
            }
        }

        public string TypeName
        {
            get { return "images"; }
        }

        public int ValidateObject(bool bRepopulate)
        {
            return validation;
        }
        #endregion

        #region ILBCTZoom Members

        public void FitToWindow(bool bFullScreen)
        {

        }

        public bool LargerThanWindow
        {
            // covered by WPF code 
            get { return false; }
        }

        public void Move(int xPos, int yPos)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reads the horizontal scale only, because the setter always keeps both axes equal.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                return imageScale.ScaleX;

            }
            set
            {
                imageScale.ScaleX = imageScale.ScaleY = value;
                // After a zoom change the pan offset is clamped again, so the image still covers
                // the canvas or snaps back to the origin at 1.0.
                CheckPan();


            }
        }
        #endregion

        #region INPCTEditImage Members

        public bool IsDirty
        {
            get { return isDirty; }
        }

        public bool IsEditing
        {
            get { return editing; }
        }

        public bool IsValid
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool ReadOnly
        {
            set { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Does nothing unless there are unsaved edits and edit mode is on. On success it writes
        /// the file, updates the data store, reloads and re-enters edit mode with the tracker's
        /// previous enabled state.
        /// </summary>
        public void Save()
        {
            if (!isDirty || !editing) return;

            try
            {
                // The stored item gets normal orientation and zero rotation steps because the
                // saved pixels already contain the rotation Load applied.
                MItem temp = (MItem as IMItem).Clone() as MItem;
                (temp.Properties as IMEnumProperty)["Orientation", MdeConstants.SchemaUri] = (int)ENPExifTiffOrientation.eENPExifTiffOrientation_RotatedNormal;
                (temp.Properties as IMEnumProperty)["AntiClockwiseRotationSteps", NPConstants.NokiaPhotosSchemaUri] = 0;
                // Read before SaveImage, because SaveImage calls ForceUnload, which disables and
                // discards the tracker.
                bool trackerEnabled = Tracker != null && Tracker.IsEnabled;
                string uri = (item.Properties as IMEnumProperty)[MdeConstants.Object.URI, MdeConstants.SchemaUri] as string;
                SaveImage(uri);
                // The clone's change flag is cleared and then only the URI property is marked
                // changed before the data store update.
                temp.Changed = false;
                (temp.Properties as IMEnumProperty).SetPropertyChanged(MdeConstants.Object.URI, MdeConstants.SchemaUri, true);
                MDataStoreUtils.DataStore.Update(temp, 0);
                SetDirty(false);
                // Load ends in Init, which turns edit mode off and drops the tracker; the next
                // lines rebuild the tracker and bases and set editing again.
                Load();
                InitTracker();
                ContrastBrightnessBase = (image.Source as BitmapSource).Clone();
                SharpnessBase = (image.Source as BitmapSource).Clone();
                editing = true;
                if (Tracker != null)
                {
                    Tracker.IsEnabled = trackerEnabled;
                }

            }
            catch (Exception)
            {

                // Any failure in the save path lands here: the user is warned, the dirty flag is
                // cleared and the file is reloaded from disk, which discards the edits and leaves
                // edit mode off.
                NMessageBox.Show(System.Windows.Application.Current.MainWindow, NPResourceUtilities.GetUIString("IDS_FAILED_TO_SAVE_IMAGE"),
                        NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NMessageBoxButtons.OK, NMessageBoxIcon.Warning);
                SetDirty(false);

                Load();
            }

        }

        /// <summary>
        /// Encodes the shown bitmap with an embedded thumbnail and overwrites the file at uri.
        /// </summary>
        private void SaveImage(string uri)
        {
            string extension = System.IO.Path.GetExtension(uri.ToLower());

            BitmapEncoder encoder;
            // The encoder is chosen from the lower-cased extension; any extension other than the
            // JPEG forms, .png and .gif makes the method return without writing.
            if (extension == ".jpg" || extension == ".jpeg" || extension == ".jpe")
            {
                encoder = new JpegBitmapEncoder();
            }
            else if (extension == ".png")
            {
                encoder = new PngBitmapEncoder();
            }
            else if (extension == ".gif")
            {
                encoder = new GifBitmapEncoder();
            }
            else return;

            int height = (image.Source as BitmapSource).PixelHeight;
            int width = (image.Source as BitmapSource).PixelWidth;

            TransformedBitmap resizeBitmap = new TransformedBitmap();
            resizeBitmap.BeginInit();
            resizeBitmap.Source = image.Source as BitmapSource;

            // resize thumbnail image
            long maxSize = Math.Min(256, height);
            // The thumbnail height is capped at 256 and the width follows the aspect ratio. For
            // 4000x3000, maxSize is 256 and minSize is 4000*256/3000 = 341 after integer division,
            // giving scales 0.0853 and 0.0853. An image under 256 pixels high keeps scale 1.
            long minSize = width * maxSize / height;

            int resizeWidth = (int)minSize;
            int resizeHeight = (int)maxSize;


            double scaleX = (double)resizeWidth / (double)width;
            double scaleY = (double)resizeHeight / (double)height;

            resizeBitmap.Transform = new ScaleTransform(scaleX, scaleY);

            resizeBitmap.EndInit();
            resizeBitmap.Source = null;
            resizeBitmap.Transform = null;

            // Writes the current pixel width and height into the cloned metadata, so the stored
            // dimensions match a cropped result.
            metadata.SetQuery("/app1/ifd/{uint=40962}", (image.Source as BitmapSource).PixelWidth);
            metadata.SetQuery("/app1/ifd/{uint=40963}", (image.Source as BitmapSource).PixelHeight);
            // The resized bitmap becomes the frame's thumbnail; the metadata and color contexts
            // kept from Load go into the same frame.
            encoder.Frames.Add(BitmapFrame.Create(image.Source as BitmapSource, resizeBitmap, metadata, colorcontexts));

            // Releases all display references before the file is overwritten; the encoder still
            // holds the frame it needs.
            ForceUnload();

            // File.Create truncates an existing file, so the old contents are gone once the
            // encoder starts writing.
            using (Stream stream = File.Create(uri))
                encoder.Save(stream);
        }

        /// <summary>
        /// Edit mode needs a loaded bitmap; with none, editing goes back to false and nothing else
        /// changes.
        /// </summary>
        public void SetEditMode()
        {
            // init edit variables

            editing = true;

            if (image.Source == null)
            {
                editing = false;
                return;
            }

            // Clearing and re-adding the image drops any old tracker visuals before a tracker is
            // attached.
            canvas.Children.Clear();
            canvas.Children.Add(this.image);
            InitTracker();
            // Both bases start as copies of the current pixels, so the first slider move works
            // from the image as shown.
            ContrastBrightnessBase = (image.Source as BitmapSource).Clone();
            SharpnessBase = (image.Source as BitmapSource).Clone();

        }

        /// <summary>
        /// Creates the tracker only once until it is discarded, so repeated calls keep one tracker
        /// with a single subscribed handler.
        /// </summary>
        private void InitTracker()
        {
            if (Tracker == null)
            {
                Tracker = new NPRectTracker(canvas, new Size(0, 0), this.image);
                Tracker.TrackerChanged += new EventHandler<TrackerArgs>(Tracker_TrackerChanged);
            }
        }

        void Tracker_TrackerChanged(object sender, TrackerArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(TrackerChangedEvent, this));
        }

        /// <summary>
        /// Resets edit state and clears the undo stacks through Init; image.Source is not
        /// reassigned here.
        /// </summary>
        public void Cancel()
        {
            Init();
        }

        /// <summary>
        /// Load from file, image may be rotated depending on the orientation property
        /// </summary>
        private void Load()
        {
            string uri = (item.Properties as IMEnumProperty)[MdeConstants.Object.URI, MdeConstants.SchemaUri] as string;
            // With no URI string on the item, nothing is loaded and the previous state stays as it
            // is.
            if (uri == null) return;
            try
            {
                // A missing file is turned into FileNotFoundException so it takes the invalid-file
                // path below rather than the generic logging path.
                if (!File.Exists(uri))
                    throw new FileNotFoundException();

                {
                    int width = MDataStoreUtils.GetIntProperty(item, MdeConstants.Picture.Width, MdeConstants.SchemaUri);
                    int height = MDataStoreUtils.GetIntProperty(item, MdeConstants.Picture.Height, MdeConstants.SchemaUri);

                    // A megabyte estimate of 4 bytes per pixel. The product is taken in long and
                    // cast to int before the division, for example 4000x3000 = 12,000,000 /
                    // 1,048,576 = 11, times 4 = 44. Anything under about 1 megapixel gives 0 and
                    // is raised to 1 on the next line.
                    int memNeeded = (int)((long)width * (long)height) / (1024 * 1024) * 4; // RGBA mem, not png compressed
                    if (memNeeded == 0) memNeeded = 1;                      // a minimum

                    int times = 1;
                    // A rotated load needs room for two more bitmaps, the transformed one and its
                    // writable copy, so times goes from 1 to 3.
                    int rotate = SetRotation(-1);
                    if (rotate != 0) times += 2;

                    NPMemoryManagementUtils.CheckEnoughMemAvailable(memNeeded, times);
                }
                validation = LBCTConstants.constants.eValidationValid;

                // The decoder reads from an in-memory copy of the bytes, so the file is not held
                // open after loading and can later be overwritten or rotated.
                byte[] imageData = File.ReadAllBytes(uri);
                JpegBitmapDecoder imageDecoder = new JpegBitmapDecoder(
                    new MemoryStream(imageData),
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.Default
                    );
                BitmapSource bitmap = imageDecoder.Frames[0];
                // The frame's metadata is cloned because SaveImage calls SetQuery on it, which
                // needs a modifiable copy.
                metadata = imageDecoder.Frames[0].Metadata.Clone() as BitmapMetadata;
                colorcontexts = imageDecoder.Frames[0].ColorContexts;
                bitmap.Freeze();

                // SetRotation(-1) turns the item's Orientation property into degrees, with 0 when
                // the property is absent.
                int cw = SetRotation(-1);
                if (cw != 0)
                {
                    TransformedBitmap tmp = new TransformedBitmap();
                    tmp.BeginInit();
                    tmp.Source = bitmap;
                    tmp.Transform = new RotateTransform(cw);

                    tmp.EndInit();
                    // Copying into a WriteableBitmap fixes the rotated pixels in one bitmap
                    // instead of keeping the transform chain over the decoded frame.
                    WriteableBitmap b = new WriteableBitmap(tmp);
                    b.Freeze();
                    image.Source = b;
                    originalImage = b;
                }
                else
                {
                    image.Source = bitmap;
                    originalImage = bitmap;
                }


                // Every successful load ends with edit mode off, no tracker and empty undo stacks.
                Init();
            }
            catch (FileNotFoundException)
            {
                String msg = NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
                msg = msg.Replace("<file>", System.IO.Path.GetFileName(uri));
                msg = msg.Replace("<folder>", System.IO.Path.GetDirectoryName(uri));

                // A missing file marks the item invalid and clears the display, so ValidateObject
                // reports the problem to the host.
                validation = LBCTConstants.constants.eValidationInvalid;

                image.Source = null;
                Init();
            }
            catch (Exception error)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(error);

            }
        }


        private void Init()
        {
            editing = false;
            isDirty = false;
            Tracker = null;
            images.Clear();
            contrastBrightnessSharpnessValues.Clear();
            ContrastBrightnessBase = null;
            SharpnessBase = null;
            BeforeDragImage = null;
        }

        /// <summary>
        /// A negative argument means "read the item's Orientation property"; any other value is
        /// returned as given, so SetRotation(90) gives 90.
        /// </summary>
        private int SetRotation(int rotate)
        {
            int cw = rotate;
            if (rotate < 0)
            {
                int? orientation = MDataStoreUtils.GetIntPropertyWithCheck(item, "Orientation", MdeConstants.SchemaUri);
                if (orientation != null)
                    cw = NPImageUtilities.ConvertExifTiffOrientationToDegrees((ENPExifTiffOrientation)orientation.Value);
                else
                    cw = 0;
            }

            return cw;
        }

        /// <summary>
        /// Get the corresponding imageformat from mimetype
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        private System.Drawing.Imaging.ImageFormat GetImageFormat(string mimeType)
        {
            // Matches on the end of the MIME type, so "image/png" gives Png, and any type not
            // listed falls back to Jpeg.
            if (mimeType.EndsWith("jpeg") || mimeType.EndsWith("jpg")) return System.Drawing.Imaging.ImageFormat.Jpeg;
            if (mimeType.EndsWith("gif")) return System.Drawing.Imaging.ImageFormat.Gif;
            if (mimeType.EndsWith("tiff")) return System.Drawing.Imaging.ImageFormat.Tiff;
            if (mimeType.EndsWith("png")) return System.Drawing.Imaging.ImageFormat.Png;
            if (mimeType.EndsWith("bmp")) return System.Drawing.Imaging.ImageFormat.Bmp;
            if (mimeType.EndsWith("gif")) return System.Drawing.Imaging.ImageFormat.Gif;
            if (mimeType.EndsWith("gif")) return System.Drawing.Imaging.ImageFormat.Gif;
            return System.Drawing.Imaging.ImageFormat.Jpeg;
        }


        /// <summary>
        /// Used to get the rectangle to be cropped
        /// </summary>
        /// <returns></returns>
        private Int32Rect GetTrackerRect()
        {
            // Returns the tracker rectangle in source pixels, or an all-zero rectangle when there
            // is no selection or it is under one pixel wide or high. It dereferences Tracker,
            // which SetEditMode creates.
            if (Tracker.Tracker == null)
                return new Int32Rect(0, 0, 0, 0);
            double ltop = Canvas.GetTop(Tracker.Tracker);
            double lleft = Canvas.GetLeft(Tracker.Tracker);
            double width = Tracker.Tracker.Width;
            double height = Tracker.Tracker.Height;

            // Canvas coordinates of the tracker's corners are first mapped into the image
            // element's own coordinate space.
            Point p1 = canvas.TranslatePoint(new Point(lleft, ltop), image);
            Point p2 = canvas.TranslatePoint(new Point(lleft + width, ltop + height), image);

            // Then element units are scaled to source pixels by ConvertPoint.
            Point p3 = ConvertPoint(image, p1);
            Point p4 = ConvertPoint(image, p2);

            //limit
            p3.X = Math.Max(0, p3.X);
            p3.Y = Math.Max(0, p3.Y);
            // Each corner is clamped into the bitmap, for example x = 1050 on a 1000-pixel-wide
            // image becomes 999, so a tracker hanging over an edge crops only the visible part.
            p3.X = Math.Min(((image.Source as BitmapSource).PixelWidth - 1), p3.X);
            p3.Y = Math.Min(((image.Source as BitmapSource).PixelHeight - 1), p3.Y);
            p4.X = Math.Max(0, p4.X);
            p4.Y = Math.Max(0, p4.Y);
            p4.X = Math.Min(((image.Source as BitmapSource).PixelWidth - 1), p4.X);
            p4.Y = Math.Min(((image.Source as BitmapSource).PixelHeight - 1), p4.Y);


            double leftLimit = p3.X;
            double topLimit = p3.Y;

            double rwidth = (p4.X - p3.X);
            double rheight = (p4.Y - p3.Y);

            // A selection that clamping squeezed below one pixel on either axis counts as no
            // selection.
            if (rwidth < 1 || rheight < 1)
                return new Int32Rect(0, 0, 0, 0);

            // The casts truncate, so a corner at 10.7 starts the rectangle at pixel 10.
            Int32Rect r = new Int32Rect((int)leftLimit, (int)topLimit, (int)rwidth, (int)rheight);
            return r;
        }

        // outputs points in image space.
        // Assumes that the image size = image visible space, outputs the exact same image
        private Point ConvertPoint(Image image, Point imagePoint)
        {

            // Source.Width is in device-independent units, so this ratio maps element units to
            // source units. A 96-DPI image 2000 pixels wide shown at ActualWidth 500 gives 4, and
            // x = 100 maps to 400.
            double scaleX = image.Source.Width / image.ActualWidth;
            double scaleY = image.Source.Height / image.ActualHeight;

            // A DPI of 0 is treated as 96. Multiplying by DPI/96 turns source units into pixels: a
            // 720-pixel 72-DPI image is 960 units wide, so at ActualWidth 480 the scale is 2 *
            // 0.75 = 1.5 and x = 100 maps to pixel 150.
            double imageDPIX = ((image.Source as BitmapSource).DpiX == 0.0 ? 96 : (image.Source as BitmapSource).DpiX);
            double imageDPIY = ((image.Source as BitmapSource).DpiY == 0.0 ? 96 : (image.Source as BitmapSource).DpiY);
            scaleX *= imageDPIX / 96;
            scaleY *= imageDPIY / 96;
            Point retVal = new Point(scaleX * imagePoint.X, scaleY * imagePoint.Y);
            return retVal;
        }

        /// <summary>
        /// Every one-step filter follows the same order: memory check, push the current bitmap and
        /// values for Undo, apply the filter, rebuild both bases from the result, mark dirty.
        /// </summary>
        public void BlackAndWhite()
        {
            if (!IsEditing) return;

            // The check asks for room for three bitmaps: the filtered result and the two base
            // clones.
            Nokia.NokiaPhotos.ClassLibrary.NPMemoryManagementUtils.CheckEnoughMemAvailable((BitmapSource)image.Source, 3);
            images.Push((BitmapSource)image.Source);
            contrastBrightnessSharpnessValues.Push(new ContrastBrightnessSharpnessValues(contrastBrightnessSharpnessCurrent));
            image.Source = ImageEditorWPF.BlackWhite((BitmapSource)image.Source);
            // The old bases are released before the new clones are made.
            ContrastBrightnessBase = null;
            SharpnessBase = null;
            ContrastBrightnessBase = ((BitmapSource)image.Source).Clone();
            SharpnessBase = ((BitmapSource)image.Source).Clone();
            SetDirty(true);
        }



        private void SetDirty(bool dirty)
        {
            isDirty = dirty;
            this.RaiseEvent(new RoutedEventArgs(DirtyStateChangedEvent, this));
        }

        /// <summary>
        /// Same sequence as BlackAndWhite, with the sepia filter.
        /// </summary>
        public void Sepia()
        {
            if (!IsEditing) return;

            Nokia.NokiaPhotos.ClassLibrary.NPMemoryManagementUtils.CheckEnoughMemAvailable((BitmapSource)image.Source, 3);
            images.Push((BitmapSource)image.Source);
            contrastBrightnessSharpnessValues.Push(new ContrastBrightnessSharpnessValues(contrastBrightnessSharpnessCurrent));
            image.Source = ImageEditorWPF.Sepia((BitmapSource)image.Source);
            ContrastBrightnessBase = ((BitmapSource)image.Source).Clone();
            SharpnessBase = ((BitmapSource)image.Source).Clone();
            SetDirty(true);
        }

        /// <summary>
        /// Same sequence as BlackAndWhite, with automatic adjustment.
        /// </summary>
        public void AutoCorrect()
        {
            if (!IsEditing) return;

            Nokia.NokiaPhotos.ClassLibrary.NPMemoryManagementUtils.CheckEnoughMemAvailable((BitmapSource)image.Source, 3);
            images.Push((BitmapSource)image.Source);
            contrastBrightnessSharpnessValues.Push(new ContrastBrightnessSharpnessValues(contrastBrightnessSharpnessCurrent));
            image.Source = ImageEditorWPF.AutoAdjust((BitmapSource)image.Source);
            ContrastBrightnessBase = ((BitmapSource)image.Source).Clone();
            SharpnessBase = ((BitmapSource)image.Source).Clone();
            SetDirty(true);
        }

        /// <summary>
        /// Only the first call is kept until a commit clears it, so repeated calls during a drag do
        /// not overwrite the pre-drag bitmap.
        /// </summary>
        public void StoreDragBase()
        {
            if (BeforeDragImage == null)
                BeforeDragImage = (BitmapSource)image.Source;
        }

        /// <summary>
        /// With newImage false this is a live preview: no undo entry, no dirty flag, SharpnessBase
        /// untouched. With newImage true it commits, recording the caller's saved values for Undo.
        /// </summary>
        public void SetContrastBrightness(double contrastValue, double brightnessValue, bool newImage, double contrastSave, double brightnessSave, double sharpnessSave)
        {
            if (!IsEditing) return;
            // A commit needs room for the result and the SharpnessBase clone; a preview needs only
            // the result.
            Nokia.NokiaPhotos.ClassLibrary.NPMemoryManagementUtils.CheckEnoughMemAvailable((BitmapSource)image.Source, newImage ? 2 : 1);
            // A committed drag stores the bitmap from before the drag when StoreDragBase captured
            // one, otherwise the one on screen.
            if (newImage)
            {
                if (BeforeDragImage != null)
                {
                    images.Push(BeforeDragImage);
                    BeforeDragImage = null;
                }
                else
                    images.Push((BitmapSource)image.Source);
                contrastBrightnessSharpnessValues.Push(new ContrastBrightnessSharpnessValues(contrastSave, brightnessSave, sharpnessSave));
            }
            // The result is always computed from ContrastBrightnessBase, so the values are
            // absolute for that base and not added to earlier previews.
            image.Source = ImageEditorWPF.ContrastAndBrightness(ContrastBrightnessBase, contrastValue, brightnessValue);
            if (newImage)
            {
                SharpnessBase = ((BitmapSource)image.Source).Clone();
                SetDirty(true);
            }
        }

        /// <summary>
        /// Each call is a committed step: it pushes an undo entry, sharpens SharpnessBase and marks
        /// the item dirty.
        /// </summary>
        public void SetSharpness(double sharpnessValue, double contrastSave, double brightnessSave, double sharpnessSave)
        {
            if (!IsEditing) return;
            NPMemoryManagementUtils.CheckEnoughMemAvailable((BitmapSource)image.Source, 1);
            images.Push((BitmapSource)image.Source);
            contrastBrightnessSharpnessValues.Push(new ContrastBrightnessSharpnessValues(contrastSave, brightnessSave, sharpnessSave));
            using (new NPOverrideCursor())
            {
                // Because the input is SharpnessBase, a new strength replaces the earlier one
                // instead of sharpening twice. ContrastBrightnessBase is left as it is, so a later
                // contrast or brightness change starts from the bitmap before sharpening.
                image.Source = ImageEditorWPF.Sharpness(SharpnessBase, (int)sharpnessValue);
                SetDirty(true);
            }
        }


        

        /// <summary>
        /// Pops one bitmap and its values, tells the host the restored slider values, and rebuilds
        /// the bases. With an empty history it only raises DirtyStateChanged with the flag false.
        /// </summary>
        public void Undo()
        {
            if (images.Count > 0)
            {
                image.Source = images.Pop();
                contrastBrightnessSharpnessCurrent = contrastBrightnessSharpnessValues.Pop();
                // The event carries the popped values so the host's sliders can be moved back to
                // where they stood for that bitmap.
                ContrastBrightnessSharpnessEventArgs changedArgs = new ContrastBrightnessSharpnessEventArgs(ContrastBrightnessSharpnessChangedEvent, this);
                changedArgs.Contrast = contrastBrightnessSharpnessCurrent.Contrast;
                changedArgs.Brightness = contrastBrightnessSharpnessCurrent.Brightness;
                changedArgs.Sharpness = contrastBrightnessSharpnessCurrent.Sharpness;

                ContrastBrightnessBase = null;
                SharpnessBase = null;
                // The bases are dropped first and a collection is forced, so the memory they held
                // can be reclaimed before new clones are made.
                GC.Collect(GC.GetGeneration(image.Source)); // force everything back to OS
                GC.WaitForPendingFinalizers();

                this.RaiseEvent(changedArgs);

                try 
                {
                    //  there may not happen out of memory in casting ops, just in undo
                    Nokia.NokiaPhotos.ClassLibrary.NPMemoryManagementUtils.CheckEnoughMemAvailable((BitmapSource)image.Source, 2);
                    // If there is no room for the two clones, the handler below resets edit state
                    // and reloads from disk, which loses all edits and leaves edit mode off.
                    ContrastBrightnessBase = ((BitmapSource)image.Source).Clone();
                    SharpnessBase = ((BitmapSource)image.Source).Clone();
                }
                catch (InsufficientMemoryException)
                {
                    // last try to recover from the mess
                    Init();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Load();
                }

            }
            // The item stays dirty as long as any undo entry remains; undoing every step clears
            // the flag.
            SetDirty(images.Count > 0);

        }

        /// <summary>
        /// Has no effect before a tracker exists.
        /// </summary>
        public void SetAspectRatio(Size aspect)
        {
            if (Tracker != null)
                Tracker.SetAspectRatio(aspect);
        }

        public void CropStart()
        {
            if (!IsEditing)
            {
                // No edit mode
                return;
            }
            // Expects edit mode to have created the tracker.
            Tracker.IsEnabled = true;
        }

        /// <summary>
        /// Crops to the tracker rectangle as a new undoable step. An empty selection, or a
        /// rectangle CroppedBitmap rejects, ends the method without any change.
        /// </summary>
        public void CropEnd()
        {
            if (!IsEditing)
            {
                // No edit mode
                return;
            }

            Int32Rect r = GetTrackerRect();
            if (r.IsEmpty) return;

            CroppedBitmap target = null;

            try
            {
                target = new CroppedBitmap((BitmapSource)image.Source, r);
            }
            catch (Exception)
            {
                return;
            }

            // While this flag is set, the two memory checks return their reservations, which the
            // finally block always disposes and resets, even when a check throws.
            NPMemoryManagementUtils.ManualDispose = true;
            List<MemoryFailPoint> mfp1 = null;
            List<MemoryFailPoint> mfp2 = null;

            try
            {
                // Room is checked for two copies of the cropped size and two of the full image
                // before the pixel copy below allocates.
                mfp1 = NPMemoryManagementUtils.CheckEnoughMemAvailable(target, 2);
                mfp2 = NPMemoryManagementUtils.CheckEnoughMemAvailable((BitmapSource)image.Source, 2);
            }
            finally
            {
                NPMemoryManagementUtils.ManualDispose = false;

                if (mfp1 != null)
                    foreach (MemoryFailPoint mf in mfp1) mf.Dispose();
                if (mfp2 != null)
                    foreach (MemoryFailPoint mf in mfp2) mf.Dispose();
            }

            {
                // Bytes per row, rounding the bits per pixel up to whole bytes: 1000 pixels of a
                // 24-bit format give 1000 * 3 = 3000.
                int stride = target.PixelWidth * ((target.Format.BitsPerPixel + 7) / 8);
                byte[] pixels = new byte[target.PixelHeight * stride];
                target.CopyPixels(pixels, stride, 0);

                // Copying the pixels into a new bitmap detaches the result from the CroppedBitmap
                // and its source.
                BitmapSource bitmap = BitmapSource.Create(target.PixelWidth, target.PixelHeight,
                    target.DpiX, target.DpiY, target.Format, target.Palette, pixels, stride);

                pixels = null;


                BitmapSource src = image.Source as BitmapSource;
                // The uncropped bitmap becomes the undo entry, so Undo brings back the full image.
                images.Push(src);
                contrastBrightnessSharpnessValues.Push(new ContrastBrightnessSharpnessValues(contrastBrightnessSharpnessCurrent));

                // The tracker's visuals are removed, but the tracker object stays for the next
                // crop or red-eye selection.
                Tracker.RemoveTracker();
                image.Source = bitmap;
                ContrastBrightnessBase = src.Clone();
                SharpnessBase = src.Clone();

                // The pan offset is reset so the cropped image starts at the canvas origin.
                imageMove.X = 0;
                imageMove.Y = 0;
                SetDirty(true);
            }
        }


        /// <summary>
        /// Expects edit mode to have created the tracker.
        /// </summary>
        public void RedEyeStart()
        {
            if (!IsEditing)
            {
                // No edit mode
                return;
            }

            Tracker.IsEnabled = true;
        }




        /// <summary>
        /// Fixes red eye inside the tracker rectangle with the given sensitivity, as one undoable
        /// step.
        /// </summary>
        public void RedEyeEnd(int sensitivity)
        {
            if (!IsEditing)
            {
                // No edit mode
                return;
            }

            // The memory check comes before the selection test, so it runs even when the selection
            // turns out to be empty.
            NPMemoryManagementUtils.CheckEnoughMemAvailable((image.Source as BitmapSource), 3);
            Int32Rect tr = GetTrackerRect();
            if (tr.IsEmpty) return;

            // Nothing is pushed for an empty selection, so the undo stacks change only when the
            // filter really runs.
            images.Push(image.Source as BitmapSource);
            contrastBrightnessSharpnessValues.Push(new ContrastBrightnessSharpnessValues(contrastBrightnessSharpnessCurrent));

            image.Source = ImageEditorWPF.RedEye(image.Source as BitmapSource, tr, sensitivity);
            ContrastBrightnessBase = (image.Source as BitmapSource).Clone();
            SharpnessBase = (image.Source as BitmapSource).Clone();
            Tracker.RemoveTracker();
            SetDirty(true);
        }

        /// <summary>
        /// Disables the tracker without removing it, so a later CropStart or RedEyeStart can enable
        /// it again.
        /// </summary>
        public void ResetTracker()
        {
            if (Tracker != null)
                Tracker.IsEnabled = false;
        }


        #endregion

        #region Panning
        public bool CanPan
        {
            get { return canPan; }
            set { canPan = value; }
        }

        #endregion

        #region ILBCTExport Members

        /// <summary>
        /// Writes the edited image to a new file and registers it as a new data store item with
        /// copies of the source item's links. A target equal to the current URI, ignoring case,
        /// goes through Save instead.
        /// </summary>
        public void SaveAs(string uri)
        {
            if (!IsDirty) return;
            try
            {
                if (uri.ToLower() == ((MItem as IMItem).Properties as IMEnumProperty)[MdeConstants.Object.URI, MdeConstants.SchemaUri].ToString().ToLower())
                {
                    Save();
                    return;
                }

                // The source GUID is kept so the copied links can be matched and pointed at the
                // new item.
                string oldGUID = (MItem as IMItem).GUID;
                MItem temp = (MItem as IMItem).Clone() as MItem;

                (temp.Properties as IMEnumProperty)["Orientation", MdeConstants.SchemaUri] = (int)ENPExifTiffOrientation.eENPExifTiffOrientation_RotatedNormal;
                (temp.Properties as IMEnumProperty)["AntiClockwiseRotationSteps", NPConstants.NokiaPhotosSchemaUri] = 0;
                (temp.Properties as IMEnumProperty)[MdeConstants.Object.URI, MdeConstants.SchemaUri] = uri;
                // The GUID is cleared before Add, and temp is then replaced by the item Add
                // returns, whose GUID the links use.
                temp.GUID = null;
                SaveImage(uri);

                (temp.Properties as IMEnumProperty)["DatastoreControlled",MdeConstants.DatastoreSchemaUri] = false;
                // The original file and item stay as they were; only the new file receives the
                // edits.
                temp = (MItem)MDataStoreUtils.DataStore.Add(temp, 0);
                MDataStoreUtils.DataStore.Update(temp, 0); // commit everything again, to get also the thumbnail stored
                // Each link is given a fresh GUID and moved to the new item by its FromGUID, or
                // else by its ToGUID. Links that reference the old GUID in neither field are not
                // added.
                IMEnum sourceLinks = MDataStoreUtils.GetLinksAll(MItem as IMItem);

                MEnum links = new MEnumClass();
                foreach (MItem link in sourceLinks)
                {
                    link.GUID = MDataStoreUtils.NewGUID();
                    if ((link.Properties as IMEnumProperty).KeyExists("FromGUID", MdeConstants.SchemaUri)
                     && Convert.ToString((link.Properties as IMEnumProperty)["FromGUID", MdeConstants.SchemaUri]) == oldGUID)
                    {
                        (link.Properties as IMEnumProperty)["FromGUID", MdeConstants.SchemaUri] = temp.GUID;
                        links.Add(link, link.GUID);
                    }
                    else
                        if ((link.Properties as IMEnumProperty).KeyExists("ToGUID", MdeConstants.SchemaUri)
                            && Convert.ToString((link.Properties as IMEnumProperty)["ToGUID", MdeConstants.SchemaUri]) == oldGUID)
                        {
                            (link.Properties as IMEnumProperty)["ToGUID", MdeConstants.SchemaUri] = temp.GUID;
                            links.Add(link, link.GUID);
                        }
                }
                // All retargeted links are added in one call.
                MDataStoreUtils.DataStore.Add(links, 0);
                ForceUnload();
                // Assigning the new item loads the new file, which also turns edit mode off.
                MItem = temp;
            }
            catch (Exception)
            {
                // Any failure only shows a warning here. Since SaveImage unloads the display
                // before writing, a failure after that point can leave nothing shown.
                NMessageBox.Show(System.Windows.Application.Current.MainWindow, NPResourceUtilities.GetUIString("IDS_FAILED_TO_SAVE_IMAGE"),
                       NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NMessageBoxButtons.OK, NMessageBoxIcon.Warning);

            }
        }

        #endregion


        //These operations rollback to the original image
        public void ShowOriginalImage()
        {
            // The loop pops the whole history, so contrastBrightnessSharpnessCurrent ends with the
            // values recorded before the first edit.
            BitmapSource tmp = null;
            while (images.Count > 0)
            {
                tmp = images.Pop();
                contrastBrightnessSharpnessCurrent = contrastBrightnessSharpnessValues.Pop();
            }

            // tmp only tells whether there was any history; the bitmap shown is always
            // originalImage, not the bottom stack entry.
            if (tmp != null)
            {
                image.Source = originalImage;

                ContrastBrightnessBase = (image.Source as BitmapSource).Clone();
                SharpnessBase = (image.Source as BitmapSource).Clone();
            }
            // Cleared in every case, so the host sees a clean state even when there was nothing to
            // undo.
            SetDirty(false);

        }

        #region Canvas
        /// <summary>
        /// Ends a pan started by the handler below: it puts the cursor back and releases the mouse
        /// capture.
        /// </summary>
        void canvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CanPan && ZoomFactor > 1.0)
            {
                this.Cursor = oldCursor;
                e.Handled = true;
                canvas.ReleaseMouseCapture();

            }
        }

        /// <summary>
        /// Panning only starts when the image is zoomed in beyond 1.0 and panning is allowed.
        /// </summary>
        void canvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CanPan && ZoomFactor > 1.0)
            {
                e.Handled = true;

                oldCursor = this.Cursor;
                this.Cursor = Cursors.Hand;
                lastMouse = e.GetPosition(canvas);
                // Capturing the mouse keeps move and up events coming to the canvas even when the
                // pointer leaves it.
                canvas.CaptureMouse();
            }
        }

        /// <summary>
        /// Moves only while the canvas holds the capture taken on button down.
        /// </summary>
        void canvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (CanPan && canvas.IsMouseCaptured)
            {

                // The delta is old minus new, so moving the mouse from x = 100 to 110 gives moveX
                // = -10, and the subtraction below adds 10 to the offset, making the image follow
                // the pointer.
                double moveX = lastMouse.X - e.GetPosition(canvas).X;
                double moveY = lastMouse.Y - e.GetPosition(canvas).Y;
                lastMouse = e.GetPosition(canvas);

                //check boundaries
                Point p = new Point(-moveX, -moveY);
                // Checks where the image's top-left corner would land after the move; if it would
                // come inside the canvas on an axis that moves, the whole move is dropped.
                p = image.TranslatePoint(p, canvas);
                //hitting top left corner
                if (p.X > 0 && moveX != 0 || p.Y > 0 && moveY != 0) return;
                // The same test for the bottom-right corner against the canvas's right and bottom
                // edges.
                p = new Point(image.ActualWidth - moveX - 1, image.ActualHeight - moveY - 1);
                p = image.TranslatePoint(p, canvas);
                if (p.X < canvas.ActualWidth - 1 && moveX != 0 || p.Y < canvas.ActualHeight - 1 && moveY != 0) return;


                // Both axes move together; a move blocked on one axis is not applied on the other.
                imageMove.X -= moveX;
                imageMove.Y -= moveY;

            }
        }

        /// <summary>
        /// Check that that the visible area is always filled with the image
        /// </summary>
        private void CheckPan()
        {
            //but the panned image always fills the canvas
            Point p = new Point(0, 0);
            // A left or top edge inside the canvas gives a negative correction; for example a left
            // edge at canvas x = 12 moves the offset by -12.
            p = image.TranslatePoint(p, canvas);
            double width = 0;
            double height = 0;

            //left or top borders enter the canvas
            if (p.X > 0)
                width = -(p.X);
            if (p.Y > 0)
                height = -(p.Y);

            // A right or bottom edge short of the canvas gives a positive correction by the size
            // of the gap.
            p = new Point(image.ActualWidth - 1, image.ActualHeight - 1);
            p = image.TranslatePoint(p, canvas);

            //Right or bottom side inside the canvas
            if (p.X < canvas.ActualWidth - 1)
                width += (canvas.ActualWidth - 1 - p.X);
            if (p.Y < canvas.ActualHeight - 1)
                height += (canvas.ActualHeight - 1 - p.Y);


            // Both corrections are applied at once; when the image is smaller than the canvas the
            // two can partly cancel.
            imageMove.X += width;
            imageMove.Y += height;

            // move to the topleft corner when zooming out to smaller than the window

            if (ZoomFactor == 1.0)
            {
                imageMove.X = imageMove.Y = 0;
            }


        }
        #endregion

        /// <summary>
        /// Rotates the file on disk and reloads it; zero steps do nothing. Reloading resets edit
        /// state, so unsaved edits are lost.
        /// </summary>
        public void Rotate(int nAntiClockwiseSteps)
        {
            if (nAntiClockwiseSteps == 0) return;

            string uri = (item.Properties as IMEnumProperty)[MdeConstants.Object.URI, MdeConstants.SchemaUri] as string;
            Uri installDir = NPUtilities.GetInstallDirectory();
            string installPath = installDir.LocalPath;
            // force unload to avoid lock of file
            ForceUnload();
            // The install directory and the application temp path are passed to the helper that
            // rewrites the JPEG.
            NPImageUtilities.RotateJPEGFile(uri, nAntiClockwiseSteps, installPath, NPUIGlobals.TempPath);
            Load();
        }

        #region ILBCTRotate Members

        /// <summary>
        /// Always reports normal orientation.
        /// </summary>
        public int RotateType()
        {
            return (int)ENPExifTiffOrientation.eENPExifTiffOrientation_RotatedNormal;
        }

        #endregion

        #region INPCTSize Members

        /// <summary>
        /// These are the rendered size of the image element in layout units, not the bitmap's pixel
        /// size.
        /// </summary>
        double INPCTSize.Height
        {
            get { return image.ActualHeight; }
        }

        double INPCTSize.Width
        {
            get { return image.ActualWidth; }
        }


        #endregion

        #region INPCTMessage

        /// <summary>
        /// Only the save confirmation has text; every other message type gives an empty string.
        /// </summary>
        public string GetMessage(ENPCTMessageType type)
        {
            switch (type)
            {
                case ENPCTMessageType.eMessageTypeSaveConfirmation:
                    return NPResourceUtilities.GetUIString("IDS_CONFIRM_SAVE");
                default:
                    return "";
            }
        }

        #endregion INPCTMessage

        #region ILBCTExport Members

        /// <summary>
        /// A way to export an item without knowing anything about its content type
        /// </summary>
        /// <returns></returns>
        public string GetSingleFileForExport()
        {
            // Returns null when no item is set, and also when the URI property is not a string.
            if (item != null)
            {
                return (item.Properties as IMEnumProperty)[MdeConstants.Object.URI, MdeConstants.SchemaUri] as string;
            }
            return null;
        }

        /// <summary>
        /// Used when transfering files. Plugin can downsize files, use special filter etc. Otherwise not used.
        /// For each exported file, host calls this with a UI thread. So, after this call, caller should not do anything anymore to strFile.
        /// </summary>
        /// <param name="strFile"> Pathname of a file to be possibly updated. </param>
        /// <param name="dScaleFactor"> Values below 1 scale the long side between 640 pixels and its original size, values above 10 give the long side in pixels. Values between [1,10] leave the file unchanged. Note: this value comes from user. </param>
        public void UpdateExportedFile(string strFile, double dScaleFactor)
        {
            if (dScaleFactor >= 1.0 && dScaleFactor <= 10.0)
            {
                // Downsizing isn't needed - return with no changes
                return;
            }

            // The file is read into memory first, so it is not held open when it is overwritten at
            // the end.
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            {
                byte[] imageData = File.ReadAllBytes(strFile);
                src.StreamSource = new MemoryStream(imageData);
            }
            src.EndInit();

            // keep the aspect ration
            int pixW = src.PixelWidth;
            int pixH = src.PixelHeight;
            const int maxPix = 640;

            // The long side decides the scaling; a square image takes the height branch. A side
            // already at or below the limit keeps the original size.
            if (src.PixelWidth > src.PixelHeight)
            {
                if (src.PixelWidth > ((dScaleFactor < 1.0) ? maxPix : dScaleFactor))
                {
                    // Under 1.0 the long side becomes 640 plus a share of the excess: 3000x2000 at
                    // 0.5 gives (3000 - 640) * 0.5 + 640 = 1820 wide and 2000 * 1820 / 3000 = 1213
                    // high after truncation. Above 10 the value is the target length: 1024 gives
                    // 1024x682.
                    pixW = (dScaleFactor < 1.0) ? (int)((src.PixelWidth - maxPix) * dScaleFactor) + maxPix : (int)dScaleFactor;
                    pixH = (int)(src.PixelHeight * ((double)pixW / src.PixelWidth));
                }
            }
            else
            {
                if (src.PixelHeight > ((dScaleFactor < 1.0) ? maxPix : dScaleFactor))
                {
                    // The same rule for images at least as tall as they are wide, with width
                    // following the height's ratio.
                    pixH = (dScaleFactor < 1.0) ? (int)((src.PixelHeight - maxPix) * dScaleFactor) + maxPix : (int)dScaleFactor;
                    pixW = (int)(src.PixelWidth * ((double)pixH / src.PixelHeight));
                }
            }

            // The scale factors come from the truncated target sizes, so the result can be a pixel
            // short of the exact aspect ratio.
            TransformedBitmap scaledBmp = new TransformedBitmap();
            scaledBmp.BeginInit();
            scaledBmp.Source = src;
            double scaleX = (double)pixW / src.PixelWidth;
            double scaleY = (double)pixH / src.PixelHeight;
            TransformGroup transforms = new TransformGroup();

            transforms.Children.Add(new ScaleTransform(scaleX, scaleY));
            scaledBmp.Transform = transforms;
            scaledBmp.EndInit();

            // The scaled bitmap is converted and saved over the exported file at the same path.
            var bitmapImage = BitmapConverter.ConvertBitmapSourceToBitmap(scaledBmp);
            bitmapImage.Save(strFile);
        }

        #endregion



    }
}
