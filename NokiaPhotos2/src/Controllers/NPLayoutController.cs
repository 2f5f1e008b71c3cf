/*
 * Drives the width and visibility of the main window's sources tree column and tag sidebar column,
 * saving them to and restoring them from NPUIGlobals.WindowSettings. A column's width is saved
 * before it is hidden or collapsed and reapplied when it returns, with a 25-unit floor when
 * expanding. The collapsed flags in the settings decide whether a restore expands or collapses.
 * HideMainView and ShowMainView work as a pair: the first saves sizes and hides panels, the second
 * brings them back and uses _bTagManagerHidden to decide whether the tag manager needs restoring.
 * The constructor needs NPUIGlobals.MainWindow to exist already.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// This handles the different view states of the NP main view.
    /// </summary>
    public class NPLayoutController
    {
        public NPLayoutController()
        {//we have to save the sources tab width whenever the layout is changed.
            NPUIGlobals.MainWindow.SourcesTree.LayoutUpdated += new EventHandler(SourcesTree_LayoutUpdated);
        }

        /// <summary>
        /// This runs after every layout pass of the tree, so a splitter drag is saved as it
        /// happens. The guards inside SaveSourcesTreeWidth keep hidden or collapsed states from
        /// overwriting the saved width.
        /// </summary>
        void SourcesTree_LayoutUpdated(object sender, EventArgs e)
        {
            this.SaveSourcesTreeWidth();
        }
        /// <summary>
        /// Initializes the layout.
        /// </summary>
        public void InitLayoyt()
        {
            // The saved state is applied directly, with no 25 minimum unlike RestoreSourceTree.
            // The toggle button's checked state mirrors the collapsed flag.
            if (NPUIGlobals.WindowSettings.SourcesTreeCollapsed)
            {
                NPUIGlobals.MainWindow.sources_column.Width = new GridLength(0);
            }
            else
            {
                NPUIGlobals.MainWindow.sources_column.Width = new GridLength(NPUIGlobals.WindowSettings.SourcesTreeWidth);
            }
            NPUIGlobals.MainWindow.SourcesTreeToggleButton.IsChecked = NPUIGlobals.WindowSettings.SourcesTreeCollapsed;
        }

        public void SaveSourcesTreeWidth()
        {
            // The width is not saved while collapsed, hidden or in the timeline view, so a zero or
            // timeline width never replaces the saved width.
            if (NPUIGlobals.WindowSettings.SourcesTreeCollapsed == false && ENPViewType.TimelineView != NPUIGlobals.CurrentViewType &&
                NPUIGlobals.MainWindow.SourcesTreeSplitter.Visibility == Visibility.Visible)
            {
                // ActualWidth is the rendered width, so a star or auto column is saved as a fixed
                // number.
                NPUIGlobals.WindowSettings.SourcesTreeWidth = NPUIGlobals.MainWindow.sources_column.ActualWidth;
            }
        }

        public void RestoreSourcesTreeWidth()
        {
            // Nothing is restored in the timeline view. In other views the collapsed flag chooses
            // between the saved width and a full collapse.
            if (ENPViewType.TimelineView != NPUIGlobals.CurrentViewType)//and not timeline
            {
                if (NPUIGlobals.WindowSettings.SourcesTreeCollapsed == false)//if not collapsed before, restore.
                {                    
                    NPUIGlobals.MainWindow.sources_column.Width = new GridLength(NPUIGlobals.WindowSettings.SourcesTreeWidth);
                }
                else//collapse-state
                {
                    this.CollapseSourceTree();

                    NPUIGlobals.MainWindow.SourcesTreeToggleButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Collapse the source tree.
        /// </summary>
        public void CollapseSourceTree()
        {           
            // MinWidth must drop to 0 first, because a column is never rendered narrower than its
            // MinWidth and would otherwise stay partly open.
            NPUIGlobals.MainWindow.sources_column.MinWidth = 0;
            NPUIGlobals.MainWindow.sources_column.Width = new GridLength(0);
            NPUIGlobals.WindowSettings.SourcesTreeCollapsed = true;
        }

        /// <summary>
        /// Restore the source tree
        /// </summary>
        public void RestoreSourceTree()
        {
            //sync the SourceTree to the album's name order
            NPDataLayerController.PopulateTreeView();
                 

            // A saved width below 25, such as 0, is raised to 25 and written back to the settings,
            // so the reopened column stays visible and can be grabbed.
            if (NPUIGlobals.WindowSettings.SourcesTreeWidth < 25)
            {
                NPUIGlobals.WindowSettings.SourcesTreeWidth = 25;
            }

            NPUIGlobals.MainWindow.sources_column.Width = new GridLength(NPUIGlobals.WindowSettings.SourcesTreeWidth);
            NPUIGlobals.WindowSettings.SourcesTreeCollapsed = false;
        }

        /// <summary>
        /// Shows or hides the source tree.
        /// </summary>
        /// <param name="bShow">If toggle button is visible.</param>
        public void ShowHideSourceTree( bool bShow )
        {
            //sync the itemtypeStyle to the enabled subview.
            NPUIGlobals.MainWindow.UpdateItemTypeFilter(false);

            //remember the old state
            bool bOldState = NPUIGlobals.WindowSettings.SourcesTreeCollapsed;
            

             NPUIGlobals.WindowSettings.SourcesTreeCollapsed = bOldState;
            
            // Hidden, not Collapsed, keeps the splitter, toggle and expander in the layout but
            // invisible. Hiding the splitter also stops SaveSourcesTreeWidth from saving the zero
            // width set below.
            Visibility switchTo = bShow ? Visibility.Visible : Visibility.Hidden;
            NPUIGlobals.MainWindow.SourcesTreeSplitter.Visibility = switchTo;
            NPUIGlobals.MainWindow.SourcesTreeToggleButton.Visibility = switchTo;
            NPUIGlobals.MainWindow.TreeExpander.Visibility = switchTo;
            
            if ( Visibility.Hidden == switchTo )
            {
               NPUIGlobals.MainWindow.sources_column.Width = new GridLength(0);
            }
            else // show sources
            {
               // Showing applies the saved width even when SourcesTreeCollapsed is true.
               // ShowMainView follows this with RestoreSourcesTreeWidth, which collapses the
               // column again in that case.
               NPUIGlobals.MainWindow.sources_column.Width = new GridLength(NPUIGlobals.WindowSettings.SourcesTreeWidth);
            }
        }

        /// <summary>
        /// Show last selected source contents.
        /// </summary>
        public void ShowLastSourceContents()
        {
            string content = NPUIGlobals.WindowSettings.CurrentSourceDir;
            string name = NPUIGlobals.WindowSettings.CurrentSourceName;

            // A null directory leaves the current source unchanged.
            if (content != null)
            {
                //sync the itemtypeStyle to the enabled subview.
                NPUIGlobals.MainWindow.UpdateItemTypeFilter(false);

                // A value wrapped in braces is treated as one or more album identifiers separated
                // by spaces; for example, "{a} {b}" splits into two. Anything else, including an
                // empty string, is treated as a folder.
                if (content.StartsWith("{") && content.EndsWith("}"))
                {
                    string[] sources = content.Split(' ');

                    if (sources.Length == 1)
                    {
                        NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Album, content, name);
                    }
                    else
                    {
                        // For several albums, the stored directory is replaced by a fixed
                        // lower-cased identifier. The original space-separated entries are still
                        // passed on as guids.
                        NPUIGlobals.WindowSettings.CurrentSourceDir = @"{11414624-bea4-48a8-b77a-a804b18736f3}".ToLower();

                        List<string> guids = new List<string>();
                        foreach (string guid in sources)
                        {
                            guids.Add(guid);
                        }

                        NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Album, guids, name, true, true);
                    }
                }
                else
                {
                    NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Folder, content, name);
                }
            }
        }

        /// <summary>
        /// Saves the tag manager docked width.
        /// </summary>
        public void SaveTagManagerDockedWidth()
        {
            bool tagManagerFloatingAndActive = false;
            
            // A floating tag manager whose window is hidden counts as not active, so its docked
            // width is still saved.
            if ( NPUIGlobals.MainWindow.TagManager.IsFloating )
            {
                tagManagerFloatingAndActive = ( NPUIGlobals.MainWindow.FloatingTagWnd.Visibility == Visibility.Visible );
            }


            if ( !NPUIGlobals.WindowSettings.TagManagerCollapsed && !tagManagerFloatingAndActive )
            {
                // Width.Value is the GridLength that was set, not the rendered ActualWidth that
                // CollapseSideBar and HideTagSideBar save.
                NPUIGlobals.WindowSettings.TagManagerDockedWidth = NPUIGlobals.MainWindow.SidebarColumn.Width.Value;
            }
        }

        /// <summary>
        /// Restores the tag manager docked width.
        /// </summary>
        public void RestoreTagManagerDockedWidth()
        {
            bool tagManagerFloatingAndActive = false;
            
            if ( NPUIGlobals.MainWindow.TagManager.IsFloating )
            {
                tagManagerFloatingAndActive = (NPUIGlobals.MainWindow.FloatingTagWnd.Visibility == Visibility.Visible);
            }


            // Nothing changes while the tag manager floats in a visible window. Otherwise the
            // collapsed flag chooses expand or collapse. ExpandSideBar already applies the saved
            // width, floored at 25 in the settings as well, so the next line sets the same value
            // again.
            if ( !NPUIGlobals.WindowSettings.TagManagerCollapsed && !tagManagerFloatingAndActive )
            {
                this.ExpandSideBar();
                NPUIGlobals.MainWindow.SidebarColumn.Width = new GridLength( NPUIGlobals.WindowSettings.TagManagerDockedWidth );
            }
            
            if ( NPUIGlobals.WindowSettings.TagManagerCollapsed && !tagManagerFloatingAndActive )
            {
                this.CollapseSideBar();
            }
        }

        /// <summary>
        /// Hides the tag sidebar.
        /// </summary>
        /// <param name="bHide">if set to <c>true</c> [b hide].</param>
        public void HideTagSideBar( bool bHide )
        {   
            // Hiding saves the rendered width only when the sidebar is not collapsed, so a
            // collapsed zero width never replaces it. Neither branch changes the
            // TagManagerCollapsed flag.
            if ( bHide )
            {
                NPUIGlobals.MainWindow.SidebarSplitter.Visibility = Visibility.Hidden;
                NPUIGlobals.MainWindow.SidebarToggleButton.Visibility = Visibility.Hidden;
                
                if (!NPUIGlobals.WindowSettings.TagManagerCollapsed)
                {
                    NPUIGlobals.WindowSettings.TagManagerDockedWidth = NPUIGlobals.MainWindow.SidebarColumn.ActualWidth;
                }

                NPUIGlobals.MainWindow.SidebarColumn.MinWidth = 0;
                NPUIGlobals.MainWindow.SidebarColumn.Width = new GridLength(0);
            }
            else
            {
                NPUIGlobals.MainWindow.SidebarSplitter.Visibility = Visibility.Visible;
                NPUIGlobals.MainWindow.SidebarToggleButton.Visibility = Visibility.Visible;

                // With MinWidth at 150, any saved width under 150 is shown at 150, while the
                // setting keeps the smaller value.
                NPUIGlobals.MainWindow.SidebarColumn.MinWidth = 150;
                NPUIGlobals.MainWindow.SidebarColumn.Width = new GridLength(NPUIGlobals.WindowSettings.TagManagerDockedWidth);
            }          
        }

        public void CollapseSideBar()
        {
            // The width must be saved before the column is zeroed below. When the sidebar is
            // already collapsed, the earlier saved width is kept.
            if (!NPUIGlobals.WindowSettings.TagManagerCollapsed)
            {
                NPUIGlobals.WindowSettings.TagManagerDockedWidth = NPUIGlobals.MainWindow.SidebarColumn.ActualWidth;
            }
            NPUIGlobals.MainWindow.SidebarColumn.MinWidth = 0;
            NPUIGlobals.MainWindow.SidebarColumn.Width = new GridLength(0);
            // Disabling the splitter stops the zero-width column from being dragged open other
            // than through ExpandSideBar.
            NPUIGlobals.MainWindow.SidebarSplitter.IsEnabled = false;
            NPUIGlobals.WindowSettings.TagManagerCollapsed = true;
        }

        public void ExpandSideBar()
        {
            if (NPUIGlobals.WindowSettings.TagManagerDockedWidth < 25)
            {
                NPUIGlobals.WindowSettings.TagManagerDockedWidth = 25;
            }

            // The tag view is repopulated on every expand. MinWidth is not restored here, so after
            // CollapseSideBar it stays 0 until HideTagSideBar(false) sets it.
            NPDataLayerController.PopulateTagView();

            NPUIGlobals.MainWindow.SidebarColumn.Width = new GridLength(NPUIGlobals.WindowSettings.TagManagerDockedWidth);
            NPUIGlobals.MainWindow.SidebarSplitter.IsEnabled = true;
            NPUIGlobals.WindowSettings.TagManagerCollapsed = false;
        }

        /// <summary>
        /// Hides the main view controls.
        /// Save sizes.
        /// </summary>
        public void HideMainView()
        {
            // Widths are saved before ShowHideSourceTree(false) zeroes the source column and hides
            // its splitter. In the other order, the splitter-visibility guard would skip saving
            // the source width. Other view types leave the source tree untouched.
            if ((ENPViewType.OrganizeView == NPUIGlobals.CurrentViewType) ||
                 (ENPViewType.MapView == NPUIGlobals.CurrentViewType))
            {
                this.SaveSourcesTreeWidth();
                this.SaveTagManagerDockedWidth();
                
                this.ShowHideSourceTree( false );
            }

            // The tag manager is hidden in both branches. The flag records whether
            // ShowMainView should show it and restore its docked width again.
            if ( NPUIGlobals.MainWindow.TagManager.IsFloating &&
                 ( NPUIGlobals.MainWindow.FloatingTagWnd.Visibility != Visibility.Visible ) )
            {
                NPUIGlobals.MainWindow.SetTagManagerVisible( true );// because window layout manager doesn't change it when it's floating
                _bTagManagerHidden = false;
            }
            else
            {
                NPUIGlobals.MainWindow.SetTagManagerVisible( true );
                _bTagManagerHidden = true;
            }
        }
        
        /// <summary>
        /// Shows the main view controls.
        /// </summary>
        public void ShowMainView()
        {
            // Showing comes before RestoreSourcesTreeWidth so the restore can collapse the column
            // again when SourcesTreeCollapsed is set.
            if ( (ENPViewType.OrganizeView == NPUIGlobals.CurrentViewType) ||

                 ( ENPViewType.MapView == NPUIGlobals.CurrentViewType ) )
            {
                this.ShowHideSourceTree( true );               
                this.RestoreSourcesTreeWidth();
            }

            // This runs only after a HideMainView that set the flag. Resetting the flag means a
            // second ShowMainView does not restore the tag manager again.
            if ( _bTagManagerHidden )
            {
                NPUIGlobals.MainWindow.SetTagManagerVisible( false );
                this.RestoreTagManagerDockedWidth();
        
                _bTagManagerHidden = false;
            }
        }

        /// <summary>
        /// Written by HideMainView, then read and cleared by ShowMainView. It starts false, so
        /// calling ShowMainView before any HideMainView leaves the tag manager alone.
        /// </summary>
        private bool _bTagManagerHidden = false;
    }
}
