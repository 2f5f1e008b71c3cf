/*
 * Wraps a database mapper that the constructor initializes once with the given connection info,
 * and offers two image queries: an enumeration of all objects and a total count. Each public query
 * first calls CheckInit, which throws if either the connection info or the resource loader is
 * null. Because Dispose clears both references, any query called after Dispose fails with that
 * exception.
 */
using System;

namespace Nokia.LifeblogLegacyLib
{
    class LBDataFetcher : IDisposable
    {
        LBDomainObjectsLib.ILBConnectionInfo m_connInfo;
        LBResourceLib.LBResourceLoader m_resLoader;
        /// <summary>
        /// Created when the field is initialized, so it exists before the constructor body calls
        /// Init on it; Dispose does not clear it.
        /// </summary>
        LBDatabaseMapperLib.LBDatabaseMapper DB = new LBDatabaseMapperLib.LBDatabaseMapperClass();
#region PUBLIC_INTERFACE

        /// <summary>
        /// Neither argument is checked here; a null only surfaces later, when CheckInit throws on
        /// the first query.
        /// </summary>
        public LBDataFetcher(LBDomainObjectsLib.ILBConnectionInfo connInfo,
                             LBResourceLib.LBResourceLoader resLoader)
        {
            m_connInfo = connInfo;
            m_resLoader = resLoader;
            DB.Init(m_connInfo, 0);
        }

        public void Dispose()
        {
            m_connInfo = null;
            m_resLoader = null;
        }

        public LBEnumLib.ILBObjectEnum FetchAllLBObjectIDs()
        {
            CheckInit();
            return (LBEnumLib.ILBObjectEnum)(
                DB.GetLBObjects(1, // type.LB_TYPE_IMAGE
                Constants.LB_INVALID_DATETIME,
                Constants.LB_INVALID_DATETIME,
                Int32.MinValue,
                Int32.MinValue,
                1, // sort order
                0,
                null, // album context
                null, // there is no home object context,
                false,
                null,
                false));
        }
        public Int32 GetTotalCount()
        {
            CheckInit();
            return ((LBDatabaseMapperLib.ILBDatabaseMapperLBObjectCounts)DB).GetCount(
                null, // OIDs
                false, // types are inclusive
                null, // types
                null,
                1, // LB_TYPE_IMAGE
                0); // API version
        }
#endregion

#region INTERNAL_IMPLEMENTATION

        /// <summary>
        /// Checks only for null references; it does not verify that the mapper's Init succeeded.
        /// </summary>
        void CheckInit()
        {
            if (m_connInfo == null ||
                m_resLoader == null)
            {
                throw new Exception("Invalid initialization. Provide connection info & resource loader"
                    + " via Init method before using any other methods from this class");
            }
        }
#endregion

    }
}
