/*
 * Reads a BPF file from disk through one shared FileStream that Open validates and keeps only on
 * success, closing it on any failure. Public getters find items either by type through FindString
 * or by position through GetGroupItem, which walks from the first item with the base reader's
 * next-item step. They then read little-endian ints, UTF-16 strings or raw bytes at absolute file
 * offsets. Every read sets the stream Position first, so calls need no order among themselves, but
 * Open must succeed before any getter. Outcomes come back as TBpfError codes, and I/O exceptions
 * are turned into those codes.
 */
using System.Text;

namespace LegacyManagedLib
{
    /// <summary>
    /// Status codes returned by the reader methods; callers check each step against EBpfNoError
    /// before going on to the next.
    /// </summary>
    public enum TBpfError : uint
    {
        EBpfNoError = 0,
        EBpfReadError,
        EBpfWriteError,
        EBpfEof,
        EBpfInvalidFile,
        EBpfNotFound,
        EBpfFileNotOpen,
        EBpfOutOfMemory,
        EBpfWrongBlockType,
        EBpfOtherError
    };

    /// <summary>
    /// GetType casts the first data word of an image or text item straight to this enum, so a
    /// stored number outside this list still comes back as a value of this type.
    /// </summary>
    public enum THooverFileType : uint
    {
        EImage = 0,
        EVideoClip = 1,
        ESentMMS = 2,
        EReceivedMMS = 3,
        ESentSMS = 4,
        EReceivedSMS = 5,
        ENote = 6,
        EInvalid = 7,
        EBlogPostWithItems = 8,
        EBlogPostNoItems = 9,
        EAudio = 10
    };

    public enum TLbCalType : uint
    {
        ELbMeeting = 0,
        ELbTodo,
        ELbDayNote,
        ELbAnniversary
    };

    public enum TLbAckStatus : uint
    {
        ELbAckStatusError = 0,
        ELbAckStatusAdded,
        ELbAckStatusUpdated,
        ELbAckStatusIgnored
    };

    /// <summary>
    /// Works on the file through m_BpfFile and the base reader's item helpers, which take pointers
    /// to locals and so need unsafe methods.
    /// </summary>
    public class CPcBpfReader : CBpfReader
    {
        /// <summary>
        /// The open file; null means closed, and most getters return EBpfFileNotOpen while it is
        /// null.
        /// </summary>
        public System.IO.Stream m_BpfFile = null;
        /// <summary>
        /// In-memory image that ReadDataToMemory copies from when m_BpfFile is null.
        /// </summary>
        public byte[] m_pData = null;
        /// <summary>
        /// File length captured by Open and cast to int; ReadDataToMemory bounds-checks against it
        /// and ReadFileToMemory sizes its buffer with it.
        /// </summary>
        public int m_dwSize = 0;

        // Item types of a post's image ("itmi") and text ("itmt") items.
        private const int ImageItemType = 1768780905;
        private const int TextItemType = 1953330281;

        /// <summary>
        /// Calling it again when already closed does nothing and still returns EBpfNoError.
        /// </summary>
        public TBpfError Close()
        {
            if (null != m_BpfFile)
            {
                m_BpfFile.Close();
                m_BpfFile = null;
            }
            return TBpfError.EBpfNoError;
        }

        /// <summary>
        /// Opens the file for reading and keeps it open only if it is a valid BPF image.
        /// </summary>
        public unsafe TBpfError Open(string aFileName)
        {
            TBpfError ret = TBpfError.EBpfNoError;
            bool valid = false;

            // Drops any stream from an earlier Open, so one reader can be reused for another file.
            Close();
            try
            {
                // FileShare.Read lets other readers open the same file while this one holds it.
                m_BpfFile = new System.IO.FileStream(aFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                m_dwSize = (int)m_BpfFile.Length;
            }
            catch (System.IO.IOException)
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a missing file also ends up here.
                return TBpfError.EBpfFileNotOpen;
            }
            // The base check writes its verdict into the local; a clean check with a false verdict
            // becomes EBpfInvalidFile below.
            ret = IsValidBpfFile(&valid);
            if (TBpfError.EBpfNoError == ret && !valid)
            {
                ret = TBpfError.EBpfInvalidFile;
            }
            if (TBpfError.EBpfNoError != ret)
            {
                // On any failure the stream is released and m_BpfFile is null again, so later
                // getters report EBpfFileNotOpen.
                Close();
            }
            return ret;
        }

