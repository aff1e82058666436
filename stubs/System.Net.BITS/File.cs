/*
 * Stand-in for System.Net.BITS's File: one file of a job, the address it is downloaded from and
 * the path it is put at when the job completes.
 */
namespace System.Net.BITS
{
    public class File
    {
        internal File(string remoteFileName, string localFileName)
        {
            RemoteFileName = remoteFileName;
            LocalFileName = localFileName;
        }

        public string RemoteFileName { get; private set; }

        internal string LocalFileName { get; private set; }

        /// <summary>Where the download goes until the job completes.</summary>
        internal string TemporaryFileName
        {
            get { return LocalFileName + ".download"; }
        }
    }
}
