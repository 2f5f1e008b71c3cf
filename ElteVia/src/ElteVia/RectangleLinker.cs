/*
 * Draws arrows between the matching corners or the centres of two rectangles placed inside a
 * panel, and puts two ellipses on the same margin boxes. Every endpoint comes from the rectangles'
 * Margin values, read as distances from the panel's edges, plus the panel's ActualWidth and
 * ActualHeight. The constructor stores the shapes, sets the arrowhead size and runs Update once in
 * manual mode. Update must be called again whenever a rectangle's margin, its stroke or the
 * panel's size changes. The panel size reads as zero until WPF has laid the panel out, so a first
 * pass can place the right and bottom ends wrongly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ElteVia
{
    public class RectangleLinker
    {
 
        private Rectangle _rc1;
        private Rectangle _rc2;
        private StackPanel _imagePanel;
        private Image _image;
		
		private Arrow _lineTopLeft;
		private Arrow _lineTopRight;
		private Arrow _lineBottomLeft;
		private Arrow _lineBottomRight;
		private Arrow _lineMiddle;
		
		private Ellipse _ellipseFrom;	
		private Ellipse _ellipseTo;	
	
        public RectangleLinker(
			StackPanel imagePanel, 
			Image image,
			Rectangle rc1, 
			Rectangle rc2, 
			
			Arrow lineTopLeft,
			Arrow lineTopRight,
			Arrow lineBottomLeft,
			Arrow lineBottomRight,
			Arrow lineMiddle,
			Ellipse elFrom,
			Ellipse elTo
		)
        {
            _rc1 = rc1;
            _rc2 = rc2;
            _imagePanel = imagePanel;
            _image = image;
			
			_lineTopLeft = lineTopLeft;
			_lineTopRight = lineTopRight;
			_lineBottomLeft = lineBottomLeft;
			_lineBottomRight = lineBottomRight;
			_lineMiddle = lineMiddle;
			
			_ellipseFrom = elFrom;
			_ellipseTo = elTo;
			
			_lineTopLeft.HeadHeight = 5;
			_lineTopLeft.HeadWidth = 5;
			_lineTopRight.HeadHeight = 5;
			_lineTopRight.HeadWidth = 5;
			_lineBottomLeft.HeadHeight = 5;
			_lineBottomLeft.HeadWidth = 5;
			_lineBottomRight.HeadHeight = 5;
			_lineBottomRight.HeadWidth = 5;
			_lineMiddle.HeadHeight = 5;
			_lineMiddle.HeadWidth = 5;
			
            // Positions and visibility are set at once, but they depend on the panel's layout size
            // at this moment.
            Update( true );
        }
				
		
        /// <summary>
        /// Only the rectangles' margins and the panel size are read; nothing is cached between
        /// calls.
        /// </summary>
        public void  Update( bool bManualMode )
        {
            // Each corner point is offset by half of rc1's stroke so it sits on the stroke's
            // centre line; rc2 uses rc1's thickness too.
            double lineThickness = _rc1.StrokeThickness;

            
            _lineTopLeft.X1 = _rc1.Margin.Left+lineThickness/2;
            _lineTopLeft.Y1 = _rc1.Margin.Top+lineThickness/2;

            _lineTopLeft.X2 = _rc2.Margin.Left+lineThickness/2;
            _lineTopLeft.Y2 = _rc2.Margin.Top+lineThickness/2;
				
            // A right edge is measured from the panel's width: with width 200, Margin.Right 20 and
            // thickness 2, X = 200 - (20 + 1) = 179.
            _lineTopRight.X1 = _imagePanel.ActualWidth-(_rc1.Margin.Right+lineThickness/2);
            _lineTopRight.Y1 = _rc1.Margin.Top+lineThickness/2;

            _lineTopRight.X2 = _imagePanel.ActualWidth - ( _rc2.Margin.Right + lineThickness / 2 );
            _lineTopRight.Y2 = _rc2.Margin.Top+lineThickness/2;
				
            _lineBottomLeft.X1 = _rc1.Margin.Left+lineThickness/2;
            _lineBottomLeft.Y1 = _imagePanel.ActualHeight - (_rc1.Margin.Bottom+lineThickness/2);

            _lineBottomLeft.X2 = _rc2.Margin.Left+lineThickness/2;
            _lineBottomLeft.Y2 = _imagePanel.ActualHeight - (_rc2.Margin.Bottom+ lineThickness/2);	
						
            _lineBottomRight.X1 = _imagePanel.ActualWidth-(_rc1.Margin.Right+lineThickness/2);
            _lineBottomRight.Y1 = _imagePanel.ActualHeight - ( _rc1.Margin.Bottom + lineThickness / 2 );

            _lineBottomRight.X2 = _imagePanel.ActualWidth - ( _rc2.Margin.Right + lineThickness / 2 );
            _lineBottomRight.Y2 = _imagePanel.ActualHeight - ( _rc2.Margin.Bottom + lineThickness / 2 );

			// The middle arrow runs from the centre of rc1 to the centre of rc2, taken halfway
			// between the computed corners.
			_lineMiddle.X1 = _lineTopLeft.X1 + (_lineTopRight.X1 - _lineTopLeft.X1) / 2;
			_lineMiddle.Y1 = _lineTopLeft.Y1 + (_lineBottomLeft.Y1 - _lineTopLeft.Y1) / 2;
			_lineMiddle.X2 = _lineTopLeft.X2 + (_lineTopRight.X2 - _lineTopLeft.X2) / 2;
			_lineMiddle.Y2 = _lineTopLeft.Y2 + (_lineBottomLeft.Y2 - _lineTopLeft.Y2) / 2;

			// Holds when rc1 lies strictly inside rc2. Each corner arrow's end on rc2 then moves 4
			// units diagonally toward rc2's interior.
			if( _rc1.Margin.Left > _rc2.Margin.Left && _rc1.Margin.Top > _rc2.Margin.Top && _rc1.Margin.Bottom > _rc2.Margin.Bottom && _rc1.Margin.Right > _rc2.Margin.Right )
			{
				_lineTopLeft.X2 += 4;
				_lineTopLeft.Y2 += 4;
				_lineTopRight.X2 -= 4;
				_lineTopRight.Y2 += 4;
				_lineBottomLeft.X2 += 4;
				_lineBottomLeft.Y2 -= 4;
				_lineBottomRight.X2 -= 4;
				_lineBottomRight.Y2 -= 4;
			}

			// Each ellipse takes its rectangle's margin, so it fills the same box.
			_ellipseFrom.Margin = _rc1.Margin;
			_ellipseTo.Margin = _rc2.Margin;
			
			if( bManualMode )
			{
				// Because && binds tighter than ||, this is true only when one rectangle is
				// strictly nested in the other on all four sides. Touching, equal or partly
				// overlapping edges fall to the else branch, which shows only the centre arrow.
				if( _rc1.Margin.Left < _rc2.Margin.Left && 
				  _rc1.Margin.Top < _rc2.Margin.Top && 
				  _rc1.Margin.Bottom < _rc2.Margin.Bottom && 
				  _rc1.Margin.Right < _rc2.Margin.Right ||
			  	  _rc1.Margin.Left > _rc2.Margin.Left && 
				  _rc1.Margin.Top > _rc2.Margin.Top && 
				  _rc1.Margin.Bottom > _rc2.Margin.Bottom && 
				  _rc1.Margin.Right > _rc2.Margin.Right )
				{
					_lineTopLeft.Visibility = Visibility.Visible;
					_lineTopRight.Visibility = Visibility.Visible;
					_lineBottomLeft.Visibility = Visibility.Visible;
					_lineBottomRight.Visibility = Visibility.Visible;
					_lineMiddle.Visibility = Visibility.Hidden;
				}
				else
				{
					_lineTopLeft.Visibility = Visibility.Hidden;
					_lineTopRight.Visibility = Visibility.Hidden;
					_lineBottomLeft.Visibility = Visibility.Hidden;
					_lineBottomRight.Visibility = Visibility.Hidden;
					_lineMiddle.Visibility = Visibility.Visible;				
				}
			}
			else
			{
				// When manual mode is off, every arrow is hidden, but the coordinates and ellipse
				// margins above are still updated.
				_lineTopLeft.Visibility = Visibility.Hidden;
				_lineTopRight.Visibility = Visibility.Hidden;
				_lineBottomLeft.Visibility = Visibility.Hidden;
				_lineBottomRight.Visibility = Visibility.Hidden;
				_lineMiddle.Visibility = Visibility.Hidden;					
			}
        }

    }
}