        /// <summary>
        /// Reads the UTF-16 string held by the first item of the given type.
        /// </summary>
        protected unsafe TBpfError FindString(ref string arOutput, int aItemType)
        {
            int offset = 0;
            int length = 0;

            if (null == m_BpfFile)
            {
                return TBpfError.EBpfFileNotOpen;
            }
            TBpfError ret = FindItem(&offset, aItemType);
            if (TBpfError.EBpfNoError == ret)
            {
                // The first int at the item is its length; a stored 14 gives 10 data bytes from
                // offset + 8, which ReadString turns into 5 characters.
                ret = ReadInt(ref length, offset);
                if (TBpfError.EBpfNoError == ret)
                {
                    // The length counts the 4-byte type field that precedes the data.
                    ret = ReadString(ref arOutput, offset + 8, length - 4);
                }
            }
            return ret;
        }

        /// <summary>
        /// Offset and type of the item in the given group: group 0 is the first known item, each
        /// further group the next one, the end item included. An item of none of the wanted types,
        /// when some are given, is EBpfWrongBlockType.
        /// </summary>
        private unsafe TBpfError GetGroupItem(int* arOffset, ref int arItemType, int aGroup, params int[] aWantedTypes)
        {
            if (null == m_BpfFile)
            {
                return TBpfError.EBpfFileNotOpen;
            }
            // Group 0 is the first item, and each loop pass moves one item on: aGroup 2 makes two
            // GetNextItem calls and lands on the third item. A negative aGroup skips the loop and
            // acts like 0.
            TBpfError ret = GetFirstItem(arOffset);
            for (int group = 0; group < aGroup && TBpfError.EBpfNoError == ret; group++)
            {
                ret = GetNextItem(arOffset, *arOffset);
            }
            if (TBpfError.EBpfNoError == ret)
            {
                ret = GetItemType(ref arItemType, *arOffset);
            }
            // An empty wanted list accepts any item type; otherwise the type must appear in the
            // list.
            if (TBpfError.EBpfNoError == ret && aWantedTypes.Length > 0 && System.Array.IndexOf(aWantedTypes, arItemType) < 0)
            {
                ret = TBpfError.EBpfWrongBlockType;
            }
            return ret;
        }

        /// <summary>
        /// Returns the item type of the group, and for image and text items the file type
        /// stored as their first data word.
        /// </summary>
        public unsafe TBpfError GetType(ref int arItemType, ref THooverFileType arFileType, int aGroup)
        {
            int offset = 0;
            TBpfError ret = GetGroupItem(&offset, ref arItemType, aGroup);
            // For items other than image and text only arItemType is set, and arFileType keeps the
            // caller's value.
            if (TBpfError.EBpfNoError == ret && (ImageItemType == arItemType || TextItemType == arItemType))
            {
                int dataOffset = 0;
                int fileType = 0;
                GetItemDataOffset(&dataOffset, offset);
                // The first int of the item's data holds the file type.
                ret = ReadInt(ref fileType, dataOffset);
                arFileType = (THooverFileType)fileType;
            }
            return ret;
        }

        /// <summary>
        /// Reads the caption of the image or text item of the group.
        /// </summary>
        public unsafe TBpfError GetCaption(ref string arOutput, int aGroup)
        {
            int offset = 0;
            int itemType = 0;
            int captionOffset = 0;
            int captionLength = 0;
            int captionData = 0;
            TBpfError ret = GetGroupItem(&offset, ref itemType, aGroup, ImageItemType, TextItemType);
            if (TBpfError.EBpfNoError != ret)
            {
                return ret;
            }
            // GetGroupItem has already limited itemType to image or text, so the else branch
            // handles text items only.
            if (ImageItemType == itemType)
            {
                ret = GetImageCaption(ref captionOffset, offset);
            }
            else
            {
                ret = GetTextCaption(ref captionOffset, offset);
            }
            // The int at the caption offset is the caption's byte length, and the characters
            // follow at the offset from GetCaptionData.
            ret = ReadInt(ref captionLength, captionOffset);
            if (TBpfError.EBpfNoError == ret)
            {
                GetCaptionData(&captionData, captionOffset);
                ret = ReadString(ref arOutput, captionData, captionLength);
            }
            return ret;
        }

