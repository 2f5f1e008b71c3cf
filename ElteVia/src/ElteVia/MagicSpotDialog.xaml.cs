/*
 * Edits a "from" and a "to" rectangle for each image in a list, working on cloned items so the
 * caller's list stays untouched unless OK is pressed. Two DragRectangle objects and one
 * RectangleLinker share the same panel and image: mouse events go to both rectangles, and the
 * linker redraws the connecting lines after each change. Switching the current item first saves
 * the outgoing item's rectangles into its clip data, then loads the new image and mode and pushes
 * the new clip data back into the rectangles. Items must be set before the mouse, size or mode
 * handlers run, since they read the current item.
 */
using Nokia.PCFramework.UI.Windows;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System;
using System.Windows.Media.Imaging;

namespace ElteVia
{
    public partial class MagicSpotDialog : NDialog
    {
        #region Private Members
            DragRectangle _rcFrom = null; //start rectangle
            DragRectangle _rcTo = null; // end rectangle
            RectangleLinker _rcLink = null; // some lines between two rectangles
            /// <summary>
            /// Last pointer position in window coordinates; MouseMove overwrites it each time, so
            /// each dx/dy is the step since the previous event, not since the press.
            /// </summary>
            Point _mouseDownPoint = new Point();
            ImageListItem _currentItem = null; // selected pic.
            /// <summary>
            /// Chooses which list the Items getter returns: the edited clones after OK, the
            /// caller's own list otherwise.
            /// </summary>
            bool _OKPressed = false; // Indicates whether OK button has been pressed or not.
            //
            //List of all items in listBoxPictures.
            //When OK button is clicked, this list may be modified.
            //
            ObservableCollection<ImageListItem> _pictureList = null;
            
            //
            //Keeping a copy of the original list.
            //When Cancel button is clicked, revert to original.
            //
            ObservableCollection<ImageListItem> _originalList = null;
        #endregion
            
        #region Public Methods

        public MagicSpotDialog()
        {
            InitializeComponent();

            // Both rectangles are built over the same panel and image; the linker is handed both
            // rectangles, their centre markers and the five lines it positions between them.
            _rcFrom = new DragRectangle(imagePanel, image, rectangleFrom, centerFrom);
            _rcTo = new DragRectangle(imagePanel, image, rectangleTo, centerTo);
            _rcLink = new RectangleLinker(imagePanel, image,
                                                rectangleFrom, rectangleTo,
                                                lineTopLeft, lineTopRight,
                                                lineBottomLeft, lineBottomRight,
                                                lineMiddle, centerFrom, centerTo);
        }

        #endregion

        //
        //After loading, synchorize GUI with list items.
        //
        ImageListItem CurrentItem
        {
            set 
            {
                // Must run before _currentItem is reassigned, so the outgoing item keeps its
                // edited rectangles; on the first assignment _currentItem is null and nothing is
                // copied.
                UpdateCurrentItem();

                _currentItem = value;

                //Enable button, in case a prev. error disabled it
                ManualButton.IsEnabled = true;
                AutoButton.IsEnabled = true;

                //To initialize with no image
                labelWarning.Visibility = Visibility.Hidden;
                image.Visibility = Visibility.Visible;
                
                //Also to be protective against a non existent image
                try
                {
                    // Any failure to build or load the bitmap, such as a missing file or an
                    // invalid path, lands in the catch, which blanks the image, shows the warning
                    // and disables both mode buttons.
                    image.Source = new BitmapImage(new Uri(_currentItem.Path));
                }
                catch (Exception)
                {
                    ManualButton.IsEnabled = false;
                    AutoButton.IsEnabled = false;
                    image.Source = null;
                    labelWarning.Visibility = Visibility.Visible;
                    image.Visibility = Visibility.Hidden;
                }

                // The mode comes from the item, so switching items restores the mode last chosen
                // for that item.
                if (_currentItem.Manual == true)
                {
                    SetManualMode();
                }
                else
                {
                    SetAutoMode();
                }
                // Called directly with null arguments, which it ignores, so the rectangles and
                // lines show the new item's clip data at once.
                ImageLoaded(null, null);
            }
        }

        private void UpdateCurrentItem()
        {
            //Copy current clip-rects to current CurrentItem.

            if (_currentItem != null)
            {
                // Writes into the ClipData objects the item already holds, rather than replacing
                // them.
                _rcFrom.GetClipData(_currentItem.ClipDataFrom);
                _rcTo.GetClipData(_currentItem.ClipDataTo);
            }
        }

        private void ImageLoaded(object sender, RoutedEventArgs e)
        {
            //Update displayed rect regions based on item on ClipData
            _rcFrom.UpdateClipRegions(_currentItem.ClipDataFrom);
            _rcTo.UpdateClipRegions(_currentItem.ClipDataTo);

            // The linker is told the mode so it can lay out the lines for manual or auto.
            _rcLink.Update(_currentItem.Manual);
        }

        public ObservableCollection<ImageListItem> Items
        {
            get
            {
                // Before OK, and after Cancel or any other close, the caller gets back the same
                // list it passed in.
                if (_OKPressed)
                {
                    return _pictureList;
                }
                return _originalList;
            }

            set
            {
                //
                //Save original list and copy it.
                //Doing this as OK/Cancel may revert the list.
                //
                _originalList = value;
                // Setting Items again throws away any earlier edits and makes the first cloned
                // item current.
                CopyPictureList();
            }
        }

