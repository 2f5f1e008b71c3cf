/*
 * Draws drag-and-drop feedback over an adorned element, shifted by Left and Top. The feedback UI
 * is wrapped in a ContentPresenter, which is the adorner's only visual child, so measure and
 * arrange pass straight through to it. Setting Left or Top asks the adorner layer to update. The
 * layer then reads GetDesiredTransform again, which adds the offset after the layer's own
 * transform.
 */
namespace Nokia.NokiaPhotos.Utilities
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// The drag feedback drawn in the adorner layer over the drop target, at Left/Top from the
    /// adorned element's top-left corner.
    /// </summary>
    internal class DropPreviewAdorner : Adorner
    {
        private readonly ContentPresenter _presenter;
        private double _left;
        private double _top;

        public DropPreviewAdorner(UIElement feedbackUI, UIElement adornedElt)
            : base(adornedElt)
        {
            _presenter = new ContentPresenter();
            _presenter.Content = feedbackUI;
            // The preview sits under the mouse during a drag, and without this it would take the
            // hit tests meant for the drop target beneath it.
            IsHitTestVisible = false;
            AddVisualChild(_presenter);
        }

        public double Left
        {
            get { return _left; }
            set
            {
                _left = value;
                UpdatePosition();
            }
        }

        public double Top
        {
            get { return _top; }
            set
            {
                _top = value;
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            // Parent is null until the adorner has been added to a layer, so an offset set before
            // then just waits for the first layout.
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
            {
                // Updating the adorned element makes the layer ask this adorner for
                // GetDesiredTransform again, which is how the new offset takes effect.
                layer.Update(AdornedElement);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _presenter.Measure(constraint);
            return _presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _presenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _presenter;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The translation is applied after the base transform, so Left = 10 and Top = 20 move
            // the preview 10 right and 20 down from where the layer would put it.
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }
    }
}
