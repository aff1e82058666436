/*
 * The other half of ZipBase: creates the zip object and wires the disk prompt to it, and releases
 * it again.
 */
using XceedZipLib;

namespace Paratext
{
	public partial class ZipBase
	{
		/// <summary>
		/// Creates the zip object and wires zip_InsertDisk to it.
		/// </summary>
		private void initializeZip()
		{
			zip = new XceedZip();
			zip.InsertDisk += zip_InsertDisk;
		}

		/// <summary>
		/// Lets go of the zip object and marks this wrapper disposed.
		/// </summary>
		private void releaseZip()
		{
			zip = null;
			disposed = true;
		}
	}
}
