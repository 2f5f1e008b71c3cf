// Stand-in for the legacy-store resource loader COM library (LBResourceLib). The original read
// the UI strings from the language resource DLL named in the connection info and the images
// from its image folder. Here the strings of a language are the "ID=text" lines of the text
// file next to that DLL (same name, extension .txt), and image asset N is the file N.png in the
// image folder.
using System;
using System.Collections.Generic;
using System.IO;
using LBDomainObjectsLib;

namespace LBResourceLib
{
    public interface ILBResourceLoader
    {
        void Init(object connInfo);
        /// <summary>The string with that ID, or null when the language has none.</summary>
        string GetUIString(string id);
        /// <summary>The file of the image asset, or null when there is none.</summary>
        string GetImagePath(int assetId);
    }

    public interface LBResourceLoader : ILBResourceLoader
    {
    }

    public class LBResourceLoaderClass : LBResourceLoader
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        private string _imagePath;

        public void Init(object connInfo)
        {
            ILBConnectionInfo info = connInfo as ILBConnectionInfo;
            _strings.Clear();
            _imagePath = info == null ? null : LocalPath(info.ImageResourcePath);
            string strings = info == null || info.LanguageDLL == null ? null : Path.ChangeExtension(LocalPath(info.LanguageDLL), ".txt");
            if (strings != null && File.Exists(strings))
            {
                foreach (string line in File.ReadAllLines(strings))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        _strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                }
            }
        }

        public string GetUIString(string id)
        {
            string text;
            return id != null && _strings.TryGetValue(id, out text) ? text : null;
        }

        public string GetImagePath(int assetId)
        {
            if (_imagePath == null)
                return null;
            string file = Path.Combine(_imagePath, assetId + ".png");
            return File.Exists(file) ? file : null;
        }

        /// <summary>The callers write Windows paths; other systems use '/'.</summary>
        private static string LocalPath(string path)
        {
            return path == null ? null : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
