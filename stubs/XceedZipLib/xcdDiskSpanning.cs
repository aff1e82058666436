/*
 * Stand-in for the xcdDiskSpanning enum of the Xceed Zip COM component (XceedZipLib): how an
 * archive spread over several disks is treated. Only the value the program sets is here.
 */
namespace XceedZipLib
{
    public enum xcdDiskSpanning
    {
        xcdError
    }
}
