using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

using LBContentTypeLib;
using LBResourceLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.PCFramework.UI.Windows;
using LBContentTypeUILib;
using NPCOMUtilityObjectsLib;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// EventArgs holding information about the play progress
    /// </summary>
    public class PlayProgressEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Plain values filled in by the sender. Total and Current are in seconds.
        /// </summary>
        private double total;
        private double current;
        /// <summary>
        /// Set only by the MediaEnded report, so listeners can tell the end of playback apart from
        /// a regular tick.
        /// </summary>
        private bool isended;
        /// <summary>
        /// Constructor used to contruct the EventArgs with given event and source element
        /// </summary>	
        /// <param name="routedEvent">RoutedEvent instance which triggers event handler</param>
        /// <param name="source">Element cause this event firing</param>
        public PlayProgressEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        /// <summary>
        /// The play progress change event args carry the current position
        /// </summary>
        public double Current
        {
            get { return current; }
            set { current = value; }

        }
        /// <summary>
        /// The play progress event args carry the total length
        /// </summary>
        public double Total
        {
            get { return total; }
            set { total = value; }
        }

        /// <summary>
        /// The play progress event args carry the play is ended or not
        /// </summary>
        public bool IsEnded
        {
            get { return isended; }
            set { isended = value; }
        }
    }
}
