/*
 * Declares conversions between the user's quality setting and transcoder output formats, plus
 * building a transcode item and estimating the space an item needs.
 */
namespace Nokia.NokiaPhotos.Controllers
{
    using Nokia.MPlatform.MItems;
    using Nokia.MPlatform.MTranscoder;
    using Nokia.NokiaPhotos.NPSyncLib;
    
    public interface INPTranscodeItemUtility
    {
        /// <summary>
        /// Overloads accept either the whole settings object or one quality value.
        /// </summary>
        EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(UserSettingsMC mcSettings);
        EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(UserSettingsMC.ENPQuality quality);
        UserSettingsMC.ENPQuality ConvertTranscodeOutFormatToNPQuality(EMTranscodeOutFormat format);

        NPTranscodeItem CreateTranscodeItem(IMItem item, IMItem config, UserSettingsMC mcSettings, INPTrancodeController trHelper);

        long NeededSpace(IMItem item, UserSettingsMC mcSettings);
    }
}
