/*
 * Holds a clip's width, height and x/y position as plain mutable doubles. Clone copies all four
 * values into a new instance, so changes to the copy do not reach the original.
 */
using System.Windows;

namespace ElteVia
{
    public class ClipData
    {
        public ClipData(double width, double height, double xpos, double ypos)
        {
            _width = width;
            _height = height;
            _xpos = xpos;
            _ypos = ypos;
        }

        /// <summary>
        /// Goes through the properties rather than the fields, so the copy gets the same values the
        /// getters return.
        /// </summary>
        public ClipData Clone()
        {
            return new ClipData(Width, Height, xPos, yPos);
        }

        double _width;
        double _height;

        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        #region position

        double _xpos;
        double _ypos;

        public double xPos
        {
            get { return _xpos; }
            set { _xpos = value; }
        }

        public double yPos
        {
            get { return _ypos; }
            set { _ypos = value; }
        }

        #endregion
    }
}
