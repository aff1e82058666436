/*
 * Stand-in for the xcdFileAttributes enum of the Xceed Zip COM component (XceedZipLib): the
 * attributes of an entry. The stand-in reports plain files only.
 */
namespace XceedZipLib
{
    public enum xcdFileAttributes
    {
        xcdNormal = 0x80
    }
}
