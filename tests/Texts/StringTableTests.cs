using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Nokia.NokiaPhotos.NPResources;
using Xunit;

namespace NokiaPhotos.Tests.Texts
{
    /// <summary>
    /// The string table both programs read (Nokia.NokiaPhotos.Localisation.Strings in NokiaPhotos2),
    /// every value taken through 032's NPResourceUtilities as the programs take it.
    /// </summary>
    public class StringTableTests
    {
        [Fact]
        public void EveryValueIsARealText_WithItsPlaceholdersAndFilterForm()
        {
            string faults = "";
            // Back to the program's own table, should an earlier test have set another one.
            NPResourceUtilities.ResourceMgr = null;
            var set = NPResourceUtilities.ResourceMgr.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            foreach (DictionaryEntry entry in set)
            {
                string id = (string)entry.Key;
                string text = NPResourceUtilities.GetUIString(id);

                // Not the id reworded: the words after its prefix (IDS_, dia_, tdb_...) against the
                // text without placeholders ({0}, <COUNT>), spaces and punctuation. An id of one word
                // is often its own text ("Albums", "Error"), so only ids of two words or more count.
                string[] words = id.Split('_').Skip(1).ToArray();
                string bare = Regex.Replace(Regex.Replace(text, @"\{\d+\}|<\w+>", ""), @"[^A-Za-z0-9]", "");
                if (words.Length > 1 && string.Equals(bare, string.Concat(words), System.StringComparison.OrdinalIgnoreCase))
                    faults += id + " is its id reworded: " + text + "\n";

                // Format placeholders are numbered 0, 1, 2... with none left out.
                var used = Regex.Matches(text, @"\{(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).Distinct().ToList();
                if (used.Count > 0 && used.Max() != used.Count - 1)
                    faults += id + " skips a placeholder: " + text + "\n";

                // An id ending in _FILTER is a whole file-dialog filter ("Text|*.a;*.b", pairs joined
                // by |); every other text is at most the description the code adds a pattern to.
                bool filter = Regex.IsMatch(text, @"^[^|]+\|\*\.\w+(;\*\.\w+)*(\|[^|]+\|\*\.\w+(;\*\.\w+)*)*$");
                if (id.EndsWith("_FILTER") ? !filter : text.Contains("|"))
                    faults += id + " has the wrong filter form: " + text + "\n";
            }
            Assert.Equal("", faults);
        }
    }
}
