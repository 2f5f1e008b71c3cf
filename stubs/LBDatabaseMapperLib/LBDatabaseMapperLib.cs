// Stand-in for the legacy-store database mapper COM library (LBDatabaseMapperLib). The old
// store's own database format is not known, so the mapper reads SQLite tables named after the
// objects it returns, one column per property:
//   LBObject (LBObjectID, LBObjectGUID, ObjectMimeType, FullPath, Pathname, Name, Hash,
//             ObjectTime, ImportDate, LastModifiedTime, Duration, Size, Width, Height,
//             NumberOfAccesses, Timezone, Rotation, RecipientCount, IsFavorite, LBSubTypeID,
//             PlaceID, SenderID)
//   LBObjectKeyword (LBObjectID, Keyword, KeywordType)   LBView (LBObjectID, ViewType)
//   LBPlace (PlaceID, CellID, LAC, MCC, MNC, CellName, Country)
//   LBContact (ContactID, Name, Number, Email, Company, JobTitle)   LBRecipient (LBObjectID, ContactID)
//   LBContextCalendar (LBObjectID, Description, EntryType)
// and, in the thumbnail database, LBThumbnail (LBObjectID, Data, Text). Missing tables and
// columns read as empty. Dates are ISO text or OLE automation numbers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using LBDomainObjectsLib;
using LBEnumLib;
using Mono.Data.Sqlite;

namespace LBDatabaseMapperLib
{
    public interface ILBDatabaseMapper
    {
        void Init(ILBConnectionInfo connInfo, int flags);
        object GetLBObjects(int type, DateTime from, DateTime to, int fromID, int toID, int sortOrContentFlags, int maxCount,
                            object albumContext, object homeContext, bool includeHidden, object types, bool typesExclusive);
        void Populate(ILBObject obj, int level, int flags);
        bool SaveThumbnailData(int id, string path);
        string GetThumbnailText(int id);
    }

    public interface ILBDatabaseMapperLBObjectCounts
    {
        int GetCount(object oids, bool typesExclusive, object types, object context, int type, int apiVersion);
    }

    public interface LBDatabaseMapper : ILBDatabaseMapper
    {
    }

    public interface LBDatabaseMapperLegacy : ILBDatabaseMapper
    {
    }

    /// <summary>The 2.x mapper: GetLBObjects reads the objects' own fields, Populate the rest.</summary>
    public class LBDatabaseMapperClass : LBDatabaseMapper, ILBDatabaseMapperLBObjectCounts
    {
        private static readonly DateTime InvalidDate = DateTime.FromOADate(0);
        private string _database;
        private string _thumbnails;

        public void Init(ILBConnectionInfo connInfo, int flags)
        {
            _database = LocalPath(connInfo.DatabasePath);
            _thumbnails = LocalPath(connInfo.ThumbnailDBPath);
            if (!File.Exists(_database))
                throw new FileNotFoundException("No legacy-store database", _database);
        }

        /// <summary>
        /// All objects, oldest first, or those whose ObjectTime lies within from..to when both
        /// dates are given.
        /// </summary>
        public object GetLBObjects(int type, DateTime from, DateTime to, int fromID, int toID, int sortOrContentFlags, int maxCount,
                                   object albumContext, object homeContext, bool includeHidden, object types, bool typesExclusive)
        {
            List<LBObject> objects = new List<LBObject>();
            using (SqliteConnection db = Open(_database))
            {
                foreach (Dictionary<string, object> row in Rows(db, "LBObject"))
                {
                    LBObject o = ReadObject(row);
                    if (from != InvalidDate && to != InvalidDate && (o.ObjectTime < from || o.ObjectTime > to))
                        continue;
                    objects.Add(o);
                }
            }
            objects.Sort((a, b) => a.ObjectTime.CompareTo(b.ObjectTime));
            LBNormalObjectEnumClass result = new LBNormalObjectEnumClass();
            foreach (LBObject o in objects)
            {
                if (PopulatesAll)
                    Populate(o, 4, 0);
                result.Add(o);
            }
            return result;
        }

        /// <summary>Whether GetLBObjects returns the objects with their keywords, views and contexts.</summary>
        protected virtual bool PopulatesAll { get { return false; } }

        /// <summary>Reads the object's keywords, views, place, contacts and calendar entries.</summary>
        public void Populate(ILBObject obj, int level, int flags)
        {
            LBObject o = (LBObject)obj;
            using (SqliteConnection db = Open(_database))
            {
                LBNormalObjectEnumClass tags = new LBNormalObjectEnumClass(), locationTags = new LBNormalObjectEnumClass();
                foreach (Dictionary<string, object> row in Rows(db, "LBObjectKeyword", o.LBObjectID))
                {
                    LBObjectKeyword kw = new LBObjectKeyword { Keyword = Str(row, "Keyword"), KeywordType = (uint)Int(row, "KeywordType") };
                    (kw.KeywordType == (uint)LBKeywordTypes.LBKEY_TYPE_WHERE ? locationTags : tags).Add(kw);
                }
                o.Tags = tags;
                o.LocationTags = locationTags;

                LBNormalObjectEnumClass views = new LBNormalObjectEnumClass();
                foreach (Dictionary<string, object> row in Rows(db, "LBView", o.LBObjectID))
                    views.Add(new LBView { ViewType = Int(row, "ViewType") });
                o.Views = views;

                LBNormalObjectEnumClass calendar = new LBNormalObjectEnumClass();
                foreach (Dictionary<string, object> row in Rows(db, "LBContextCalendar", o.LBObjectID))
                    calendar.Add(new LBContextCalendar { Description = Str(row, "Description"), EntryType = Int(row, "EntryType") });
                o.ContextCalendar = calendar;

                LBNormalObjectEnumClass recipients = new LBNormalObjectEnumClass();
                foreach (Dictionary<string, object> row in Rows(db, "LBRecipient", o.LBObjectID))
                {
                    LBContact c = Contact(db, Int(row, "ContactID"));
                    if (c != null)
                        recipients.Add(c);
                }
                o.Recipients = recipients;
                // The place and sender ids come from the object's own row, so an object read by
                // another mapper is filled in alike.
                List<Dictionary<string, object>> own = Rows(db, "LBObject", o.LBObjectID);
                o.Sender = Contact(db, own.Count == 0 ? 0 : Int(own[0], "SenderID"));

                int placeID = own.Count == 0 ? 0 : Int(own[0], "PlaceID");
                foreach (Dictionary<string, object> row in Rows(db, "LBPlace"))
                {
                    if (placeID != 0 && Int(row, "PlaceID") == placeID)
                        o.Place = new LBPlace { CellID = Int(row, "CellID"), LAC = Int(row, "LAC"), MCC = Int(row, "MCC"), MNC = Int(row, "MNC"), CellName = Str(row, "CellName"), Country = Str(row, "Country") };
                }
            }
        }