        /// <summary>
        /// Reads the first thumbnail of the image item of the group.
        /// </summary>
        public unsafe TBpfError GetImage(ref byte[] arpOutput, ref int arLength, int aGroup)
        {
            int offset = 0;
            int itemType = 0;
            int captionLength = 0;
            int thumbnailCount = 0;
            int dataOffset = 0;
            TBpfError ret = GetGroupItem(&offset, ref itemType, aGroup, ImageItemType);
            if (TBpfError.EBpfNoError == ret)
            {
                ret = GetImageNumberOfThumbnails(ref thumbnailCount, offset);
            }
            // An image item with no thumbnails gives EBpfNotFound instead of reading a table that
            // is not there.
            if (TBpfError.EBpfNoError == ret && thumbnailCount < 1)
            {
                ret = TBpfError.EBpfNotFound;
            }
            if (TBpfError.EBpfNoError == ret)
            {
                // Index 0 selects the first thumbnail's data.
                ret = GetImageThumbnailDataOffset(&dataOffset, offset, 0);
            }
            if (TBpfError.EBpfNoError == ret)
            {
                // The first int of the thumbnail's 12-byte table entry is its size.
                ret = ReadInt(ref captionLength, offset + 12);
            }
            if (TBpfError.EBpfNoError == ret)
            {
                // The thumbnail's byte length sits past the value just read: if that value is 40,
                // the length is read at offset + 60 and then becomes arLength.
                ret = ReadInt(ref arLength, offset + captionLength + 20);
            }
            if (TBpfError.EBpfNoError == ret)
            {
                // arLength bytes are copied out from the first thumbnail's data offset.
                ret = ReadDataToMemory(ref arpOutput, dataOffset, arLength);
            }
            return ret;
        }

        /// <summary>
        /// Reads the text of the text item of the group.
        /// </summary>
        public unsafe TBpfError GetText(ref string arOutput, int aGroup)
        {
            int offset = 0;
            int itemType = 0;
            int dataOffset = 0;
            int dataLength = 0;
            TBpfError ret = GetGroupItem(&offset, ref itemType, aGroup, TextItemType);
            if (TBpfError.EBpfNoError == ret)
            {
                // Offset and byte length of the text both come from base helpers; ReadString
                // halves the byte count into characters.
                ret = GetTextDataOffset(&dataOffset, offset);
            }
            if (TBpfError.EBpfNoError == ret)
            {
                ret = GetTextDataLength(&dataLength, offset);
            }
            if (TBpfError.EBpfNoError == ret)
            {
                ret = ReadString(ref arOutput, dataOffset, dataLength);
            }
            return ret;
        }

        protected override TBpfError ReadInt(ref int arOutput, int aOffset)
        {
            TBpfError ret = TBpfError.EBpfNoError;

            try
            {
                // The stream is shared, so each read seeks to its absolute offset first.
                m_BpfFile.Position = aOffset;
                // The BinaryReader is left undisposed, because disposing it would also close
                // m_BpfFile.
                System.IO.BinaryReader b = new System.IO.BinaryReader(m_BpfFile);
                // ReadInt32 reads little-endian; running past the end throws EndOfStreamException,
                // an IOException, which becomes EBpfInvalidFile.
                arOutput = b.ReadInt32();
            }
            catch (System.IO.IOException)
            {
                ret = TBpfError.EBpfInvalidFile;
            }
            return ret;
        }

        /// <summary>
        /// Each of these six getters reads the first item of one fixed type as a UTF-16 string
        /// through FindString.
        /// </summary>
        public TBpfError GetBodyText(ref string arOutput)
        {
            return FindString(ref arOutput, 1954051170);
        }

        public TBpfError GetBodyHtml(ref string arOutput)
        {
            return FindString(ref arOutput, 1836345442);
        }

        public TBpfError GetBlogURI(ref string arOutput)
        {
            return FindString(ref arOutput, 1230132546);
        }

        public TBpfError GetPostURI(ref string arOutput)
        {
            return FindString(ref arOutput, 1230132560);
        }

        public TBpfError GetBlogName(ref string arOutput)
        {
            return FindString(ref arOutput, 1162694210);
        }

        public TBpfError GetPostTitle(ref string arOutput)
        {
            return FindString(ref arOutput, 1819568500);
        }

