/*
 * Checks the movie program's start-up helpers that run without a window.
 * CGeneralUtils.GetMediaFiles turns command-line arguments into paths of media files that exist,
 * LocalizedString answers an unknown id, and the style generator reports what it holds once
 * initialised. Each test instance gets its own empty temporary folder: the constructor creates it,
 * Dispose deletes it with its contents, and File writes placeholder files into it so the argument
 * parser can see them exist. Generator tests start either from the folder the assembly was loaded
 * from or from the empty temporary folder.
 */
using System;
using System.IO;
using Xunit;

namespace NokiaPhotos.Tests.MovieProgram
{
    /// <summary>
    /// How the movie program reads the media the photo program starts it with, its strings and
    /// its upgrade checks (the parts of 026 that run without WPF).
    /// </summary>
    public class MovieStartTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps repeated or parallel runs from sharing a folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "movieargs-" + Guid.NewGuid().ToString("N"));

        public MovieStartTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Because this helper is named File, the class must write System.IO.File out in full. The
        /// one-character content only makes the file exist.
        /// </summary>
        string File(string name)
        {
            string path = Path.Combine(dir, name);
            System.IO.File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void FileArgumentsAreStrippedAndMissingFilesDropped()
        {
            string a = File("a.jpg"), b = File("b b.mp4");
            // Covers a quoted path with a trailing CR LF, an unquoted path to a file that was
            // never created, and a quoted path with a space. The expected result keeps a and b in
            // argument order and drops gone.jpg and the program name.
            string[] args = { "ElteVia.exe", "/file:\"" + a + "\"\r\n", "/file:" + Path.Combine(dir, "gone.jpg"), "/file:\"" + b + "\"" };

            Assert.Equal(new[] { a, b }, ElteVia.CGeneralUtils.GetMediaFiles(args));
        }

        [Fact]
        public void TempArgumentReadsTheListFileDeletesItAndEndsTheArguments()
        {
            string a = File("a.jpg"), b = File("b.png"), later = File("later.jpg");
            string list = Path.Combine(dir, "list.tmp");
            System.IO.File.WriteAllText(list, " /file:\"" + a + "\"\r\n /file:\"" + Path.Combine(dir, "gone.jpg") + "\"\r\n /file:\"" + b + "\"\r\n");
            // The /file: argument after /temp: names a real file, yet it is missing from the
            // expected result, so reading stops at the list argument.
            string[] args = { "ElteVia.exe", "/temp:\"" + list + "\"", "/file:" + later };

            Assert.Equal(new[] { a, b }, ElteVia.CGeneralUtils.GetMediaFiles(args));
            Assert.False(System.IO.File.Exists(list));
        }

        [Fact]
        public void AnAbsentStringIdGivesEmptyTextNotNull()
        {
            // Callers format and replace in the text (OnDeleteMusic, OnSave).
            Assert.Equal("", ElteVia.LocalizedString.GetString("IDS_NO_SUCH_STRING"));
        }

        /// <summary>As MainWindow.PopulateStyles: the generator initialised with the exe's folder.</summary>
        static VeltaDex.TalmedorGeneratorClass StartInOutputFolder()
        {
            VeltaDex.TalmedorGeneratorClass generator = new VeltaDex.TalmedorGeneratorClass();
            // CodeBase, not Location: the test runner runs a shadow copy of ElteVia.exe.
            generator.Initialise(Path.GetDirectoryName(new Uri(typeof(ElteVia.CGeneralUtils).Assembly.CodeBase).LocalPath), 1033, "");
            return generator;
        }

        /// <summary>A shipped style as the style list hands it to MainWindow.</summary>
        internal static VeltaDex.TalmedorStyle ShippedStyle(int index)
        {
            return (VeltaDex.TalmedorStyle)StartInOutputFolder().get_Style(index);
        }

        [Fact]
        public void TheStyleListHoldsTheShippedStylesEachWithAPicture()
        {
            VeltaDex.TalmedorGeneratorClass generator = StartInOutputFolder();

            // The output folder is expected to hold two styles and one theme, and each style's
            // icon and the theme's sample image must exist on disk.
            Assert.Equal(2, generator.StylesCount);
            for (int i = 0; i < 2; i++)
            {
                VeltaDex.TalmedorStyle style = (VeltaDex.TalmedorStyle)generator.get_Style(i);
                Assert.Equal(i == 0 ? "Basic" : "Slideshow", style.LocalName);
                // ImageListItem loads IconPath as a picture; OnSelectedStyleChanged needs its folder.
                Assert.True(System.IO.File.Exists(style.IconPath));
            }
            LBEnumLib.LBNormalObjectEnum themes = (LBEnumLib.LBNormalObjectEnum)generator.Themes;
            Assert.Equal(1, themes.GetCount());
            Assert.True(System.IO.File.Exists(((VeltaDex.MVTheme)themes.GetAt(0)).SampleImage));
        }

        [Fact]
        public void MoreStylesGivesAnAddressThatExists()
        {
            Uri url = new Uri(((VeltaDex.ITalmedorGenerator)StartInOutputFolder()).GetStyleUpgradeURL());

            Assert.True(url.IsFile);
            Assert.True(Directory.Exists(url.LocalPath));
        }

        [Fact]
        public void UpgradeChecksStayInForceWithoutTheUpgrade()
        {
            VeltaDex.TalmedorGenerator generator = new VeltaDex.TalmedorGeneratorClass();
            // The temporary folder is empty, so these checks run with nothing installed beside the
            // generator.
            generator.Initialise(dir, 1033, "");

            Assert.False(ElteVia.UpgradeHelper.AllowMagicSpot(generator));
            Assert.False(ElteVia.UpgradeHelper.AllowBurnToDvd(generator));
            Assert.False(ElteVia.UpgradeHelper.TestInputLimit(generator, 30, 3, 1));
            Assert.True(ElteVia.UpgradeHelper.TestInputLimit(generator, 31, 0, 0));
        }
    }
}
