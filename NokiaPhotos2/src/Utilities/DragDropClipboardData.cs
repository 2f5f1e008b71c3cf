namespace Nokia.NokiaPhotos.Utilities
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using Nokia.NokiaPhotos.ClassLibrary;
    using System.Windows.Threading;
    using LBContentCOMInterop = LBContentTypeLib;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// NPClipBoardData
    /// </summary>
    [Serializable]
    public class NPClipBoardData
    {
        #region static Fields (1)

        /// <summary>
        /// Set once by the static constructor and shared by all instances. Static members are not
        /// serialized, so only the instance fields travel with the drag data.
        /// </summary>
        protected static DataFormat _format;

        #endregion static Fields

        #region Fields (2)

        /// <summary>
        /// Null when the object is built with the parameterless constructor.
        /// </summary>
        private string[] _stringData;
        private string _source;

        #endregion Fields

        #region Constructors (2)

        /// <summary>       
        /// Initializes a new instance of the <see cref="NPClipBoardData" /> class.
        /// </summary>
        public NPClipBoardData()
        {
            _stringData = null;
        }

        /// <summary>       
        /// Initializes a new instance of the <see cref="NPClipBoardData" /> class.
        /// </summary>  
        /// <param name="guids">The guids.</param>
        public NPClipBoardData(string[] guids)
        {
            // Keeps the caller's array itself, so later changes to that array show through Guids.
            _stringData = guids;
        }

        #endregion Constructors

        #region static Properties (1)

        /// <summary>
        /// Gets Format
        /// </summary>
        public static DataFormat Format
        {
            get
            {
                return _format;
            }
        }

        #endregion static Properties

        #region Properties (2)

        /// <summary>
        /// Gets or sets _stringData
        /// </summary>
        public string[] Guids
        {
            get
            {
                return _stringData;
            }
            set
            {
                _stringData = value;
            }
        }

        /// <summary>
        /// Clip board source is populated on drag from photos window
        /// </summary>
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }
        /// <summary>
        /// Initializes static members of the <see cref="NPClipBoardData" /> class.
        /// </summary>
        static NPClipBoardData()
        {
            // DataFormats.GetDataFormat registers the name if it is not yet known. Drag sources
            // and drop targets that use this name therefore share one format.
            _format = System.Windows.DataFormats.GetDataFormat(NPDnDDataFormats.NPClipBoardData);
        }
        #endregion Properties
    }

    /// <summary>
    /// NPDeviceClipBoardData
    /// </summary>
    [Serializable()]
    public class NPDeviceClipBoardData
    {
        #region static Fields (1)

        /// <summary>
        /// Separate from NPClipBoardData's format, so both kinds of data can sit on one data object
        /// and be told apart.
        /// </summary>
        protected static DataFormat _format;

        #endregion static Fields

        #region Fields (3)

        private string[] _stringData;
        private string _deviceType;
        private string _deviceID;

        #endregion Fields

        #region Constructors (3)

        /// <summary>       
        /// Initializes a new instance of the <see cref="NPDeviceClipBoardData" /> class.
        /// </summary>
        public NPDeviceClipBoardData() : this(null, null, null)
        {
        }

        /// <summary>       
        /// Initializes a new instance of the <see cref="NPDeviceClipBoardData" /> class.
        /// </summary>
        /// <param name="guids">The guids.</param>
        public NPDeviceClipBoardData(string[] guids)
            : this(guids, null, null)
        {
        }

        /// <summary>       
        /// Initializes a new instance of the <see cref="NPDeviceClipBoardData" /> class.
        /// </summary>
        /// <param name="guids">The guids.</param>
        /// <param name="deviceType">Type of the device.</param>
        /// <param name="deviceID">The device ID.</param>
        public NPDeviceClipBoardData(string[] guids, string deviceType, string deviceID)
        {
            // Any argument may be null, because the shorter constructors pass null for what they
            // omit. The array is kept by reference, not copied.
            _stringData = guids;
            _deviceID = deviceID;
            _deviceType = deviceType;
        }
        #endregion Constructors

        #region static Properties (1)

        /// <summary>
        /// Gets Format
        /// </summary>
        public static DataFormat Format
        {
            get
            {
                return _format;
            }
        }

        #endregion static Properties

        #region Properties (3)

        /// <summary>
        /// Gets or sets _stringData
        /// </summary>
        public string[] Guids
        {
            get
            {
                return _stringData;
            }
            set
            {
                _stringData = value;
            }
        }

        /// <summary>
        /// Gets or sets _DeviceID
        /// </summary>
        public string DeviceIdentifier
        {
            get
            {
                return _deviceID;
            }
            set
            {
                _deviceID = value;
            }
        }

        /// <summary>
        /// Gets or sets _DeviceType
        /// </summary>
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="NPDeviceClipBoardData" /> class.
        /// </summary>
        static NPDeviceClipBoardData()
        {
            // Runs before Format is first read, and registers
            // NPDnDDataFormats.NPDeviceClipBoardData if it is not already registered.
            _format = System.Windows.DataFormats.GetDataFormat(NPDnDDataFormats.NPDeviceClipBoardData);
        }
        #endregion Properties
    }

}
