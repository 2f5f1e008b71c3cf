/*
 * Holds the user's settings: the startup flags and update-check pace, plus per-phone (MC) settings
 * kept in DictMCs and stored in the current user's registry with one subkey per IMEI. The
 * per-device properties read and write through SelectedMC and fall back to fixed values when no
 * device is selected. Setting SelectedMC raises PropertyChanged for those dependent properties so
 * a bound view re-reads them. RegExchangeMCs reloads or saves the whole dictionary, and
 * RegExchangeMC exchanges a single device.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Win32;
using NPSettings=Nokia.NokiaPhotos.NPSyncLib.SettingsDef;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    public class UserSettings : INotifyPropertyChanged
    {
        #region Private members

        //Connected MC (phone)
        protected UserSettingsMC selectedMC = null;
        /// <summary>
        /// Unlike SelectedMC, changing this device raises no PropertyChanged event.
        /// </summary>
        protected UserSettingsMC selectedCompatibilityMC = null;

        // Startup settings - defaulted by Settings defs and then the saved values are read from the registry
        // loosely bound to UI
        protected bool bStartOnStartup = NPSettings.StartOnStartup;
        protected bool bStartMinimised = NPSettings.StartMinimised;
        protected ENPUpdateCheckIntervalEnum eUpdateCheckPace = NPSettings.UpdateCheckPace;

        #endregion

        public UserSettings()
        {
        }

        public UserSettingsMC SelectedMC
        {
            get{return selectedMC; }
            // The four extra notifications are needed because those getters read through
            // SelectedMC. Without them a bound view would keep showing the previous device's
            // values after a switch. Null is accepted, and the getters then return their
            // fallbacks.
            set
            {
                selectedMC = value;
                OnPropertyChanged("SelectedMC");
                //Also raise all other properties!!
                OnPropertyChanged("CopyPhotosData");
                OnPropertyChanged("CopyPIMData");
                OnPropertyChanged("TransCodeQuality");
                OnPropertyChanged("ShowLogEntriesCount");
            }
        }
        public UserSettingsMC SelectedCompatibilityMC
        {
            get{return selectedCompatibilityMC; }
            set
            {
                selectedCompatibilityMC = value;
            }
        }

        public bool StartOnStartup
        {
            get{return bStartOnStartup; }
            set{bStartOnStartup = value;}
        }
        public bool StartMinimised
        {
            get{return bStartMinimised; }
            set{bStartMinimised = value;}
        }
        public bool CopyPhotosData
        {//Get and set for the selected MC
            get
            {
                // With no device selected this reads as false, and the setter quietly drops the
                // value.
                if (SelectedMC == null)
                    return false;
                else
                    return SelectedMC.CopyPhotosData;
            }
            set
            {
                if (SelectedMC != null)
                    SelectedMC.CopyPhotosData = value;
            }
        }
        public bool CopyPIMData
        {//Get and set for the selected MC
            get
            {
                if (SelectedMC == null)
                    return false;
                else
                    return SelectedMC.CopyPIMData;
            }
            set
            {
                if (SelectedMC != null)
                    SelectedMC.CopyPIMData = value;
            }
        }
        public UserSettingsMC.ENPQuality TransCodeQuality
        {//Get and set for the selected MC
            get
            {
                // Medium is the fallback shown when no device is selected; the setter does nothing
                // in that case.
                if (SelectedMC == null)
                    return UserSettingsMC.ENPQuality.Medium;
                else
                    return SelectedMC.TransCodeQuality;
            }
            set
            {
                if (SelectedMC != null)
                    SelectedMC.TransCodeQuality = value;
            }
        }
        public int ShowLogEntriesCount
        {//Get and set for the selected MC
            get
            {
                // With no device selected the count reads as 10, and assignments are ignored.
                if (SelectedMC == null)
                    return 10;
                else
                    return SelectedMC.ShowLogEntriesCount;
            }
            set
            {
                if (SelectedMC != null)
                    SelectedMC.ShowLogEntriesCount = value;
            }
        }
        public ENPUpdateCheckIntervalEnum UpdateCheckPace
        {
            get{return eUpdateCheckPace; }
            set
            {
                eUpdateCheckPace = value;
            }
        }

        public UserSettingsMC[] IntroducedMCs
        {
            get
            {
                // Builds a new array in the dictionary's enumeration order. Later additions to
                // DictMCs don't change an array already returned, though its elements are the same
                // objects.
                UserSettingsMC[] mcs = new UserSettingsMC[DictMCs.Count];
                int index = 0;
                foreach (KeyValuePair<string, UserSettingsMC> mc_kp in DictMCs)
                {
                    mcs[index++] = mc_kp.Value;
                }
                return mcs;
            }
        }
        //Management Configuration Registry IO
        protected readonly string strPathUpdates = RegistryDefs.HKCU_UPDATELIBCONFIG_REGPATH;
        /// <summary>
        /// Each device's settings live in a subkey under this path, named by the device's IMEI.
        /// </summary>
        protected readonly string strPathMCs = @"Software\Nokia\NokiaPhotos\MC";

        protected readonly string strKeyUpdInterval = RegistryDefs.HVALUE_UPDATE_INTERVAL;
        protected readonly string strKeyRunAtLogon = "RunAtLogon";
        protected readonly string strKeyStartMinim = "RunMinimized";
        protected readonly string strKeySelDevice = "SelectedDevice";
        protected readonly string strKeyUpdDevice = "UpdateCompatibilityDevice";

        /// <summary>
        /// Keyed by IMEI; when loading, the key is the registry subkey name.
        /// </summary>
        public Dictionary<string, UserSettingsMC> DictMCs = new Dictionary<string, UserSettingsMC>();

        /// <summary>
        /// Returns true only when the device's subkey was opened or created and exchanged. In read
        /// mode it returns false if either the MC path key or the IMEI subkey is missing. The path
        /// key and device key are closed in finally blocks even if mc.RegExchange throws.
        /// </summary>
        public bool RegExchangeMC(UserSettingsMC mc, bool bWrite)
        {
            bool bRet = true;
            RegistryKey HKeyBaseKeyMCs = Registry.CurrentUser.OpenSubKey(strPathMCs, bWrite);
            if (HKeyBaseKeyMCs == null)
            {
                // In read mode a missing path key means nothing was saved. The method returns
                // before the try, so there is nothing to close.
                if (bWrite)
                    HKeyBaseKeyMCs = Registry.CurrentUser.CreateSubKey(strPathMCs);
                else
                    return false;// can't jump over in finaly
            }
            if (HKeyBaseKeyMCs != null)
            {
                try
                {
                    if (bWrite)
                    {
                        RegistryKey HKeyBaseKeyMC = null;
                        // Opens the device key writable first, and creates it only when it doesn't
                        // exist yet.
                        HKeyBaseKeyMC = HKeyBaseKeyMCs.OpenSubKey(mc.IMEI, bWrite);
                        if (HKeyBaseKeyMC == null)
                            HKeyBaseKeyMC = HKeyBaseKeyMCs.CreateSubKey(mc.IMEI);
                        if (HKeyBaseKeyMC != null)
                        {
                            try
                            {
                                mc.RegExchange(HKeyBaseKeyMC, bWrite);
                            }
                            finally
                            {
                                HKeyBaseKeyMC.Close();
                            }
                        }
                        else
                        {
                            bRet = false;// can't jump over in finaly
                        }
                    }
                    else
                    {
                        RegistryKey HKeyBaseKeyMC = null;
                        // Read mode never creates keys; an unknown IMEI yields false and leaves mc
                        // unchanged.
                        HKeyBaseKeyMC = HKeyBaseKeyMCs.OpenSubKey(mc.IMEI, bWrite);
                        if (HKeyBaseKeyMC != null)
                        {
                            try
                            {
                                mc.RegExchange(HKeyBaseKeyMC, bWrite);
                            }
                            finally
                            {
                                HKeyBaseKeyMC.Close();
                            }
                        }
                        else
                        {
                            bRet = false;
                        }
                    }
                }
                finally
                {
                    HKeyBaseKeyMCs.Close();
                }
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }
        public void RegExchangeMCs(bool bWrite)
        {
            // A read clears the dictionary first, so the registry's contents replace it entirely.
            // If the MC key is absent, the dictionary stays empty.
            if (bWrite == false)
            {
                DictMCs.Clear();
            }
            RegistryKey HKeyBaseKeyMCs = Registry.CurrentUser.OpenSubKey(strPathMCs, bWrite);
            if (HKeyBaseKeyMCs == null)
            {
                if (bWrite)
                    HKeyBaseKeyMCs = Registry.CurrentUser.CreateSubKey(strPathMCs);
                else
                    return;
            }
            if (HKeyBaseKeyMCs != null)
            {//Create or open devices key
                try
                {
                    if (bWrite)
                    {
                        // Write mode only adds or updates subkeys for devices in DictMCs. Existing
                        // subkeys of other devices are left as they are.
                        foreach (KeyValuePair<string, UserSettingsMC> pair in DictMCs)
                        {
                            UserSettingsMC mc = pair.Value;
                            RegistryKey HKeyBaseKeyMC = HKeyBaseKeyMCs.OpenSubKey(mc.IMEI, bWrite);
                            if (HKeyBaseKeyMC == null)
                                HKeyBaseKeyMC = HKeyBaseKeyMCs.CreateSubKey(mc.IMEI);
                            if (HKeyBaseKeyMC != null)
                            {
                                try
                                {
                                    mc.RegExchange(HKeyBaseKeyMC, bWrite);
                                }
                                finally
                                {
                                    HKeyBaseKeyMC.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Each subkey name is taken as an IMEI. The name is set on the new entry
                        // before its values are read. Because the dictionary was cleared and
                        // subkey names are distinct, Add sees no duplicate key.
                        string[] astrMCs = HKeyBaseKeyMCs.GetSubKeyNames();
                        foreach (string str_sub_key in astrMCs)
                        {
                            RegistryKey HKeyBaseKeyMC = HKeyBaseKeyMCs.OpenSubKey(str_sub_key, bWrite);
                            // A subkey that can't be opened is skipped, so that device is missing
                            // from DictMCs.
                            if (HKeyBaseKeyMC != null)
                            {
                                try
                                {
                                    UserSettingsMC mc = new UserSettingsMC();
                                    mc.IMEI = str_sub_key;
                                    mc.RegExchange(HKeyBaseKeyMC, bWrite);
                                    DictMCs.Add(str_sub_key, mc);
                                }
                                finally
                                {
                                    HKeyBaseKeyMC.Close();
                                }
                            }
                        }
                    }
                }
                finally
                {
                    HKeyBaseKeyMCs.Close();
                }
            }
        }
        #region Change Notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first so that an unsubscribe between the null check and
        /// the call can't lead to invoking null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }    
}
