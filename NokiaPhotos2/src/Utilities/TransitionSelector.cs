using System.Windows;

namespace Nokia.NokiaPhotos.Utilities
{
    public class TransitionSelector : DependencyObject
    {
        /// <summary>
        /// Selects which transition should be used for the given transition.
        /// </summary>
        public virtual Transition SelectTransition(object oldContent, object newContent)
        {
            // The base selector returns null for every change; subclasses override it to choose a
            // transition from the old and new content.
            return null;
        }
    }
}
