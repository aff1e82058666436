/*
 * Wraps one XceedZip object so archives can be listed and unpacked into memory and then, if
 * wanted, written under a folder. Load must come first, because it sets the archive path that
 * later listing and extraction work on. Listing fills the shared members list through
 * zip_ListingFile. During extraction, zip_UnzipPreprocessingFile sends every entry to memory and
 * excludes any entry whose name is not in that list. zip_UnzippingMemoryFile then stores the bytes
 * on the matching member, and zip_FileStatus ticks once per finished file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using NetLoc;
using XceedZipLib;

namespace Paratext
{
	/// <summary>
	/// A wrapper for dealing with zip files using the Xceed zip and unzip dlls
	/// </summary>
	public partial class ZipBase
	{
		/// <summary>Instance of the zip object</summary>
		protected XceedZip zip;

		private bool disposed = false;

		/// <summary>
		/// Constructor.  Simply initializes the zip object that we will use in the
		/// derived classes
		/// </summary>
		public ZipBase()
		{
			this.initializeZip();
		}

		/// <summary>
		/// This calls releaseZip to dispose of the zip and unzip objects
		/// </summary>
		~ZipBase()
		{
			this.releaseZip();
		}

		/// <summary>
		/// Load the zip file from disk.
		/// </summary>
		/// <param name="zipFileName">full path of the zip file you are opening</param>
		public void Load(string zipFileName)
		{
			zip.ZipFilename = zipFileName;
			zip.SpanMultipleDisks = xcdDiskSpanning.xcdError;
		}

		/// <summary>
		/// Answers a disk request from the zip object. Disk number 0 means either a blank diskette
		/// (while a file is being created) or the last disk of a spanned set (otherwise); any other
		/// number is asked for by number.
		/// </summary>
		private void zip_InsertDisk(int lDiskNumber, ref bool bDiskInserted)
		{
			DialogResult response;
			if (lDiskNumber == 0) 
			{
				if  (zip.CurrentOperation == xcdCurrentOperation.xcdCurrentOperCreatingFile)
				{
					response = MessageBox.Show(Localizer.Str(
						"Please insert a blank diskette."), "", 
						MessageBoxButtons.OKCancel);
				}
				else
				{
					response = MessageBox.Show(
						Localizer.Str("This zip file is part of a multidisk zip " +
						"file. Please insert the last disk of the set."), "",
						MessageBoxButtons.OKCancel);
				}
			}
			else
			{
				response = MessageBox.Show(Localizer.Str("Please insert disk #") +
					lDiskNumber.ToString(), "", MessageBoxButtons.OKCancel);
			}
			// Only OK reports the disk as inserted; Cancel, or closing the box, which also returns
			// Cancel, reports it missing.
			bDiskInserted = ( response == DialogResult.OK );
		}

		/// <summary>Calls internal Dispose method</summary>
		public void MyDispose()
		{
			// Releases the zip object only while the disposed flag is still false.
			if(!disposed)
				releaseZip();
		}

	}

	/// <summary>
	/// A class to unzip files when the files were zipped using the
	/// Xceed zip component v3
	/// </summary>
	public partial class Unzip : ZipBase
	{
		/// <summary>
		/// Filter to select a subset of files to unzip
		/// </summary>
		public delegate bool StringFilter(string x);

		/// <summary>
		/// Entries gathered while listing; both extraction handlers find entries here by exact file
		/// name, so only names in this list get any Data.
		/// </summary>
		private List<ZipMember> members;
		/// <summary>
		/// The entry being listed or extracted; preprocessing clears it to null for each file and
		/// sets it again only on a name match.
		/// </summary>
		private ZipMember member;
		/// <summary>
		/// May be null; when set, it is called with 0 once for each completed file.
		/// </summary>
		private Tick1 tick;

		/// <summary>
		/// Unzip all files in the archive that match the specified filter.
		/// </summary>
		/// <param name="filter">Filter function applied to each filename; files will be extracted only if filter returns true for their name</param>
		/// <param name="destFolder">Folder to extract files to (created if it does not exist)</param>
		/// <returns>number of files extracted from archive</returns>
		public int Extract(StringFilter filter, string destFolder)
		{
			// ListAll(null) yields every entry, and the filter then keeps names by its result: for
			// entries a.txt and b.usx with a filter true only for names ending in .usx, just b.usx
			// is extracted, written and counted, so 1 is returned.
			var matchingMembers = this.ListAll(null).Where(m => filter(m.FileName)).ToList();
			var extractedMembers = this.Extract(matchingMembers, null);
			// Files are written in list order; an exception from one write leaves the files
			// already written in place.
			extractedMembers.ForEach(member => WriteMember(member, destFolder));
			return extractedMembers.Count;
		}

		/// <summary>
		/// Writes the member's Data to a path under destFolder, where null or empty means the
		/// current directory. Any entry that resolves outside that folder is refused: with base
		/// C:\out, the entry ..\x.txt resolves to C:\x.txt, fails the C:\out\ prefix and throws an
		/// IOException.
		/// </summary>
		public static void WriteMember(IArchiveMember zipMember, string destFolder)
		{
			var baseDir = Path.GetFullPath(string.IsNullOrEmpty(destFolder) ? "." : destFolder);
			var destFile = Path.GetFullPath(Path.Combine(baseDir, zipMember.FileName));
			// The trailing separator stops a sibling folder such as C:\output from passing a
			// prefix test meant for C:\out; the test ignores case.
			var basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
				? baseDir : baseDir + Path.DirectorySeparatorChar;
			if (!destFile.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
				throw new IOException(string.Format(Localizer.Str("Zip entry is outside the destination folder:") +
					" {0}", zipMember.FileName));
			var destDir = Path.GetDirectoryName(destFile);
			// Creates the parent directories an entry in a subfolder needs.
			if (!Directory.Exists(destDir))
				Directory.CreateDirectory(destDir);
			// FileMode.Create overwrites any existing file with the same name.
			using (var destStream = new FileStream(destFile, FileMode.Create))
				destStream.Write(zipMember.Data, 0, zipMember.Data.Length);
		}

		/// <summary>
		/// Unzip the zipfile.
		/// Extracts a single zip member - data only available after calling this method!
		/// This will take the original file, extract the contents, no matter what
		/// or in what sub folder it might be and return it in the zipMember's
		/// Data structure. Use this one if you know exactly what you are looking for.
		/// If this is an old zip that has a disk number, this will thrown an error.
		/// Be sure to switch the zip object to version 3 and then load it using this
		/// function.
		/// <p>Call the zipMember.GetString method to access the byte array Data as a
		/// string</p>
		/// <p>ie.
		///	<code>
		///		string startFilesList = zipMember.GetString();
		///	</code>
		/// </p>
		/// </summary>
		/// <param name="zipMember"></param>
		public void Extract(ZipMember zipMember)
		{
			var members = new List<ZipMember>();
			members.Add(zipMember);
			// The member is wrapped in a one-item list so the list overload does the work; that
			// overload fills Data in place on this same object.
			this.Extract(members, null);
			// Data stays null when the name was not found in the archive or nothing was extracted
			// for it, so that case becomes an exception naming the archive and the entry.
			if (zipMember.Data == null)
				throw new Exception(string.Format(problemExtractingMsg + " {0}.\n{1}",
					this.zip.ZipFilename, zipMember.FileName));
		}

		/// <summary>
		/// Get the zip library comment associated with a zip archive.  The comment will be
		/// available after listing the archive members.
		/// </summary>
		public string ZipLibComment
		{
			get
			{
				return this.zipLibComment;
			}
		}
		/// <summary>
		/// Stays empty until a listing reports an archive comment through zip_ZipComment.
		/// </summary>
		string zipLibComment = "";

		/// <summary>
		/// Adds one member per listed entry that was not excluded, keeping its name, modification
		/// time and CRC; the size and attribute arguments are not used.
		/// </summary>
		private void zip_ListingFile(string sFilename, string sComment,
			int lSize, int lCompressedSize, short nCompressionRatio,
			xcdFileAttributes xAttributes, int lCRC, System.DateTime dtLastModified,
			System.DateTime dtLastAccessed, System.DateTime dtCreated,
			xcdCompressionMethod xMethod, bool bEncrypted, int lDiskNumber,
			bool bExcluded, xcdSkippingReason xReason)
		{
			// Skip files that the zip library excluded.
			if (bExcluded == true)
			{
				return;
			}

			member = new ZipMember();
			member.FileName = sFilename;
			member.ModificationDateTime = dtLastModified;
			// In the default unchecked context the cast keeps the bits, so a reported CRC of -1 is
			// stored as 4294967295.
			member.CRC = (uint) lCRC;
			members.Add(member);

		}

		private void zip_ZipComment(ref string sComment)
		{
			this.zipLibComment = sComment;
		}

		private readonly string problemExtractingMsg = Localizer.Str("Problem extracting from zip file");

		/// <summary>
		/// Every entry is sent to memory and marked excluded by default. It is included again only
		/// when its name matches a member, so members must already hold the wanted entries before
		/// extraction starts.
		/// </summary>
		private void zip_UnzipPreprocessingFile(string sFilename, string sComment,
			ref string sDestFilename, int lSize, int lCompressedSize,
			ref xcdFileAttributes xAttributes, int lCRC, ref System.DateTime dtLastModified,
			ref System.DateTime dtLastAccessed, ref System.DateTime dtCreated,
			xcdCompressionMethod xMethod, bool bEncrypted,  ref string sPassword,
			int lDiskNumber, ref bool bExcluded, xcdSkippingReason xReason,
			bool bExisting, ref xcdUnzipDestination xDestination)
		{
			xDestination = xcdUnzipDestination.xcdDestinationMemory;

			member = null;

			bExcluded = true;

			// Encrypted entries get a password built from fixed parts; for other entries sPassword
			// is left as the zip object passed it.
			if (bEncrypted)
			{
				// Put the password together from its parts.
				string srndPassword = "ZIP_PASSWORD_PLACEHOLDER";
				sPassword = "c" + srndPassword + "l";
			}

			// The first member with a matching name wins, so a duplicate name in the list is never
			// chosen here.
			foreach (ZipMember mem in this.members)
			{
				if (mem.FileName == sFilename)
				{
					bExcluded = false;
					this.member = mem;
					break;
				}
			}
		}

		/// <summary>
		/// Stores the data on the first member whose name matches; this is the Data that
		/// Extract(ZipMember) checks and WriteMember writes.
		/// </summary>
		private void zip_UnzippingMemoryFile(string sFilename,
			ref object vaUncompressedData, bool bEndOfData)
		{
			foreach (ZipMember mem in this.members)
			{
				if (mem.FileName == sFilename)
				{
					mem.Data = (byte[]) vaUncompressedData;
					break;
				}
			}
		}

		private void zip_FileStatus(string sFilename, int lSize, int lCompressedSize,
			int lBytesProcessed, short nBytesPercent, short nCompressionRatio,
			bool bFileCompleted )
		{
			if (bFileCompleted)
			{
				if (this.tick != null)
				{
					this.tick(0);
				}
			}
		}
	}
}
