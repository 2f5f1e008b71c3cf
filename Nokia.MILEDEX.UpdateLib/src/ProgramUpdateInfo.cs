using System;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Representation of program update check.
    /// </summary>
    public class ProgramUpdateInfo
    {
        // Denotes the update status of a program
        private ProgramUpdateStatus updateStatus;
        // The value of the latest available update
        private Version latestAvailableVersion;

        /// <summary>
        /// Creates ProgramUpdateInfo
        /// </summary>
        /// <param name="updateStatus">The status of the update</param>
        /// <param name="latestAvailableVersion">The latest available version</param>
        public ProgramUpdateInfo(ProgramUpdateStatus updateStatus, Version latestAvailableVersion)
        {
            // Both values are fixed here. The class has no setters, so an instance never changes
            // after construction.
            this.updateStatus = updateStatus;
            this.latestAvailableVersion = latestAvailableVersion;
        }

        public ProgramUpdateStatus UpdateStatus
        {
            get
            {
                return updateStatus;
            }
        }

        public Version LatestAvailableVersion
        {
            get
            {
                return latestAvailableVersion;
            }
        }
    }
}
