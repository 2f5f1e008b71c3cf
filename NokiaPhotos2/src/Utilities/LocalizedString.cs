using System;
using System.Windows.Markup;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Reflection;

namespace Nokia.NokiaPhotos.Utilities
{
	/// <summary>
	/// Class that provides localized strings.
	/// </summary>
	public class LocalizedString : MarkupExtension
	{
		/// <summary>
		/// Private lock object for thread safety.
		/// </summary>
		private static object _lock = new object();

		/// <summary>
		/// Resource manager object that provides access to the
		/// localized string assemblies.
		/// </summary>
		private static ResourceManager _resManager = null;

		/// <summary>
		/// String ID of the string to be used.
		/// </summary>
		private string _stringId;

		/// <summary>
		/// Initializes the resource manager to use the given resources.
		/// </summary>
		/// <param name="baseName">Base name of the resource object.</param>
		public static void Initialize(string baseName)
		{
			// Both Initialize overloads replace the shared manager under the same lock, so the
			// last call wins for every later lookup.
			lock (_lock)
			{
				// Resources are looked up in the entry assembly, so this overload does not find
				// resources embedded only in a library assembly.
				_resManager =
					new ResourceManager(baseName, Assembly.GetEntryAssembly());
			}
		}

		/// <summary>
		/// Initializes the class to use the given resource manager object.
		/// </summary>
		/// <param name="resourceManager">Resource manager that will provide
		/// localized strings upon request.</param>
		public static void Initialize(ResourceManager resourceManager)
		{
			lock (_lock)
			{
				_resManager = resourceManager;
			}
		}

		/// <summary>
		/// Gets the instance of the resource manager.
		/// </summary>
		/// <returns>Instance of the resource manager.</returns>
		protected static ResourceManager GetResourceManager()
		{
			lock (_lock)
			{
				// Any lookup before Initialize throws InvalidOperationException here; GetString
				// only catches MissingManifestResourceException, so this escapes to the caller.
				if (object.ReferenceEquals(_resManager, null))
				{
					String descr = "Resource manager not initialized";
					throw new InvalidOperationException(descr);
				}

				return _resManager;
			}
		}

		/// <summary>
		/// Gets the localized version of the string identified by the
		/// given string id.
		/// </summary>
		/// <param name="id">String id.</param>
		/// <returns>Localized version of the string.</returns>
		public static string GetString(string id)
		{
			// get the localized string
			CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
			// The culture is read on the calling thread, so lookups from a worker thread can use a
			// different UI culture than the interface.
			return GetString(id, culture);
		}

		/// <summary>
		/// Gets the localized version of the string identified by the
		/// given string id in the given locale.
		/// </summary>
		/// <param name="id">String id.</param>
		/// <param name="culture">Culture with which to localize the string.</param>
		/// <returns>Localized version of the string or null if there is no such string.</returns>
		public static string GetString(string id, CultureInfo culture)
		{
			try
			{
				// get the localized string
				return GetResourceManager().GetString(id, culture);
			}
			catch (MissingManifestResourceException)
			{
				// The formatted text is discarded; a missing resource set only shows up as a null
				// return.
				string.Format("String not found [{0}]", id);
				return null;
			}
		}

		/// <summary>
		/// Constructs a new instance of this markup extension to be
		/// processed at runtime to provide a localized string.
		/// </summary>
		/// <param name="stringId">String id.</param>
		public LocalizedString(string stringId)
		{
			_stringId = stringId;
		}

		/// <summary>
		/// Returns the localized string that was specified by the string id
		/// at construction.
		/// </summary>
		/// <param name="serviceProvider">Provider of XAML services.</param>
		/// <returns>The localized string if found; otherwise an empty string.</returns>
		public override Object ProvideValue(IServiceProvider serviceProvider)
		{
			// return the localized string
			string locstr = GetString(_stringId);
			// XAML always receives a string, with an empty one for an unknown id, so bindings
			// never see null.
			return (locstr != null) ? locstr : "";
		}
	}
}
