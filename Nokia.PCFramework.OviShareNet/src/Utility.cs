using System;
using System.Xml.Serialization;
using System.IO;

namespace Nokia.PCFramework.OviShareNet
{
    /// <summary>
    /// Shared helpers for timestamps and for reading XML replies.
    /// </summary>
    public class Utility
    {
        public Utility()
        {
            
        }

         /// <summary>
        /// Convert a date/time to a timestamp (seconds since 1/1/1970)
        /// </summary>
        /// <param name="date">date to convert</param>
        /// <returns>timestamp correspondent to the date</returns>
        public static long ToTimestamp(DateTime date)
        {
            // The epoch has DateTimeKind.Unspecified, and subtraction ignores Kind, so the input
            // should already be UTC; fractional seconds are truncated.
            return (long)(date - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        }


        /// <summary>
        /// Convert a timestamp to a date
        /// </summary>
        /// <param name="timestamp"> time stamp</param>
        /// <returns>date</returns>
        public static DateTime TimestampToDateTime(long timestamp)
        {
            // The returned value is measured from the same Unspecified-kind epoch, so it reads as
            // UTC time.
            return new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(timestamp);
        }

        /// <summary>
        /// Deserialize a xml doc to target type
        /// </summary>
        /// <param name="t">target type</param>
        /// <param name="s">string of xml doc</param>
        /// <returns>Object of target type</returns>
        public static object Deserialize(Type t, string s)
        {
            // A new serializer is built on every call; malformed XML throws
            // InvalidOperationException.
            XmlSerializer ser = new XmlSerializer(t);
            TextReader tr = new StringReader(s);
            return ser.Deserialize(tr);
        }
    }
   
}
