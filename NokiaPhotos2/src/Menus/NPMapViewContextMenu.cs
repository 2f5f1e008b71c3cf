/*
 * Connects a map-view context menu control to its XAML markup. The constructor calls
 * InitializeComponent, which loads the XAML resource once. During that load, WPF calls Connect
 * with an id for each named element, and Connect stores the element in the matching field. Until
 * loading has run, every element field is null, so code must not touch the menu items before
 * construction finishes.
 */
#pragma warning disable 1591

namespace Nokia.NokiaPhotos.Menus {
    
    
    /// <summary>
    /// NPMapViewContextMenu
    /// </summary>
    public class NPMapViewContextMenu : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 15 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        /// <summary>
        /// Each element field is filled by Connect under a fixed id; this one is id 1. The
        /// surrounding #line directives point errors and debugging at the element's line in the
        /// XAML file.
        /// </summary>
        internal System.Windows.Controls.MenuItem SaveLocationMenu;
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem OpenInItemViewMenu;
        #line default
        #line hidden
        
        
        #line 28 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem SlideShowMenu;
        #line default
        #line hidden
        
        
        #line 36 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        /// <summary>
        /// Separators are typed as Separator, not MenuItem, so Connect casts ids 4 and 7 to
        /// Separator.
        /// </summary>
        internal System.Windows.Controls.Separator PlaySeparator;
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem AddToAlbumMenu;
        #line default
        #line hidden
        
        
        #line 46 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem RemoveFromAlbumMenu;
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.Separator NetworkAreaSeparator;
        #line default
        #line hidden
        
        
        #line 59 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem ShowItemInViewMenu;
        #line default
        #line hidden
        
        
        #line 71 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem ShowItemInViewMenu2;
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem OpenWithSubMenu;
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        internal System.Windows.Controls.MenuItem SelectToPhone;
        #line default
        #line hidden
        
        
        #line 183 "..\..\..\Menus\NPMapViewContextMenu.xaml"
        /// <summary>
        /// RemoveFromToPhone is the last connected element, id 12.
        /// </summary>
        internal System.Windows.Controls.MenuItem RemoveFromToPhone;
        #line default
        #line hidden
        
        /// <summary>
        /// Guards InitializeComponent so that the XAML is loaded into this instance at most once.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// Loading here means all named menu items exist as soon as the object is constructed.
        /// </summary>
        public NPMapViewContextMenu() {
            InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/NokiaPhotos2;component/menus/npmapviewcontextmenu.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Menus\NPMapViewContextMenu.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// LoadComponent calls this once per named element, passing that element's id. Ids 1 to 12
        /// map in order onto the twelve fields; for example, id 9 stores the element in
        /// ShowItemInViewMenu2. If the element's type does not match its field's type, the cast
        /// throws InvalidCastException.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Each known id assigns its field and returns at once, so only an unknown id runs past
            // the switch.
            switch (connectionId)
            {
            case 1:
            this.SaveLocationMenu = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 2:
            this.OpenInItemViewMenu = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 3:
            this.SlideShowMenu = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 4:
            this.PlaySeparator = ((System.Windows.Controls.Separator)(target));
            return;
            case 5:
            this.AddToAlbumMenu = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 6:
            this.RemoveFromAlbumMenu = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 7:
            this.NetworkAreaSeparator = ((System.Windows.Controls.Separator)(target));
            return;
            case 8:
            this.ShowItemInViewMenu = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 9:
            this.ShowItemInViewMenu2 = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 10:
            this.OpenWithSubMenu = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 11:
            this.SelectToPhone = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 12:
            this.RemoveFromToPhone = ((System.Windows.Controls.MenuItem)(target));
            return;
            }
            // An id outside 1 to 12 assigns no field and only sets the loaded flag, which
            // InitializeComponent has already set before loading.
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
