/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the encodings a document may be saved in.
 */
namespace onlyconnect
{
    public enum EncodingType
    {
        eUnknown,
        eUTF_8,
        UTF8,
        UTF16,
        UNICODE_LITTLE,
        WindowsCurrent
    }
}
