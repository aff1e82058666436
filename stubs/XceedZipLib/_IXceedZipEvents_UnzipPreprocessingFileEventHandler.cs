/*
 * Stand-in for the Xceed Zip COM component's (XceedZipLib) UnzipPreprocessingFile event delegate:
 * raised before an entry is unzipped, so the handler can exclude it, give its password and choose
 * its destination.
 */
using System;

namespace XceedZipLib
{
    public delegate void _IXceedZipEvents_UnzipPreprocessingFileEventHandler(string sFilename, string sComment,
        ref string sDestFilename, int lSize, int lCompressedSize,
        ref xcdFileAttributes xAttributes, int lCRC, ref DateTime dtLastModified,
        ref DateTime dtLastAccessed, ref DateTime dtCreated,
        xcdCompressionMethod xMethod, bool bEncrypted, ref string sPassword,
        int lDiskNumber, ref bool bExcluded, xcdSkippingReason xReason,
        bool bExisting, ref xcdUnzipDestination xDestination);
}
