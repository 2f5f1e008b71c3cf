using System;
using System.Windows;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Data
{
	/// <summary>
	/// This class stores device memory info related to UI.
	/// </summary>
	public class NPDeviceMemInfoUI
	{
		public NPDeviceMemInfoUI(string memID, string memName)
		{
			// Null arguments are stored as empty strings so the properties never return null.
			_memID = memID == null ? "" : memID;
			_memName = memName == null ? "" : memName;
			// Receives the raw memName, which can still be null at this point.
			_type = NPDriveUtilities.DeviceNameToMemoryType(memName);
			// Example: for the default case, a primary label of "Phone:" becomes "Phone{0}", and
			// memID "c" produces the title "PhoneC".
			_title = string.Format(CreateTitle(_type), _memID.ToUpper());
		}
		
		private string _memName;
		private string _memID;
		private string _title;
		private ENPDeviceMemoryType _type;
		
		/// <summary>
		/// Device memory name
		/// </summary>
		public string MemoryName
		{
			get { return _memName; }
		}
		
		/// <summary>
		/// Device ID
		/// </summary>
		public string MemoryID
		{
			get { return _memID; }
		}
		
		/// <summary>
		/// Device title
		/// </summary>
		public string Title
		{
			get { return _title; }
		}
		
		/// <summary>
		/// Device type.
		/// </summary>
		public ENPDeviceMemoryType Type
		{
			get { return _type;}	
		}
		
		/// <summary>
		/// Create device memory title.
		/// </summary>
		/// <param name="type"></param>
		public string CreateTitle(ENPDeviceMemoryType type)
		{
			switch(type)
			{
				case ENPDeviceMemoryType.Card:
    				return NPResourceUtilities.GetUIString("IDS_SETTINGS_MEM_MMC");
				
				case ENPDeviceMemoryType.Mass:
    				return NPResourceUtilities.GetUIString("IDS_SETTINGS_MEM_HD");
				
				case ENPDeviceMemoryType.Device:
    				return NPResourceUtilities.GetUIString("IDS_SETTINGS_MEM_DEV");

				default:
    				// A trailing colon is trimmed and a {0} placeholder is appended for the drive
    				// ID; the other resource strings are used as the format as they are.
    				return NPResourceUtilities.GetUIString("IDS_SETTINGS_PRIMARY").TrimEnd(':') + "{0}";
			}
		} 
	}
}
