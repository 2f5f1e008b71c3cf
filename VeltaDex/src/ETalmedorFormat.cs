/*
 * Output formats used by SaveTalmedor, GetFileExtension and PopulateDefaultSettings, numbered 0 to
 * 12, with ETalmedorFormatCOUNT at 13.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    public enum ETalmedorFormat
    {
        ETalmedorFormat_MMS,
        ETalmedorFormat_Email,
        ETalmedorFormat_PC,
        ETalmedorFormat_DVD_PAL,
        ETalmedorFormat_DVD_NTSC,
        ETalmedorFormat_480p,
        ETalmedorFormat_480i,
        ETalmedorFormat_576p,
        ETalmedorFormat_576i,
        ETalmedorFormat_720p,
        ETalmedorFormat_720i,
        ETalmedorFormat_1080p,
        ETalmedorFormat_1080i,
        ETalmedorFormatCOUNT,
        /// <summary>
        /// These aliases take values 0 to 4 in order, so eMF_3GP is 0 and eMF_MPG_NTSC is 4.
        /// </summary>
        eMF_3GP = ETalmedorFormat_MMS,
        eMF_MPEG4_NTSC = ETalmedorFormat_Email,
        eMF_MPEG4_PAL = ETalmedorFormat_PC,
        eMF_MPG_PAL = ETalmedorFormat_DVD_PAL,
        eMF_MPG_NTSC = ETalmedorFormat_DVD_NTSC
    }
}
