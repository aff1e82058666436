/*
 * Stand-in for System.Net.BITS's JobModificationEventArgs: the job that changed, and its error if
 * it has one.
 */
namespace System.Net.BITS
{
    public class JobModificationEventArgs : EventArgs
    {
        public JobModificationEventArgs(Job job, JobError error)
        {
            Job = job;
            Error = error;
        }

        public Job Job { get; private set; }

        /// <summary>The job's error, or null.</summary>
        public JobError Error { get; private set; }
    }
}
