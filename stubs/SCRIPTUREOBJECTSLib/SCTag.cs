/*
 * Stand-in for SCTag of the COM type library SCRIPTUREOBJECTSLib: one style of a project's
 * stylesheet, as a project text object hands it out. Its callers only pass it on.
 */
namespace SCRIPTUREOBJECTSLib
{
    public interface SCTag
    {
    }
}
