/*
 * Stand-in for the Xceed Zip COM component's (XceedZipLib) ZipComment event delegate: the
 * archive's comment.
 */
namespace XceedZipLib
{
    public delegate void _IXceedZipEvents_ZipCommentEventHandler(ref string sComment);
}
