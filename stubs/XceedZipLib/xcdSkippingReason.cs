/*
 * Stand-in for the xcdSkippingReason enum of the Xceed Zip COM component (XceedZipLib): why an
 * entry was excluded. The stand-in excludes nothing itself.
 */
namespace XceedZipLib
{
    public enum xcdSkippingReason
    {
        xcdSkipNone
    }
}
