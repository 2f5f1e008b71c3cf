using System.Windows;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// MapFinder/MapNavigator MoveTo: move the map to GeoLocation (latitude, longitude) at Scale,
    /// or, while the joystick is dragged, towards PointTo.
    /// </summary>
    public class MoveToEventArgs : RoutedEventArgs
    {
        public MoveToEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public Point GeoLocation { get; set; }
        public Point PointTo { get; set; }
        public uint Scale { get; set; }
    }

    /// <summary>
    /// MapNavigator DirectionChanged: the arrow pressed.
    /// </summary>
    public class DirectionChangedEventArgs : RoutedEventArgs
    {
        public DirectionChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public MapNavigator.Direction Dir { get; set; }
    }

    /// <summary>
    /// MapNavigator ScaleChanged: the metric scale and its imperial counterpart.
    /// </summary>
    public class ScaleChangedEventArgs : RoutedEventArgs
    {
        public ScaleChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public uint Scale { get; set; }
        public double ScaleImp { get; set; }
    }
}
