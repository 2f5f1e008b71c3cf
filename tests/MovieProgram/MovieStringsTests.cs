using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace NokiaPhotos.Tests.MovieProgram
{
    /// <summary>
    /// The movie program's texts at start: its main window's markup and its code read them through
    /// ElteVia.LocalizedString, which falls back to the photo program's string table
    /// (Nokia.NokiaPhotos.Localisation.Strings in NokiaPhotos2) when the generator has none.
    /// </summary>
    public class MovieStringsTests
    {
        [Fact]
        public void MainWindowMarkupTextComesFromThePhotoProgramsStringTable()
        {
            // As WPF calls it for Content="{local:LocalizedString IDS_MAGICSPOT_BUTTON}".
            Assert.Equal("Magic Spot", new ElteVia.LocalizedString("IDS_MAGICSPOT_BUTTON").ProvideValue(null));
            Assert.Equal("Loading...", ElteVia.LocalizedString.GetString("IDS_TALMEDOR_LOADING"));
        }

        [Fact]
        public void EveryStringIdTheMovieProgramUsesHasAText()
        {
            string src = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), "../../ElteVia/src/ElteVia"));
            string ids = "";
            foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(src, "MainWindow.xaml")), @"\{local:LocalizedString (\w+)\}"))
                ids += m.Groups[1].Value + " ";
            foreach (string file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
                foreach (Match m in Regex.Matches(File.ReadAllText(file), @"LocalizedString\.GetString\(""(\w+)""\)"))
                    ids += m.Groups[1].Value + " ";

            string missing = "";
            foreach (string id in ids.Trim().Split(' '))
                if (ElteVia.LocalizedString.GetString(id).Length == 0)
                    missing += id + " ";

            Assert.True(ids.Length > 0);
            Assert.Equal("", missing);
        }

        static string ThisFile([CallerFilePath] string path = "")
        {
            return path;
        }
    }
}
