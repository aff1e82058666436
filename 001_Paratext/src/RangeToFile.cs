using System;
using System.Collections.Generic;

using System.IO;
using NetLoc;


namespace Paratext
{
/// <summary>
/// hides the implementation of data source. If it's still just on disk -- that's the easy one -- otherwise build some kind of cache here from the database.
/// Pass in vi file name that defines chapters.
/// Fortunately, every copy comes from disk -- even the paste is byte reconciled with the Last Saved version on disk.
/// So, for this mockup, we can assume the source notes are on disk, as described by some vi archive and byte ranges.
/// </summary>
/// <remarks>
/// We have to do this, because we have to be able to go straight from a T9 verse ref to the proper place in the notes archive to
/// find the scripture text and the notes. So this provides an index to notes, given any T9 verse ref..
/// Assume everything stored in file is by verse except for the filter in Editor view.
/// </remarks>
	public class RangeToFile
	{
		/// <summary>
		/// Cached list of start and length data per chapter in a file.
		/// This guess may be off, if scripture has changed under us, so do a more complete ranging if a call fails.
		/// </summary>
		public enum ChapterStatus: int
		{
			notDone = 0, // no default initializations allowed, so pick the most basic state as zero
			allOk = -1, // at least in the subrange
			notFound = -2, // chapter not found in subrange
			duplicate = -3, // duplicate chapter number in subrange
			outOfOrder = -4  // chapter number out of order in subrange
		}

		/// <summary>
		/// Version of ChapterStatus for all chapters in book, only only updated explicitly
		/// </summary>
		public ChapterStatus chapterOffsetStatus;
		private List<int> chapterOffsets;
		private DateTime writeTime;
		private int badChapterNumber;

		/// <summary>
		/// compressed verion of the file.  Call UnzipCurrentFile to create Data
		/// </summary>
		private byte[] data;

		private string fileName;
		private byte[] chapterMarker;
		private VerseRef verseRef;
		private Unzip unzipper;

		/// <summary>
		/// Filename that was passed to the constructor
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Gets the number of chapters in the file.
		/// </summary>
		/// <returns></returns>
		public int iMaxChapter()
		{
			return this.chapterOffsets.Count;
		}

		/// <summary>
		/// This is the verseref passed to the constructor.  Do not modify it
		/// </summary>
		/// <returns></returns>
		public VerseRef VerseRef
		{
			get { return this.verseRef.Clone(); }
		}

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="fileName">Full path of file</param>
		/// <param name="unzipper">Unzip object which can extract the file.  This is used if this file is zipped.</param>
		/// <param name="chapterMarker">Data, like this: UniCode backslash lowercase c, space -- the start of a chapter marker</param>
		/// <param name="verseRef">Book reference of this file -- a whole book or a subset</param>
		public RangeToFile(string fileName, Unzip unzipper, byte[] chapterMarker, VerseRef verseRef)
		{
			this.chapterOffsets = new List<int>();
			this.fileName = fileName;
			this.unzipper = unzipper;
			this.chapterMarker = chapterMarker;
			this.chapterOffsetStatus = ChapterStatus.notDone;
			this.data = null;
			this.verseRef = verseRef;
		}

		/// <summary>
		/// This is updated when this object is valid.
		/// </summary>
		public ChapterStatus ChapterOffsetStatus
		{
			get { return chapterOffsetStatus; }
		}


		/// <summary>
		/// Destructor: This is a fairly huge object, so we clear it out when it's done.
		/// In case there's still a pointer to it, or somebody forgets to call, the destructor will clean up themess.
		/// </summary>
		~RangeToFile()
		{
			FreeData();
		}

		/// <summary>
		/// Clear the data for this file.
		/// </summary>
		public void FreeData()
		{
			this.data = null;
		}


