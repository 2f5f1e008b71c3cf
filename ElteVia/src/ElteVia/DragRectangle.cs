/*
 * Lets the user move and resize a rectangle laid over an image panel by dragging its stroke edges,
 * its corners or a separate ellipse handle, and converts the rectangle's margins to and from
 * panel-relative clip fractions. The host forwards mouse events: MouseLeftButtonDown picks a drag
 * mode from where the pointer hit, MouseMove only updates cursors, and MouseLeftButtonUp clears
 * the mode. ModifyRect applies movement deltas to the margins only while a mode is set, so it must
 * follow a button-down. All geometry is held in the rectangle's Margin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;

namespace ElteVia
{
	// Because Rectangle shapes don't have a child Adorner, you have to handle your own hit testing
	// to see if the mouse is within hitting test distance of one of the rectangle edges.
	public class DragRectangle
	{
		private Rectangle _rc;
		/// <summary>
		/// Set on left-button down and reset to eNone on left-button up; ModifyRect does nothing
		/// while it is eNone.
		/// </summary>
		private DragMode _dragMode = DragMode.eNone;

		private enum DragMode
		{
			eTop,
			eBotom,
			eLeft,
			eRight,
			eTopLeft,
			eTopRight,
			eBottomLeft,
			eBottomRight,
			eMiddle,
			eCenter,
			eNone
		} 

		/// <summary>
		/// Last border sizes passed to BorderChanged, kept so each later call shifts the margins
		/// only by the difference.
		/// </summary>
		private double _xBorder = 0.0;
		private double _yBorder = 0.0;
		private StackPanel _imagePanel;
		private Image _image;
		private Ellipse _el;
		public DragRectangle(StackPanel imagePanel, Image image, Rectangle rc, Ellipse el)
		{
			_imagePanel = imagePanel;
			_image = image;
			_rc = rc;
			_el = el;
		}
		/// <summary>
		/// Divides size and left/top margin by the panel's actual size; for a 400x300 panel and a
		/// 200x150 rectangle at margin 40,30 this gives Width 0.5, Height 0.5, xPos 0.1, yPos 0.1.
		/// Leaves clipData untouched while the panel has no size yet.
		/// </summary>
		public void GetClipData(ClipData clipData)
		{
			if (_imagePanel.ActualHeight > 0 && _imagePanel.ActualWidth > 0)
			{
				clipData.Width = _rc.ActualWidth / _imagePanel.ActualWidth;
				clipData.Height = _rc.ActualHeight / _imagePanel.ActualHeight;
				clipData.xPos = _rc.Margin.Left / _imagePanel.ActualWidth;
				clipData.yPos = _rc.Margin.Top / _imagePanel.ActualHeight;
			}
		}
		/// <summary>
		/// Inverse of GetClipData: the right and bottom margins take what is left of the panel
		/// after the left/top offset and the clip size, so the 0.5/0.1 example on a 400x300 panel
		/// yields margins 40, 30, 160, 120.
		/// </summary>
		public void UpdateClipRegions(ClipData clipData)
		{
			if (_imagePanel.ActualHeight > 0 && _imagePanel.ActualWidth > 0)
			{
				Thickness thick = new Thickness();
				thick.Left = clipData.xPos * _imagePanel.ActualWidth;
				thick.Top = clipData.yPos * _imagePanel.ActualHeight;
				thick.Right = _imagePanel.ActualWidth - clipData.Width * _imagePanel.ActualWidth - thick.Left;
				thick.Bottom = _imagePanel.ActualHeight - clipData.Height * _imagePanel.ActualHeight - thick.Top;
				_rc.Margin = thick;
			}
		}


		public void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition(_rc);
			_dragMode = GetDragMode(sender, pt);
		}

		/// <summary>
		/// Hit is in the rectangle's own coordinates; a point counts as border only strictly within
		/// StrokeThickness of an edge. The sender must be exactly a Rectangle or Ellipse type and
		/// the same instance this object holds, otherwise eNone is returned.
		/// </summary>
		private DragMode GetDragMode(object sender, Point hit)
		{
			DragMode dragModelocal = DragMode.eNone;

			if (typeof(Rectangle) == sender.GetType())
			{
				Rectangle rcLocal = (Rectangle)sender;
				if (rcLocal == _rc)
				{
					bool bLeft = false;
					bool bRight = false;
					bool bTop = false;
					bool bBottom = false;

					double borderThick = _rc.StrokeThickness;
					if (hit.X > 0 && hit.X < _rc.StrokeThickness)
					{
						bLeft = true;
					}
					if (hit.X > _rc.ActualWidth - borderThick && hit.X < _rc.ActualWidth)
					{
						bRight = true;
					}
					if (hit.Y > 0 && hit.Y < borderThick)
					{
						bTop = true;
					}
					if (hit.Y > _rc.ActualHeight - borderThick && hit.Y < _rc.ActualHeight)
					{
						bBottom = true;
					}

					// Corners are tested before single edges so a hit in both bands wins the
					// corner: with width 100 and stroke 4, (98, 2) gives eTopRight while (2, 50)
					// gives eLeft.
					if (bLeft && bTop != false)
					{
						dragModelocal = DragMode.eTopLeft;
					}
					else if (bLeft && bBottom != false)
					{
						dragModelocal = DragMode.eBottomLeft;
					}
					else if (bRight && bTop != false)
					{
						dragModelocal = DragMode.eTopRight;
					}
					else if (bRight && bBottom != false)
					{
						dragModelocal = DragMode.eBottomRight;
					}
					else if (bRight)
					{
						dragModelocal = DragMode.eRight;
					}
					else if (bLeft)
					{
						dragModelocal = DragMode.eLeft;
					}
					else if (bTop)
					{
						dragModelocal = DragMode.eTop;
					}
					else if (bBottom)
					{
						dragModelocal = DragMode.eBotom;
					}
				}
			}

			if (typeof(Ellipse) == sender.GetType())
			{
				Ellipse elLocal = (Ellipse)sender;
				if (elLocal == _el)
				{
					dragModelocal = DragMode.eCenter;
				}
			}
			return dragModelocal; 
}

		public void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_dragMode = DragMode.eNone;
		}

		/// <summary>
		/// Recomputes the mode from the current pointer whether or not a button is held, and only
		/// changes cursors; the ellipse gets its cursor for eCenter, every other mode sets the
		/// rectangle's.
		/// </summary>
		public void MouseMove(object sender, MouseEventArgs e)
		{
			Point pt = e.GetPosition(_rc);

			DragMode theDragCursor = GetDragMode(sender, pt);

			switch (theDragCursor)
			{
				case DragMode.eLeft:
					{
						_rc.Cursor = Cursors.SizeWE;
					}
					break;

				case DragMode.eRight:
					{
						_rc.Cursor = Cursors.SizeWE;
					}
					break;

				case DragMode.eBotom:
					{
						_rc.Cursor = Cursors.SizeNS;
					}
					break;

				case DragMode.eTop:
					{
						_rc.Cursor = Cursors.SizeNS;
					}
					break;

				case DragMode.eTopLeft:
					{
						_rc.Cursor = Cursors.SizeNWSE;
					}
					break;

				case DragMode.eTopRight:
					{
						_rc.Cursor = Cursors.SizeNESW;
					}
					break;

				case DragMode.eBottomLeft:
					{
						_rc.Cursor = Cursors.SizeNESW;

					}
					break;

				case DragMode.eBottomRight:
					{
						_rc.Cursor = Cursors.SizeNWSE;
					}
					break;

				case DragMode.eCenter:
					{
						_el.Cursor = Cursors.SizeAll;
					}
					break;

				default:
					{
						_rc.Cursor = Cursors.Arrow;
					}
					break;
			}
		}

		/// <summary>
		/// On the first call the full border is added, since the stored values start at 0; going
		/// from 10 to 4 then moves every margin by -6.
		/// </summary>
		public void BorderChanged(double xBorder, double yBorder)
		{
			Thickness thick = _rc.Margin;

			thick.Left += xBorder - _xBorder;
			thick.Right += xBorder - _xBorder;
			thick.Top += yBorder - _yBorder;
			thick.Bottom += yBorder - _yBorder;

			_xBorder = xBorder;
			_yBorder = yBorder;

			_rc.Margin = thick;
		}


		public void ModifyRect(double xDiff, double yDiff)
		{
			if (_dragMode != DragMode.eNone)
			{
				//
				// Grab the values of the current marker.
				//
				Thickness thickLocal = _rc.Margin;
				double xDiffLocal = xDiff;
				double yDiffLocal = yDiff;
				// Height-to-width ratio used to resize the other axis along with an edge drag.
				double heightOverWidth = .75;

				Thickness thickSave = new Thickness(_rc.Margin.Left, _rc.Margin.Top, _rc.Margin.Right, _rc.Margin.Bottom);

				// Corner drags use the mean of both deltas, each taken in the corner's outward
				// direction, so one axis cannot outrun the other.
				double avg = (xDiff + yDiff) / 2;
				switch (_dragMode)
				{
					// Edge drags change the dragged margin by the delta and split the matching
					// change over the two side margins, so with xDiff 8 width grows by 8 and
					// height by 6 around the centre.
					case DragMode.eLeft:
						{
							thickLocal.Left -= xDiff;
							thickLocal.Top -= xDiff * heightOverWidth / 2;
							thickLocal.Bottom -= xDiff * heightOverWidth / 2;
						}
						break;

					case DragMode.eRight:
						{
							thickLocal.Right += xDiff;
							thickLocal.Top += xDiff * heightOverWidth / 2;
							thickLocal.Bottom += xDiff * heightOverWidth / 2;
						}
						break;
						
					case DragMode.eBotom:
						{
							thickLocal.Bottom += yDiff;
							thickLocal.Left += yDiff / heightOverWidth / 2;
							thickLocal.Right += yDiff / heightOverWidth / 2;
						}
						break;

					case DragMode.eTop:
						{
							thickLocal.Top -= yDiff;
							thickLocal.Left -= yDiff / heightOverWidth / 2;
							thickLocal.Right -= yDiff / heightOverWidth/ 2;
						}
						break;

					// Only the two margins at the dragged corner change, so the opposite corner
					// stays fixed; with xDiff 4 and yDiff 8, avg is 6, Left drops by 6 and Top by
					// 4.5.
					case DragMode.eTopLeft:
						{
							thickLocal.Left -= avg;
							thickLocal.Top -= avg * heightOverWidth;
						}
						break;

					case DragMode.eBottomRight:
						{
							thickLocal.Right += avg;
							thickLocal.Bottom += avg * heightOverWidth;
						}
						break;

					// These two corners use half the difference of the deltas instead of avg, as
					// one delta points against the corner's outward direction.
					case DragMode.eBottomLeft:
						{
							thickLocal.Left -= (xDiff - yDiff) / 2;
							thickLocal.Bottom -= (xDiff - yDiff) / 2 * heightOverWidth;
						}
						break;

					case DragMode.eTopRight:
						{
							thickLocal.Top -= (yDiff - xDiff) / 2 * heightOverWidth;
							thickLocal.Right -= (yDiff - xDiff) / 2;
						}
						break;

					// Left and right change by opposite amounts, as do top and bottom, so the
					// rectangle moves without resizing.
					case DragMode.eCenter:
						{
							thickLocal.Left -= xDiffLocal;
							thickLocal.Right += xDiffLocal;
							thickLocal.Bottom += yDiffLocal;
							thickLocal.Top -= yDiffLocal;
						}
						break;

					default:
						{
						}
						break;
				}


				// The whole change is dropped unless it keeps more than 6 units of margin on every
				// side.
				if (thickLocal.Left > 6 && thickLocal.Right > 6 && thickLocal.Top > 6 && thickLocal.Bottom > 6)
				{
					_rc.Margin = thickLocal;
				}

				// If the rectangle is already no larger than StrokeThickness times the corner
				// radius on either axis, any change that grew a margin, which shrinks that side,
				// is undone by restoring the saved margins.
				if (_rc.ActualWidth <= _rc.StrokeThickness * _rc.RadiusX || _rc.ActualHeight <= _rc.StrokeThickness * _rc.RadiusY)
				{
					if (thickSave.Left < thickLocal.Left || thickSave.Top < thickLocal.Top || thickSave.Right < thickLocal.Right || thickSave.Bottom < thickLocal.Bottom)
					{
						_rc.Margin = thickSave;
					}
				}

			}
		}
	}
}
