using System;

namespace Nokia.LifeblogLegacyLib
{
    /// <summary>
    /// Constants used in Winnokia for invalid values.
    /// </summary>
    public struct Constants
    {
        /// <summary>
        /// Lifeblog schema extension xml file Name
        /// </summary>
        public const string LB_SCHEMA_EXTENSION_FILE = "ClientSchema_Lifeblog.xml";

        /// <summary>
        /// Default application name.
        /// </summary>
        public const string DEFAULT_APP_NAME = "LBDatabaseConverter";
        /// <summary>
        /// Invalid  long value
        /// </summary>
        public const int LB_INVALID_LONG = -2147483647;
        /// <summary>
        /// Invalid  long value
        /// </summary>
        public const int LB_INVALID_LONG2 = -2147483648;

        /// <summary>
        /// Invalid double value
        /// </summary>
        public const double LB_INVALID_DATE = 0;

        /// <summary>
        /// Invalid DateTime value
        /// </summary>
        public static readonly DateTime LB_INVALID_DATETIME = DateTime.FromOADate(Constants.LB_INVALID_DATE);

    }
}
