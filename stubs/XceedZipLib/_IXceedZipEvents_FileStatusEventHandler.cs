/*
 * Stand-in for the Xceed Zip COM component's (XceedZipLib) FileStatus event delegate: progress of
 * the entry being processed.
 */
namespace XceedZipLib
{
    public delegate void _IXceedZipEvents_FileStatusEventHandler(string sFilename, int lSize, int lCompressedSize,
        int lBytesProcessed, short nBytesPercent, short nCompressionRatio,
        bool bFileCompleted);
}
