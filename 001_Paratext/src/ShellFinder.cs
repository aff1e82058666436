/*
 * Finds an external executable by file name and caches its full path. Reading ExecutableFullPath
 * while the cached path is empty starts a search. The search looks depth-first through every
 * folder under the application's base directory, then each ExtraPath entry, then, when
 * SearchSystemPath is set, each PATH entry. Assigning ExecutableFullPath skips the search and
 * rewrites ExecutableName to match. ExecutableName must be set before the first read, because the
 * search combines it with every candidate folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Paratext
{
    /// <summary>Utility routines for locating non-managed-code executables (eg shell scripts or perl programs)</summary>
    public class ShellFinder
    {
        public string ExecutableName;
        public bool SearchSystemPath;
        public string ExtraPath;

        public string CallingApplicationPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public string ExecutableDirectory
        {
            get
            {
                return Path.GetDirectoryName(ExecutableFullPath);
            }
        }

        public string ExecutableFullPath
        {
            get
            {
                if (String.IsNullOrEmpty(executableFullPath))
                    FindExecutable();
                return executableFullPath;
            }
            set
            {
                if (value == executableFullPath)
                    return;
                // A relative value such as "tools\run.bat" is resolved against the current
                // directory at assignment, and ExecutableName becomes "run.bat".
                executableFullPath = Path.GetFullPath(value);
                ExecutableName = Path.GetFileName(executableFullPath);
            }
        }

        /// <summary>
        /// An unreadable folder beneath the application's base directory is skipped; any other
        /// exception during the search is swallowed and reported as the same "Could not find
        /// executable" error. The cached path is reset to null, so the next read searches again.
        /// </summary>
        internal void FindExecutable()
        {
            try
            {
                executableFullPath = FindBeneath(CallingApplicationPath, ExecutableName);
                if (executableFullPath != null)
                    return;

                foreach (string folder in IterateSearchPaths())
                {
                    executableFullPath = Path.Combine(folder, ExecutableName);
                    if (File.Exists(ExecutableFullPath))
                        return;
                }
            }
            catch
            { }
            executableFullPath = null;
            throw new ApplicationException("Could not find executable:" + ExecutableName);
        }

        /// <summary>
        /// Checks dir itself, then walks subfolders depth-first in the order GetDirectories returns
        /// them. A deeper match under an earlier sibling therefore wins over a direct match in a
        /// later one. Returns null when nothing matches.
        /// </summary>
        internal string FindBeneath(string dir, string fname)
        {
            string path = Path.Combine(dir,fname);
            if (File.Exists(path))
                return path;
            foreach (string directory in Directory.GetDirectories(dir))
            {
                path = Path.Combine(directory,fname);
                if (File.Exists(path))
                    return path;
                try
                {
                    path = FindBeneath(directory,fname);
                }
                catch (UnauthorizedAccessException)
                {
                    path = null;
                }
                if (path != null)
                    return path;
            }
            return null;
        }

        string executableFullPath = "";
        private IEnumerable<string> IterateSearchPaths()
        {
            if (!String.IsNullOrEmpty(ExtraPath))
            {
                foreach (string folder in PathSplit(ExtraPath))
                    yield return folder; // in case ExtraPath could be precisely for the executable we're looking for, or in the case of a MDI app, all Debug[ release
            }

            if (SearchSystemPath)
            {
                foreach (string folder in PathSplit(Environment.GetEnvironmentVariable("path")))
                    yield return folder;
            }
        }

        /// <summary>
        /// Null or empty input yields nothing. An empty segment, as from "a;;b", yields "", so
        /// Path.Combine produces the bare file name, which is then tested relative to the current
        /// directory.
        /// </summary>
        internal IEnumerable<string> PathSplit(string semicolonDelimitedPaths)
        {
            if (!string.IsNullOrEmpty(semicolonDelimitedPaths))
                foreach (var s in semicolonDelimitedPaths.Split(';'))
                    yield return s;
        }
    }
}