		/// <summary>
		/// Since called on every data access, this Test has to be fast.
		/// If the date changed, we'll probably have to recompute things, so returns true in that case.
		/// </summary>
		/// <returns></returns>
		private bool FileChanged()
		{
			if (null != this.unzipper)
			{
				return false;
			}

			DateTime lastWriteTime = File.GetLastWriteTime(fileName);
			if (lastWriteTime != writeTime)
			{
				writeTime = lastWriteTime;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the size of the file.
		/// </summary>
		/// <returns></returns>
		public int iSize()
		{
			this.ReadData();

			if (this.data == null)
				return 0;

			return this.data.GetUpperBound(0) + 1;
		}

		/// <summary>
		/// This is required since sometimes data has been read in uncompressed form.
		/// </summary>
		private void ReadData()
		{
			//do nothing if the compressed data is available.  ELSE read the data and unzip it.
			if (this.data != null)
			{
				return;
			}

			//make the class that unzips this file only do that.
			if (null != this.unzipper)
			{
				this.UnzipCurrentFile();
			}
			else
			{
				this.data = File.ReadAllBytes(fileName);
			}
		}

		/// <summary>
		/// Set 'this.data' to the unzipped version of 'this.fileName'
		/// </summary>
		private void UnzipCurrentFile()
		{
			ZipMember zMember = new ZipMember();
			zMember.FileName = this.fileName;
			this.unzipper.Extract(zMember);
			this.data = zMember.Data;
		}

		/// <summary>
		/// if error found, return it, else an empty string
		/// </summary>
		/// <returns></returns>
		public string ChapterError()
		{
			string error = Localizer.Str("NO ERROR");
			if (this.chapterOffsetStatus == ChapterStatus.duplicate)
			{
				error = string.Format(Localizer.Str("Duplicate chapter number {0}"), badChapterNumber);
			}
			else if (this.chapterOffsetStatus == ChapterStatus.outOfOrder)
			{
				error = string.Format(Localizer.Str("Out of order chapter number {0}"), badChapterNumber);
			}
			else if (this.chapterOffsetStatus < ChapterStatus.allOk)
			{
				error = string.Format(Localizer.Str("Could not find chapter {0}"), badChapterNumber);
			}
			return error;
		}

		/// <summary>
		/// Read text data from the file.  The output will have an expected byte sequence for new line that the LE can recognize.
		/// This is the only way we call the external file system.
		/// </summary>
		/// <param name="iOffset">0 based start</param>
		/// <param name="iLen">Number of bytes</param>
		/// <returns></returns>
		public byte[] Read(int iOffset, int iLen)
		{
			this.ReadData();

			if (null == this.data)
			{
				return null;
			}

			int iRealLen = iLen;
			// crlf the end so recognized by CE
			if (this.data[iOffset + iLen - 1] != 0x0a)
			{
				iRealLen += 2;
			}

			// We can't just return the stream as is. Not only is it not null terminated, but it does not
			// properly contain any the end of line characters beyond the first byte, and CE needs to see them.
			// We need to read the exact number of characters requested in the middle of files (e.g. for APS),
			// but may also need to append eol characters on the end of the input array to the LE.
			byte[] res = new byte[iRealLen];
			for (int i = 0; i < iLen; i++)
			{
				res[i] = this.data[iOffset + i];
			}
			if (iRealLen != iLen)
			{
				res[iRealLen - 2] = 0x0d;
				res[iRealLen - 1] = 0x0a;
			}
			return res;
		}

		/// <summary>
		/// Return the offset in this file to the end of the verse.  ReadData is called when need to update, else returns cached answer.
		/// Returns -2 if not found.
		/// </summary>
		/// <param name="iChapter">1-based external reference</param>
		/// <returns></returns>
		public int iChapterOffset(int iChapter)
		{
			// DoV workaround: We need to cause the recomputation of the chapterOffsets, for example because a text directory has changed.
			// However, a call to FileChanged() will have already happened, as part of handling the first such event (change of one text dir).
			if (this.FileChanged() || ChapterStatus.notDone == this.chapterOffsetStatus)
			{
				this.chapterOffsetStatus = this.BuildViChapterOffset();
			}

			if (this.chapterOffsetStatus != ChapterStatus.allOk)
			{
				return (int)this.chapterOffsetStatus;
			}

			if (iChapter == 0 || iChapter == 1) //special case returns the beginning the file
			{
				return 0;
			}

			if (iChapter > chapterOffsets.Count)
			{
				this.badChapterNumber = iChapter;
				return (int)ChapterStatus.notFound;
			}

			int retVal = this.chapterOffsets[iChapter - 1];
			if(retVal == (int)ChapterStatus.notFound)
			{
                    this.badChapterNumber = iChapter;
			}
			return retVal;

		}

		/// <summary>
		/// set the change in size chapter -- this adjusts all offsets too. Changes caused by an update notification to scripture.
		/// </summary>
		/// <param name="iChapter"></param>
		/// <param name="iOffset"></param>
		/// <param name="iOldLen"></param>
		/// <param name="iNewLen"></param>
		/// <returns></returns>
		public ChapterStatus ReplaceChapterOffset(int iChapter, int iOffset, int iOldLen, int iNewLen)
		{
			this.FileChanged();
			while (iChapter > this.chapterOffsets.Count)
			{
				this.chapterOffsets.Add((int)ChapterStatus.notFound);
			}
			this.chapterOffsets[iChapter - 1] = iOffset;

			for (int i = iChapter; i < this.chapterOffsets.Count; i++)
			{
				if (this.chapterOffsets[i] > 0)
				{
					this.chapterOffsets[i] += iNewLen - iOldLen;
				}
			}
			return ChapterStatus.allOk;
		}

		/// <summary>
		/// Return the offset in this file to the end of the verse.  ReadData is called when need to update, else returns cached answer.
		/// </summary>
		/// <param name="iChapter"></param>
		/// <returns></returns>
		public int iChapterEndOffset(int iChapter)
		{
			if (this.FileChanged() || ChapterStatus.notDone == this.chapterOffsetStatus)
			{
				this.chapterOffsetStatus = BuildViChapterOffset();
			}

			if (this.chapterOffsetStatus == ChapterStatus.duplicate || this.chapterOffsetStatus == ChapterStatus.outOfOrder)
			{
				return (int)this.chapterOffsetStatus;
			}

			//First, see if there is another chapter in this file.  Else, return size.
			//leading or drop capped texts often start with a chapter half way through a verse.  In this case, the end will not exist.
			//so return the next chapter.
			for (int i = iChapter; i < this.chapterOffsets.Count; i++)
			{
				if (this.chapterOffsets[i] >= 0)
				{
					return this.chapterOffsets[i];
				}
			}
			return this.iSize();
		}

		/// <summary>
		/// Fetch the entire file and call a fast parsing routine to find the byte location of the chapter marker.
		/// iChapterOffsets are set to -2 if the backslash-c for a chapter can not be found.
		/// </summary>
		/// <returns></returns>
		private ChapterStatus BuildViChapterOffset()
		{
			this.ReadData();

			if (null == this.data)
			{
				chapterOffsets.Clear();
				return ChapterStatus.allOk;
			}

			return ScanForChapterOffsets(this.data, chapterOffsets, ref badChapterNumber);
		}

		/// <summary>
		/// We need this for various sub-states of this file.  Export it for everybody to be able to scan their subparts.
		/// -1 is good...
		/// </summary>
		/// <param name="inputData"></param>
		/// <param name="offsets"></param>
		/// <param name="badChapter"> set when duplicate or outOfOrder is encountered.</param>
		/// <returns></returns>
		public ChapterStatus ScanForChapterOffsets(byte[] inputData, List<int> offsets, ref int badChapter)
		{
			offsets.Clear(); // guarantees that chapter 1 has offset 0: 
			ChapterStatus retVal = ChapterStatus.allOk;

			// Not in chapter data, but usfx_asm_sample.xml has no offset for \c 11 at start of paragraph
			int marker_size = chapterMarker.GetUpperBound(0) + 1;
			byte[] data = inputData;

			int max = data.GetUpperBound(0); /* size of file */

			for (int i = 0; i <= max; i++)
			{

				if (92 == data[i])
				{
					int j;
					for (j = 1; j < marker_size; j++)
					{
						byte inData = 0, inVector = 0;
						if (i + j < max)
						{
							inData = data[i + j];
							inVector = chapterMarker[j];
						}
						if (inData != inVector)
							break;
					}
					if (j < marker_size || i + j >= max || data[i + j] != 32)
						continue;
					j++;
					int ch = 0;
					while (i + j < max &&
						(data[i + j] >= 48 && (data[i + j] <= 57)))
					{
						ch = ch * 10 + data[i + j] - 48;
						j++;
					}
					int pos = i;
					if (ch <= 0) continue;
					if (ch == 1)
						pos = 0;
					if (offsets.Count >= ch)
					{
						if (offsets[ch - 1] == (int)ChapterStatus.notFound)
						{
							offsets[ch - 1] = (int)ChapterStatus.outOfOrder;
							if (retVal == ChapterStatus.allOk)
							{
								retVal = ChapterStatus.outOfOrder;
								badChapter = ch;
							}
						}
						else
						{
							offsets[ch - 1] = (int)ChapterStatus.duplicate;
							retVal = ChapterStatus.duplicate;
							badChapter = ch;
						}
					}
					else
					{
						while (offsets.Count + 1 < ch)
							offsets.Add((int)ChapterStatus.notFound);
						offsets.Add(pos);
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Special case check to allow all ranges by book, since by chapter is never used in current system.
		/// If vref = "1TI 4:1-3", and "1TI" is stored in file, return true.
		/// </summary>
		/// <param name="vref"></param>
		/// <returns></returns>
		public bool IncludesReference(VerseRef vref, bool IsByChapter)
		{
			if (vref.BookNum != this.verseRef.BookNum)
			{
				return false;
			}
			if (IsByChapter && vref.ChapterNum != this.verseRef.ChapterNum)
			{
				return false;
			}
			return true;
		}
	}
}
