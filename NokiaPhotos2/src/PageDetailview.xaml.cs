/*
 * The detail-view page keeps one object provider, the item it is showing (_current) and the
 * content type built for that item, and every command reads or replaces these three. Navigation,
 * closing and deletion first call LeaveItem, which can ask whether to save edits. ShowItem then
 * unloads the old content type and builds a new one through ContentTypeFactoryHelper. The edit
 * tools and sliders act only on a content type that supports image editing, and they respond only
 * while EditTools is visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LBContentTypeLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.ContentTypes;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Converters;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Menus;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Utilities.Detailview;
using Nokia.PCFramework.UI.Windows;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// The single-item view of the organise, timeline and map views: shows the current item of its
    /// object provider in the item's content type, steps to the next and previous item, plays
    /// playable items and offers the image-editing tools of NPCTImage. Closing it returns to the
    /// parent view.
    /// </summary>
    public partial class PageDetailview : Page, INPSubView
    {
        /// <summary>
        /// Caching is off. This page calls only CreateNPContentType, which builds a new content
        /// type on every call.
        /// </summary>
        private readonly ContentTypeFactoryHelper _factory = new ContentTypeFactoryHelper(false);
        /// <summary>
        /// The page owns the provider and disposes it when a different provider replaces it or when
        /// Clear runs.
        /// </summary>
        private INPDetailviewObjectProvider _provider;
        /// <summary>
        /// Null while nothing is shown, or when the item has no content type of the program's own,
        /// or when creating one failed.
        /// </summary>
        private INPContentType _contentType;
        private NPObject _current;
        private bool _editingNewItem;
        /// <summary>
        /// These hold the slider values last applied, so the edit image can build the next
        /// adjustment from them. StartEditing resets them to 0.
        /// </summary>
        private double _contrastSave, _brightnessSave, _sharpnessSave;
        /// <summary>
        /// Stays true from a slider press until the first contrast or brightness change that
        /// follows it.
        /// </summary>
        private bool _newAdjustment = true;

        public PageDetailview()
        {
            InitializeComponent();
            // The factory passes this connection info to every content type it prepares.
            _factory.SetConnInfo(NPUIGlobals.ConnectionInfo);
        }

        public INPView ParentView { get; set; }

        /// <summary>
        /// True while an edited item is being saved.
        /// </summary>
        public bool SavePending { get; private set; }

        internal void SetObjectProvider(INPDetailviewObjectProvider provider)
        {
            // Comparison is by reference, so passing the same provider again keeps it alive rather
            // than disposing it.
            if (_provider != null && _provider != provider)
                _provider.Dispose();
            _provider = provider;
        }

        public INPContentType GetContentType()
        {
            return _contentType;
        }

        public void Show()
        {
            // With no provider this becomes ShowItem(null), which leaves an empty view with Prev
            // and Next disabled.
            ShowItem(_provider != null ? _provider.CurrentItem : null);
            Focus();
        }

        public void SetSelectedItems(List<string> items, int index, bool show)
        {
            SetObjectProvider(new NPGUIDSelectionObjectProvider(items, index));
            if (show)
                Show();
        }

        /// <summary>
        /// Shows a new item (a text note created at creationDate) in edit mode.
        /// </summary>
        public void AddNewItem(DateTime creationDate, int index, IMItem item)
        {
            NPObject obj = new NPObject(item);
            // An empty provider is created when none exists, so the new item has something to
            // belong to.
            if (_provider == null)
                _provider = new NPGUIDSelectionObjectProvider(new List<string>(), 0);
            _provider.AddItem(obj);
            ShowItem(obj);
            // This must come after ShowItem, because ShowItem resets the flag to false.
            _editingNewItem = true;
            StartEditing();
        }

        public void StartEditing()
        {
            NPCTImage image = _contentType as NPCTImage;
            if (image != null)
            {
                image.SetEditMode();
                // SetEditMode may not enter edit mode. In that case the sliders are left alone and
                // the tools stay hidden.
                if (!image.IsEditing)
                    return;
                // The sliders are reset while EditTools is still hidden, so their change handlers
                // return early and no adjustment is applied.
                ContrastSlider.Value = BrightnessSlider.Value = SharpnessSlider.Value = 0;
                _contrastSave = _brightnessSave = _sharpnessSave = 0;
                EditTools.Visibility = Visibility.Visible;
            }
            else if (_contentType is NPCTNote)
            {
                ((NPCTNote)_contentType).SetEditMode();
            }
        }

        public void Clear()
        {
            // The content is unloaded first, so playback stops before the provider is disposed.
            UnloadContent();
            if (_provider != null)
            {
                _provider.Dispose();
                _provider = null;
            }
        }

        /// <summary>
        /// Closes the view and returns to the parent view.
        /// </summary>
        public void Close()
        {
            // When the user cancels the save prompt, the view stays open on the same item.
            if (LeaveItem())
            {
                Clear();
                if (ParentView != null)
                    ParentView.ShowMainView();
            }
        }

        public void OnNextCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // LeaveItem runs only after a next item is known to exist, so no save prompt appears
            // when stepping is impossible.
            if (_provider != null && _provider.HasNextItem() && LeaveItem())
                ShowItem(_provider.NextItem());
        }

        public void OnPrevCmd(object sender, ExecutedRoutedEventArgs e)
        {
            if (_provider != null && _provider.HasPreviousItem() && LeaveItem())
                ShowItem(_provider.PreviousItem());
        }

        /// <summary>
        /// Ends the view (after offering to save edits); the caller shows its main view again.
        /// </summary>
        public void OnCloseCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike Close, this does not call ParentView.ShowMainView.
            LeaveItem();
            Clear();
        }

        #region INPSubView

        public List<string> GetSelectedItems()
        {
            List<string> items = new List<string>();
            // The list is empty when nothing is shown, and it never holds more than one GUID.
            if (_current != null)
                items.Add(_current.GUID);
            return items;
        }

        /// <summary>
        /// The deleted current item leaves the view: the next (or, at the end, the previous) item
        /// is shown, and the view closes when it was the only one.
        /// </summary>
        public void OnDeleteCommand()
        {
            if (_current == null || _provider == null)
                return;
            // This is checked before RemoveItem, because the removal changes what the provider
            // reports.
            bool onlyItem = !_provider.HasNextItem() && !_provider.HasPreviousItem();
            _provider.RemoveItem(_current);
            if (onlyItem)
                Close();
            else
                ShowItem(_provider.CurrentItem);
        }

        public bool IsEditingNewItem()
        {
            return _editingNewItem;
        }

        public void Play()
        {
            ILBCTPlay play = _contentType as ILBCTPlay;
            if (play != null)
                play.Play();
        }

        public void Stop()
        {
            ILBCTPlay play = _contentType as ILBCTPlay;
            if (play != null)
                play.Stop();
        }

        public bool IsPlaying
        {
            get
            {
                ILBCTPlay play = _contentType as ILBCTPlay;
                // Returns false for content types that cannot play.
                return play != null && play.IsPlaying;
            }
        }

        #endregion

        private void ShowItem(NPObject obj)
        {
            // Unloading first stops playback and clears the title and _current.
            UnloadContent();
            _current = obj;
            _editingNewItem = false;
            if (obj != null && obj.Item != null)
            {
                try
                {
                    _contentType = _factory.CreateNPContentType(obj.Item, true);
                }
                catch (Exception ex)
                {
                    // A creation failure is only logged. _contentType stays null (UnloadContent
                    // cleared it), so the host stays empty and Edit stays disabled.
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }
                // Convert.ToString turns a missing (null) title into an empty string.
                ItemTitle.Text = Convert.ToString(obj.Item.Properties["Title", "http://sw.nokia.com/MdE"]);
            }
            // A content type that is not a UIElement leaves the host empty.
            ContentHost.Content = _contentType as UIElement;
            // This matches the two kinds StartEditing can edit.
            EditButton.IsEnabled = _contentType is NPCTImage || _contentType is NPCTNote;
            PrevButton.IsEnabled = _provider != null && _provider.HasPreviousItem();
            NextButton.IsEnabled = _provider != null && _provider.HasNextItem();

            // The zoom slider zooms the shown item, 0..100 (DetailViewZoomValueConverter: 1x..5x);
            // each item starts unzoomed.
            NPUIGlobals.ZoomSliderController.RegisterClient(this, 0, 100, 10, 1, 1, 0, ZoomSliderHandler);
            // Registration and activation happen again for every item shown.
            NPUIGlobals.ZoomSliderController.Activate(this);
        }

        private void ZoomSliderHandler(object sender, ZoomSliderEventArgs e)
        {
            // Content types without zoom ignore the slider.
            ILBCTZoom zoom = _contentType as ILBCTZoom;
            if (zoom != null)
                zoom.ZoomFactor = (double)new DetailViewZoomValueConverter().Convert(e.Current, typeof(double), null, CultureInfo.InvariantCulture);
        }

        private void UnloadContent()
        {
            EditTools.Visibility = Visibility.Collapsed;
            // The next item starts outside edit mode, with crop and red-eye off.
            CropButton.IsChecked = RedEyeButton.IsChecked = false;
            if (_contentType != null)
            {
                // Playback is stopped before ForceUnload releases the content.
                Stop();
                _contentType.ForceUnload();
                _contentType = null;
            }
            ContentHost.Content = null;
            ItemTitle.Text = "";
            _current = null;
        }

        /// <summary>
        /// Before leaving an item with unsaved edits, asks whether to save them; false when the
        /// user cancels.
        /// </summary>
        private bool LeaveItem()
        {
            NPCTImage image = _contentType as NPCTImage;
            NPCTNote note = _contentType as NPCTNote;
            // An image counts as dirty only while it is in edit mode. A note counts whenever
            // IsDirty is set.
            bool dirty = (image != null && image.IsEditing && image.IsDirty) || (note != null && note.IsDirty);
            if (!dirty)
                return true;
            // This point is reached only for an NPCTImage or an NPCTNote, and the cast relies on
            // the content type also implementing INPCTMessage.
            MessageBoxResult answer = NPMessageBox.Show(Window.GetWindow(this), ((INPCTMessage)_contentType).GetMessage(ENPCTMessageType.eMessageTypeSaveConfirmation),
                NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), MessageBoxButton.YesNoCancel, ENPMessageBoxIcon.IconExclamation);
            if (answer == MessageBoxResult.Cancel)
                return false;
            // On No, the edits are not saved, and the caller goes on to unload the content.
            if (answer == MessageBoxResult.Yes)
                SaveCurrent();
            return true;
        }

        private void SaveCurrent()
        {
            // SavePending is true only during Save.
            SavePending = true;
            try
            {
                if (_contentType is NPCTImage)
                    ((NPCTImage)_contentType).Save();
                else if (_contentType is NPCTNote)
                    ((NPCTNote)_contentType).Save();
            }
            finally
            {
                // The finally block resets the flag even when Save throws.
                SavePending = false;
            }
        }

        /// <summary>
        /// The detail view's context menu, configured for the shown item; its commands go to the
        /// main window.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (_current == null)
            {
                // Marking the event handled with no item shown stops any menu from opening.
                e.Handled = true;
                return;
            }
            ContextMenu menu = new NPDetailViewContextMenu().ContextMenu;
            menu.Name = "DetailViewContextMenu";
            // The current item is passed as the playing item only while it is playing; otherwise
            // null is passed.
            NPUIGlobals.MainWindow.MenuController.ConfigurePopupMenu(menu, IsPlaying ? _current : null, _current.GUID);
            NPUIGlobals.MainWindow.SetCommandTarget(menu);
            // The menu is placed on this page and opened here, after its commands have been
            // pointed at the main window.
            menu.PlacementTarget = this;
            menu.IsOpen = true;
            e.Handled = true;
        }

        #region Buttons and editing tools

        /// <summary>
        /// Passing null for the event args works because OnPrevCmd and OnNextCmd never read them.
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e) { OnPrevCmd(sender, null); }
        private void NextButton_Click(object sender, RoutedEventArgs e) { OnNextCmd(sender, null); }
        private void CloseButton_Click(object sender, RoutedEventArgs e) { Close(); }
        private void EditButton_Click(object sender, RoutedEventArgs e) { StartEditing(); }

        private INPCTEditImage EditImage
        {
            // Null unless the content type supports image editing, which is why every tool handler
            // checks it first.
            get { return _contentType as INPCTEditImage; }
        }

        private void BlackAndWhite_Click(object sender, RoutedEventArgs e) { if (EditImage != null) EditImage.BlackAndWhite(); }
        private void Sepia_Click(object sender, RoutedEventArgs e) { if (EditImage != null) EditImage.Sepia(); }
        private void AutoCorrect_Click(object sender, RoutedEventArgs e) { if (EditImage != null) EditImage.AutoCorrect(); }
        private void Undo_Click(object sender, RoutedEventArgs e) { if (EditImage != null) EditImage.Undo(); }
        private void ShowOriginal_Click(object sender, RoutedEventArgs e) { if (EditImage != null) EditImage.ShowOriginalImage(); }

        // A new drag on a slider starts a new adjustment from the current image.
        private void Slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The image is stored as the base for the drag, and the next change starts a new
            // adjustment from it.
            _newAdjustment = true;
            if (EditImage != null)
                EditImage.StoreDragBase();
        }

        private void ContrastBrightness_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes are ignored while the tools are hidden, for example the resets made in
            // StartEditing and UnloadContent.
            if (EditImage == null || EditTools.Visibility != Visibility.Visible)
                return;
            // Example: press the slider, then drag contrast 0→10→20. The first call passes true
            // with a saved contrast of 0; the second passes false with a saved contrast of 10.
            EditImage.SetContrastBrightness(ContrastSlider.Value, BrightnessSlider.Value, _newAdjustment, _contrastSave, _brightnessSave, _sharpnessSave);
            _newAdjustment = false;
            _contrastSave = ContrastSlider.Value;
            _brightnessSave = BrightnessSlider.Value;
        }

        private void Sharpness_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (EditImage == null || EditTools.Visibility != Visibility.Visible)
                return;
            // Sharpness does not clear _newAdjustment, so a contrast or brightness change that
            // follows still counts as new.
            EditImage.SetSharpness(SharpnessSlider.Value, _contrastSave, _brightnessSave, _sharpnessSave);
            _sharpnessSave = SharpnessSlider.Value;
        }

        private void AspectCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = AspectCombo.SelectedItem as ComboBoxItem;
            if (EditImage == null || item == null)
                return;
            // The Tag holds two numbers separated by a comma: "4,3" gives Size(4,3). double.Parse
            // uses the current culture.
            string[] parts = ((string)item.Tag).Split(',');
            EditImage.SetAspectRatio(new Size(double.Parse(parts[0]), double.Parse(parts[1])));
        }

        private void Crop_Click(object sender, RoutedEventArgs e)
        {
            if (EditImage == null)
                return;
            // Checking the toggle starts cropping, and unchecking it ends cropping.
            if (CropButton.IsChecked == true)
                EditImage.CropStart();
            else
                EditImage.CropEnd();
        }

        private void RedEye_Click(object sender, RoutedEventArgs e)
        {
            if (EditImage == null)
                return;
            // Red-eye mode follows the toggle in the same way as crop.
            if (RedEyeButton.IsChecked == true)
                EditImage.RedEyeStart();
            else
                EditImage.RedEyeEnd(50);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrent();
            NPObject current = _current;
            // Showing the same item again rebuilds its content type, which leaves edit mode and
            // hides the tools.
            ShowItem(current);
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (EditImage == null)
                return;
            NSaveFileDialog dlg = new NSaveFileDialog();
            // Save As offers only JPEG, and the extension is added when it is missing.
            dlg.Filter = "JPEG (*.jpg)|*.jpg";
            dlg.DefaultExtension = ".jpg";
            dlg.AddExtension = true;
            if (dlg.ShowDialog(Window.GetWindow(this)) == true)
                EditImage.SaveAs(dlg.FileName);
        }

        private void CancelEdit_Click(object sender, RoutedEventArgs e)
        {
            NPCTImage image = _contentType as NPCTImage;
            if (image != null)
                image.Cancel();
            // After the edits are discarded, the tools close but the item stays shown.
            EditTools.Visibility = Visibility.Collapsed;
            CropButton.IsChecked = RedEyeButton.IsChecked = false;
        }

        #endregion
    }
}
