using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;

namespace Nokia.MILEDEX.UpdateLib
{
    [XmlRootAttribute("ignore-updates")]
    public class IgnoredUpdates : IXmlSerializable
    {
        private Dictionary<string, string> ignoredPrograms;
        private string sourceFilename;

        public IgnoredUpdates()
        {
            ignoredPrograms = new Dictionary<string, string>();
            sourceFilename = UserIgnoreListFile;
        }

        public IgnoredUpdates(string sourceFilename)
        {
            ignoredPrograms = new Dictionary<string, string>();
            this.sourceFilename = sourceFilename;
        }

        #region Static Helpers

        /// <summary>
        /// Gets the APPDATA path + Nseries Update Manager
        /// </summary>
        public static string AppDataDir
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Nokia"), "Nseries Update Manager");
            }
        }

        /// <summary>
        /// Gets the full path of the common updates last seen list
        /// </summary>
        public static string UserIgnoreListFile
        {
            get
            {
                return Path.Combine(AppDataDir, "UpdateIgnore.xml");
            }
        }

        /// <summary>
        /// Gets the full path of the dedicated' process updates last seen list
        /// </summary>
        public static string UserProcessDedicatedIgnoreListFile
        {
            get
            {
                string strFilename = string.Format(CultureInfo.InvariantCulture, "UpdateIgnore_{0}.xml", Process.GetCurrentProcess().ProcessName);
                return Path.Combine(AppDataDir, strFilename);
            }
        }

        public static IgnoredUpdates Load(bool commonUpdatesSeenList)
        {
            string filename = commonUpdatesSeenList ? UserIgnoreListFile : UserProcessDedicatedIgnoreListFile;

            if (File.Exists(filename))
            {
                return Load(filename);
            }
            else
            {
                // create a new empty instance and return it
                return new IgnoredUpdates(filename);
            }
        }

        public static IgnoredUpdates Load(string filename)
        {
            IgnoredUpdates ignoredUpdates = null;
            using (TextReader docReader = new StreamReader(filename, Encoding.Unicode))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IgnoredUpdates));
                ignoredUpdates = serializer.Deserialize(docReader) as IgnoredUpdates;
            }
            if (ignoredUpdates != null)
            {
                ignoredUpdates.sourceFilename = filename;
            }
            return ignoredUpdates;
        }

        public static void Save(string filename, IgnoredUpdates ignoredUpdates)
        {
            //Ensure directory exists
            if (!File.Exists(filename))
            {
                string dir = Path.GetDirectoryName(filename);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            using (TextWriter docWriter = new StreamWriter(filename, false, Encoding.Unicode))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IgnoredUpdates));
                serializer.Serialize(docWriter, ignoredUpdates);
            }
        }

        #endregion //Static Helpers


        /// <summary>
        /// Adds the specified program with all versions to ignore
        /// </summary>
        /// <param name="programID">Unique program ID</param>
        public void AddIgnoredProgram(string programID)
        {
            ignoredPrograms[programID] = "*";
        }

        /// <summary>
        /// Adds the specified program to ignore with indicated maximum version
        /// </summary>
        /// <param name="programID">Unique program ID</param>
        /// <param name="version">Maximum program version to ignore</param>
        public void AddIgnoredProgram(string programID, Version version)
        {
            ignoredPrograms[programID] = version.ToString();
        }

        /// <summary>
        /// Removes the specified program from ignore list
        /// </summary>
        public void RemoveIgnoredProgram(string programID)
        {
            ignoredPrograms.Remove(programID);
        }

        /// <summary>
        /// Checks if the specified program with specified version is ignored
        /// </summary>
        public bool IsProgramIgnored(string programID, Version version)
        {
            bool res = false;
            if (ignoredPrograms.ContainsKey(programID))
            {
                string verInSettings = ignoredPrograms[programID];
                if (verInSettings.Equals("*"))
                {
                    res = true;
                }
                else
                {
                    Version verInSettingsVer = new Version(verInSettings);
                    res = (version <= verInSettingsVer);
                }
            }
            return res;
        }

        /// <summary>
        /// Checkes if the specified program is completely ignored (without versions)
        /// </summary>
        public bool IsProgramCompletelyIgnored(string programID)
        {
            bool res = false;
            if (ignoredPrograms.ContainsKey(programID))
            {
                string verInSettings = ignoredPrograms[programID];
                if (verInSettings.Equals("*"))
                {
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Saves changes to disk
        /// </summary>
        public void Save()
        {
            Save(sourceFilename, this);
        }

        /// <summary>
        /// Saves changes to disk. If destination file doesn't exist it is created
        /// </summary>
        /// <param name="filename">The full path of destination XML file</param>
        public void Save(string filename)
        {
            Save(filename, this);
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returns null as is discouraged to use this method.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            //schema returning is discouraged now in IXmlSerializable
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            while (!reader.EOF)
            {
                reader.Read();
                if (reader.LocalName.Equals("program", StringComparison.OrdinalIgnoreCase) && reader.NodeType == XmlNodeType.Element)
                {
                    string id = reader.GetAttribute("id");
                    string version = reader.GetAttribute("version");
                    if (string.IsNullOrEmpty(version))
                    {
                        version = "*";
                    }

                    //checks if the version is valid; drop the entry if not
                    bool validEntry = true;
                    if (!version.Equals("*"))
                    {
                        try
                        {
                            Version test = new Version(version);
                        }
                        catch (Exception exc)
                        {
                            Nokia.ElneBex.ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(exc);
                            validEntry = false; //corrupted entry
                        }
                    }
                    if (validEntry)
                    {
                        ignoredPrograms.Add(id, version);
                    }
                    reader.MoveToContent();
                }//if program start element
            }//while
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (string progID in ignoredPrograms.Keys)
            {
                object value = ignoredPrograms[progID];
                writer.WriteStartElement("program");

                writer.WriteAttributeString("id", progID.ToString());
                writer.WriteAttributeString("version", value.ToString());
                writer.WriteEndElement();
            }

        }

        #endregion
    }
}
