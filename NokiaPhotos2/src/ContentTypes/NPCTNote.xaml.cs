/*
 * Shows and edits the text of a note item as a WPF content control. SetTextProp loads the text
 * from the item's property set, or falls back to a resource default or an empty string, and keeps
 * that value as a snapshot in _originalTxt. Each CTTextChanged event compares the new text with
 * the snapshot and sets or clears the dirty flag. Save writes the text back and then updates or
 * adds the item in the data store. Cancel puts the snapshot back and leaves edit mode, and
 * SetEditMode takes a fresh snapshot before editing begins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LBContentTypeLib;

using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// Interaction logic for NPCTNote.xaml
    /// </summary>
    public partial class NPCTNote : NPCTTextBase, LBContentTypeLib.ILBCTEdit, INPCTCancellable, INPCTSize, INPCTMessage, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// This key and namespace pair locate the note body in the item's properties; SetTextProp
        /// reads and Save writes the same pair.
        /// </summary>
        private const string NoteTextKey = "Text";
        private const string NoteNamespaceUri = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        /// <summary>
        /// IsValid uses a strict less-than, so 65534 characters is the longest text it accepts and
        /// 65535 is rejected.
        /// </summary>
        private const int MaximumTextLength = 65535;

        private bool _isEditing = false;
        /// <summary>
        /// The baseline that every text change is compared against to decide dirtiness; SetTextProp
        /// and SetEditMode reset it and Cancel restores it.
        /// </summary>
        private string _originalTxt = "";
        private bool _dirty = false;
        	/// <summary>
        	/// Set by InitializeComponent and by Connect so the XAML is loaded at most once per
        	/// instance.
        	/// </summary>
        	private bool _contentLoaded;
		
		/// <summary>
		/// Capabilities of the implemented content type
		/// </summary>
		private static ELBCTCapability[] _arCaps = new ELBCTCapability[]
		{
			ELBCTCapability.VariableSize,
			ELBCTCapability.CanPost,
			ELBCTCapability.CanEmail,
			ELBCTCapability.ShowFullDescriptionInDetail,
			ELBCTCapability.EditDescription,
			ELBCTCapability.UserImport,
			ELBCTCapability.CanCopy,
			ELBCTCapability.CanPaste,
			ELBCTCapability.CanEdit,
		};
		
        public NPCTNote()
        {
            this.InitializeComponent();
            // This handler is what keeps _dirty and the IsDirty notification in step with the
            // text.
            this.CTTextChanged += new RoutedPropertyChangedEventHandler<string>(NPCTNote_CTTextChanged);
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        public override bool QueryCapability(int cap)
        {
        	// Answers by checking the requested capability against the static _arCaps list through
        	// the base overload.
        	return QueryCapability(cap, _arCaps);
        }

        public override string TypeName
        {
            get { return "note"; }
        }

        public override string DescriptiveName
        {
            get { return NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_NOTE"); }
        }

        protected override void SetTextProp()
        {
            // If Populate returns null, the existing _item is kept and the property lookup below
            // runs against it as is.
            var pDSItem = NPUIGlobals.ContentController.Populate(_item,
                "Item", DataStoreLib.ENPDataStorePopulateFlags.ENPDSPopulateFlags_ALL, MDataStoreUtils.DataStore);
            if (pDSItem != null)
                _item = pDSItem;

            // The stored text is used if present; otherwise the resource default string is used,
            // or an empty string when no resource loader is set.
            if (((Nokia.MPlatform.MItems.IMEnumProperty)_item.Properties).KeyExists(NoteTextKey, NoteNamespaceUri))
            {
                _originalTxt = (string)((Nokia.MPlatform.MItems.IMEnumProperty)_item.Properties)[NoteTextKey, NoteNamespaceUri];
            }
            else
            {
                if (_resourceLoader != null)
                {
                    _originalTxt = _resourceLoader.GetUIString("note_default_text");
                }
                else
                {
                    _originalTxt = "";
                }
            }
            // The snapshot is assigned before CTText, so the change handler sees the new text
            // equal to the snapshot and leaves the item clean.
            CTText = _originalTxt;
        }

        /// <summary>
        /// Query if the editable item has been changed
        /// </summary>
        public bool IsDirty 
        { 
            get 
            {
                return _dirty;
            }
        }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
        }

        public bool IsValid
        {
            get
            {
            	// For example, a text of length 100 is valid, while a text of length 65535 is not.
            	return this.CTText.Length < MaximumTextLength;
            }
        }
        
        /// <summary>
        /// Query if the editing view should be activated
        /// </summary>
        public bool ReadOnly
        { 
            set 
            {
                // ReadOnly is write-only and stores its inverse, so setting true leaves edit mode
                // and setting false enters it; either way IsEditing is announced.
                _isEditing = !value;
                OnPropertyChanged("IsEditing");                
            }
        }

        /// <summary>
        /// Save the item to the database
        /// </summary>
        public void Save()
        {
            // Only a dirty note is written to the store, but the dirty flag is cleared and
            // announced in every case.
            if (this.IsDirty)
            {
                ((Nokia.MPlatform.MItems.IMEnumProperty)(this.MItem as Nokia.MPlatform.MItems.IMItem).Properties)[NoteTextKey, NoteNamespaceUri] = this.CTText;
                // An item whose GUID is already in the data store is updated; otherwise it is
                // added, with 0 passed as the second argument.
                if (MDataStoreUtils.ItemExists((this.MItem as Nokia.MPlatform.MItems.IMItem).GUID, MDataStoreUtils.DataStore))
                {
                    NPUIGlobals.ContentController.UpdateItem(this.MItem as Nokia.MPlatform.MItems.IMItem, MDataStoreUtils.DataStore);
                }
                else
                {
                    NPUIGlobals.ContentController.AddItem(this.MItem as Nokia.MPlatform.MItems.IMItem, 0, MDataStoreUtils.DataStore);
                }

                (this.MItem as Nokia.MPlatform.MItems.IMItem).Changed = false;
            }
            _dirty = false;
            OnPropertyChanged("IsDirty");
        }

        /// <summary>
        /// Set the visualization to (note) editing mode
        /// </summary>
        public void SetEditMode()
        {
            (MItem as Nokia.MPlatform.MItems.IMItem).Changed = false;

            // Later edits count as dirty relative to the text at the moment edit mode starts, not
            // the text as first loaded.
            _originalTxt = CTText;

            // Only direct visual children are searched, so the TextBox named NoteRichTextBox must
            // sit at that level to get the caret and focus.
            int count = VisualTreeHelper.GetChildrenCount(this);
            for (int i = 0; i < count; i++)
            {
                TextBox x = VisualTreeHelper.GetChild(this, i) as TextBox;
                if (x != null && x.Name == "NoteRichTextBox")
                {
                    x.CaretIndex = x.Text.Length;
                    x.Focus();
                }
            }
            // Edit mode is switched on last, after the caret and focus are set.
            ReadOnly = false;
        }

        /// <summary>
        /// On loaded hack to enable better note tab control in metadata editing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This only acts when the control is already in edit mode as it loads; selecting all
            // the text lets typing replace the whole note.
            if( _isEditing )
            {
                int count = VisualTreeHelper.GetChildrenCount(this);
                for (int i = 0; i < count; i++)
                {
                    TextBox x = VisualTreeHelper.GetChild(this, i) as TextBox;
                    if (x != null && x.Name == "NoteRichTextBox")
                    {
                        x.CaretIndex = x.Text.Length;
                        x.SelectAll();
                        x.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// On the text changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NPCTNote_CTTextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // For example, with a snapshot of "abc", typing "abcd" marks the note dirty and
            // deleting back to "abc" clears it again; IsDirty is raised only when the flag
            // actually flips.
            if (_originalTxt != e.NewValue)
            {
                if (!_dirty)
                {
                    _dirty = true;
                    OnPropertyChanged("IsDirty");
                }
            }
            else if (_dirty)
            {
                _dirty = false;
                OnPropertyChanged("IsDirty");
            }
        }

        public void Cancel()
        {       
            // Restore the previous values & disable editing
            if (IsDirty)
            {
                // Restoring the snapshot raises CTTextChanged with a value equal to the snapshot,
                // which clears the dirty flag.
                CTText = _originalTxt;			
            }
            
            ReadOnly = true;
            
        }
        
		/// <summary>
		/// Reports the control's rendered size, which is 0 until layout has run.
		/// </summary>
		double INPCTSize.Height { get { return this.ActualHeight; } }
		double INPCTSize.Width { get { return this.ActualWidth; } }
		
    	/// <summary>
    	/// Allows for customized info message before cancelling possible changes to the user
        /// </summary>
        public string GetMessage(ENPCTMessageType type)
        {
        	// Only the save-confirmation request gets a localized message; every other message
        	// type gets an empty string.
        	switch(type)
        	{
        		case ENPCTMessageType.eMessageTypeSaveConfirmation:
        			return NPResourceUtilities.GetUIString("IDS_NOTE_SAVE_CONFIRM");
        			
        		default:
        			return string.Empty;
        			
        	}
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
            System.Uri resourceLocater = new System.Uri("/NokiaPhotos2;component/contenttypes/npctnote.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
		internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
			// Binds the named handler method to this instance for the given delegate type.
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}
        
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			// No named elements are wired here; the only effect is to mark the content as loaded.
			this._contentLoaded = true;
		}
    }
}