        /// <summary>Writes the stored thumbnail of the object to path; false when there is none.</summary>
        public bool SaveThumbnailData(int id, string path)
        {
            byte[] data = Thumbnail(id, "Data") as byte[];
            if (data == null)
                return false;
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, data);
            return true;
        }

        public string GetThumbnailText(int id)
        {
            return Thumbnail(id, "Text") as string;
        }

        public int GetCount(object oids, bool typesExclusive, object types, object context, int type, int apiVersion)
        {
            using (SqliteConnection db = Open(_database))
                return Rows(db, "LBObject").Count;
        }

        private LBObject ReadObject(Dictionary<string, object> row)
        {
            LBObject o = new LBObject
            {
                LBObjectID = Int(row, "LBObjectID"),
                LBObjectGUID = Str(row, "LBObjectGUID"),
                ObjectMimeType = Str(row, "ObjectMimeType"),
                FullPath = LocalPath(Str(row, "FullPath")),
                Pathname = Str(row, "Pathname"),
                Name = Str(row, "Name"),
                Hash = Str(row, "Hash"),
                ObjectTime = Date(row, "ObjectTime"),
                ImportDate = Date(row, "ImportDate"),
                LastModifiedTime = Date(row, "LastModifiedTime"),
                Duration = Date(row, "Duration"),
                Size = Int(row, "Size"),
                Width = Int(row, "Width"),
                Height = Int(row, "Height"),
                NumberOfAccesses = Int(row, "NumberOfAccesses"),
                Timezone = Int(row, "Timezone"),
                Rotation = Int(row, "Rotation"),
                RecipientCount = Int(row, "RecipientCount"),
                IsFavorite = Int(row, "IsFavorite") != 0,
                LBSubTypeID = (uint)Int(row, "LBSubTypeID"),
            };
            return o;
        }

        private LBContact Contact(SqliteConnection db, int id)
        {
            if (id == 0)
                return null;
            foreach (Dictionary<string, object> row in Rows(db, "LBContact"))
            {
                if (Int(row, "ContactID") == id)
                    return new LBContact { Name = Str(row, "Name"), Number = Str(row, "Number"), Email = Str(row, "Email"), Company = Str(row, "Company"), JobTitle = Str(row, "JobTitle") };
            }
            return null;
        }

        private object Thumbnail(int id, string column)
        {
            if (_thumbnails == null || !File.Exists(_thumbnails))
                return null;
            using (SqliteConnection db = Open(_thumbnails))
            {
                foreach (Dictionary<string, object> row in Rows(db, "LBThumbnail", id))
                    return row.ContainsKey(column) ? row[column] : null;
            }
            return null;
        }

        private static SqliteConnection Open(string file)
        {
            SqliteConnection db = new SqliteConnection("Data Source=" + file + ";Version=3;Read Only=True");
            db.Open();
            return db;
        }

        /// <summary>The table's rows (those of one object when objectID is given); none when the table is missing.</summary>
        private static List<Dictionary<string, object>> Rows(SqliteConnection db, string table, int? objectID = null)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqliteCommand exists = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name", db))
            {
                exists.Parameters.AddWithValue("@name", table);
                if (Convert.ToInt32(exists.ExecuteScalar()) == 0)
                    return rows;
            }
            string sql = "SELECT * FROM " + table + (objectID.HasValue ? " WHERE LBObjectID = @id" : "");
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                if (objectID.HasValue)
                    cmd.Parameters.AddWithValue("@id", objectID.Value);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private static string Str(Dictionary<string, object> row, string column)
        {
            object v;
            return row.TryGetValue(column, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        private static int Int(Dictionary<string, object> row, string column)
        {
            object v;
            return row.TryGetValue(column, out v) && v != null ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
        }

        private static DateTime Date(Dictionary<string, object> row, string column)
        {
            object v;
            if (!row.TryGetValue(column, out v) || v == null)
                return InvalidDate;
            if (v is DateTime)
                return (DateTime)v;
            if (v is string)
                return DateTime.Parse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return DateTime.FromOADate(Convert.ToDouble(v, CultureInfo.InvariantCulture));
        }

        /// <summary>The callers write Windows paths; other systems use '/'.</summary>
        private static string LocalPath(string path)
        {
            return path == null ? null : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    /// <summary>The 1.x mapper: GetLBObjects returns the objects with everything read.</summary>
    public class LBDatabaseMapperLegacyClass : LBDatabaseMapperClass, LBDatabaseMapperLegacy
    {
        protected override bool PopulatesAll { get { return true; } }
    }
}
