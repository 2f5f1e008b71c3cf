using System;

namespace MVPluginServerLib
{
    /// <summary>
    /// The generation server's interface. The objects it takes and hands out (style, settings,
    /// photo data, themes, burners) are the VeltaDex ones, passed as object.
    /// </summary>
    public interface ITalmedorGenerator
    {
        object CurrentStyle { set; }
        object TitleInfo { set; }
        object CreditsInfo { set; }
        /// <summary>An LBNormalObjectEnum of VeltaDex.MVPhotoData, one per visual media item.</summary>
        object PhotoData { get; set; }
        /// <summary>LBNormalObjectEnum of VeltaDex.MVTheme / VeltaDex.MVBurner.</summary>
        object Themes { get; }
        object Burners { get; }
        double MadeMoveeLength { get; }
        string LastError { get; }

        void ClearAll();
        void AddMedia(string bstrFileName);
        void TestInputLimit(out int pVal, int iPhotos, int iVideos, int iMusic);
        void PopulateDefaultSettings(ETalmedorFormat eFormat, object ppSaveSettings);
        void MakeTalmedor(object pSaveSettings);
        void SaveTalmedorEx(object pSaveSettings);
        void BurnTalmedor(object pSaveSettings);
        void Cancel();
    }

    /// <summary>Same values as VeltaDex.ETalmedorFormat's eMF_ names.</summary>
    public enum ETalmedorFormat
    {
        eMF_3GP = 0,
        eMF_MPEG4_NTSC = 1,
        eMF_MPEG4_PAL = 2,
        eMF_MPG_PAL = 3,
        eMF_MPG_NTSC = 4
    }

    public delegate void _IMVGenerationServerEvents_OnProgressEventHandler(int iProgress, int iTotal);
    public delegate void _IMVGenerationServerEvents_OnCompleteEventHandler();
    public delegate void _IMVGenerationServerEvents_ShowMessageBoxEventHandler(string strMessage, int type, out int pVal);

    public interface _IMVGenerationServerEvents_Event
    {
        event _IMVGenerationServerEvents_OnProgressEventHandler OnProgress;
        event _IMVGenerationServerEvents_OnCompleteEventHandler OnComplete;
        event _IMVGenerationServerEvents_ShowMessageBoxEventHandler ShowMessageBox;
    }
}
