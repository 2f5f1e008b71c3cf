#pragma warning disable 1591

namespace VeltaDex
{
    /// <summary>
    /// The generator's coclass interface: ITalmedorGenerator with its properties and events.
    /// </summary>
    public interface TalmedorGenerator : ITalmedorGenerator, _ITalmedorGeneratorEvents_Event
    {
        int StylesCount { get; }
        /// <summary>The style at the index, a TalmedorStyle.</summary>
        object get_Style(int index);
        uint PictureCount { get; }
        uint VideoCount { get; }
        /// <summary>Length in seconds of the movie last made.</summary>
        double MadeMoveeLength { get; }
        int PreviewVolume { get; set; }
        double PreviewMediaPosition { get; set; }
    }

    public interface _ITalmedorGeneratorEvents_Event
    {
        event _ITalmedorGeneratorEvents_OnProgressEventHandler OnProgress;
        event _ITalmedorGeneratorEvents_OnCompleteEventHandler OnComplete;
        event _ITalmedorGeneratorEvents_ShowMessageBoxEventHandler ShowMessageBox;
    }

    /// <summary>A movie style: its folder name and icon (the folder also holds Preview.wmv).</summary>
    public class TalmedorStyle
    {
        public string Name { get; set; }
        public string LocalName { get; set; }
        public string IconPath { get; set; }
    }

    public interface ITalmedorSaveSettings
    {
        string DiskTitle { get; set; }
        string DiskName { get; set; }
        ETVSystem TVSystem { get; set; }
        string Theme { get; set; }
        int Burner { get; set; }
    }

    public class TalmedorSaveSettingsClass : ITalmedorSaveSettings
    {
        public EDurationType DurationType { get; set; }
        /// <summary>Seconds, used when DurationType is EDurationUser.</summary>
        public float UserTalmedorDuration { get; set; }
        public float AudioSyncLevel { get; set; }
        public string DiskTitle { get; set; }
        public string DiskName { get; set; }
        public string Filename { get; set; }
        public EAspectRatio VideoAspectRatio { get; set; }
        public ETVSystem TVSystem { get; set; }
        public string Theme { get; set; }
        public int Burner { get; set; }
        /// <summary>Set by PopulateDefaultSettings.</summary>
        public ETalmedorFormat Format { get; set; }
    }

    /// <summary>Title or credits scene: text, font and background picture.</summary>
    public class TalmedorCutSceneSettingsClass
    {
        public string Text { get; set; }
        public string FontName { get; set; }
        public string BackgroundImage { get; set; }
    }

    /// <summary>A rectangle in picture-relative units (0..1).</summary>
    public interface MVRet
    {
        double xPos { get; set; }
        double yPos { get; set; }
        double Width { get; set; }
        double Height { get; set; }
    }

    public class MVRetClass : MVRet
    {
        public double xPos { get; set; }
        public double yPos { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>Magic Spot data of one picture or video: its media index and crop rectangles.</summary>
    public class MVPhotoData
    {
        public int MediaIdx { get; set; }
        /// <summary>LBNormalObjectEnum of MVRet: the from and to rectangles.</summary>
        public object NormClips { get; set; }
        public int ModifiedClips { get; set; }
        public int ModifiedTargetSelect { get; set; }
        public EImageTargetType TargetType { get; set; }
    }

    public class MVTheme
    {
        public string Name { get; set; }
        public string LocalName { get; set; }
        public string SampleImage { get; set; }
    }

    public class MVBurner
    {
        public string Name { get; set; }
    }

    public interface MVPluginCompCtrl : IMVPluginCompCtrl, _IMVPluginCompCtrlEvents_Event
    {
    }

    /// <summary>The compositor control's event interface; it declares no events here.</summary>
    public interface _IMVPluginCompCtrlEvents
    {
    }

    public interface _IMVPluginCompCtrlEvents_Event
    {
    }
}
