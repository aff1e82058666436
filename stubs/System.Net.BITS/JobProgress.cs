/*
 * Stand-in for System.Net.BITS's job progress: bytes downloaded so far, of the bytes known.
 */
namespace System.Net.BITS
{
    public class JobProgress
    {
        /// <summary>Bytes downloaded so far.</summary>
        public long BytesTransferred { get; internal set; }

        /// <summary>Sum of the sizes of the files whose size the server has told so far.</summary>
        public long BytesTotal { get; internal set; }
    }
}
