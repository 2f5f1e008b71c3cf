using System.Text;

namespace LegacyManagedLib
{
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

    public class CPcBpfReader : CBpfReader
    {
        /// <summary>
        /// Lengths and offsets passed to the read methods are checked against this size, not
        /// against the stream length.
        /// </summary>
        public System.IO.Stream m_BpfFile = null;
        public byte[] m_pData = null;
        public int m_dwSize = 0;

        /// <summary>
        /// Calling this again is harmless because the stream is set to null. m_pData is left as it
        /// is.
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
        /// The value is read as a little-endian Int32 at an absolute offset. The BinaryReader is
        /// not disposed, because disposing it would also close m_BpfFile. A short read throws
        /// EndOfStreamException, which is an IOException, so it is reported as EBpfInvalidFile. A
        /// null m_BpfFile is not handled here.
        /// </summary>
        protected override TBpfError ReadInt(ref int arOutput, int aOffset)
        {
            TBpfError ret = TBpfError.EBpfNoError;

            try
            {
                m_BpfFile.Position = aOffset;
                System.IO.BinaryReader b = new System.IO.BinaryReader(m_BpfFile);
                arOutput = b.ReadInt32();
            }
            catch (System.IO.IOException)
            {
                ret = TBpfError.EBpfInvalidFile;
            }
            return ret;
        }

        /// <summary>
        /// Each getter passes a fixed block tag to FindString. The tags differ only by value, so a
        /// wrong number silently returns a different field.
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

        /// <summary>
        /// An aLength of zero or less returns EBpfNoError with a null buffer. Otherwise the range
        /// must lie fully inside m_dwSize. For example, offset 10 with length 5 needs m_dwSize of
        /// at least 15.
        /// </summary>
        public TBpfError ReadDataToMemory(ref byte[] arpOutput, int aStartOffset,
            int aLength)
        {
            TBpfError ret = TBpfError.EBpfNoError;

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
                    // The caller gets the buffer even if a later step fails, so it must check the
                    // status before using the bytes.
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
                                    dwBytesRead = m_BpfFile.Read(arpOutput, 0, aLength);
                                }
                                catch (System.IO.IOException)
                                {
                                    ret = TBpfError.EBpfReadError;
                                }
                                // A partial read counts as a failure, even when the bytes up to
                                // that point are valid.
                                if (dwBytesRead != aLength)
                                {
                                    ret = TBpfError.EBpfReadError;
                                }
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

        /// <summary>
        /// aLength is a byte count, and each UTF-16 character takes 2 bytes. An odd length drops
        /// the last byte, so 7 bytes give 3 characters. At end of stream ReadChars returns fewer
        /// characters without throwing.
        /// </summary>
        public TBpfError ReadString(ref string arOutput, int aStartOffset,
            int aLength)
        {
            TBpfError ret = TBpfError.EBpfNoError;

            try
            {
                m_BpfFile.Position = aStartOffset;
                // Encoding.Unicode is little-endian UTF-16. The reader is not disposed, so the
                // stream stays open.
                System.IO.BinaryReader b = new System.IO.BinaryReader(m_BpfFile, System.Text.Encoding.Unicode);
                if (aLength > 0)
                {
                    // because..reading a UTF-16 char = 2 bytes but still only 1 char
                    arOutput = new string(b.ReadChars(aLength >> 1));
                }
                else
                {
                    arOutput = "";
                }
            }
            catch (System.IO.IOException)
            {
                ret = TBpfError.EBpfReadError;
            }
            return ret;
        }

        /// <summary>
        /// This needs an open stream; m_pData alone is not enough. The read size is m_dwSize, not
        /// the stream length.
        /// </summary>
        public TBpfError ReadFileToMemory(ref byte[] arpOutput, ref int bytesRead)
        {
            TBpfError ret = TBpfError.EBpfNoError;

            if (null == m_BpfFile)
            {
                ret = TBpfError.EBpfFileNotOpen;
            }
            else
            {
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
                            // A short read does not set an error. The caller must compare
                            // bytesRead with the buffer length.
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
