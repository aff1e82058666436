/*
 * One entry of a zip archive. Listing fills its name, modification time and CRC; extraction fills
 * its Data, which GetString reads as UTF-8 text.
 */
using System;
using System.Text;

namespace Paratext
{
	/// <summary>
	/// A member of a zip file, as listed and extracted by Unzip.
	/// </summary>
	public class ZipMember : IArchiveMember
	{
		/// <summary>Name of the member inside the zip file</summary>
		public string FileName { get; set; }

		/// <summary>Time the member was last modified</summary>
		public DateTime ModificationDateTime { get; set; }

		/// <summary>CRC of the member's data</summary>
		public uint CRC { get; set; }

		/// <summary>Contents of the member; null until it is extracted</summary>
		public byte[] Data { get; set; }

		/// <summary>
		/// The member's Data as a string.
		/// </summary>
		public string GetString()
		{
			return Encoding.UTF8.GetString(Data);
		}
	}
}
