/*
 * Stand-in for the file list of a System.Net.BITS job.
 */
using System.Collections;
using System.Collections.Generic;

namespace System.Net.BITS
{
    public class FileCollection : IEnumerable
    {
        private readonly List<File> files = new List<File>();

        /// <summary>Adds a file to download from remoteUrl and put at localPath.</summary>
        public void Add(string remoteUrl, string localPath)
        {
            files.Add(new File(remoteUrl, localPath));
        }

        public IEnumerator GetEnumerator()
        {
            return files.GetEnumerator();
        }
    }
}
