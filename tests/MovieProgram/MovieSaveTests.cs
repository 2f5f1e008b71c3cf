/*
 * CreateServer initialises a generator in a temp folder and hooks its progress, completion and
 * message-box events so that each one appends a line to events. Configure clears the generator,
 * adds two pictures and one song, and fills the default settings for the MPEG4 PAL format. The
 * first test's full make-and-save run expects three progress steps, two completions and a movie
 * file that names its style and media. Answering 1 to the server's question makes MakeTalmedor
 * throw and leaves "Cancelled." as LastError. PhotoData lists only the two visual items, numbered
 * in add order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace NokiaPhotos.Tests.MovieProgram
{
    /// <summary>
    /// The movie program's save job as MainWindow runs it (CreateServer, ConfigureTalmedor,
    /// PopulateDefaultSettings, MakeTalmedor + SaveTalmedorEx) against the stand-in generator.
    /// </summary>
    public class MovieSaveTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, which Dispose removes along with every media and
        /// output file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "movie-" + Guid.NewGuid().ToString("N"));
        readonly List<string> events = new List<string>();

        public MovieSaveTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Media(string name)
        {
            string path = Path.Combine(dir, name);
            // The content is a placeholder; the tests only rely on the file existing under its
            // name.
            File.WriteAllText(path, "x");
            return path;
        }

        /// <summary>As MainWindow.CreateServer: the server with its three events connected.</summary>
        MVPluginServerLib.ITalmedorGenerator CreateServer(int answer)
        {
            VeltaDex.TalmedorGeneratorClass server = new VeltaDex.TalmedorGeneratorClass();
            server.Initialise(dir, 1033, Path.Combine(dir, "resdll.dll"));
            // The class is viewed through its events interface to attach handlers. The
            // ShowMessageBox handler writes answer into pVal as the reply: 0 lets the run continue
            // and 1 cancels it.
            MVPluginServerLib._IMVGenerationServerEvents_Event e = server;
            e.OnProgress += (done, total) => events.Add("progress " + done + "/" + total);
            e.OnComplete += () => events.Add("complete");
            e.ShowMessageBox += (string message, int type, out int pVal) => { events.Add("ask " + type); pVal = answer; };
            return server;
        }

        VeltaDex.TalmedorSaveSettingsClass Configure(MVPluginServerLib.ITalmedorGenerator server, string output)
        {
            // The style and media are reset before adding, so each run starts from only the three
            // files below.
            server.CurrentStyle = null;
            server.ClearAll();
            server.AddMedia(Media("a.jpg"));
            server.AddMedia(Media("b.mp4"));
            server.AddMedia(Media("song.mp3"));
            VeltaDex.TalmedorSaveSettingsClass settings = new VeltaDex.TalmedorSaveSettingsClass();
            settings.DurationType = VeltaDex.EDurationType.eDT_OriginalDuration;
            settings.Filename = output;
            // The format value is cast across two enum types of the same name from different
            // libraries.
            server.PopulateDefaultSettings((MVPluginServerLib.ETalmedorFormat)VeltaDex.ETalmedorFormat.eMF_MPEG4_PAL, settings);
            return settings;
        }

        [Fact]
        public void SaveRunsThroughProgressAndCompleteAndWritesTheMovie()
        {
            MVPluginServerLib.ITalmedorGenerator server = CreateServer(0);
            string output = Path.Combine(dir, "movie.mp4");
            VeltaDex.TalmedorSaveSettingsClass settings = Configure(server, output);
            // A style picked from the shipped list, as ConfigureTalmedor sends _currentStyle.
            server.CurrentStyle = MovieStartTests.ShippedStyle(1);

            server.MakeTalmedor(settings);
            server.SaveTalmedorEx(settings);

            // The total of 3 matches the three media added in Configure. The two "complete"
            // entries follow the two calls, MakeTalmedor and SaveTalmedorEx.
            Assert.Equal(new[] { "progress 1/3", "progress 2/3", "progress 3/3", "complete", "complete" }, events);
            Assert.Equal(VeltaDex.ETalmedorFormat.eMF_MPEG4_PAL, settings.Format);
            Assert.Equal(14.0, server.MadeMoveeLength);
            string movie = File.ReadAllText(output);
            Assert.Contains("Style: Slideshow", movie);
            Assert.Contains("a.jpg", movie);
            Assert.Contains("song.mp3", movie);
        }

        [Fact]
        public void AnsweringNoToTheServersQuestionFailsTheSaveWithLastError()
        {
            MVPluginServerLib.ITalmedorGenerator server = CreateServer(1);
            VeltaDex.TalmedorSaveSettingsClass settings = Configure(server, Path.Combine(dir, "short.3gp"));
            // A one-unit user duration makes the server ask a question of type 0. Answering 1 to
            // it is what the next assertions expect to cancel the run before any progress is
            // reported.
            settings.DurationType = VeltaDex.EDurationType.EDurationUser;
            settings.UserTalmedorDuration = 1;

            Assert.Throws<InvalidOperationException>(() => server.MakeTalmedor(settings));
            Assert.Equal(new[] { "ask 0" }, events);
            Assert.Equal("Cancelled.", server.LastError);
        }

        [Fact]
        public void PhotoDataNumbersPicturesAndVideosInAddOrder()
        {
            // AddMagicSpotData reads MediaIdx as an index into the picture list (music last).
            MVPluginServerLib.ITalmedorGenerator server = CreateServer(0);
            Configure(server, Path.Combine(dir, "m.3gp"));

            LBEnumLib.LBNormalObjectEnum data = (LBEnumLib.LBNormalObjectEnum)server.PhotoData;

            // The song is left out, so the count is 2, and MediaIdx 0 and 1 follow the order in
            // which a.jpg and b.mp4 were added.
            Assert.Equal(2, data.GetCount());
            Assert.Equal(0, ((VeltaDex.MVPhotoData)data.GetAt(0)).MediaIdx);
            Assert.Equal(1, ((VeltaDex.MVPhotoData)data.GetAt(1)).MediaIdx);
        }
    }
}
