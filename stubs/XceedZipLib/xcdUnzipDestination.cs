/*
 * Stand-in for the xcdUnzipDestination enum of the Xceed Zip COM component (XceedZipLib): where an
 * unzipped entry goes. The stand-in unzips to memory only.
 */
namespace XceedZipLib
{
    public enum xcdUnzipDestination
    {
        xcdDestinationMemory
    }
}
