/*
 * The other half of Unzip: wires the listing and extraction handlers to the zip object, and runs
 * the zip object's listing and its unzip to memory for ListAll and Extract.
 */
using System.Collections.Generic;
using System.Linq;

namespace Paratext
{
	public partial class Unzip
	{
		/// <summary>
		/// Wires the listing and extraction handlers to the zip object that ZipBase created.
		/// </summary>
		public Unzip()
		{
			zip.ListingFile += zip_ListingFile;
			zip.ZipComment += zip_ZipComment;
			zip.UnzipPreprocessingFile += zip_UnzipPreprocessingFile;
			zip.UnzippingMemoryFile += zip_UnzippingMemoryFile;
			zip.FileStatus += zip_FileStatus;
		}

		/// <summary>
		/// Lists the members of the loaded zip file, without their Data.
		/// </summary>
		/// <param name="tick">may be null</param>
		public IEnumerable<ZipMember> ListAll(Tick1 tick)
		{
			this.tick = tick;
			this.members = new List<ZipMember>();
			this.zip.ListZipContents();
			return this.members;
		}

		/// <summary>
		/// Extracts the given members of the loaded zip file to memory, filling the Data of these
		/// same objects.
		/// </summary>
		/// <param name="members">members to extract, found in the zip file by FileName</param>
		/// <param name="tick">may be null; called with 0 once for each extracted file</param>
		/// <returns>the given members that got Data</returns>
		public List<ZipMember> Extract(List<ZipMember> members, Tick1 tick)
		{
			this.tick = tick;
			this.members = members;
			this.zip.Unzip();
			return members.Where(m => m.Data != null).ToList();
		}
	}
}
