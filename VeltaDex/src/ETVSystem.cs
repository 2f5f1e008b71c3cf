/*
 * TV systems: NTSC is 0 and PAL is 1, each aliased.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    public enum ETVSystem
    {
        EMV_NTSC_TYPE,
        EMV_PAL_TYPE,
        TVSYSTEM_NTSC = EMV_NTSC_TYPE,
        TVSYSTEM_PAL = EMV_PAL_TYPE
    }
}
