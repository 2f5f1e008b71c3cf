using Nokia.ElneBex.ConnAPI.Interface_3_3.DeviceInfoAPI;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Provides information about device platform.
    /// </summary>
    public class DIAPIPlatformInfo
    {
        /// <summary>
        /// ID of Platform
        /// </summary>
        private int platformID;
        /// <summary>
        /// Version of Platform
        /// </summary>
        private int platformVersion;
        /// <summary>
        /// SW Build of Platform
        /// </summary>
        private int platformSWBuild;

        /// <summary>
        /// Disable creating instances
        /// </summary>
        protected DIAPIPlatformInfo()
        {
            
        }

        /// <summary>
        /// Gets or sets ID of the platform.
        /// </summary>
        public int ID
        {
            get { return platformID; }
            protected set { platformID = value; }
        }

        /// <summary>
        /// Gets or sets version of the platform.
        /// </summary>
        public int Version
        {
            get { return platformVersion; }
            protected set { platformVersion = value; }
        }


        /// <summary>
        /// Gets or sets Software build of the platform.
        /// </summary>
        public int SWBuild
        {
            get { return platformSWBuild; }
            protected set { platformSWBuild = value; }
        }

        /// <summary>
        /// Creates platform info structure from native (unmanaged CONA API).
        /// </summary>
        /// <param name="platformInfo">Native (unmanaged CONA API) structure.</param>
        /// <returns>Platform info.</returns>
        internal static DIAPIPlatformInfo Create(DIAPIDefinitions.DIAPI_PLATFORM_INFO platformInfo)
        {
            // The protected constructor and setters leave this factory as the only way to build an
            // instance here.
            DIAPIPlatformInfo ret = new DIAPIPlatformInfo();

            // Values are copied directly with no checks, so any native value, including zero or a
            // negative one, passes through unchanged.
            ret.ID = platformInfo.dwPlatformID;
            ret.Version = platformInfo.dwPlatformVersion;
            ret.SWBuild = platformInfo.dwPlatformSWBuild;

            return ret;
        }
    }
}