        private void CopyPictureList()
        {
            //
            //Do a deep copy, as items may be members of document or not
            //

            _pictureList = null;
            // Each item is cloned so edits change only the copies until OK; the originals are
            // never written to.
            _pictureList = new ObservableCollection<ImageListItem>();
            foreach (ImageListItem _item in _originalList)
            {
                _pictureList.Add(_item.Clone());
            }

            // With an empty list no item becomes current and the list box DataContext is left as
            // it was.
            if (_pictureList.Count > 0)
            {
                CurrentItem = _pictureList[0];

                listBoxPictures.DataContext = _pictureList;

            }
        }

        private void OnSelectedPictureChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection is ignored so the current item stays; any exception from the
                // cast or the switch is swallowed.
                ImageListItem current = (ImageListItem)this.listBoxPictures.SelectedItem;

                if (current != null)
                {
                    CurrentItem = current;
                }
            }
            catch (Exception)
            {

            }
        }

        #region Drag Events

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDownPoint = e.GetPosition(this);

            // Every event goes to both rectangles.
            _rcFrom.MouseLeftButtonDown(sender, e);
            _rcTo.MouseLeftButtonDown(sender, e);
        }

        private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _rcFrom.MouseLeftButtonUp(sender, e);
            _rcTo.MouseLeftButtonUp(sender, e);
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            _rcFrom.MouseMove(sender, e);
            _rcTo.MouseMove(sender, e);
            
            Point currentPos = e.GetPosition(this);
            // Previous minus current: pressing at (100, 50) and moving to (104, 47) gives dx = -4
            // and dy = 3, which are then passed to both rectangles.
            double dx = _mouseDownPoint.X - currentPos.X;
            double dy = _mouseDownPoint.Y - currentPos.Y;

            _rcFrom.ModifyRect(dx, dy);
            _rcTo.ModifyRect(dx, dy); 
            
            _rcLink.Update(_currentItem.Manual);
            _mouseDownPoint = currentPos;
        }

        #endregion

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Half the space the panel leaves around the image; for a panel 800 wide and an image
            // 600 wide the horizontal offset is 100.
            _rcFrom.BorderChanged((imagePanel.ActualWidth - image.ActualWidth) / 2.0,
                                         (imagePanel.ActualHeight - image.ActualHeight) / 2.0);
            _rcTo.BorderChanged((imagePanel.ActualWidth - image.ActualWidth) / 2.0,
                                    (imagePanel.ActualHeight - image.ActualHeight) / 2.0);           
                        
            _rcLink.Update(_currentItem.Manual);
        }

        #region Button Events

        void ClickManual(object sender, RoutedEventArgs e)
        {
            SetManualMode();
        }

        void ClickAuto(object sender, RoutedEventArgs e)
        {
            SetAutoMode();
        }
        
        void ClickOK(object sender, RoutedEventArgs e)
        {
            // Saves the rectangles of the item on screen, since otherwise they are saved only when
            // the selection changes.
            UpdateCurrentItem();
            _OKPressed = true;
            Close();
        }

        void ClickCancel(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation; answering No leaves the dialog open with edits intact.
            if(NMessageBox.Show(this,
                            LocalizedString.GetString("IDS_MS_CANCEL_CHANGE"),
                            LocalizedString.GetString("IDS_BASIC_APPTITLE"),
                            NMessageBoxButtons.YesNo,
                            NMessageBoxIcon.Question) == NMessageBoxResult.Yes)
            {
                _OKPressed = false;
                Close();
            }
        }
        
        #endregion
       
        #region utilities

        void SetAutoMode()
        {
            // Hides the rectangles, centres and lines; unlike manual mode, the linker is not
            // redrawn.
            _currentItem.Manual = false;
            rectangleFrom.Visibility = Visibility.Hidden;
            rectangleTo.Visibility = Visibility.Hidden;
            lineTopLeft.Visibility = Visibility.Hidden;
            lineTopRight.Visibility = Visibility.Hidden;
            lineBottomLeft.Visibility = Visibility.Hidden;
            lineBottomRight.Visibility = Visibility.Hidden;
            lineMiddle.Visibility = Visibility.Hidden;
            centerFrom.Visibility = Visibility.Hidden;
            centerTo.Visibility = Visibility.Hidden;
        }


        void SetManualMode()
        {
            // Manual is set before the linker update so the lines are drawn for manual mode.
            _currentItem.Manual = true;
            rectangleFrom.Visibility = Visibility.Visible;
            rectangleTo.Visibility = Visibility.Visible;
            lineTopLeft.Visibility = Visibility.Visible;
            lineTopRight.Visibility = Visibility.Visible;
            lineBottomLeft.Visibility = Visibility.Visible;
            lineBottomRight.Visibility = Visibility.Visible;
            lineMiddle.Visibility = Visibility.Visible;
            centerFrom.Visibility = Visibility.Visible;
            centerTo.Visibility = Visibility.Visible;

            _rcLink.Update(_currentItem.Manual);
        }

        #endregion
    }
}
