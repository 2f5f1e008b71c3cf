namespace LegacyManagedLib
{
	// Abstract reader class
	public abstract class CBpfReader
	{
		private const int FileSignature = 1179665033;
		private const int FileVersion = 719593232;
		private const int FirstItemOffset = 8;
		private const int EndItemType = 1178947398;

		// Read an item from some location there in the BPF file. All offsets are based on the first
		// position of the BPF File. On error, the position of the read I/O head is undefined.
		protected abstract TBpfError ReadInt(ref int arOutput, int aOffset);

		// Returns true in the output if the stream is a valid BPF image, or false is returned if not. Additionally errors are reported in
		// the return type. Return EBpfNoError if no error during anyalysis, otherwise return error.
		protected unsafe TBpfError IsValidBpfFile(bool* arOutput)
		{
			int signature = 0;
			int version = 0;
			*arOutput = false;

			TBpfError error = ReadInt(ref signature, 0);
			if (TBpfError.EBpfNoError != error)
			{
				return error;
			}
			error = ReadInt(ref version, 4);
			if (TBpfError.EBpfNoError != error)
			{
				return error;
			}
			// Both the first and second int must match before any item is read.
			if (FileSignature != signature || FileVersion != version)
			{
				return TBpfError.EBpfInvalidFile;
			}
			*arOutput = true;

			int offset = 0;
			int blockType = 0;
			error = JumpToFirstItem(&offset);
			if (TBpfError.EBpfNoError == error)
			{
				error = GetRawItemType(&blockType, offset);
				if (TBpfError.EBpfNoError == error)
				{
					error = CheckBlockStructure(blockType);
				}
			}

			// Walks item by item until the end item type, checking every type; any read or
			// structure error ends the loop.
			do
			{
				if (TBpfError.EBpfNoError == error && blockType != EndItemType)
				{
					error = JumpToNextItem(&offset, offset);
					if (TBpfError.EBpfNoError == error)
					{
						error = GetRawItemType(&blockType, offset);
						if (TBpfError.EBpfNoError == error)
						{
							error = CheckBlockStructure(blockType);
						}
					}
				}
			}
			while (blockType != EndItemType && TBpfError.EBpfNoError == error);

			// The signature check set the output to true earlier, so a later structural failure
			// must clear it again.
			if (TBpfError.EBpfNoError != error)
			{
				*arOutput = false;
			}
			return error;
		}

		// Read the first item in the file.
		public unsafe TBpfError GetFirstItem(int* arOutput)
		{
			int itemType = 0;
			TBpfError error = GetItemType(ref itemType, FirstItemOffset);
			if (TBpfError.EBpfNoError == error)
			{
				// An unrecognised first item is skipped so callers only see known types.
				if (0 == itemType)
				{
					error = GetNextItem(arOutput, FirstItemOffset);
				}
				else
				{
					*arOutput = FirstItemOffset;
				}
			}
			return error;
		}

		// Finds the next item in file that is not an SKIP type. On error, the position of the read IO head is undefined.
		public unsafe TBpfError GetNextItem(int* arOutput, int aItemOffset)
		{
			TBpfError error = TBpfError.EBpfNoError;
			int length = 0;
			int itemType = 0;
			*arOutput = aItemOffset;
			// Item type 0 stands for every unrecognised type, so all of them are skipped here.
			while (0 == itemType)
			{
				error = ReadInt(ref length, *arOutput);
				*arOutput = *arOutput + 4;
				// A length below 4 cannot cover the 4-byte type field and would stop the offset
				// from advancing, so it is rejected to avoid looping forever.
				if (length < 4)
				{
					return TBpfError.EBpfInvalidFile;
				}
				*arOutput = *arOutput + length;
				if (TBpfError.EBpfNoError != error)
				{
					return error;
				}
				error = GetItemType(ref itemType, *arOutput);
				if (TBpfError.EBpfNoError != error)
				{
					return error;
				}
			}
			return error;
		}

		// Finds the first item of the given type, starting the search at the given offset.
		protected unsafe TBpfError FindItem(int* arOutput, int aItemType, int aStartOffset)
		{
			int length = 0;
			int itemType = 0;
			*arOutput = aStartOffset;
			TBpfError error = GetItemType(ref itemType, aStartOffset);
			if (TBpfError.EBpfNoError != error)
			{
				return error;
			}
			while (itemType != aItemType)
			{
				error = ReadInt(ref length, *arOutput);
				*arOutput = *arOutput + 4;
				// Rejecting short lengths keeps the search moving forward.
				if (length < 4)
				{
					return TBpfError.EBpfInvalidFile;
				}
				*arOutput = *arOutput + length;
				if (TBpfError.EBpfNoError != error)
				{
					return error;
				}
				error = GetItemType(ref itemType, *arOutput);
				if (TBpfError.EBpfNoError != error)
				{
					return error;
				}
				// Reaching the end item before a match means the type is not in the file.
				if (EndItemType == itemType)
				{
					return TBpfError.EBpfNotFound;
				}
			}
			return error;
		}

		// Finds the first item of the given type in the file.
		protected unsafe TBpfError FindItem(int* arOutput, int aItemType)
		{
			return FindItem(arOutput, aItemType, FirstItemOffset);
		}

		// Returns the item type given the first position of the BPF item in the BPF File. Return EBpfNoError if no error during anyalysis, otherwise return error.
		// Unknown item types are returned as 0.
		public TBpfError GetItemType(ref int arOutput, int aItemOffset)
		{
			int rawType = 0;
			arOutput = 0;
			// Each item stores its length at +0 and its type at +4.
			TBpfError error = ReadInt(ref rawType, aItemOffset + 4);
			if (TBpfError.EBpfNoError == error)
			{
				// Only these types are passed through; every other value reads as 0.
				switch (rawType)
				{
					case 1162694210:
					case EndItemType:
					case 1230132546:
					case 1230132560:
					case 1701669236:
					case 1768780905:
					case 1819568500:
					case 1836345442:
					case 1953330281:
					case 1954051170:
						arOutput = rawType;
						break;
					default:
						arOutput = 0;
						break;
				}
			}
			return error;
		}

		// Returns the offset of the data in the file. From this position, the data is located in a forward sequential manner.
		protected unsafe TBpfError GetItemDataOffset(int* arOutput, int aItemOffset)
		{
			*arOutput = aItemOffset + 8;
			return TBpfError.EBpfNoError;
		}

		// Caption

		// GetImageCaption returns an offset to first byte of caption data given the start of the EBpfImage item type position.
		protected TBpfError GetImageCaption(ref int arOutput, int aImageOffset)
		{
			// The caption of an image item begins with its length field at +12.
			arOutput = aImageOffset + 12;
			return TBpfError.EBpfNoError;
		}

		// GetImageNumberOfThumbnails returns the number of thumbnails available in that image given the start of the EBpfImage item type position.
		protected TBpfError GetImageNumberOfThumbnails(ref int arOutput, int aImageOffset)
		{
			int captionLength = 0;
			TBpfError error = ReadInt(ref captionLength, aImageOffset + 12);
			if (TBpfError.EBpfNoError == error)
			{
				// The thumbnail count sits right after the caption, whose length is stored at +12
				// and whose bytes start at +16.
				error = ReadInt(ref arOutput, aImageOffset + captionLength + 16);
			}
			return error;
		}

		// GetImageThumbnailDataOffset returns the offset of the thumbnail that corresponds to the desired location in the number of thumbnails, given the start of the EBpfImage item type position.
		protected unsafe TBpfError GetImageThumbnailDataOffset(int* arOutput, int aImageOffset, int aThumbnailNumber)
		{
			int captionLength = 0;
			int thumbnailCount = 0;
			TBpfError error = ReadInt(ref captionLength, aImageOffset + 12);
			if (TBpfError.EBpfNoError == error)
			{
				error = ReadInt(ref thumbnailCount, aImageOffset + captionLength + 16);
				if (TBpfError.EBpfNoError == error)
				{
					// aThumbnailNumber equal to thumbnailCount passes this check and yields the
					// offset just past the last thumbnail's data.
					if (thumbnailCount < aThumbnailNumber)
					{
						error = TBpfError.EBpfNotFound;
					}
					else
					{
						int thumbnailSize = 0;
						// Thumbnail data follows the caption and a table of 12-byte entries; for
						// caption length 8 and 2 thumbnails the first thumbnail starts 8 + 2*12 +
						// 20 = 52 bytes after the image item.
						int dataOffset = captionLength + thumbnailCount * 12 + 20;
						for (int index = 0; index < aThumbnailNumber; index++)
						{
							// The first int of each 12-byte table entry is read as that
							// thumbnail's size; summing the sizes of the entries before
							// aThumbnailNumber gives its start, so thumbnail 1 with entry 0 sized
							// 100 starts at 152.
							error = ReadInt(ref thumbnailSize, aImageOffset + captionLength + index * 12 + 20);
							dataOffset = dataOffset + thumbnailSize;
							if (TBpfError.EBpfNoError != error)
							{
								break;
							}
						}
						*arOutput = dataOffset + aImageOffset;
					}
				}
			}
			return error;
		}

		// GetCaptionData returns the offset into the caption data given the caption offset.
		protected unsafe TBpfError GetCaptionData(int* arOutput, int aCaptionOffset)
		{
			*arOutput = aCaptionOffset + 4;
			return TBpfError.EBpfNoError;
		}

		// Text caption

		// GetTextCaption returns an offset to first byte of text caption data given the start of the EBpfText item type position.
		protected TBpfError GetTextCaption(ref int arOutput, int aTextOffset)
		{
			arOutput = aTextOffset + 12;
			return TBpfError.EBpfNoError;
		}

		// GetTextDataLength returns the number of bytes of text data given the start of the EBpfText item type position.
		protected unsafe TBpfError GetTextDataLength(int* arOutput, int aTextOffset)
		{
			int itemLength = 0;
			int captionLength = 0;
			TBpfError error = ReadInt(ref itemLength, aTextOffset);
			if (TBpfError.EBpfNoError == error)
			{
				error = ReadInt(ref captionLength, aTextOffset + 12);
				if (TBpfError.EBpfNoError == error)
				{
					*arOutput = itemLength - captionLength - 12;
				}
			}
			return error;
		}

		// GetTextDataOffset returns an offset of the text data given the start of the EBpfText item type position.
		protected unsafe TBpfError GetTextDataOffset(int* arOutput, int aTextOffset)
		{
			int captionLength = 0;
			TBpfError error = ReadInt(ref captionLength, aTextOffset + 12);
			if (TBpfError.EBpfNoError == error)
			{
				*arOutput = aTextOffset + captionLength + 16;
			}
			return error;
		}

		private TBpfError CheckBlockStructure(int aBlockType)
		{
			// The block type is split into its four bytes to test that each lies in one letter
			// range.
			int byte0 = aBlockType & 255;
			int byte1 = aBlockType >> 8 & 255;
			int byte2 = aBlockType >> 16 & 255;
			int byte3 = aBlockType >> 24;

			// All-uppercase types are accepted only if they are one of these four known types; any
			// other uppercase type marks the file invalid.
			if (byte0 >= 'A' && byte0 <= 'Z' && byte1 >= 'A' && byte1 <= 'Z' &&
				byte2 >= 'A' && byte2 <= 'Z' && byte3 >= 'A' && byte3 <= 'Z')
			{
				if (1230132546 != aBlockType && 1230132560 != aBlockType && 1162694210 != aBlockType && EndItemType != aBlockType)
				{
					return TBpfError.EBpfInvalidFile;
				}
				return TBpfError.EBpfNoError;
			}
			// All-lowercase types are accepted without a list check; mixed or non-letter bytes
			// make the file invalid.
			if (byte0 >= 'a' && byte0 <= 'z' && byte1 >= 'a' && byte1 <= 'z' &&
				byte2 >= 'a' && byte2 <= 'z' && byte3 >= 'a' && byte3 <= 'z')
			{
				return TBpfError.EBpfNoError;
			}
			return TBpfError.EBpfInvalidFile;
		}

		// Jumps from the start of the file to the first item in the list.
		private unsafe TBpfError JumpToFirstItem(int* arOutput)
		{
			*arOutput = FirstItemOffset;
			return TBpfError.EBpfNoError;
		}

		// Jumps from an item to the next item.
		private unsafe TBpfError JumpToNextItem(int* arOutput, int aItemOffset)
		{
			int length = 0;
			*arOutput = aItemOffset;
			TBpfError error = ReadInt(ref length, aItemOffset);
			if (TBpfError.EBpfNoError == error)
			{
				*arOutput = *arOutput + 4;
				// Lengths under 4 leave the offset at the length field plus 4 and report the file
				// invalid.
				if (length < 4)
				{
					error = TBpfError.EBpfInvalidFile;
				}
				else
				{
					*arOutput = *arOutput + length;
				}
			}
			return error;
		}

		private unsafe TBpfError GetRawItemType(int* arOutput, int aItemOffset)
		{
			int rawType = 0;
			*arOutput = 0;
			TBpfError error = ReadInt(ref rawType, aItemOffset + 4);
			*arOutput = rawType;
			return error;
		}
	}
}
