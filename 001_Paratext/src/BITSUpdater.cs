using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Net.BITS;
using System.Windows.Forms;
using NetLoc;
using ElleTro.Library.Progress;
using System.Reflection;
using File = System.IO.File;


namespace Paratext
{
    /// <summary>
    /// Manager for asynchronous software update downloading using the Background Intelligent
    /// Transfer Service (BITS). The BITSUpdater class manages a single update download using
    /// the job name given to Setup. During application startup, call the CheckForUpdateAsync
    /// method to check for new software updates. A background thread is fired to download the
    /// updates using BITS. When the download completes, the UpdateInfo.xml file for the
    /// downloaded update is written out and the user is asked to restart.
    ///
    /// ApplyDownloadedUpdates() is called during the next time the application starts. If a new
    /// update has been downloaded, the updates are installed and a copy of the ShadowStart
    /// program (embedded in this module) is written to a temporary folder and launched to
    /// restart the application after waiting for the updating process to close.
    /// </summary>
    public class BITSUpdater
    {
        public enum Status
        {
            None,
            Downloading,
            Restart,
            Error
        };

        /// <summary>
        /// Setups the BITS updater with the specified job name and the specified download folder.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="downloadFolder">The download folder.</param>
        public static void Setup(string jobName, string downloadFolder)
        {
            BITSUpdater.jobName = jobName;
            BITSUpdater.downloadFolder = downloadFolder;

            try
            {
                if (!Directory.Exists(downloadFolder))
                    Directory.CreateDirectory(downloadFolder);

                updateInfoPath = Path.Combine(downloadFolder, "UpdateInfo.xml");

                manager = new Manager();
                manager.OnModfication += manager_OnModfication;
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
            }
        }
        
        private static void manager_OnModfication(object sender, JobModificationEventArgs e)
        {
            if (e.Job != null && e.Job.DisplayName == jobName)
            {
                Trace.TraceInformation("Job {0}: {1} {2}/{3} {4}", 
                    e.Job.DisplayName, e.Job.State, 
                    e.Job.Progress.BytesTransferred, e.Job.Progress.BytesTotal,
                    e.Error);
                if (e.Job.State == JobState.Transferred && !transferCompleted)
                {
                    transferCompleted = true;
                    CheckForUpdateAsync();
                }
            }
        }

