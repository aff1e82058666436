/*
 * Stand-in for the Xceed Zip COM component's (XceedZipLib) InsertDisk event delegate: the zip
 * object asks for a disk of a spanned set.
 */
namespace XceedZipLib
{
    public delegate void _IXceedZipEvents_InsertDiskEventHandler(int lDiskNumber, ref bool bDiskInserted);
}
