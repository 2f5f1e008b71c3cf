/*
 * Four target modes numbered 0 to 3.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    public enum EImageTargetType
    {
        EMV_TARGET_ANALYSED,
        EMV_TARGET_FIXED_CROP,
        EMV_TARGET_MOTION_CROP,
        EMV_TARGET_MOTION_CLIPS,
        /// <summary>
        /// Equal to EMV_TARGET_MOTION_CROP, value 2.
        /// </summary>
        eIT_In_And_Out = EMV_TARGET_MOTION_CROP
    }
}
