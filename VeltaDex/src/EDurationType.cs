/*
 * Duration modes numbered 0 to 2, each with alias names.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    public enum EDurationType
    {
        EDURTYPE_OPT_MUSIC,
        EDURTYPE_OPT_VIDEO,
        EDURTYPE_MANUAL,
        EDurationFit = EDURTYPE_OPT_MUSIC,
        EDurationPreffered = EDURTYPE_OPT_VIDEO,
        EDurationUser = EDURTYPE_MANUAL,
        /// <summary>
        /// Equal to EDurationPreffered (value 1), so a switch cannot list both.
        /// </summary>
        eDT_OriginalDuration = EDURTYPE_OPT_VIDEO
    }
}
