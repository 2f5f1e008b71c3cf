/*
 * Hands out keyword managers cached per search datastore path, so callers that share a path share
 * one initialized NPKeywordManager. Both public methods read the same static map. On a miss they
 * build a manager, call Init with the given stores and connection info, and store it under the
 * path before returning it.
 */
using System;
using System.Collections.Generic;
using Nokia.MPlatform.MDataStore;
using NPCOMUtilityObjectsLib;

namespace Nokia.NokiaPhotos.NPSearchLib
{
    /// <summary>
    /// The NPKeyWordManager factory class.
    /// </summary>
    public class NPKeywordMgrFactory
    {
        /// <summary>
        /// Keyed by conInfo.MSearchDataStorePath, and shared by every caller in the process;
        /// nothing in this class removes entries.
        /// </summary>
        private static Dictionary<String, INPKeywordManager> _mgrs = new Dictionary<String, INPKeywordManager>();

        /// <summary>
        /// Creates theKeyWordManager instance and cache it.
        /// </summary>
        /// <param name="datastore">datastore</param>
        /// <param name="conInfo">The connection info.</param>
        /// <returns>an instance of NPKeywordManager.</returns>
        public static INPKeywordManager CreateKeywordManager(IMDataStore datastore, IMDataStore keywordDatastore, INPConnectionInfo conInfo)
        {
            // On a hit the datastore arguments are ignored, so the manager stays bound to the
            // stores it was first initialized with.
            if (_mgrs.ContainsKey(conInfo.MSearchDataStorePath))
            {
                return _mgrs[conInfo.MSearchDataStorePath];
            }
            else
            {
                var mgr = new NPKeywordManager();
                mgr.Init(datastore, keywordDatastore, conInfo);
                _mgrs.Add(conInfo.MSearchDataStorePath, mgr);
                return mgr;
            }
        }

        public static INPKeywordSearch CreateNPKeywordSuggestions(IMDataStore datastore, IMDataStore keywordDatastore, INPConnectionInfo conInfo)
        {
            if (_mgrs.ContainsKey(conInfo.MSearchDataStorePath))
            {
                // The cached manager is returned only when it also implements INPKeywordSearch;
                // otherwise a new one is built.
                if (_mgrs[conInfo.MSearchDataStorePath] is INPKeywordSearch)
                {
                    return (INPKeywordSearch)_mgrs[conInfo.MSearchDataStorePath];
                }
                else
                {
                    return NewKeywordSuggestions(datastore,keywordDatastore, conInfo);
                }
            }
            else
            {
                return NewKeywordSuggestions(datastore,keywordDatastore, conInfo);
            }
        }

        private static INPKeywordSearch NewKeywordSuggestions(IMDataStore datastore, IMDataStore keywordDatastore, INPConnectionInfo conInfo)
        {
            var mgr = new NPKeywordManager();
            // Init runs before caching, so the map only ever holds initialized managers.
            mgr.Init(datastore, keywordDatastore,conInfo);
            _mgrs.Add(conInfo.MSearchDataStorePath, mgr);
            return mgr;
        }
    }
}
