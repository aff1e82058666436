/*
 * Stand-in for the Xceed Zip COM component's (XceedZipLib) UnzippingMemoryFile event delegate: the
 * bytes of an entry unzipped to memory (a byte[] in vaUncompressedData).
 */
namespace XceedZipLib
{
    public delegate void _IXceedZipEvents_UnzippingMemoryFileEventHandler(string sFilename,
        ref object vaUncompressedData, bool bEndOfData);
}
