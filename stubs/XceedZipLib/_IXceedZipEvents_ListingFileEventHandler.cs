/*
 * Stand-in for the Xceed Zip COM component's (XceedZipLib) ListingFile event delegate: one entry
 * of the archive being listed.
 */
using System;

namespace XceedZipLib
{
    public delegate void _IXceedZipEvents_ListingFileEventHandler(string sFilename, string sComment,
        int lSize, int lCompressedSize, short nCompressionRatio,
        xcdFileAttributes xAttributes, int lCRC, DateTime dtLastModified,
        DateTime dtLastAccessed, DateTime dtCreated,
        xcdCompressionMethod xMethod, bool bEncrypted, int lDiskNumber,
        bool bExcluded, xcdSkippingReason xReason);
}
