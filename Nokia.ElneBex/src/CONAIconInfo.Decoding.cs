using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Nokia.ElneBex
{
	public partial class CONAIconInfo
	{
		/// <summary>
		/// Decodes the device's icon data (.ico format); null when there is none or it cannot be
		/// decoded.
		/// </summary>
		private static ImageSource TryGetIcon(IntPtr pData, int len)
		{
			if (pData == IntPtr.Zero || len < Marshal.SizeOf(typeof(ICONDIR)))
				return null;
			try
			{
				byte[] data = new byte[len];
				Marshal.Copy(pData, data, 0, len);
				IconBitmapDecoder decoder = new IconBitmapDecoder(new MemoryStream(data), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
				BitmapFrame frame = decoder.Frames[0];
				frame.Freeze();
				return frame;
			}
			catch (Exception ex)
			{
				ExceptionHelper.TraceWarningNoConf(ex);
				return null;
			}
		}
	}
}
