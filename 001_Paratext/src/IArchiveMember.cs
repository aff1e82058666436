/*
 * One entry of an archive as WriteMember writes it: its name inside the archive and its bytes.
 */
namespace Paratext
{
	/// <summary>
	/// A member of an archive: its file name (with any folders) and its data.
	/// </summary>
	public interface IArchiveMember
	{
		/// <summary>Name of the member inside the archive</summary>
		string FileName { get; }

		/// <summary>Contents of the member</summary>
		byte[] Data { get; }
	}
}
