/*
 * Stand-in for System.Net.BITS's JobState: the states a stand-in job passes through.
 */
namespace System.Net.BITS
{
    public enum JobState
    {
        /// <summary>Created and not yet resumed.</summary>
        Suspended,
        Transferring,
        /// <summary>Every file is downloaded; Complete puts them in place.</summary>
        Transferred,
        /// <summary>Completed: the files are in place.</summary>
        Acknowledged,
        /// <summary>A download failed; Error tells why.</summary>
        Error,
        Cancelled
    }
}
