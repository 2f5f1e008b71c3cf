using System;
using LBDomainObjectsLib;
using LBResourceLib;
using LBDatabaseMapperLib;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.NPSearchLib;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
using NPCOMUtilityObjectsLib;

namespace Nokia.LifeblogLegacyLib
{
    /// <summary>
    /// LifeblogDBConverter class is used for converting lifeblog Old Database (3.0/4.0) to new Lifeblog database in Winnokia 4.0.
    /// Source database will be accessed in readonly mode, all conversion related data are copied to new datastore.
    /// 
    /// Note: 
    /// 1) Due to improvements in Album editing in Winnokia 4.0, Album objects of several Lifeblog Items 
    /// are lost in conversion. If you want to retain these Album objects, you should convert using Legacy Lifeblog migration.
    /// 2) Contact information is lost in conversion. If you have important data you can convert via Legacy Lifeblog migration.
    /// </summary>
    public class LifeblogOldDBConverter : LifeblogDBConverter
    {


        public LifeblogOldDBConverter() : this(null)
        {           
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LifeblogOldDBConverter(string dbBasePath)
            : base(dbBasePath)
        {           
            // The 1.x store keeps its database in DataBase\NokiaLifeblogDataBase.db.
            ConnectionInfo.DatabasePath = ConnectionInfo.DatabasePath.Replace("DataBase_2\\NokiaLifeblogDataBase.db3", "DataBase\\NokiaLifeblogDataBase.db");
        }

        /// <summary>
        /// Converts the LBObjects like Galleryitem. Also copies TemporaryLBObjects.
        /// NOTE - Contacts will NOT be fetched.
        /// </summary>
        public override LBEnumLib.ILBObjectEnum GetLBObjects()
        {
            try
            {
                LBDatabaseMapperLegacy mapper = new LBDatabaseMapperLegacyClass();
                mapper.Init(ConnectionInfo, 0);
                // Content flag value passed to the legacy mapper to select gallery items.
                const Int32 LB_GALLERYITEM_CONTENT_FLAGS = 4;

                // The INVALID constants passed as ID, date and range arguments leave those filters
                // unset, so all items matching the content flags are returned.
                return (LBEnumLib.ILBObjectEnum)mapper.GetLBObjects(Constants.LB_INVALID_LONG2, Constants.LB_INVALID_DATETIME, Constants.LB_INVALID_DATETIME, 
                                                Constants.LB_INVALID_LONG2, Constants.LB_INVALID_LONG2, 
                                                LB_GALLERYITEM_CONTENT_FLAGS, 0, null, null, false, null, false);

            }
            catch (Exception exp)
            {
                string msg = NPResourceUtilities.GetUIString("IDS_PROBLEM_WITH_OLD_DB_CONNECTION");
                msg += "\n\n";

                string caption = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");

                NPEventLogger log = new NPEventLogger(caption, msg, exp);
                log.WriteLogEntry();
            }

            return null; 
        }

        protected override int ConvertNextObjects(LB2MDSConverter converter, LBEnumLib.ILBObjectEnum lbObjects, Int32 startFrom, Int32 count)
        {
            // Same batching as the base class, but the last argument is false for the older
            // database format.
            return converter.ConvertAndAdd(lbObjects, startFrom, count, false);
        }



    }
}
