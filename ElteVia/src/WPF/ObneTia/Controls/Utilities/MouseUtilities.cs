using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Security.Permissions;


namespace WPF.ObneTia.Controls.Utilities
{
	/// <summary>
	/// Provides utility methods and properties related to the mouse
	/// and dragging operations.
	/// </summary>
	public class MouseUtilities
	{
		#region Win32 Internals For Getting The Mouse Cursor Position

		/// Returns the mouse cursor location.  This method is necessary during 
		/// a drag-drop operation because the WPF mechanisms for retrieving the 
		/// cursor coordinates are unreliable.
		/// 
		/// See the "GetMousePosition" method below.
		#region struct Win32Point

		[StructLayout( LayoutKind.Sequential )]
		private struct Win32Point
		{
			public Int32 X;
			public Int32 Y;
		};

		#endregion // struct Win32Point
		#region GetCursorPos
		[DllImport( "user32.dll" )]
		private static extern bool GetCursorPos( ref Win32Point pt );
		#endregion // GetCursorPos

		#region ScreenToClient
		[DllImport( "user32.dll" )]
		private static extern bool ScreenToClient( IntPtr hwnd, ref Win32Point pt );
		#endregion // ScreenToClient

		#endregion

		/// Gets the location of the mouse cursor relative to the specified element.
		public static Point GetMousePosition( System.Windows.Media.Visual relativeTo )
		{
			Win32Point mouse = new Win32Point();
			GetCursorPos( ref mouse );
			// PointFromScreen maps the raw screen pixels into the element's own coordinates. The
			// element must be connected to a presentation source, or WPF throws.
			return relativeTo.PointFromScreen( new Point( mouse.X, mouse.Y ) );
		}
	}
}
