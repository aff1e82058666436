/*
 * Stand-in for System.Net.BITS's Job: a named set of files to download in the background. Resume
 * downloads the files over HTTP one after another on a worker thread, each to a temporary file
 * beside its local path, and the job ends Transferred, or Error when a download fails (Cancelled
 * instead when AutoCancelOnTransientError is set). Complete then puts the files at their local
 * paths, by itself when AutoComplete is set. Each change of state or progress is told through
 * the manager the job was added to.
 */
using System.IO;
using System.Threading;

namespace System.Net.BITS
{
    public class Job
    {
        private readonly object sync = new object();
        private readonly FileCollection files = new FileCollection();
        private readonly JobProgress progress = new JobProgress();
        private volatile JobState state = JobState.Suspended;
        private volatile bool cancelled;

        public Job(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }

        public JobState State
        {
            get { return state; }
        }

        public JobProgress Progress
        {
            get { return progress; }
        }

        public FileCollection Files
        {
            get { return files; }
        }

        /// <summary>Complete the job as soon as its files are downloaded.</summary>
        public bool AutoComplete { get; set; }

        /// <summary>Cancel the job, rather than keep it in error, when a download fails.</summary>
        public bool AutoCancelOnTransientError { get; set; }

        public bool CanCancel
        {
            get { return state != JobState.Acknowledged && state != JobState.Cancelled; }
        }

        /// <summary>Why the job failed or was cancelled; null otherwise.</summary>
        public JobError Error { get; private set; }

        internal Manager Manager { get; set; }

        /// <summary>Starts the downloads; a job that is already downloading or done is left as it is.</summary>
        public void Resume()
        {
            lock (sync)
            {
                if (state != JobState.Suspended && state != JobState.Error)
                    return;
                Error = null;
                progress.BytesTransferred = 0;
                progress.BytesTotal = 0;
                state = JobState.Transferring;
            }
            Thread worker = new Thread(Download);
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>Puts the downloaded files at their local paths.</summary>
        public void Complete()
        {
            lock (sync)
            {
                if (state != JobState.Transferred)
                    throw new InvalidOperationException("The job's files are not all downloaded: " + state);
                foreach (File file in files)
                {
                    if (System.IO.File.Exists(file.LocalFileName))
                        System.IO.File.Delete(file.LocalFileName);
                    System.IO.File.Move(file.TemporaryFileName, file.LocalFileName);
                }
                state = JobState.Acknowledged;
            }
            Changed();
        }

        /// <summary>Stops the downloads and removes what they wrote.</summary>
        public void Cancel()
        {
            lock (sync)
            {
                cancelled = true;
                if (Error == null)
                    Error = new JobError("The job was cancelled.");
                state = JobState.Cancelled;
                DeleteTemporaryFiles();
            }
            Changed();
        }

        private void DeleteTemporaryFiles()
        {
            foreach (File file in files)
                if (System.IO.File.Exists(file.TemporaryFileName))
                    System.IO.File.Delete(file.TemporaryFileName);
        }

        private void Download()
        {
            Changed();
            try
            {
                foreach (File file in files)
                    DownloadFile(file);
            }
            catch (Exception e)
            {
                lock (sync)
                {
                    DeleteTemporaryFiles();
                    if (cancelled)
                        return;
                    Error = new JobError(e.Message);
                    state = AutoCancelOnTransientError ? JobState.Cancelled : JobState.Error;
                }
                Changed();
                return;
            }
            lock (sync)
            {
                if (cancelled)
                    return;
                state = JobState.Transferred;
            }
            Changed();
            if (AutoComplete)
                Complete();
        }

        private void DownloadFile(File file)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(file.RemoteFileName);
            request.Timeout = 30000;
            byte[] buffer = new byte[65536];
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(file.TemporaryFileName, FileMode.Create))
            {
                if (response.ContentLength > 0)
                    progress.BytesTotal += response.ContentLength;
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (cancelled)
                        throw new OperationCanceledException();
                    output.Write(buffer, 0, count);
                    progress.BytesTransferred += count;
                    Changed();
                }
            }
        }

        private void Changed()
        {
            Manager manager = Manager;
            if (manager != null)
                manager.RaiseModification(this);
        }
    }
}
