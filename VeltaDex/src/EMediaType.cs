/*
 * Media kinds numbered 0 to 2, with EMediaTypeCOUNT at 3; the e-prefixed names are aliases.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    public enum EMediaType
    {
        EMediaType_Picture,
        EMediaType_Video,
        EMediaType_Music,
        EMediaTypeCOUNT,
        ePicture = EMediaType_Picture,
        eVideo = EMediaType_Video,
        eAudio = EMediaType_Music
    }
}
