using System;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// Holds the Mobile Computing device specific settings
    /// </summary>
    public class UserSettingsMC
    {
        /// <summary>
        /// What kind of items can we have in PhotoDB?
        /// </summary>
        [Flags]
        public enum ENPItemTypeFlags
        {
            Images = 1,
            Videos = 2,
            SMS = 4,
            MMS = 8,
            Audio = 16,
            TextNote = 32,
            Blogpost = 64,
        }

        /// <summary>
        /// Quality levels for transcoding and resizing
        /// </summary>
        public enum ENPQuality
        {
            Original = 0,
            Best = 1,
            Medium = 2,
            Low = 3,
            // Not chosen yet; shown as Original.
            None = 4,
        }

        // Registry entry name for these settings (maybe not internal)
        protected readonly string strKeyCopyPhotos = "CopyPhotosData";
        protected readonly string strKeyCopyPIM = "CopyPIMData";
        protected readonly string strKeyTransCodeQuality = "TransCodeQuality";
        protected readonly string strKeyImageResizeQuality = "ImageResizeQuality";
        protected readonly string strKeyLogEntries = "ShowLogEntriesCount";
        protected readonly string strKeyName = "Name";
        protected readonly string strKeyModel = "Model";
        protected readonly string strKeySynchronizedOnce = "SynchronizedOnce";
        protected readonly string strAskBeforeTranscodeItems = "AskBeforeTranscodeItems";
        protected readonly string strStartCopyingItemsAutomatically = "StartCopyingItemsAutomatically";
        protected readonly string strAlwaysAskBeforeCopyingItems = "AlwaysAskBeforeCopyingItems";
        protected readonly string strCopyItemsToPC = "CopyItemsToPC";
        protected readonly string strRemoveItemsFromMC = "RemoveItemsFromMC";
        protected readonly string strCopyOnlyCaptured = "CopyOnlyCaptured";
        protected readonly string strDeviceType = "DeviceType";
        protected readonly string strKeyLastSeenMem = "Memories";
        protected readonly string strKeyPreferredMem = "PreferredMem";

        // Values...
        public bool CopyPhotosData = SettingsDef.CopyPhotosData;

        public bool CopyPIMData = SettingsDef.CopyPIMData;
        public ENPQuality TransCodeQuality = SettingsDef.TransCodeQuality;
        public ENPQuality ImageResizeQuality = SettingsDef.TransCodeQuality;
        public int ShowLogEntriesCount = SettingsDef.ShowLogEntriesCount;

        public bool ConnectedOnce = SettingsDef.ConnectedOnce;
        public bool AskBeforeTranscodeItems = SettingsDef.AskBeforeTranscodeItems;

        private bool _startCopyingItemAutomatic = true;
        private bool _alwaysAskBeforeCopyingItems = true;
        private bool _copyOnlyCaptured = SettingsDef.CopyOnlyCaptured;
        private ENPItemTypeFlags _itemTypesFromMCToPC = SettingsDef.CopyItemTypesFromMC;
        private ENPItemTypeFlags _itemTypesRemoveFromMC = SettingsDef.RemoveItemTypesFromMC;
        public int DeviceType = SettingsDef.DeviceType;
        private string _preferredMem = "";


        /// <summary>
        /// To separate values in Space Memories string: Memories=E:345jhg,F:assrg,G:345liy3g.
        /// Say "memory X gave memoryid Y" e.g. E:345jhg: "memory E gave memoryid 345jhg".
        /// </summary>
        protected readonly char cMemSplit = ',';

        /// <summary>
        /// To separate values in Space Memories string. See @ref cMemSplit
        /// </summary>
        protected readonly char cMemLtrSplit = ':';

        /// <summary>
        /// Property changed when a M-Series device is connected and 'always ask before copying' is checked and user clicks
        /// 'Copy Now' or chooses 'yes' to the question 'would you like to copy now?'
        /// </summary>
        public bool StartCopyingItemAutomatic { get { return _startCopyingItemAutomatic; } set { _startCopyingItemAutomatic = value; } }

        /// <summary>
        /// Property changed when a M-Series device is connected and 'always ask before copying' is checked and user clicks
        /// 'Copy Now' or chooses 'no' or 'cancel' to the question 'would you like to copy now?'. 
        ///  if checked, ask the 'would you like to copy now?' question everytime a device is connected. Otherwise, perform the
        /// action based on StartCopyingItemAutomatic's value.
        /// </summary>
        public bool AlwaysAskBeforeCopyingItems { get { return _alwaysAskBeforeCopyingItems; } set { _alwaysAskBeforeCopyingItems = value; } }

        /// <summary> Name of User </summary>
        public string Name;
        /// <summary> Model name of the MC. </summary>
        public string Model;
        /// <summary> IMEI Of the device. </summary>
        public string IMEI;

        /// <summary>To hold memorybarcodes for Spacememories(for example: QHY2476hLD2ph3lj8asd09)</summary>
        public string[] arMemoryIDs;
        /// <summary>
        /// To hold driveletters of Spacememories (for example: E:46PMB7Q3QCK2HDRL2Q57S73UT6445TCTCY). 
        /// This is used as 'key' for arMemoryIDs.
        /// </summary>
        public string[] arMemoryLetters;


        /// <summary>
        /// Title identifies the settings for a MC. In this case, its name is returned
        /// </summary>
        public string Title { get { return Name; } }

        /// <summary>
        /// Property for the TransCodeQuality. TransCodeQuality is a setting for video quality, and "VideoQuality" is a common property to 
        /// all Nokia Mobile Computing devices
        /// </summary>
        public ENPQuality VideoQuality { get { return TransCodeQuality; } set { TransCodeQuality = value; } }

        /// <summary>
        /// What kind of items should be copied for this device (_from_MC_to_PC)?
        /// </summary>
        public ENPItemTypeFlags CopyItemTypesFromMC { get { return _itemTypesFromMCToPC; } set { _itemTypesFromMCToPC = value; } }

        /// <summary>
        /// What kind of items should be removed from this MCs (_after_they're_copied_to_PC)?
        /// </summary>
        public ENPItemTypeFlags RemoveItemTypesFromMC { get { return _itemTypesRemoveFromMC; } set { _itemTypesRemoveFromMC = value; } }

        /// <summary>
        /// Property changed when a M-Series device is connected and 'always ask before copying' is checked and user clicks
        /// 'Copy Now' or chooses 'yes' to the question 'would you like to copy now?'
        /// </summary>
        public bool StartCopyAutomatic { get { return _startCopyingItemAutomatic; } set { _startCopyingItemAutomatic = value; } }
 
        /// <summary>
        /// Property changed when a M-Series device is connected and 'always ask before copying' is checked and user clicks
        /// 'Copy Now' or chooses 'no' or 'cancel' to the question 'would you like to copy now?'. 
        ///  if checked, ask the 'would you like to copy now?' question everytime a device is connected. Otherwise, perform the
        /// action based on StartCopyingItemAutomatic's value.
        /// </summary>
        public bool AlwaysAskBeforeCopy { get { return _alwaysAskBeforeCopyingItems; } set { _alwaysAskBeforeCopyingItems = value; } }

        /// <summary>
        /// Copy only the items that are captured on phone not the downloaded item.
        /// </summary>
        public bool CopyOnlycaptured { get { return _copyOnlyCaptured; } set { _copyOnlyCaptured = value; } }

        /// <summary>
        /// Holds preferred memory's driveletter. Is "" if has never been stored. (Example: Memory=4)
        /// </summary>
        public string PreferredMemID { get { return _preferredMem; } set { _preferredMem = value; } }


        /// <summary>
        /// Exchanges UserSettings for MC-device with the registry.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="bWrite"></param>
        public void RegExchange(Microsoft.Win32.RegistryKey key, bool bWrite)
        {
            // Reads and writes share one order and one set of names, so a setting added here is
            // persisted in both directions.
            RegExch.ExchBool(ref this.CopyPhotosData, key, strKeyCopyPhotos, bWrite);
            RegExch.ExchBool(ref this.CopyPIMData, key, strKeyCopyPIM, bWrite);
            RegExch.ExchString(ref Name, key, strKeyName, bWrite);
            RegExch.ExchString(ref Model, key, strKeyModel, bWrite);
            RegExch.ExchInt(ref this.ShowLogEntriesCount, key, strKeyLogEntries, bWrite);
            RegExch.ExchBool(ref this.ConnectedOnce, key, strKeySynchronizedOnce, bWrite);
            RegExch.ExchBool(ref this.AskBeforeTranscodeItems, key, strAskBeforeTranscodeItems, bWrite);
            RegExch.ExchBool(ref this._startCopyingItemAutomatic, key, strStartCopyingItemsAutomatically, bWrite);
            RegExch.ExchBool(ref this._alwaysAskBeforeCopyingItems, key, strAlwaysAskBeforeCopyingItems, bWrite);
            RegExch.ExchBool(ref this._copyOnlyCaptured, key, strCopyOnlyCaptured, bWrite);
            RegExch.ExchInt(ref DeviceType, key, strDeviceType, bWrite);
            RegExch.ExchString(ref this._preferredMem, key, strKeyPreferredMem, bWrite);

            // Do not copy by default when Photos desktop is installed for the first time
            if (DeviceType == (int)ENPTransferType.MDS && !ConnectedOnce)
                StartCopyAutomatic = false;

            if (bWrite)
            {
                // Enums are stored as their int values; on read the cast accepts any int,
                // including values no enum member names.
                key.SetValue(strKeyTransCodeQuality, (int)TransCodeQuality);
                key.SetValue(strKeyImageResizeQuality, (int)ImageResizeQuality);
                key.SetValue(strCopyItemsToPC, (int)CopyItemTypesFromMC);
                key.SetValue(strRemoveItemsFromMC, (int)RemoveItemTypesFromMC);
            }
            else
            {
                TransCodeQuality = (ENPQuality)key.GetValue(strKeyTransCodeQuality, (int)TransCodeQuality);
                ImageResizeQuality = (ENPQuality)key.GetValue(strKeyImageResizeQuality, (int)ImageResizeQuality);
                CopyItemTypesFromMC = (ENPItemTypeFlags)key.GetValue(strCopyItemsToPC, (int)CopyItemTypesFromMC);
                RemoveItemTypesFromMC = (ENPItemTypeFlags)key.GetValue(strRemoveItemsFromMC, (int)RemoveItemTypesFromMC);
            }

            // When reading, "" is the default, so a missing Memories entry reaches SetMemories as
            // "".
            string strVal = bWrite ? this.GetMemString() : "";
            RegExch.ExchString(ref strVal, key, strKeyLastSeenMem, bWrite);
            // SetMemories rebuilds both memory arrays, replacing any earlier contents.
            if (!bWrite) { this.SetMemories(strVal); }
        }

        /// <summary>
        /// Gets a string representation for memory settings. See @ref SetMemories @ref strKeyLastSeenMem
        /// </summary>
        protected string GetMemString()
        {
            // Nothing is written when the arrays are missing or differ in length, because letters
            // and IDs are paired by index.
            if (this.arMemoryIDs == null || this.arMemoryLetters == null ||
                this.arMemoryIDs.Length != this.arMemoryLetters.Length)
            {
                return "";
            }

            string s = "";
            int len = this.arMemoryIDs.Length;
            for (int i = 0; i < len; i++)
            {
                if (s.Length != 0) { s += cMemSplit; }
                // Letters ["E","G"] with IDs ["x1","y2"] give "E:x1,G:y2".
                s += this.arMemoryLetters[i] + cMemLtrSplit + this.arMemoryIDs[i];
            }

            return s;
        }

        /// <summary>
        /// Set lastseenmemories with memorybarcode IDs
        /// Format: [drive letter1]:[id1],[drive letter2]:[id2],...
        /// For example: "E:4ksklklsdfaslkdffdlk,G:QHY2334jdf46,". Does all 'arMemoryIDs' and 'arMemoryLetters' initializations.
        /// </summary>
        /// <param name="str">String to set as memory settings</param>
        protected void SetMemories(string str)
        {
            // Split never returns an empty array, so "" gives one element and both arrays get
            // length 1.
            string[] strarr1 = str.Split(cMemSplit);
            int len = strarr1.Length;

            this.arMemoryIDs = new string[len];
            this.arMemoryLetters = new string[len];

            for (int i = 0; i < len; i++)
            {
                string[] strarr2 = strarr1[i].Split(cMemLtrSplit);
                // Should be [drive letter]:[memory id]
                if (strarr2.Length == 2)
                {
                    this.arMemoryLetters[i] = strarr2[0];
                    this.arMemoryIDs[i] = strarr2[1];
                }
            }
        }
    }
}
