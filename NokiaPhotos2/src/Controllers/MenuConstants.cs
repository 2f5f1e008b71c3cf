/*
 * String constants that name menus, with each value matching its field name's spelling except
 * Mainmenu.
 */
namespace Nokia.NokiaPhotos.Controllers
{
    using Microsoft.VisualBasic;

    /// <summary>
    /// Has no access modifier, so it is internal and visible only inside its own assembly.
    /// </summary>
    class MenuConstants
    {
        /// <summary>
        /// The value is "MainMenu" with a capital second M, unlike the field name, so a
        /// case-sensitive comparison against "Mainmenu" fails.
        /// </summary>
        public const string Mainmenu = "MainMenu";

        public const string TimelineContextMenu = "TimelineContextMenu";
        public const string OrganiseViewContextMenu = "OrganiseViewContextMenu";
        public const string OrganiseViewMCContextMenu = "OrganiseViewMCContextMenu";
        public const string BackgroundMenu = "BackgroundMenu";
        public const string OrganiseBackgroundMenu = "OrganiseBackgroundMenu";
        public const string DetailViewContextMenu = "DetailViewContextMenu";
        public const string StackContextMenu = "StackContextMenu";

        public const string WebFeedContextMenu = "WebFeedContextMenu";

        public const string SourcesContextMenu = "SourcesContextMenu";
        public const string AddSourcesContextMenu = "AddSourcesContextMenu";

        public const string MapViewContextMenu = "MapViewContextMenu";


    }
}
