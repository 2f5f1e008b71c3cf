/*
 * Writes small .bpf files by hand and checks how CPcBpfReader opens them, returns the post's
 * title, URI and body, and reads the numbered item groups one by one. WriteBpf lays down a fixed
 * header, length-prefixed typed items and a closing end item; Str and Ints build payloads as
 * UTF-16 text and little-endian integers. The tests cover a full post, a one-item file, an empty
 * post and a file the reader must reject.
 */
using System;
using System.IO;
using System.Text;
using LegacyManagedLib;
using Xunit;

namespace NokiaPhotos.Tests.LegacyManagedLib
{
    public class BpfReaderTests : IDisposable
    {
        private const int TAG_END = 0x46454F46, TAG_TEXT = 0x746D7469, TAG_IMAGE = 0x696D7469;
        /// <summary>
        /// A new GUID file name per test instance; Dispose deletes it.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bpf");

        public void Dispose() { File.Delete(path); }

        // Writes the header and [len][type][data] items; len counts the type field.
        private void WriteBpf(params (string type, byte[] data)[] items)
        {
            var w = new BinaryWriter(File.Create(path));
            // Two fixed header words, written little-endian like every int here.
            w.Write(0x46504289); w.Write(0x2AE41F10);
            foreach (var (type, data) in items)
            {
                // Each type must be exactly four ASCII bytes, since the length adds 4 for it; for
                // "titl" with "My post" in UTF-16 that is 14 + 4 = 18.
                w.Write(data.Length + 4); w.Write(Encoding.ASCII.GetBytes(type)); w.Write(data);
            }
            // The closing item has no data, so its length is just the 4 type bytes.
            w.Write(4); w.Write(Encoding.ASCII.GetBytes("FOEF"));
            w.Close();
        }

        private static byte[] Str(string s) => Encoding.Unicode.GetBytes(s);

        private static byte[] Ints(params object[] parts)
        {
            var m = new MemoryStream(); var w = new BinaryWriter(m);
            // Ints go out as 4-byte little-endian values and byte arrays as they are; any other
            // argument type makes the cast throw.
            foreach (var p in parts) { if (p is int i) w.Write(i); else w.Write((byte[])p); }
            return m.ToArray();
        }

        [Fact]
        public void ReadsPostFieldsAndItemsGroupByGroup()
        {
            byte[] caption = Str("Cap"), thumb = { 1, 2, 3, 4, 5 }, note = Str("note text");
            // Caption lengths are byte counts of the UTF-16 text, 6 for "Cap"; in the image item
            // the thumbnail length 5 comes before the thumbnail bytes.
            WriteBpf(("titl", Str("My post")), ("PURI", Str("http://blog/p1")), ("btxt", Str("Body")),
                ("itmi", Ints((int)THooverFileType.EImage, caption.Length, caption, 1, thumb.Length, 0, 0, thumb)),
                ("itmt", Ints((int)THooverFileType.ENote, caption.Length, caption, note)));

            var reader = new CPcBpfReader();
            Assert.Equal(TBpfError.EBpfNoError, reader.Open(path));
            string title = "", uri = "", html = "", text = "";
            reader.GetPostTitle(ref title); reader.GetPostURI(ref uri);
            // No html item was written, so the body HTML read reports not found and leaves the
            // string empty.
            Assert.Equal(TBpfError.EBpfNotFound, reader.GetBodyHtml(ref html));
            reader.GetBodyText(ref text);
            Assert.Equal(("My post", "http://blog/p1", "", "Body"), (title, uri, html, text));

            // Walk the groups as NPCTBlogpost does: until the end item.
            int tag = 0, group = 0, len = 0;
            // Groups are numbered from 0 in file order, so title, URI and body take groups 0 to 2
            // before the two content items.
            var type = THooverFileType.EInvalid;
            string cap = "", itemText = "";
            byte[] image = null;
            // The end item is group 5; the body reads it, then group is incremented once more
            // before the condition stops the loop, so group ends at 6, the count of items
            // including the end item.
            for (; tag != TAG_END; group++)
            {
                Assert.Equal(TBpfError.EBpfNoError, reader.GetType(ref tag, ref type, group));
                if (tag == TAG_IMAGE)
                {
                    Assert.Equal(THooverFileType.EImage, type);
                    reader.GetCaption(ref cap, group);
                    Assert.Equal(TBpfError.EBpfNoError, reader.GetImage(ref image, ref len, group));
                    // Asking for text from an image group is refused with a block-type error
                    // rather than returning data.
                    Assert.Equal(TBpfError.EBpfWrongBlockType, reader.GetText(ref itemText, group));
                }
                else if (tag == TAG_TEXT)
                {
                    Assert.Equal(THooverFileType.ENote, type);
                    reader.GetText(ref itemText, group);
                }
            }
            reader.Close();
            Assert.Equal(6, group);
            Assert.Equal("Cap", cap);
            Assert.Equal(thumb, image);
            Assert.Equal(5, len);
            Assert.Equal("note text", itemText);
        }

        [Fact]
        public void OpenAcceptsOneItemFile()
        {
            WriteBpf(("titl", Str("Only")));
            var reader = new CPcBpfReader();
            Assert.Equal(TBpfError.EBpfNoError, reader.Open(path));
            string title = "";
            reader.GetPostTitle(ref title);
            reader.Close();
            Assert.Equal("Only", title);
        }

        [Fact]
        public void OpenAcceptsPostWithNoItems()
        {
            WriteBpf();
            var reader = new CPcBpfReader();
            Assert.Equal(TBpfError.EBpfNoError, reader.Open(path));
            reader.Close();
        }

        [Fact]
        public void OpenRejectsBadFileAndReadsNothing()
        {
            // An upper-case item type outside the known ones makes the file invalid.
            WriteBpf(("titl", Str("Bad")), ("XXXX", Str("?")));
            // A failed Open leaves the reader closed, so later reads report the file as not open
            // and leave their output untouched.
            var reader = new CPcBpfReader();
            Assert.Equal(TBpfError.EBpfInvalidFile, reader.Open(path));
            string title = "";
            Assert.Equal(TBpfError.EBpfFileNotOpen, reader.GetPostTitle(ref title));
            Assert.Equal("", title);
        }
    }
}
