/*
 * Stand-in for the xcdCurrentOperation enum of the Xceed Zip COM component (XceedZipLib): what the
 * zip object is busy with. The stand-in never creates archives, so it always reports none.
 */
namespace XceedZipLib
{
    public enum xcdCurrentOperation
    {
        xcdCurrentOperNone,
        xcdCurrentOperCreatingFile
    }
}
