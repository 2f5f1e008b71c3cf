using System;
using System.Threading;

namespace NPControlsLibrary.Properties {
    
    
    public class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings m_Value;
        public static Settings Value {
            get {
                if ((m_Value == null)) {
                    Monitor.Enter(m_SyncObject);
                    try {
                        if ((m_Value == null)) {
                            m_Value = new Settings();
                        }
                    }
                    finally{
                        Monitor.Exit(m_SyncObject);
                    }
                }
                return m_Value;
            }
        }
		private static object m_SyncObject = new Object();
    }
}
