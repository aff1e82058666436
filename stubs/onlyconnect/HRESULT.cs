/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the result codes the callers compare with.
 */
namespace onlyconnect
{
    public enum HRESULT
    {
        S_OK = 0
    }
}