        public TBpfError ReadDataToMemory(ref byte[] arpOutput, int aStartOffset,
            int aLength)
        {
            TBpfError ret = TBpfError.EBpfNoError;

            // A zero or negative length succeeds at once with a null output and reads nothing.
            if (aLength > 0)
            {
                if ((null == m_BpfFile) && (null == m_pData))
                {
                    ret = TBpfError.EBpfFileNotOpen;
                }
                else if (aStartOffset > m_dwSize ||
                    ((aStartOffset + aLength) > m_dwSize))
                {
                    ret = TBpfError.EBpfInvalidFile;
                }
                else
                {
                    byte[] pOutput = new byte[aLength];
                    // The buffer goes to the caller before the read, so a failed read still
                    // returns a buffer of aLength bytes.
                    arpOutput = pOutput;
                    if (null == pOutput)
                    {
                        ret = TBpfError.EBpfOutOfMemory;
                    }
                    else
                    {
                        if (null != m_BpfFile)
                        {
                            try
                            {
                                m_BpfFile.Position = aStartOffset;
                            }
                            catch (System.IO.IOException)
                            {
                                ret = TBpfError.EBpfReadError;
                            }
                        }
                        if (TBpfError.EBpfNoError == ret)
                        {
                            int dwBytesRead = 0;
                            if (null != m_BpfFile)
                            {
                                try
                                {
                                    // One Read call must return all aLength bytes; fewer counts as
                                    // EBpfReadError.
                                    dwBytesRead = m_BpfFile.Read(arpOutput, 0, aLength);
                                }
                                catch (System.IO.IOException)
                                {
                                    ret = TBpfError.EBpfReadError;
                                }
                                if (dwBytesRead != aLength)
                                {
                                    ret = TBpfError.EBpfReadError;
                                }
                            }
                            else
                            {
                                // With no stream open, the bytes come from the in-memory image
                                // after the same bounds check.
                                System.Array.Copy(m_pData, aStartOffset, arpOutput, 0, aLength);
                            }
                        }
                    }   //  if (NULL ==pOutput)...else
                }
            }   // if (aLength > 0)...
            else
            {
                arpOutput = null;
            }

            return ret;
        }

        public TBpfError ReadString(ref string arOutput, int aStartOffset,
            int aLength)
        {
            TBpfError ret = TBpfError.EBpfNoError;

            try
            {
                m_BpfFile.Position = aStartOffset;
                // Encoding.Unicode is UTF-16 little-endian, so each character takes two bytes.
                System.IO.BinaryReader b = new System.IO.BinaryReader(m_BpfFile, System.Text.Encoding.Unicode);
                if (aLength > 0)
                {
                    // because..reading a UTF-16 char = 2 bytes but still only 1 char
                    arOutput = new string(b.ReadChars(aLength >> 1));
                }
                else
                {
                    // A zero or negative length gives an empty string without reading.
                    arOutput = "";
                }
            }
            catch (System.IO.IOException)
            {
                // Reading past the end throws EndOfStreamException, an IOException, so it lands
                // here as EBpfReadError.
                ret = TBpfError.EBpfReadError;
            }
            return ret;
        }

        public TBpfError ReadFileToMemory(ref byte[] arpOutput, ref int bytesRead)
        {
            TBpfError ret = TBpfError.EBpfNoError;

            if (null == m_BpfFile)
            {
                ret = TBpfError.EBpfFileNotOpen;
            }
            else
            {
                // The buffer is sized from the length captured at Open, not from the stream's
                // current length.
                byte[] pOutput = new byte[m_dwSize];
                arpOutput = pOutput;
                if (null == pOutput)
                {
                    ret = TBpfError.EBpfOutOfMemory;
                }
                else
                {
                    try
                    {
                        m_BpfFile.Position = 0;
                    }
                    catch (System.IO.IOException)
                    {
                        ret = TBpfError.EBpfReadError;
                    }
                    if (TBpfError.EBpfNoError == ret)
                    {
                        try
                        {
                            // bytesRead reports what the single Read call returned, and a short
                            // read is not turned into an error code here.
                            bytesRead = m_BpfFile.Read(arpOutput, 0, m_dwSize);
                        }
                        catch (System.IO.IOException)
                        {
                            ret = TBpfError.EBpfReadError;
                        }
                    }
                }
            }

            return ret;
        }
    };

}
