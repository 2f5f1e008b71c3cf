/*
 * Maps a transfer type to a synchronization manager through a lazily created singleton. The first
 * read of SyncMgrFactory builds the factory, whose constructor fills a static cache with one
 * manager per supported type. CreateSyncMgr then hands back that cached instance, not a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;


using Nokia.NokiaPhotos.NPResources;



namespace Nokia.NokiaPhotos.NPSyncLib
{
    public class NPSyncManagerFactory
    {
        private NPSyncManagerFactory()//Singleton, it's the ctor
        {
            Init();
        }
		
        public static NPSyncManagerFactory SyncMgrFactory
        {
            get {
                // The outer check skips the lock once the factory exists. The inner check stops
                // two threads that both saw null from each building a factory.
                if (_theFactory == null)
                {
                    lock(_syncRoot) 
                    {
                        if (_theFactory == null)
                            _theFactory = new NPSyncManagerFactory();
                    }
                }
                return _theFactory;
            }

        }

        public void Init()
        {
            // The cache is filled only once, so calling Init again keeps the existing managers.
            if (mgrCache == null)
            {
                mgrCache = new Dictionary<ENPTransferType, INPSynchronizationManager>();
                mgrCache.Add(ENPTransferType.Lifeblog, new NP2XSynchronization());
                mgrCache.Add(ENPTransferType.MDS, new NPMDSSynchronization());
                mgrCache.Add(ENPTransferType.File, new NPSimpleFileTRSynchronization());
            }
        }

        public INPSynchronizationManager CreateSyncMgr(INPSyncDevice dev)
        {
            return CreateSyncMgr(dev.TransferType);
        }



        /// <summary>
        /// Every call for the same type returns the same shared manager, so callers share its
        /// state. Any type other than Lifeblog, MDS or File throws ArgumentException.
        /// </summary>
        public INPSynchronizationManager CreateSyncMgr(ENPTransferType type)
        {
            if (mgrCache.ContainsKey(type))
                return mgrCache[type];
            else
                throw new ArgumentException("NPSyncManagerFactory doesn't support transfer type: " + type);
             
        }

        private static volatile NPSyncManagerFactory _theFactory = null;
        private static object _syncRoot = new object(); //sync helper

        private static  Dictionary<ENPTransferType, INPSynchronizationManager> mgrCache = null;

    }

}
