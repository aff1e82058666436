/*
 * Stand-in for the Manager class of System.Net.BITS, the managed wrapper over the Windows
 * Background Intelligent Transfer Service, which cannot be had here. It holds the jobs of this
 * process and tells of every change to one of them through OnModfication (the wrapper's
 * spelling), raised on the job's download thread.
 */
using System;

namespace System.Net.BITS
{
    public class Manager
    {
        private readonly JobCollection jobs;

        public Manager()
        {
            jobs = new JobCollection(this);
        }

        /// <summary>The jobs of this process.</summary>
        public JobCollection Jobs
        {
            get { return jobs; }
        }

        /// <summary>Raised when a job's state or progress changes.</summary>
        public event EventHandler<JobModificationEventArgs> OnModfication;

        internal void RaiseModification(Job job)
        {
            EventHandler<JobModificationEventArgs> handler = OnModfication;
            if (handler != null)
                handler(this, new JobModificationEventArgs(job, job.Error));
        }
    }
}
