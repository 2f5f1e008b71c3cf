using Nokia.ElneBex.ConnAPI.Interface_3_2.DeviceManagementAPI;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System;

namespace Nokia.ElneBex
{
	/// <summary> 
	/// Icon Information class 
	/// </summary> 
	public partial class CONAIconInfo
	{
        private bool isSupported;
        private ImageSource deviceIcon;

       /// <summary>
       /// Pack = 2 matches the 2-byte packing of the icon file header, so the structure has no
       /// padding between fields.
       /// </summary>
       [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct ICONDIR
		{
            public UInt16   idReserved;   // Reserved (must be 0)
            public UInt16   idType;       // Resource Type (1 for icons)
            public UInt16   idCount;      // How many images?
            /// <summary>
            /// Only the first entry is declared; any further entries follow it in memory.
            /// </summary>
            public ICONDIRENTRY idEntries; //  An entry for each image (idCount of 'em)
		};

        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct ICONDIRENTRY
		{
            public Byte   bWidth;          // Width, in pixels, of the image
            public Byte   bHeight;         // Height, in pixels, of the image
            public Byte   bColorCount;     // Number of colors in image (0 if >=8bpp)
            public Byte   bReserved;       // Reserved ( must be 0)
            public UInt16   wPlanes;        // Color Planes
            public UInt16   wBitCount;      // Bits per pixel
            public UInt32   dwBytesInRes;   // How many bytes in this resource?
            public UInt32   dwImageOffset;  // Where in the file is this image?
		};

		public bool IsSupported
		{
			get { return isSupported; }
		}

		public ImageSource Icon
		{
			get { return deviceIcon; }
		}

		internal static CONAIconInfo Create(DMAPIDefinitions.CONAPI_DEVICE_INFO_ICON iconInfo)
		{
			CONAIconInfo info = new CONAIconInfo();
			info.deviceIcon = TryGetIcon(iconInfo.pData, iconInfo.dwDataLength);
			// The icon is reported as supported only when its data could be turned into an image.
			info.isSupported = !(info.deviceIcon == null);
			return info;
		}
	}
}
