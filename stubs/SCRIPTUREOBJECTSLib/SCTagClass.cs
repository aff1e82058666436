/*
 * Stand-in for the tag objects of the COM type library SCRIPTUREOBJECTSLib: a style of the
 * stylesheet, known by its marker.
 */
namespace SCRIPTUREOBJECTSLib
{
    public class SCTagClass : SCTag
    {
        public SCTagClass(string marker)
        {
            Marker = marker;
        }

        /// <summary>
        /// The marker without its backslash, e.g. "p".
        /// </summary>
        public string Marker { get; private set; }
    }
}
