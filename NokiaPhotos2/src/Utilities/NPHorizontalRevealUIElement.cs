using System.Windows.Media.Animation;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// Specifies the direction in which horizontal part of a UI element is to be revealed.
    /// </summary>
    public enum ENPHorizontalRevealMode
    {
        /// <summary>
        /// No reveal action is to occur.
        /// </summary>
        None,

        /// <summary>
        /// The horizontal reveal occurs from left to right.
        /// </summary>
        FromLeftToRight,

        /// <summary>
        /// The horizontal reveal occurs from right to left.
        /// </summary>
        FromRightToLeft,

        /// <summary>
        /// The horizontal reveal occurs from center to edges.
        /// </summary>
        FromCenterToEdge
    }

    /// <summary>
    /// Specifies the direction in which vertical part of a UI element is to be revealed.
    /// </summary>
    public enum ENPVerticalRevealMode
    {
        /// <summary>
        /// No reveal action is to occur.
        /// </summary>
        None,

        /// <summary>
        /// The vertical reveal occurs from top to bottom.
        /// </summary>
        FromTopToBottom,

        /// <summary>
        /// The vertical reveal occurs from bottom to top.
        /// </summary>
        FromBottomToTop,

        /// <summary>
        /// The vertical reveal occurs from center to edges.
        /// </summary>
        FromCenterToEdge
    }
}
