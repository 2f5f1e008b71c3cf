using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LegacyManagedLib;
using MapWrapper;
using Nokia.NokiaPhotos.Utilities;


namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    ///  Dialog to use for finding places on the map
    /// </summary>
    public partial class MapFinderDialog : NPDialogBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MapFinderDialog()
        {
            InitializeComponent();

            // add a title to the window
            this.Title = NPResources.NPResourceUtilities.GetUIString("IDS_SEARCH_MAP_DLG_TITLE");

        }

        /// <summary>
        /// checks if the control has been init
        /// </summary>
        public bool InitDone
        {
            get
            {
                return FinderBox.InitDone;
            }
        }

        public void Init(Map map, MapModel mdl, MapVisitedPlaces places)
        {
            FinderBox.Init(map, mdl, places);
        }

        /// <summary>
        /// Gives callers direct access to the finder control.
        /// </summary>
        public Controls.MapFinder MapFinderControl
        {
            get
            {
                return this.FinderBox;
            }
        }


        /// <summary>
        /// overloading the OnActivated method
        /// </summary>
        /// <param name="e"></param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // on each display, we must check which radio button is checked
            // and set the focus accordingly
            if (this.FinderBox.radiosimple.IsChecked.Value)
            {
                this.FinderBox.SearchBox.Focus();
            }
            else if (this.FinderBox.radioadvanced.IsChecked.Value)
            {
                this.FinderBox.CountryBox.Focus();
            }
        }

        /// <summary>
        /// Closing is always cancelled and the window is only hidden, so the same instance and its
        /// initialized finder are reused.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            // Hiding is deferred to background priority so it does not run inside the closing
            // event itself.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background
                                                        ,new DispatcherOperationCallback(o=>
                                                            {
                                                                this.Hide();
                                                                NPUIGlobals.MainWindow.Activate();
                                                                return null;
                                                        }), null);
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            NPHelpTopicIDs topicId = NPHelpTopicIDs.ID_HELP_SEARCH_PLACE;
            WinHelp.ShowNokiaPhotosHelp(topicId);
        }
    }
}
