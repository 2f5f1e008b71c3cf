using System;
using System.Globalization;
namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// WindowsHelpUtils encapsulates helper functions related to Help and HTML.
    /// </summary>
    public class WinHelpUtils
    {
        public static readonly string DEFAULT_HELPFILE_POSTFIX = ".chm";

        /// <summary>
        /// Build the name of Help file from parameters.
        /// </summary>
        /// <param name="prefix">The Help file name prefix.</param>
        /// <returns>The full name of Help file.</returns>
        public static String BuildHelpFileName(String prefix)
        {            
            // Uses the ".chm" postfix, and CurrentUICulture as the culture argument.
            return BuildHelpFileName(prefix, DEFAULT_HELPFILE_POSTFIX, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Build the name of Help file from parameters.
        /// </summary>
        /// <param name="prefix">The Help file name prefix.</param>
        /// <param name="postfix">The Help file name postfix.</param>
        /// <returns>The full name of Help file.</returns>
        public static String BuildHelpFileName(String prefix, String postfix)
        {
            return BuildHelpFileName(prefix, postfix, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Build the name of Help file from parameters.
        /// </summary>
        /// <param name="prefix">The Help file name prefix.</param>
        /// <param name="postfix">The Help file name postfix.</param>
        /// <param name="culture">The CultureInfo object used to identify the language for the Help file name.</param>
        /// <returns>The full name of Help file, or null if no language id is available.</returns>
        public static String BuildHelpFileName(String prefix, String postfix, CultureInfo culture)
        {
            // If the id is null or empty, the method returns null instead of a name without a
            // language part, so callers must handle null.
            String langFileId = ConvertUICultureIdToHelpId(culture);
            
            if (String.IsNullOrEmpty(langFileId) == false)
            {
                // For example, prefix "Help_", id "en-us" and the default postfix give
                // "Help_en-us.chm".
                return prefix + langFileId + postfix;
            }
                        
            return null;
        }
        
        /// <summary>
        /// Get the HelpFileId string used in the Help file name.
        /// For example, the culture "en-US" maps to HelpFileId "en-us".
        /// </summary>
        /// <param name="ci">The CultureInfo object that is converted.</param>
        /// <returns>The lower-case name of the given culture.</returns>        
        public static String ConvertUICultureIdToHelpId(CultureInfo ci)
        {
            // The result comes from the given culture's name, lower-cased with the current
            // culture's casing rules, so the culture passed to BuildHelpFileName determines the name.
            return ci.Name.ToLower();
        }      
    }
}
