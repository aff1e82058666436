/*
 * Stand-in for the xcdCompressionMethod enum of the Xceed Zip COM component (XceedZipLib): how an
 * entry is stored, with the zip format's method numbers.
 */
namespace XceedZipLib
{
    public enum xcdCompressionMethod
    {
        xcdStored = 0,
        xcdDeflated = 8
    }
}
