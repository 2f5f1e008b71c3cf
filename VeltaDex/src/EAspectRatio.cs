/*
 * Aspect-ratio codes: Normal is 0, Widescreen 1, with short aliases.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    public enum EAspectRatio
    {
        EAspectRatio_Normal,
        EAspectRatio_Widescreen,
        EAspectRatioCOUNT,
        Normal = EAspectRatio_Normal,
        Widescreen = EAspectRatio_Widescreen,
        /// <summary>
        /// Shares value 2 with EAspectRatioCOUNT.
        /// </summary>
        eAR_AutoDetect = EAspectRatioCOUNT
    }
}
