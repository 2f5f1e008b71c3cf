/*
 * Checks ApplicationUtilities.ParseCmdArgs and the coordinate text formatters. The argument cases
 * cover both the / and - prefixes, a value given after a colon or in the next argument, and a key
 * looked up in a different case from the one typed. They also cover a lone folder that expands
 * into three store paths and the inputs that throw ArgumentException.
 */
using System;
using System.IO;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using Xunit;

namespace NokiaPhotos.Tests.Photos
{
    // The photo program's command line (027 ApplicationUtilities.ParseCmdArgs, read by NPUIGlobals.Init).
    public class CommandLineTests
    {
        [Theory]
        [InlineData(new[] { "/view:{1234}" }, "view", "{1234}")]
        [InlineData(new[] { "-import:C:\\Pictures" }, "import", "C:\\Pictures")]
        [InlineData(new[] { "/DataStorePath:D:\\Store" }, "DataStorePath", "D:\\Store")]
        [InlineData(new[] { "-rss", "http://127.0.0.1/feed" }, "rss", "http://127.0.0.1/feed")]
        [InlineData(new[] { "/ThumbPath", "T" }, "thumbpath", "T")]
        public void EachKeyFormGivesItsKeyAndValue(string[] args, string key, string value)
        {
            var parsed = ApplicationUtilities.ParseCmdArgs(args);

            // Exactly one entry shows that a value given as the next argument is not also stored
            // as a key of its own.
            Assert.Single(parsed);
            Assert.Equal(value, parsed[key]);
        }

        [Fact]
        public void ABareFolderSetsTheThreeStorePaths()
        {
            var parsed = ApplicationUtilities.ParseCmdArgs(new[] { "base" });

            Assert.Equal(Path.Combine("base", "DataStore"), parsed["DataStorePath"]);
            Assert.Equal(Path.Combine("base", "Thumbnails"), parsed["ThumbPath"]);
            Assert.Equal(Path.Combine("base", "Keywords"), parsed["SearchPath"]);
            // A second bare argument is rejected rather than read as another folder.
            Assert.Throws<ArgumentException>(() => ApplicationUtilities.ParseCmdArgs(new[] { "base", "other" }));
        }

        [Fact]
        public void AFlagFollowedByAFlagIsRejected()
        {
            // -view has no colon value, and the argument after it is itself a flag, so no value is
            // left for -view.
            Assert.Throws<ArgumentException>(() => ApplicationUtilities.ParseCmdArgs(new[] { "-view", "/import:x" }));
        }

        // The coordinate text of the item properties (027 ApplicationUtilities): the hemisphere
        // letter follows the sign of the whole value, also below one degree.
        [Fact]
        public void ACoordinateBelowOneDegreeGetsTheHemisphereOfItsSign()
        {
            // For 0.5 the whole-degree part is 0, which has no sign, so the suffix must come from
            // the sign of the whole value; 0.5 degrees gives 0 degrees 30 minutes.
            Assert.Equal("0\u00b030'0\"" + NPResourceUtilities.GetUIString("IDS_LOCATION_NORTH_SHORT"), ApplicationUtilities.ConvertCoordinateToDegMinSecForm(0.5, true));
            Assert.Equal("0\u00b030'" + NPResourceUtilities.GetUIString("IDS_LOCATION_WEST_SHORT"), ApplicationUtilities.ConvertCoordinateToDegMinForm(-0.5, false));
        }
    }
}
