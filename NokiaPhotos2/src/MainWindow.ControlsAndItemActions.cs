/*
 * Exposes the main window's menu, sliders, show/hide combo and tag-pane state to other code, and
 * runs the actions on selected items: burning a DVD, printing, mailing and playing a slideshow.
 * Each action takes a list of item ids and passes it to a controller or to the slideshow view.
 * They read shared state from NPUIGlobals, such as the current view, its data store and the
 * connection info. DVD burning, printing and mailing do nothing when the list is empty.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Threading;
using Microsoft.VisualBasic.ApplicationServices;


using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.Menus;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.ClassLibrary;

using Nokia.MPlatform.MItems;

using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Slideshow;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;

namespace Nokia.NokiaPhotos
{ 
    public partial class MainWindow : Window, INPCancelInterface
    {        
        #region Main UI controls

        public Menu TheMainMenu
        {
            get { return MainMenu; }
        }

        public Slider ZoomSlider
        {
            get 
            {
                return zoomingSlider; 
            }
        }

        public Slider StackSlider
        {
            get
            {
                return stackingSlider;
            }
        }

        public ComboBox ShowHide
        {
            get 
            { 
                return ShowHideCombo;
            }
        }

        public bool IsShowAllVisible
        {
            get { return _showAllBtn.Visibility == Visibility.Visible; }
        }

        public bool IsTagWindowExpanded
        {
            get 
            {
                // A floating tag manager counts as expanded when its separate window is visible. A
                // docked one counts as expanded when the sidebar column width is above zero, so a
                // width of exactly 0 reads as collapsed.
                if (TagManager.IsFloating)
                {
                    return FloatingTagWnd.Visibility == Visibility.Visible;
                }
                else
                {
                    return SidebarColumn.Width.Value > 0;
                }
            }
        }
        #endregion


        public NPMainLevelItemSources Sources
        {
            get { return NPUIGlobals.Sources; }
        }

        public void BurnDVD(List<string> selectedItems)
        {
            // Does nothing when the list is empty or when NPUIGlobals.IsAPERunning() returns true.
            if (selectedItems.Count > 0 && !NPUIGlobals.IsAPERunning())
            {
                NPExportDVDBurnController dvdBurnController = new NPExportDVDBurnController();
                dvdBurnController.LaunchAPE(selectedItems);
            }
        }

        public void PrintItems(List<string> selectedItems)
        {
            if (selectedItems.Count > 0)
            {
                NPPrintController printController = new NPPrintController();
                printController.PrintItems(selectedItems);
            }
        }

        public void MailItems(List<string> selectedItems)
        {
            if (selectedItems.Count > 0)
            {                
                NPEmailController emailController = NPUIGlobals.EmailController;
                // Nothing is sent unless the shared email controller's OKToExit() returns true.
                if (emailController.OKToExit())
                {                    
                    List<string> mGuids = selectedItems;  
                    // Turns the id list into an item enumeration, loaded from the current view's
                    // data store.
                    IMEnum emailEnum = MDataStoreUtils.PopulateItems(mGuids, NPDomainObjects.LBGrammar.KLBItem, NPUIGlobals.CurrentView.GetDS());                    
                    
                    // rotate the images since they can't be transferred through MTP
                    NPRotationController rotationController = new NPRotationController(NPUIGlobals.CurrentView.GetDS());
                    // Runs before SendItems, so SendItems receives the same enumeration after
                    // RotateToTempFolder has handled it.
                    rotationController.RotateToTempFolder(emailEnum, 0);

                    emailController.SendItems(emailEnum);
                }
            }
        }

        public void SlideShow(List<string> selectedItems, string strStartGuid)
        {
            try
            {
                // The shared connection info is used unless the current data store is remote. In
                // that case a freshly initialised copy is used, pointed at the data store path
                // from that store's config.
                NPCOMUtilityObjectsLib.INPConnectionInfo connInfo = NPUIGlobals.ConnectionInfo;
                //Copy connection info required for MRemote
                if (NPUIGlobals.CurrentView.GetDS() is IMRemoteDataStore)
                {
                    connInfo = NPUIGlobals.GetInitialisedConnInfo();
                    connInfo.MDataStorePath = NPUIGlobals.CurrentView.GetDS().Config.DataStorePath;
                }
                /* If current selection in Timeline view gets played in slide-show
                 * Set the flag for showing the current event at the start of slide-show
                 * */
                bool bShuffle = true;
                // Shuffle stays on for every view order except CompareImportDate. For example, if
                // ViewOrder is CompareImportDate, bShuffle becomes false.
                if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
                {
                    bShuffle = false;
                }
                // The third argument is true only when the current view type is TimelineView.
                SlideshowView.Init(selectedItems, connInfo, (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView), strStartGuid  , bShuffle );
                SlideshowView.ShowWindow();

                //slideshow may fail without exception if 3dsurface does not support index buffer of uint16 
                //causing directxcontext initialize fail due to unknown exception in native code
                //We need this kind of a delayed call to check
                //the status of the Slideshow
                //Dispatcher.BeginInvoke is used so that it will run after the Idle event is finished
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new RenderDelegate(OnIdle));
            }
            catch (Exception e)
            {                
                // An exception thrown while initialising or showing the slideshow is logged under
                // the DirectX error string. The same message is then shown to the user in a
                // message box titled with the slide show label.
                NPEventLogger log = new NPEventLogger(NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NPUIGlobals.ResourceLoader.GetUIString("IDS_DIRECTX_ERROR"), EventLogEntryType.Error);
                log.ExceptionToBeLogged = e;
                log.WriteLogEntry();
                NPMessageBox.Show(this, NPUIGlobals.ResourceLoader.GetUIString("IDS_DIRECTX_ERROR"), NPResourceUtilities.GetUIString("IDS_LABEL_SLIDE_SHOW"));
            }
        }
     }
}
