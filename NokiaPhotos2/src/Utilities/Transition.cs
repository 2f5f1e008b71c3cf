using System;
using System.Windows;
using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// An animated change of a TransitionPresenter from its old content to its new one. The
    /// transition runs for Duration with the given acceleration and deceleration; when it is
    /// done it calls EndTransition, and the presenter then shows only the new content.
    /// </summary>
    public abstract class Transition : DependencyObject
    {
        private Duration _duration = new Duration(TimeSpan.FromSeconds(1));
        private bool _isNewContentTopmost = true;

        public Duration Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public double AccelerationRatio { get; set; }

        public double DecelerationRatio { get; set; }

        /// <summary>
        /// Whether the new content lies above the old one while both show.
        /// </summary>
        public bool IsNewContentTopmost
        {
            get { return _isNewContentTopmost; }
            set { _isNewContentTopmost = value; }
        }

        /// <summary>
        /// Starts the change; oldContent is null when the presenter had no content. The
        /// transition may lay its own visual over both (see TransitionPresenter.ShowOverlay).
        /// </summary>
        protected internal abstract void BeginTransition(TransitionPresenter presenter, ContentPresenter oldContent, ContentPresenter newContent);

        protected void EndTransition(TransitionPresenter presenter, UIElement overlay)
        {
            presenter.OnTransitionCompleted(overlay);
        }
    }
}
