/*
 * Registry value names that mark one-time startup and migration steps as done, plus a current-user
 * key path.
 */
namespace Nokia.NokiaPhotos.ClassLibrary
{
  public struct RegistryConstants
  {
    public const string NP_REGVAL_NOKIAPHOTOS_STARTED_ONCE = @"NokiaPhotos started once";

    public const string NP_REGVAL_IMPORT_OLD_DB_FINISHED = @"Import old db finished";

    public const string NP_REGVAL_CONVERT_OLD_THUMBS_FINISHED = @"Convert old thumbs finished";

    public const string NP_REGVAL_CONVERT_GEOCOORDINATES_FINISHED = @"Converting geotags finished";

    /// <summary>
    /// Same path text as NPUtilities.NP_HKEY_CURRENT_USER.
    /// </summary>
    public const string LB_HKEY_CURRENT_USER = @"Software\Nokia\NokiaPhotos";
  }
}
