/*
 * Backs a status panel that shows a text status, a progress percentage and a preview image, all
 * exposed as dependency properties for binding. Setting CurrentItem asks NPThumbnailController for
 * that item's thumbnail and withdraws the request for the item it replaces. The ThumbPopulated
 * callback then copies any thumbnail that arrives into CurrentPreview. The cancel button goes
 * through Cancel to whichever controller was handed in via Owner, and Clear resets every displayed
 * value along with the recorded GUIDs.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Nokia.MPlatform.MItems;

#endregion

namespace Nokia.NokiaPhotos.Controls
{
	public partial class NPStatusControl : System.Windows.Controls.UserControl
    {
		public enum ENPStatusControlType
		{
			Simple,
			Progress,
			ProgressNoPreviewNoCancel
		}

		//use this to retrieve parameters passed from outside
		private object owner = null;
		private IMItem currentItemObj = null;
		/// <summary>
		/// Holds the dispatcher of the thread that constructs the control.
		/// </summary>
		private System.Windows.Threading.Dispatcher uiDispatcher = null;
		/// <summary>
		/// Created lazily by AddGuid and dropped by Clear; it holds, in order, the GUID of each
		/// item the CurrentItem setter accepts.
		/// </summary>
		private ArrayList guidList = null;
		public NPStatusControl()
		{
			CurrentPreview = null;
			InitializeComponent();
			uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
		}

		public void Init()
		{}


		#region dependency properties

		public static readonly DependencyProperty StatusProperty =
			DependencyProperty.Register("Status",
										typeof(String),
										typeof(NPStatusControl)
										);

		public String Status
		{
			get { return (String)GetValue(StatusProperty); }
			set { SetValue(StatusProperty, value); }
		}

		public static readonly DependencyProperty TypeProperty =
			DependencyProperty.Register("Type",
										typeof(ENPStatusControlType),
										typeof(NPStatusControl)
										);

		public ENPStatusControlType Type
		{
			get { return (ENPStatusControlType)GetValue(TypeProperty); }
			set { SetValue(TypeProperty, value); }
		}


		public static readonly DependencyProperty ProgressPercentProperty =
			DependencyProperty.Register("ProgressPercent",
										typeof(double),
										typeof(NPStatusControl)
										);

		public double ProgressPercent
		{
			// The getter passes the stored double through Convert.ToInt32, so it reads back as a
			// whole number rounded to nearest; for example, 42.6 is returned as 43.
			get { return Convert.ToInt32(GetValue(ProgressPercentProperty)); }
			set { SetValue(ProgressPercentProperty, value); }
		}


		public static readonly DependencyProperty CurrentPreviewProperty =
			DependencyProperty.Register("CurrentPreview",
										typeof(BitmapSource),
										typeof(NPStatusControl)
										);

		public BitmapSource CurrentPreview
		{
			get { return (BitmapSource)GetValue(CurrentPreviewProperty); }
			set { SetValue(CurrentPreviewProperty, value); }
		}
		#endregion
        

		#region methods
		/// <summary>
		/// Write-only; Cancel checks the runtime type of this value, so a null or unrecognised
		/// owner makes cancelling do nothing.
		/// </summary>
		public object Owner
		{
			set { this.owner = value; }
		}


		/// <summary>
		/// A null thumbnail leaves the current preview in place rather than blanking it.
		/// </summary>
		public void SetPreview(NPObject obj)
		{
			if (obj.Thumbnail != null)
			{
                CurrentPreview = obj.Thumbnail;
            }
        }

        public IMItem CurrentItem
        {
            get
            {
                return this.currentItemObj;
            }

            // With item A current, setting B withdraws A's pending thumbnail request, stores B,
            // records B's GUID and requests B's thumbnail. Setting A again while A is current does
            // nothing. Setting null withdraws A's request and clears the item without touching
            // CurrentPreview.
            set
            {
                // remove callback if any
                if (this.currentItemObj != null && (value == null || value.GUID != this.currentItemObj.GUID))
                {
                    Nokia.NokiaPhotos.Controllers.NPThumbnailController.RemoveThumbToBePopulated(this.currentItemObj.GUID);
                }

                if (value == null)
                {
                    this.currentItemObj = null;
                    return;
                }

                // only act when a different item is set
                if (this.currentItemObj == null || value.GUID != this.currentItemObj.GUID)
                {
                    // register callback for thumbnail
                    this.currentItemObj = value;
                    NPObject obj = new NPObject(value);
                    AddGuid(value.GUID);
                    Nokia.NokiaPhotos.Controllers.NPThumbnailController.ThumbPopulatedCallback callback = new Nokia.NokiaPhotos.Controllers.NPThumbnailController.ThumbPopulatedCallback(ThumbPopulated);
                    Nokia.NokiaPhotos.Controllers.NPThumbnailController.PopulateThumbnail(obj, callback);
                }
            }
        }

        /// <summary>
        /// Runs when NPThumbnailController reports a requested thumbnail; like SetPreview, it
        /// ignores a null thumbnail.
        /// </summary>
        private void ThumbPopulated(NPObject obj)
        {
            if (obj.Thumbnail != null)
            {
                CurrentPreview = obj.Thumbnail;
            }
        }

        public void Clear()
        {
            // Goes through the setter first so the pending thumbnail request for the old item is
            // withdrawn before the preview is blanked.
            CurrentItem = null;
            ProgressPercent = 0;
            Status = String.Empty;
            CurrentPreview = null;
            this.guidList = null;
        }

                
        	
		/// <summary>
		/// The checks are independent if statements rather than else-ifs, and each calls the cancel
		/// method of the matching controller type.
		/// </summary>
		public void Cancel()
		{
			if (owner is NPSyncController)
			{
				(owner as NPSyncController).CancelSync();
			}
			if(owner is NPFileImportController)
			{
				(owner as NPFileImportController).CancelSynching();
			}
			if (owner is NPBrowseRDSController)
			{
				(owner as NPBrowseRDSController).CancelAsync();
			}
		}


        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Cancel();
        }


		private void AddGuid(String guid)
		{
			if (this.guidList == null)
			{
				guidList = new ArrayList();
			}
			this.guidList.Add(guid);
		}

		/// <summary>
		/// Removes only the first matching GUID and returns at once, so the foreach never continues
		/// over the modified list. Returns false when the list is null or holds no match.
		/// </summary>
		private bool RemoveGuid(String guid)
		{
			if (this.guidList == null)
			{
				return false;
			}
			foreach (String item in this.guidList)
			{
				if (item == guid)
				{
					this.guidList.Remove(item);
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
