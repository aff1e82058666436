/*
 * Stand-in for the job list of System.Net.BITS's Manager. The service's jobs would outlive the
 * process; the stand-in's live as long as their Manager, so Update has nothing to fetch.
 */
using System.Collections;
using System.Collections.Generic;

namespace System.Net.BITS
{
    public class JobCollection : IEnumerable
    {
        private readonly Manager manager;
        private readonly List<Job> jobs = new List<Job>();

        internal JobCollection(Manager manager)
        {
            this.manager = manager;
        }

        /// <summary>Reads the list again from the service: the stand-in's list is always current.</summary>
        public void Update()
        {
        }

        /// <summary>Hands the job to the manager, which then tells of its changes.</summary>
        public void Add(Job job)
        {
            lock (jobs)
                jobs.Add(job);
            job.Manager = manager;
        }

        public void Remove(Job job)
        {
            lock (jobs)
                jobs.Remove(job);
        }

        public IEnumerator GetEnumerator()
        {
            lock (jobs)
                return jobs.ToArray().GetEnumerator();
        }
    }
}
