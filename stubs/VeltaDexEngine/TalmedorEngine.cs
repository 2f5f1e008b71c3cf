// Stands in for the Talmedor movie generator engine (veltadex.dll, also run as the MVPluginServer
// generation server). There is no renderer here: the engine keeps the media list, lists the styles
// and themes installed beside it (its Styles folder is where "more styles" points), "makes" a movie by stepping through the media with progress
// events, writes a plain description of the movie as the output file and simulates preview playback.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace VeltaDexEngine
{
    public enum MediaKind { Picture = 0, Video = 1, Audio = 2 }

    /// <summary>A style or DVD theme folder: its name and its first image file.</summary>
    public class FolderEntry
    {
        public string Name;
        public string ImagePath;
    }

    public delegate int AskHandler(string message, int type);

    public class TalmedorEngine
    {
        static readonly string[][] Extensions =
        {
            new[] { "jpg", "jpeg", "png", "bmp", "gif", "tif", "tiff" },
            new[] { "3gp", "mp4", "avi", "wmv", "mpg", "mpeg", "mov" },
            new[] { "mp3", "wma", "wav", "m4a", "aac" },
        };
        const double SecondsPerPicture = 4.0;
        const double SecondsPerVideo = 10.0;
        // Free level limits; the upgrade that lifts them is not available here.
        const int FreePictures = 30, FreeVideos = 3;

        readonly List<string> _media = new List<string>();
        readonly Stopwatch _preview = new Stopwatch();
        double _previewStart;
        volatile bool _cancel;

        public event Action<int, int> Progress;
        public event Action Complete;
        public event AskHandler Ask;

        public string Folder { get; private set; }
        public string LastError { get; private set; } = "";
        public double MovieLength { get; private set; }
        public int PreviewVolume { get; set; } = 100;
        public bool PreviewPlaying { get { return _preview.IsRunning; } }

        public void Initialise(string folder, int langId, string resourceDll)
        {
            Folder = folder ?? "";
        }

        public List<FolderEntry> Styles { get { return ListFolders("Styles"); } }
        public List<FolderEntry> Themes { get { return ListFolders("Themes"); } }

        /// <summary>Where more styles are found: the Styles folder beside the engine, as a file URL.</summary>
        public string StyleUpgradeURL { get { return new Uri(Path.GetFullPath(Path.Combine(Folder ?? "", "Styles"))).AbsoluteUri; } }

        List<FolderEntry> ListFolders(string sub)
        {
            List<FolderEntry> list = new List<FolderEntry>();
            string dir = Path.Combine(Folder ?? "", sub);
            if (!Directory.Exists(dir))
                return list;
            string[] dirs = Directory.GetDirectories(dir);
            Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
            foreach (string d in dirs)
            {
                string image = "";
                foreach (string f in Directory.GetFiles(d))
                    if (KindOf(f) == MediaKind.Picture || f.EndsWith(".ico", StringComparison.OrdinalIgnoreCase))
                    {
                        image = f;
                        break;
                    }
                list.Add(new FolderEntry { Name = Path.GetFileName(d), ImagePath = image });
            }
            return list;
        }

        public string[] GetExtensions(int kind) { return Extensions[kind]; }

        public static MediaKind? KindOf(string path)
        {
            string ext = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            for (int k = 0; k < Extensions.Length; k++)
                if (Array.IndexOf(Extensions[k], ext) >= 0)
                    return (MediaKind)k;
            return null;
        }

        public IList<string> Media { get { return _media.AsReadOnly(); } }
        public int Count(MediaKind kind) { return _media.FindAll(m => KindOf(m) == kind).Count; }

        public void ClearAll() { _media.Clear(); MovieLength = 0; }

        public void AddMedia(string file)
        {
            if (!File.Exists(file) || KindOf(file) == null)
                Fail("Unsupported or missing file: " + file);
            _media.Add(file);
        }

        /// <summary>Nonzero when the counts need the upgraded level.</summary>
        public int TestInputLimit(int photos, int videos, int music)
        {
            return (photos > FreePictures || videos > FreeVideos) ? 1 : 0;
        }

        /// <summary>The upgrade (Magic Spot, DVD burning) has not been bought.</summary>
        public bool Upgraded { get { return false; } }

        public void Cancel() { _cancel = true; }

        /// <summary>
        /// Steps through the media, reporting progress, and works out the movie length: the user
        /// duration when one is given, otherwise a fixed time per picture and video.
        /// </summary>
        public void Make(double userDuration)
        {
            _cancel = false;
            int visuals = Count(MediaKind.Picture) + Count(MediaKind.Video);
            if (visuals == 0)
                Fail("No pictures or videos to make a movie from.");
            double natural = Count(MediaKind.Picture) * SecondsPerPicture + Count(MediaKind.Video) * SecondsPerVideo;
            if (userDuration > 0 && userDuration < visuals && Ask != null
                && Ask(string.Format("The movie is {0} s long for {1} pictures and videos; each gets less than a second. Continue?", userDuration, visuals), 0) != 0)
                Fail("Cancelled.");
            int total = _media.Count;
            for (int i = 0; i < total; i++)
            {
                if (_cancel)
                    Fail("Cancelled.");
                Progress?.Invoke(i + 1, total);
            }
            MovieLength = userDuration > 0 ? userDuration : natural;
            Complete?.Invoke();
        }

        /// <summary>Writes the made movie's description to the output file.</summary>
        public void Save(string file, string style, string format, string title, string credits)
        {
            if (MovieLength <= 0)
                Fail("No movie has been made.");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Talmedor movie");
            sb.AppendLine("Style: " + style);
            sb.AppendLine("Format: " + format);
            sb.AppendLine("Length: " + MovieLength);
            sb.AppendLine("Title: " + title);
            foreach (string m in _media)
                sb.AppendLine("Media: " + m);
            sb.AppendLine("Credits: " + credits);
            File.WriteAllText(file, sb.ToString());
            Complete?.Invoke();
        }

        /// <summary>No disc burner is present, so burning fails.</summary>
        public void Burn(int burner)
        {
            Fail("No DVD burner found.");
        }

        public void Preview(int mode)
        {
            if (mode == 0) _preview.Start();
            else if (mode == 1) _preview.Stop();
            else { _preview.Reset(); _previewStart = 0; }
        }

        public double PreviewPosition
        {
            get { return Math.Min(MovieLength, _previewStart + _preview.Elapsed.TotalSeconds); }
            set { _previewStart = value; if (_preview.IsRunning) _preview.Restart(); else _preview.Reset(); }
        }

        public bool IsPreviewDone { get { return MovieLength <= 0 || PreviewPosition >= MovieLength; } }

        void Fail(string error)
        {
            LastError = error;
            throw new InvalidOperationException(error);
        }
    }
}
