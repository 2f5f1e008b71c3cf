// Stand-in for the legacy-store domain objects COM library (LBDomainObjectsLib): the connection
// info, the stored objects (items, keywords, places, contacts, views, calendar entries) as the
// database mapper fills them, and the weblog account and post objects. Plain property bags.
using System;

namespace LBDomainObjectsLib
{
    public interface ILBConnectionInfo
    {
        string DatabasePath { get; set; }
        string DataStorePath { get; set; }
        string ThumbnailDBPath { get; set; }
        string TempPath { get; set; }
        string RegistryKey { get; set; }
        string ImageResourcePath { get; set; }
        string LanguageDLL { get; set; }
    }

    public interface LBConnectionInfo : ILBConnectionInfo
    {
    }

    public class LBConnectionInfoClass : LBConnectionInfo
    {
        public string DatabasePath { get; set; }
        public string DataStorePath { get; set; }
        public string ThumbnailDBPath { get; set; }
        public string TempPath { get; set; }
        public string RegistryKey { get; set; }
        public string ImageResourcePath { get; set; }
        public string LanguageDLL { get; set; }
    }

    public interface ILBObject
    {
        int LBObjectID { get; }
        string LBObjectGUID { get; }
        string ObjectMimeType { get; }
        string FullPath { get; }
        string Pathname { get; }
        string Name { get; }
        string Hash { get; }
        DateTime ObjectTime { get; }
        DateTime ImportDate { get; }
        DateTime LastModifiedTime { get; }
        DateTime Duration { get; }
        int Size { get; }
        int Width { get; }
        int Height { get; }
        int NumberOfAccesses { get; }
        int Timezone { get; }
        int Rotation { get; }
        int RecipientCount { get; }
        bool IsFavorite { get; }
        uint LBSubTypeID { get; }
        /// <summary>ILBObjectEnum of ILBObjectKeyword.</summary>
        object Tags { get; }
        /// <summary>ILBObjectEnum of ILBObjectKeyword.</summary>
        object LocationTags { get; }
        /// <summary>ILBObjectEnum of ILBView.</summary>
        object Views { get; }
        /// <summary>ILBObjectEnum of ILBContextCalendar.</summary>
        object ContextCalendar { get; }
        /// <summary>ILBObjectEnum of ILBContact.</summary>
        object Recipients { get; }
        /// <summary>ILBPlace or null.</summary>
        object Place { get; }
        /// <summary>ILBContact or null.</summary>
        object Sender { get; }
    }

    /// <summary>A stored object as the database mapper reads it; the mapper sets the fields.</summary>
    public class LBObject : ILBObject
    {
        public int LBObjectID { get; set; }
        public string LBObjectGUID { get; set; }
        public string ObjectMimeType { get; set; }
        public string FullPath { get; set; }
        public string Pathname { get; set; }
        public string Name { get; set; }
        public string Hash { get; set; }
        public DateTime ObjectTime { get; set; }
        public DateTime ImportDate { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public DateTime Duration { get; set; }
        public int Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int NumberOfAccesses { get; set; }
        public int Timezone { get; set; }
        public int Rotation { get; set; }
        public int RecipientCount { get; set; }
        public bool IsFavorite { get; set; }
        public uint LBSubTypeID { get; set; }
        public object Tags { get; set; }
        public object LocationTags { get; set; }
        public object Views { get; set; }
        public object ContextCalendar { get; set; }
        public object Recipients { get; set; }
        public object Place { get; set; }
        public object Sender { get; set; }
    }

    public interface ILBObjectKeyword
    {
        string Keyword { get; }
        uint KeywordType { get; }
    }

    public class LBObjectKeyword : ILBObjectKeyword
    {
        public string Keyword { get; set; }
        public uint KeywordType { get; set; }
    }

    public interface ILBPlace
    {
        int CellID { get; }
        int LAC { get; }
        int MCC { get; }
        int MNC { get; }
        string CellName { get; }
        string Country { get; }
    }

    public class LBPlace : ILBPlace
    {
        public int CellID { get; set; }
        public int LAC { get; set; }
        public int MCC { get; set; }
        public int MNC { get; set; }
        public string CellName { get; set; }
        public string Country { get; set; }
    }

    public interface ILBContact
    {
        string Name { get; }
        string Number { get; }
        string Email { get; }
        string Company { get; }
        string JobTitle { get; }
    }

    public class LBContact : ILBContact
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string JobTitle { get; set; }
    }

    public interface ILBView
    {
        /// <summary>2 is the favourites view.</summary>
        int ViewType { get; }
    }

    public class LBView : ILBView
    {
        public int ViewType { get; set; }
    }

    public interface ILBContextCalendar
    {
        string Description { get; }
        int EntryType { get; }
    }

    public class LBContextCalendar : ILBContextCalendar
    {
        public string Description { get; set; }
        public int EntryType { get; set; }
    }

    public enum LBKeywordTypes
    {
        LBKEY_TYPE_WHAT = 0,
        LBKEY_TYPE_WHERE = 1,
    }

    public enum LBObjectSubType
    {
        LBOBJSUBTYPE_NONE = 0,
        LBOBJSUBTYPE_IN = 1,
        LBOBJSUBTYPE_OUT = 2,
    }

    public enum LBCalendarEntryTypes
    {
        LBCALENDARENTRY_CALENDAR_EVENT = 0,
        LBCALENDARENTRY_CALENDAR_MEMO = 1,
        LBCALENDARENTRY_CALENDAR_ANNIVERSARY = 2,
    }

    public interface ILBWeblogAccount
    {
        string URL { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string Title { get; set; }
        int ImageSize { get; set; }
        bool SelectedAccount { get; set; }
        int WAUID { get; set; }
        /// <summary>ILBObjectEnum of ILBWeblogs.</summary>
        object Weblogs { get; set; }
    }

    public class LBWeblogAccountClass : ILBWeblogAccount
    {
        public string URL { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public int ImageSize { get; set; }
        public bool SelectedAccount { get; set; }
        public int WAUID { get; set; }
        public object Weblogs { get; set; }
    }

    public interface ILBWeblogs
    {
        string URL { get; set; }
        string Title { get; set; }
        int WAUID { get; set; }
        int WLUID { get; set; }
        bool SelectedWeblog { get; set; }
        int WeblogIndex { get; set; }
    }

    public class LBWeblogsClass : ILBWeblogs
    {
        public string URL { get; set; }
        public string Title { get; set; }
        public int WAUID { get; set; }
        public int WLUID { get; set; }
        public bool SelectedWeblog { get; set; }
        public int WeblogIndex { get; set; }
    }

    public interface ILBWeblogPost
    {
        string Title { get; set; }
        object Weblog { get; set; }
        object Account { get; set; }
        string MessageBodyHTML { get; set; }
        string MessageBodyText { get; set; }
        object PostObjects { get; set; }
    }

    public class LBWeblogPostClass : ILBWeblogPost
    {
        public string Title { get; set; }
        public object Weblog { get; set; }
        public object Account { get; set; }
        public string MessageBodyHTML { get; set; }
        public string MessageBodyText { get; set; }
        public object PostObjects { get; set; }
    }

    public interface ILBWeblogPostObject
    {
        string Caption { get; set; }
        object LBObject { get; set; }
        object Thumbnail { get; set; }
    }

    public class LBWeblogPostObjectClass : ILBWeblogPostObject
    {
        public string Caption { get; set; }
        public object LBObject { get; set; }
        public object Thumbnail { get; set; }
    }

    public enum ELBWeblogScaling
    {
        LBScalingOriginal = 0,
        LBScalingLarge = 1,
    }
}
