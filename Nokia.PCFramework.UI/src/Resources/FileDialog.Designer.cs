namespace Nokia.PCFramework.UI.Resources {
    /// <summary>
    ///   Strongly-typed access to the file dialog strings in FileDialog.resx.
    /// </summary>
    public class FileDialog {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Nokia.PCFramework.UI.Resources.FileDialog", typeof(FileDialog).Assembly);
                }
                return resourceMan;
            }
        }

        public static string IDS_ALL_FILES_FILTER {
            get { return ResourceManager.GetString("IDS_ALL_FILES_FILTER", Culture); }
        }

        public static string IDS_CAPTION_DELETE {
            get { return ResourceManager.GetString("IDS_CAPTION_DELETE", Culture); }
        }

        public static string IDS_COLUMN_DATE_MODIFIED {
            get { return ResourceManager.GetString("IDS_COLUMN_DATE_MODIFIED", Culture); }
        }

        public static string IDS_COLUMN_NAME {
            get { return ResourceManager.GetString("IDS_COLUMN_NAME", Culture); }
        }

        public static string IDS_COLUMN_SIZE {
            get { return ResourceManager.GetString("IDS_COLUMN_SIZE", Culture); }
        }

        public static string IDS_COLUMN_TYPE {
            get { return ResourceManager.GetString("IDS_COLUMN_TYPE", Culture); }
        }

        public static string IDS_DELETE_CONFIRMATION_END {
            get { return ResourceManager.GetString("IDS_DELETE_CONFIRMATION_END", Culture); }
        }

        public static string IDS_DELETE_CONFIRMATION_START {
            get { return ResourceManager.GetString("IDS_DELETE_CONFIRMATION_START", Culture); }
        }

        public static string IDS_LOOKIN_COMBO_COMPUTER {
            get { return ResourceManager.GetString("IDS_LOOKIN_COMBO_COMPUTER", Culture); }
        }

        public static string IDS_LOOKIN_COMBO_DESKTOP {
            get { return ResourceManager.GetString("IDS_LOOKIN_COMBO_DESKTOP", Culture); }
        }

        public static string IDS_LOOKIN_COMBO_DOCUMENTS {
            get { return ResourceManager.GetString("IDS_LOOKIN_COMBO_DOCUMENTS", Culture); }
        }

        public static string IDS_LOOKIN_COMBO_NETWORK_PLACES {
            get { return ResourceManager.GetString("IDS_LOOKIN_COMBO_NETWORK_PLACES", Culture); }
        }

        public static string IDS_LOOKIN_COMBO_RECENT {
            get { return ResourceManager.GetString("IDS_LOOKIN_COMBO_RECENT", Culture); }
        }

        public static string IDS_SAVE_CAPTION {
            get { return ResourceManager.GetString("IDS_SAVE_CAPTION", Culture); }
        }

        public static string IDS_TXT_ERROR {
            get { return ResourceManager.GetString("IDS_TXT_ERROR", Culture); }
        }

        public static string IDS_TXT_INVALID_FILTER_STRING {
            get { return ResourceManager.GetString("IDS_TXT_INVALID_FILTER_STRING", Culture); }
        }

        public static string IDS_TXT_ITEMS {
            get { return ResourceManager.GetString("IDS_TXT_ITEMS", Culture); }
        }

        public static string IDS_TXT_MOVE_CONTENTS {
            get { return ResourceManager.GetString("IDS_TXT_MOVE_CONTENTS", Culture); }
        }

        public static string IDS_TXT_NEW_FILE {
            get { return ResourceManager.GetString("IDS_TXT_NEW_FILE", Culture); }
        }

        public static string IDS_TXT_NEW_FOLDER {
            get { return ResourceManager.GetString("IDS_TXT_NEW_FOLDER", Culture); }
        }

        public static string IDS_TXT_REMOVE {
            get { return ResourceManager.GetString("IDS_TXT_REMOVE", Culture); }
        }

        public static string IDS_TXT_SEND {
            get { return ResourceManager.GetString("IDS_TXT_SEND", Culture); }
        }

        public static string IDS_TXT_SIZE_KB {
            get { return ResourceManager.GetString("IDS_TXT_SIZE_KB", Culture); }
        }

        public static string IDS_TXT_THESE {
            get { return ResourceManager.GetString("IDS_TXT_THESE", Culture); }
        }

        public static string IDS_TYPE_DRIVE {
            get { return ResourceManager.GetString("IDS_TYPE_DRIVE", Culture); }
        }

        public static string IDS_TYPE_FILE {
            get { return ResourceManager.GetString("IDS_TYPE_FILE", Culture); }
        }

        public static string IDS_TYPE_FILE_FOLDER {
            get { return ResourceManager.GetString("IDS_TYPE_FILE_FOLDER", Culture); }
        }
    }
}
