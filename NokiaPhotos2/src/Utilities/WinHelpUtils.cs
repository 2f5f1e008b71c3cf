using System;
using System.Globalization;
using System.Threading;

namespace Nokia.NokiaPhotos.Utilities {
	/// <summary>
	/// Static helpers that compose help file names; every overload funnels into the three-argument
	/// BuildHelpFileName.
	/// </summary>
	public class WinHelpUtils
	{
		public static readonly string DEFAULT_HELPFILE_POSTFIX = ".chm";

		/// <summary>
		/// Builds the file name of a help file using the prefix, the language id of the current culture and the default postfix.
		/// </summary>
		/// <param name="prefix">The prefix.</param>
		/// <example>
		///	When the culture is finnish, the result would be &lt;prefix&gt;fi-fi.chm
		/// </example>
		/// <returns>The file name of the help file of null if for some reason the filename couldn't be built</returns>
		public static string BuildHelpFileName( string prefix ) {
			// Uses the UI culture here; the id itself comes from ConvertUICultureIdToHelpId,
			// which reads the culture it is given.
			return BuildHelpFileName( prefix, DEFAULT_HELPFILE_POSTFIX, CultureInfo.CurrentUICulture );
		}
		
		/// <summary>
		/// Builds the file name of a help file using the prefix, the language id of the current culture and the postfix given.
		/// </summary>
		/// <param name="prefix">The prefix.</param>
		/// <param name="postfix">The postfix.</param>
		/// <example>
		///	When the culture is finnish, and the postfix is .chm the result would be &lt;prefix&gt;fi-fi.chm
		/// </example>
		/// <returns>The file name of the help file of null if for some reason the filename couldn't be built</returns>
		public static string BuildHelpFileName( string prefix, string postfix ) {
			return BuildHelpFileName( prefix, postfix, CultureInfo.CurrentUICulture );
		}

		/// <summary>
		/// Builds the file name of a help file using the prefix, the language id returned by ConvertUICultureIdToHelpId and the postfix given.
		/// </summary>
		/// <param name="prefix">The prefix.</param>
		/// <param name="postfix">The postfix.</param>
		/// <param name="culture">The culture.</param>
		/// <example>
		///	When the culture is finnish, and the postfix is .chm the result would be &lt;prefix&gt;fi-fi.chm
		/// </example>
		/// <returns>The file name of the help file of null if for some reason the filename couldn't be built</returns>
		public static string BuildHelpFileName( string prefix, string postfix, CultureInfo culture ) {
			// The culture argument is passed on, and the returned id depends on that culture.
			string helpId = ConvertUICultureIdToHelpId( culture );

			// An empty or null id yields null instead of a name with no language part, so callers
			// must handle null.
			if ( !string.IsNullOrEmpty( helpId ) ) {
				// With prefix "help_", id "fi-fi" and postfix ".chm" this gives "help_fi-fi.chm".
				return prefix + helpId + postfix;
			}
			return null;
		}

		/// <summary>
		/// Returns the language id used in the naming of the help files, taken from the culture given.
		/// </summary>
		/// <param name="ci">The culture.</param>
		/// <returns>the language id used in the naming of the help files.</returns>
		public static string ConvertUICultureIdToHelpId( CultureInfo ci ) {
			// Lowercased culture name, for example "en-US" becomes "en-us"; the invariant culture
			// has an empty name, which leads the builder to return null.
			return ci.Name.ToLower();
		}
	}
}
