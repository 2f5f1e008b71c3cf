// Stand-in for the content type interfaces, enums and constants of the LBContentTypeLib COM type
// library (the legacy-store content type plug-in model) that the photo program implements and calls.
namespace LBContentTypeLib
{
    /// <summary>
    /// RotateType: 0 = cannot rotate, 1 = Rotate turns the pixels of the file itself.
    /// </summary>
    public interface ILBCTRotate
    {
        void Rotate(int nAntiClockwiseSteps);
        int RotateType();
    }

    public interface ILBCTExport
    {
        string GetSingleFileForExport();
        void UpdateExportedFile(string strFile, double dScaleFactor);
    }

    public interface ILBCTPlay
    {
        void Play();
        void Stop();
        bool IsPlaying { get; }
    }

    public interface ILBCTDragAndDrop
    {
        string GetDropFile();
    }

    public interface ILBCTEdit
    {
    }

    public interface ILBCTZoom
    {
        double ZoomFactor { get; set; }
    }

    public enum ENPRotationTypes
    {
        ENPRotationType_None = 0,
        ENPRotationType_90 = 1,
        ENPRotationType_270 = 2
    }

    /// <summary>
    /// Numbered as the program's own ELBCTCapability: EditDescription = 7, CanPlayInTimeline = 12.
    /// </summary>
    public enum ENPContentTypeCapability
    {
        EditTitle = 7,
        kNPCanEditDisplayName = 7,
        Playback = 12
    }

    public enum CTCapability2
    {
        CT_CAP_PLAY = 1,
        CT_CAP_STOP = 2,
        CT_CAP_PAUSE = 3,
        CT_CAP_FIXED = 4,
        CT_CAP_SEEK_STEP = 5,
        CT_CAP_SEEK = 6,
        CT_CAP_HANDLE_INVALID_PAN = 7
    }

    public enum ELBCTPlayCap
    {
        ELBCTPLAYCAP_CANPLAY = 1,
        ELBCTPLAYCAP_CANPAUSE = 2,
        ELBCTPLAYCAP_HASNEXT = 3,
        ELBCTPLAYCAP_HASPREV = 4,
        ELBCTPLAYCAP_ISEND = 5,
        ELBCTPLAYCAP_ISVIDEO = 6,
        ELBCTPLAYCAP_USEHWND = 7
    }

    public enum ELBCTValidate
    {
        ELBCTVALIDATE_OK = 0,
        ELBCTVALIDATE_ERROR_UNSUITABLE = 1,
        ELBCTVALIDATE_ERROR_FILE_NOT_FOUND = 2
    }

    public static class LBCTConstants
    {
        public static class constants
        {
            public const int eValidationValid = 0;
            public const int eValidationInvalid = 1;
        }
    }

    /// <summary>
    /// Property names and namespaces of the MdE schema.
    /// </summary>
    public static class MdeConstants
    {
        public const string SchemaUri = "http://sw.nokia.com/MdE";
        public const string DatastoreSchemaUri = "http://www.nokia.com/Me2e/ns/datastore";

        public static class Object
        {
            public const string URI = "URI";
        }

        public static class Picture
        {
            public const string Width = "Width";
            public const string Height = "Height";
        }
    }
}