        /// <summary>
        /// Run on a background thread to check for updates.
        /// If there are updates, download them and schedule a restart. 
        /// </summary>
        public static void CheckForUpdateAsync()
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    if (Update() == Status.Restart && !restartReminded)
                        PromptRestart();
                }
                catch (Exception)
                {
                    // Swallow any error and exit background thread.
                }
            });
            thread.Start();
        }


        /// <summary>
        /// Update on the calling thread and show results to user.
        /// </summary>
        public static bool CheckForUpdateSync()
        {
             if (manager == null)
                 return false;
            try
            {
                switch (Update())
                {
                    case Status.Downloading:
                        MessageBox.Show(
                            String.Format(Localizer.Str("Software updates for {0} are downloading."),
                                          UpdateInfo.AppName),
                            Localizer.Str("Software Updates"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;

                    case Status.Error:
                        MessageBox.Show(
                            Localizer.Str("Error downloading software updates. Please turn off auto updates."),
                            Localizer.Str("Software Updates"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;

                    case Status.None:
                        MessageBox.Show(Localizer.Str("Application is up-to-date."),
                                        Localizer.Str("Software Updates"),
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;

                    case Status.Restart:
                        PromptRestart();
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                return false;
            }
        }

        private static void PromptRestart()
        {
            restartReminded = true;
            ProgressUtils.InvokeOnUIThread(() =>
                MessageBox.Show(
                    String.Format(Localizer.Str("Software updates for {0} are ready to install. Please restart the application at your convenience."),
                                  UpdateInfo.AppName),
                    Localizer.Str("Software Updates"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information));
        }

        /// <summary>
        /// Runs with a lock to check for update state and status.
        /// </summary>
        public static Status Update()
        {
            lock (syncHandle)
            {
                if (manager == null)
                    return Status.Error;

                if (restartNeeded)
                    return Status.Restart;

                // Get the list of files to download
                var updates = UpdateInfo.GetUpdates(UpdateInfo.Priorities.Normal);
                var files = updates.SelectMany(u => u.UpdateFile).ToList();

                // Find any existing job
                if (job == null)
                {
                    manager.Jobs.Update();
                    job = manager.Jobs.Cast<Job>().FirstOrDefault(j => j.DisplayName == jobName);
                }

                if (job != null)
                {
                    // Cancel if they do not match
                    Trace.TraceInformation("BITS Job status: {0}", job.State);
                    var oldFiles = job.Files.Cast<System.Net.BITS.File>().Select(f => f.RemoteFileName).ToArray();
                    var newFiles = files.Select(f => f.Url).ToArray();

                    if (!oldFiles.SequenceEqual(newFiles))
                    {
                        Trace.WriteLine(String.Format("Job files changed. \r\nWere:\r\n{0}\r\nAre:\r\n{1}",
                            String.Join("\r\n", oldFiles), String.Join("\r\n", newFiles)));
                        Cancel();
                    }
                }

                // No files
                if (files.Count == 0)
                {
                    return Status.None;
                }

                // Start a new job
                if (job == null)
                {
                    // Resolve the download locations before creating the job
                    var fileLocations = files.Select(f => GetDownloadFilePath(f.FileName)).ToList();

                    // Start creating a job
                    job = new Job(jobName);
                    job.AutoComplete = false;
                    job.AutoCancelOnTransientError = false;

                    // Add the jobs
                    for (int i = 0; i < files.Count; i++)
                    {
                        var file = files[i];
                        string fileLocation = fileLocations[i];
                        job.Files.Add(file.Url, fileLocation);
                        Trace.TraceInformation("Added update file {0} <= {1}", fileLocation, file.Url);
                    }

                    restartNeeded = false;
                    transferCompleted = false;
                    manager.Jobs.Add(job);
                    job.Resume();
                }

                if (job.State == JobState.Transferred)
                {
                    try
                    {
                        job.Complete();
                    }
                    catch (Exception e)
                    {
                        ErrorReporter.Default.ReportMessage("Update job Complete failed", e.Message);
                        job.Cancel();
                        manager.Jobs.Remove(job);
                        job = null;
                        return Status.Error;
                    }

                    // Save the update info to disk then completely remove the job.
                    UpdateInfo info = new UpdateInfo();
                    info.Updates = new List<UpdateInfo.Update>();
                    info.Updates.AddRange(updates);

                    using (StreamWriter sw = new StreamWriter(updateInfoPath))
                        UpdateInfo.Serializer.Serialize(sw, info);

                    restartNeeded = true;
                    job = null;
                    return Status.Restart;
                }

                // Job failed or was cancelled. Cancel a failed job, then remove it so we can restart it
                if (job.State == JobState.Error)
                    job.Cancel();
                if (job.State == JobState.Cancelled)
                {
                    ErrorReporter.Default.ReportMessage("Update job cancelled", job.Error.Description);
                    manager.Jobs.Remove(job);
                    job = null;
                    return Status.Error;
                }

                return Status.Downloading;
            }
        }


        /// <summary>
        /// Cancel any transfers.
        /// </summary>
        public static void Cancel()
        {
            lock(syncHandle)
            {
                try
                {
                    if (manager == null)
                        return;

                    LoadJob();

                    if (job == null)
                        return;

                    if (job.CanCancel)
                        job.Cancel();

                    manager.Jobs.Remove(job);
                    manager.Jobs.Update();

                    job = null;
                }
                catch (Exception e)
                {
                    Trace.TraceError("Error cancelling BITS: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Return percentage of download completion.
        /// Call this method after a CheckForUpdateAsync.
        /// </summary>
        public static double GetProgress()
        {
            lock(syncHandle)
            {
                try
                {
                    LoadJob();

                    if (job == null || job.Progress.BytesTotal == 0)
                        return 1.0;

                    return (double) job.Progress.BytesTransferred / job.Progress.BytesTotal;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public static bool HasDownloadedUpdates()
        {
            return File.Exists(updateInfoPath);
        }

        public static void CancelDownloadedUpdates()
        {
            if (HasDownloadedUpdates())
                File.Delete(updateInfoPath);
        }

        public static void ApplyDownloadedUpdates(string ptwUpdatePath)
        {
            if (!File.Exists(updateInfoPath))
                return;

            // Apply the updates with progress display
            try
            {
                ProgressUtils.Execute("Applying software updates", CancelModes.None,
                    () => ApplyDownloadedUpdatesInternal(ptwUpdatePath)
                    );
            }
            catch (Exception ex)
            {
                CancelDownloadedUpdates();
                ErrorReporter.Default.ReportException(ex);
            }

            // Restart this process with a shadow-copied start program
            var path = new Uri(System.Reflection.Assembly.GetEntryAssembly().CodeBase).LocalPath;
            Trace.TraceInformation("Restarting patched application {0}", path);
            Trace.Flush();
            Process.Start(CopyShadowStart(), String.Format("-nocopy -nodelay -noshadow -waitexit {0} \"{1}\"",
                Process.GetCurrentProcess().Id, path));
            Environment.Exit(0);
        }

        private static void ApplyDownloadedUpdatesInternal(string ptwUpdatePath)
        {
            if (!File.Exists(ptwUpdatePath))
                throw new ArgumentException(String.Format("Can't find PtwUpdate.exe: {0}", ptwUpdatePath));

            // If ShadowCopyFiles is not set we will probably fail for access rights on the files since we
            // have already loaded them. Restart ourselves.
            if (!AppDomain.CurrentDomain.ShadowCopyFiles)
            {
                var path = new Uri(System.Reflection.Assembly.GetEntryAssembly().CodeBase).LocalPath;
                Trace.TraceInformation("Restarting in shadow {0}", path);
                Trace.Flush();
                Process.Start(CopyShadowStart(), String.Format("-nocopy -nodelay -waitexit {0} \"{1}\"",
                    Process.GetCurrentProcess().Id, path));
                Environment.Exit(0);
            }

            //
            // Apply the MSI's one by one based on the order given by the latest UpdateInfo.xml
            //
            UpdateInfo info;
            using (StreamReader sr = new StreamReader(updateInfoPath))
                info = UpdateInfo.Serializer.Deserialize(sr) as UpdateInfo;

            // Once we start applying, there's no way to go backwards
            File.Delete(updateInfoPath);

            foreach (var product in UpdateInfo.CurrentProducts)
            {
                // Apply updates in order
                var update = info.Updates.FirstOrDefault(u => UpdateInfo.DoesUpdateApply(u, product));

                if (update != null)
                {
                    var msiFiles = update.UpdateFile.Select(uf => GetDownloadFilePath(uf.FileName)).ToArray();

                    foreach (string msiFile in msiFiles)
                    {
                        string args = String.Format("\"{0}\" /i /q", msiFile);

                        try
                        {
                            // Try ExeRunner
                            ExeRunner r = new ExeRunner();
                            r.ExecutableFullPath = ptwUpdatePath;
                            r.WorkingDirectory = Path.GetDirectoryName(msiFile);
                            r.WaitMilliseconds = 60 * 1000;         // Give it one minute
                            r.OutputEncoding = Encoding.UTF8;
                            r.StderrIsException = false;
                            r.ExitCodeIsException = false;
                            // The MSI engine requests input like yes and no responses for the overwrite of files and setup restart. 
                            r.StandardInputData = "\r\n" + "\r\n";
                            Trace.WriteLine(msiFile);
                            r.Run(args);

                            Trace.WriteLine(r.StandardOutput);
                            if (r.StandardError != "")
                                Trace.TraceError(r.StandardError);

                            if (r.ExitCode != 0)
                            {
                                Trace.TraceError("Error code {0}", r.ExitCode);
                                throw new ApplicationException(String.Format("Failed update {0}: {1}", msiFile,
                                    r.StandardOutput + "\r\n" + r.StandardError));
                            }
                        }
                        catch (System.ComponentModel.Win32Exception cwe)
                        {
                            // Elevation required: run through the shell
                            if (cwe.NativeErrorCode == 740)
                            {
                                Process process = new Process();
                                ProcessStartInfo pi = process.StartInfo;
                                pi.FileName = ptwUpdatePath;
                                pi.WorkingDirectory = Path.GetDirectoryName(msiFile);
                                pi.UseShellExecute = true;
                                pi.Arguments = args;
                                process.Start();
                                process.WaitForExit();
                                int exitCode = process.ExitCode;
                                process.Dispose();
                                if (exitCode != 0)
                                    throw new ApplicationException(String.Format("Failed update {0}: exit code {1}", msiFile, exitCode));
                            }
                            else
                            {
                                throw;
                            }
                        }

                        // Remove the downloaded update
                        File.Delete(msiFile);
                    }
                }
            }
        }

        private static string CopyShadowStart()
        {
            string dest = Path.Combine(Path.GetTempPath(), String.Format("ShadowStart{0}.exe", Path.GetRandomFileName()));
            byte[] buffer = new byte[1024];

            using (Stream fin = Assembly.GetExecutingAssembly().GetManifestResourceStream("Paratext.ShadowStart.exe"))
            using (FileStream fout = new FileStream(dest, FileMode.Create))
            {
                while (true)
                {
                    int len = fin.Read(buffer, 0, buffer.Length);
                    if (len <= 0)
                        break;
                    fout.Write(buffer, 0, len);
                }
                fout.Close();
                fin.Close();
            }

            return dest;
        }

        private static string GetDownloadFilePath(string fileName)
        {
            string baseFolder = Path.GetFullPath(downloadFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(downloadFolder, fileName));
            if (!fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(String.Format("Update file name is outside the download folder: {0}", fileName));
            return Path.Combine(downloadFolder, fileName);
        }

        private static void LoadJob()
        {
            if (job == null)
            {
                manager.Jobs.Update();
                job = manager.Jobs.Cast<Job>().FirstOrDefault(j => j.DisplayName == jobName);
            }
        }

        // Assume there is only one updater per application.
        private static Manager manager;
        private static string jobName;
        private static string downloadFolder;
        private static string updateInfoPath;
        private static Job job;
        private static object syncHandle = new object();
        private static bool restartNeeded = false;
        private static bool transferCompleted = false;
        private static bool restartReminded = false;
    }
}
