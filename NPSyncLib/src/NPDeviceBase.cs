/*
 * Wraps a platform transfer object as a device. The constructor reads the serial number, UID,
 * product code and accepted types from the transfer's configuration, then loads the per-device
 * user settings keyed by the serial number. Name and Model are read from the same transfer on
 * first use and cached in protected fields, which subclasses also read directly. Settings are
 * matched, created, renamed and saved through one UserSettings instance per object, and the
 * constructor loads them before anything else can use DeviceSettings.
 */
using System;


namespace Nokia.NokiaPhotos.NPSyncLib
{
    abstract public class NPDeviceBase : INPDevice, INPTransfer 
    {
        #region private fields
        protected string _name = null;
        protected string _serial = null;
        protected string _model = null;

        protected string _trID = null;
        protected string _trProdCode = null;

        protected string[] _originalAcceptedTypes = null;

        protected Nokia.MPlatform.MTransfer.IMTransfer _transfer = null;
        protected Nokia.MPlatform.MItems.IMItem _trItem = null;
        protected UserSettingsMC _deviceSettings = null;
        /// <summary>
        /// Each device gets its own UserSettings, and both LoadDeviceSettings and
        /// SaveDeviceSettings go through it.
        /// </summary>
        protected UserSettings _usrSettings = new UserSettings();
        protected ENPTransferType _trType;
        #endregion

        #region initialization
        public NPDeviceBase(Nokia.MPlatform.MTransfer.IMTransfer tr, ENPTransferType type)
        {
            _trType = type;
            _transfer = tr;
            // The transfer is read through IMTransferInfo, and every value here comes from its
            // configuration under the transfer config namespace.
            _serial = (string)(tr as Nokia.MPlatform.MTransfer.IMTransferInfo).Configuration.Properties["SerialNumber", "http://www.nokia.com/Me2e/ns/transfer#config"];

            _trID = (string)(tr as Nokia.MPlatform.MTransfer.IMTransferInfo).Configuration.Properties["UID", "http://www.nokia.com/Me2e/ns/transfer#config"];
            _trProdCode = (string)(tr as Nokia.MPlatform.MTransfer.IMTransferInfo).Configuration.Properties["ProductCode", "http://www.nokia.com/Me2e/ns/transfer#config"];

            _originalAcceptedTypes = (string[])(tr as Nokia.MPlatform.MTransfer.IMTransferInfo).AcceptedTypes;

            // This runs last because it reads SerialNumber, Model, Name and TransferType. In a
            // subclass, the virtual overrides run here, before the subclass constructor body has
            // assigned its own fields.
            LoadDeviceSettings();
        }
        #endregion

        #region INPDevice Members
        public virtual string Name
        {
            get
            {
                // The name is cached on first read, so once a name is stored it is not read from
                // the transfer again.
                if (_name == null && _transfer != null)
                {
                    Nokia.MPlatform.MTransfer.IMTransferInfo info = (Nokia.MPlatform.MTransfer.IMTransferInfo)_transfer;
                    if (info != null)
                    {
                        _name = info.Name;
                    }
                }
                return _name;
            }
        }

        public virtual string TransferID
        {
            get
            {
                return _trID;
            }
        }

        public virtual string ProductCode
        {
            get
            {
                return _trProdCode;
            }
        }


        public virtual string[] OriginalAcceptedTypes
        {
            get
            {
                return _originalAcceptedTypes;
            }
        }

        public virtual Nokia.MPlatform.MItems.IMItem TransferItem
        {
            get { return _trItem; }
            set { _trItem = value; }
        }

        public virtual string SerialNumber
        {
            get
            {
                return _serial;
            }
        }

        public virtual string Model
        {
            get
            {
                if (_model == null && _transfer != null)
                {
                    // The model is read on first use and cached; while the result is null, the
                    // lookup repeats on the next read.
                    _model = (string)(_transfer as Nokia.MPlatform.MTransfer.IMTransferInfo).Configuration.Properties["Model", "http://www.nokia.com/Me2e/ns/transfer#config"];
                }

                return _model;
            }
        }

        public virtual ENPTransferType TransferType { get { return _trType; } }

        public virtual UserSettingsMC DeviceSettings
        {
            get { return _deviceSettings; }
            set { _deviceSettings = value; }
        }

        public virtual bool LoadDeviceSettings()
        {
            // An existing settings object is kept, so a reload reuses it and only overwrites the
            // fields set below.
            if (DeviceSettings == null)
            {
                DeviceSettings = new UserSettingsMC();
            }
            string serial = SerialNumber;
            // Without a serial number there is no key to match, so the settings stay a fresh
            // object that is not saved here.
            if (serial != null && serial.Length > 0)
            {
                DeviceSettings.IMEI = serial;     // setup search string for the device settings
                // A false result is handled as no stored entry for this IMEI. The new entry then
                // takes Model and DeviceType from this device; DeviceType is the numeric value of
                // the transfer type enum.
                if (!_usrSettings.RegExchangeMC(DeviceSettings, false))
                {   // need to create new one
                    DeviceSettings.Model = Model;
                    DeviceSettings.DeviceType = System.Convert.ToInt32(TransferType);
                }

                // This is also true for a new entry, whose Name is still null, so a new device is
                // saved at once. For example, a stored 'Phone A' against a current 'Phone B'
                // rewrites the name and saves.
                if (DeviceSettings.Name == null || DeviceSettings.Name != Name)     // device name changed
                {
                    DeviceSettings.Name = Name;
                    SaveDeviceSettings();
                }
            }
            
            return false;
        }

        public virtual void SaveDeviceSettings()
        {
            // Called with true, whereas LoadDeviceSettings passes false when it looks the entry
            // up.
            _usrSettings.RegExchangeMC(DeviceSettings, true);
        }
        #endregion
    }


}
