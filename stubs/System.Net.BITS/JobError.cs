/*
 * Stand-in for System.Net.BITS's job error: why a job failed or was cancelled.
 */
namespace System.Net.BITS
{
    public class JobError
    {
        public JobError(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
