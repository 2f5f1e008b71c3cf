/*
 * Picks the list-item style for each object. A flipped container gets the flipped style; otherwise
 * IsVideo chooses between the video and default styles. Each style is looked up from the organize
 * page's resources on first use and cached in static fields shared by all selector instances.
 */
using System.Windows.Controls;
using System.Windows;

namespace Nokia.NokiaPhotos
{
    public class NPListViewItemStyleSelector : StyleSelector
    {
        static Style _videoStyle = null;
        static Style _defaultStyle = null;
        static Style _flippedStyle = null;

        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style selectedStyle = null;

            // The item is cast to NPObjectContainer; the flip check below runs after this choice
            // and overrides it.
            if ((item as Nokia.NokiaPhotos.Data.NPObjectContainer).IsVideo)
            {
                if (_videoStyle == null)
                    _videoStyle = NPUIGlobals.PageOrganise.FindResource("ObjectsListItemVideoStyle") as Style;

                selectedStyle = _videoStyle;
            }
            else
            {
                if (_defaultStyle == null)
                    _defaultStyle = NPUIGlobals.PageOrganise.FindResource("ObjectsListItemDefaultStyle") as Style;

                selectedStyle = _defaultStyle;
            }

            // Flip takes priority, so a flipped video uses the flipped style, not the video style.
            if ((item as Nokia.NokiaPhotos.Data.NPObjectContainer).Flip)
            {
                if (_flippedStyle == null)
                    _flippedStyle = NPUIGlobals.PageOrganise.FindResource("FlippedListItemStyle") as Style;

                selectedStyle = _flippedStyle;
            }

            return selectedStyle;
        }

    }
}
