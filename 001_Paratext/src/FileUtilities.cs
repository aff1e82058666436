/*
 * Static helpers for the file work of a desktop editor: deleting to the recycle bin through the
 * Windows shell, copying and renaming files and folders, probing attributes and write access, and
 * reading or writing text through the SCTextFile component with a named encoding.
 * CopyVersionedTextFile decides whether to copy by first calling FilesAreSame and then
 * GetTextFileVersion on both files. CopyFolder recurses through CreateFolder and CopyFile.
 * RenameProjectTextFiles maps every present book to a new file name through RenameFile. The class
 * holds no state. Most methods catch their own exceptions and return false, often after showing a
 * message box, so callers test the bool rather than catching.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;


namespace Paratext
{
	/// <summary>
	/// Every member is static. MakeFileWritable, IsFileWritable, DeleteFolder, GetFilesInFolder,
	/// GetFileExtension and ScanFileForEncoding let exceptions reach the caller; the other public
	/// methods report failure through their return value.
	/// </summary>
	public class FileUtilities
	{
        #region ShellAPI delete file (or folder)
        #region Structures, Enums
        /// <summary>
        /// ShellAPI flags
        /// </summary>
        public enum FileOperations
        {
            /// <summary>
            /// These are the wFunc codes of the shell file operation, and only FO_DELETE is used
            /// here.
            /// </summary>
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004,
        }
        /// <summary>
        /// ShellAPI flags
        /// </summary>
        [Flags]
        public enum ShellFileOperationFlags : int
        {
            /// <summary>
            /// The struct's fFlags field is 16 bits wide, so SHDeleteFile casts the combined value
            /// to ushort; every value listed fits in that width.
            /// </summary>
            FOF_MULTIDESTFILES = 0x0001,
            FOF_CONFIRMMOUSE = 0x0002,
            FOF_SILENT = 0x0004,  // don't create progress/report
            FOF_RENAMEONCOLLISION = 0x0008,
            FOF_NOCONFIRMATION = 0x0010,  // Don't prompt the user.
            FOF_WANTMAPPINGHANDLE = 0x0020,  // Fill in SHFILEOPSTRUCT.hNameMappings Must be freed using SHFreeNameMappings
            FOF_ALLOWUNDO = 0x0040,
            FOF_FILESONLY = 0x0080,  // on *.*, do only files
            FOF_SIMPLEPROGRESS = 0x0100,  // means don't show names of files
            FOF_NOCONFIRMMKDIR = 0x0200,  // don't confirm making any needed dirs
            FOF_NOERRORUI = 0x0400,  // don't put up error UI
            FOF_NOCOPYSECURITYATTRIBS = 0x0800,  // dont copy NT file Security Attributes
            FOF_NORECURSION = 0x1000,  // don't recurse into directories.
            FOF_NO_CONNECTED_ELEMENTS = 0x2000,  // don't operate on connected file elements.
            FOF_WANTNUKEWARNING = 0x4000,  // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
            FOF_NORECURSEREPARSE = 0x8000,  // treat reparse points as objects, not containers
        }

        /// <summary>
        /// The SHFILEOPSTRUCT for ShellAPI calls
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            /// <summary>
            /// Field order, types and the Unicode layout must match what shell32 expects, because
            /// the struct goes to SHFileOperation by reference. hwnd, pTo and the remaining fields
            /// stay zero or null in SHDeleteFile.
            /// </summary>
            public IntPtr hwnd;
            public UInt32 wFunc;
            /// <summary>
            /// pFrom is a raw pointer rather than a string because the shell reads a list of paths
            /// ended by two null characters, and the caller builds that buffer itself.
            /// </summary>
            public IntPtr pFrom;
            public IntPtr pTo;
            public UInt16 fFlags;
            public Int32 fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }
        #endregion
        /// <summary>
        /// SHFileOperation returns zero on success and a nonzero code on failure, and SHDeleteFile
        /// checks only that.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
        #endregion
        /// <summary>
        /// Makes sure that a file is writable, by turning off the read-only flag.
        /// </summary>
        /// <param name="path"></param>
        public static void MakeFileWritable(string path)
        {
            // File.GetAttributes throws if the path does not exist, and nothing here catches it.
            System.IO.FileAttributes attrib = File.GetAttributes(path);
            // Only the ReadOnly bit is cleared, so Hidden, Archive and the other attributes stay
            // as they were.
            attrib = attrib & ~System.IO.FileAttributes.ReadOnly;
            System.IO.File.SetAttributes(path, attrib);
        }

        /// <summary>
        /// Returns true if the file is writable (r/o flag not set), otherwise returns false.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsFileWritable(string path)
        {
            // A missing file throws from GetAttributes instead of returning false.
            return ((File.GetAttributes(path) & System.IO.FileAttributes.ReadOnly) == 0);
        }
        /// <summary>
        /// Deletes all the files that match the search pattern in the specifed folder.
        /// </summary>
        /// <param name="dirSpec"></param>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public static bool SHDeleteFiles( string dirSpec, string searchPattern )
        {
            // The search covers only the top level of dirSpec. A missing folder throws here,
            // before any file is deleted, and the exception reaches the caller.
            string[] fileList = Directory.GetFiles( dirSpec, searchPattern );
            return SHDeleteFiles( fileList );
        }
        /// <summary>
        /// Deletes all the files in the file list.
        /// </summary>
        /// <param name="fileList"></param>
        /// <returns></returns>
        public static bool SHDeleteFiles( string[] fileList )
        {
            // Deletion stops at the first file that fails and returns false, and files already
            // deleted stay deleted. An empty list returns true.
            foreach( string fileSpec in fileList )
            {
                if( !SHDeleteFile( fileSpec ) )
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Recursing first gives every file at every depth Normal attributes, so read-only files
        /// cannot stop the recursive Delete. The removal is permanent, not to the recycle bin, and
        /// any exception reaches the caller.
        /// </summary>
        public static void DeleteFolder(DirectoryInfo di)
        {
            foreach (DirectoryInfo dirInfo in di.GetDirectories()) DeleteFolder(dirInfo);
            foreach (FileInfo file in di.GetFiles()) file.Attributes = FileAttributes.Normal;
            di.Delete(true);
        }
        /// <summary>
        /// Deletes the specified file to the recycle bin.
        /// </summary>
        /// <param name="fileSpec"></param>
        /// <returns></returns>
        public static bool SHDeleteFile( string fileSpec)
        {
            // A path that does not exist is treated as success: nothing is done and true is
            // returned.
            FileInfo fi = new FileInfo( fileSpec );
            try
            {
                if( fi.Exists )
                {
                    // Attributes are reset first so that a read-only file does not block the shell
                    // delete or the fallback delete.
                    fi.Attributes = FileAttributes.Normal;
                    SHFILEOPSTRUCT fileOperation = new SHFILEOPSTRUCT();
                    fileOperation.wFunc = (uint)FileOperations.FO_DELETE;
                    // StringToHGlobalUni adds one terminating null, and the '\0' appended here
                    // adds the second, so the shell reads a list holding exactly one path.
                    fileOperation.pFrom = Marshal.StringToHGlobalUni(fileSpec + '\0');
                    // ALLOWUNDO sends the file to the recycle bin, NOCONFIRMATION suppresses the
                    // prompt, and SILENT suppresses the progress dialog.
                    fileOperation.fFlags = (ushort)(  ShellFileOperationFlags.FOF_ALLOWUNDO 
                                                    | ShellFileOperationFlags.FOF_NOCONFIRMATION 
                                                    | ShellFileOperationFlags.FOF_SILENT);
                    // Any nonzero result falls back to FileInfo.Delete. If that fails, its
                    // exception reaches the catch below, which shows a message and returns false.
                    int result = SHFileOperation(ref fileOperation );
                    Marshal.FreeHGlobal(fileOperation.pFrom);
                    if( result != 0 )
                    {
                        // Just do the old fashioned way (this one actually deletes it rather than to the recycle bin)
                        fi.Delete();
                    }
                }
            }
            catch( System.Exception ex )
            {
                // Failures from the attribute change, the shell call and the fallback delete all
                // end here.
                MessageBox.Show( NetLoc.Localizer.Str("Problem deleting file: ") + fileSpec + "\n" + ex.Message );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes folder if it is empty
        /// </summary>
        /// <param name="fileSpec">Folder to delete.</param>
        /// <returns>True if deleted or didn't exist, false if problem or is not empty.</returns>
		public static bool RemoveFolder(string fileSpec)
		{
			// A folder that is missing, or that still holds files or subfolders, is left alone and
			// the method still returns true. Only an exception, such as a locked folder, gives
			// false.
			DirectoryInfo di = new DirectoryInfo(fileSpec);
			try
			{
				// The two checks look only at the top level, and only a folder with no entries at
				// all reaches Delete. The non-recursive Delete would fail on any other folder.
				if (di.Exists && di.GetFiles().Length == 0 && di.GetDirectories().Length == 0)
				{
					di.Delete();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(NetLoc.Localizer.Str("Problem deleting folder: ") + fileSpec + "\n" + ex.Message);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Creates a folder on disk.
        /// </summary>
        /// <param name="fileSpec"></param>
        /// <returns></returns>
        public static bool CreateFolder(string fileSpec)
        {
            try
            {
                // An existing folder counts as success. CreateDirectory also builds any missing
                // parent folders, so a deep path needs only one call.
                if( !Directory.Exists(fileSpec) )
                    Directory.CreateDirectory(fileSpec);
            }
            catch( System.Exception ex )
            {
                MessageBox.Show(String.Format(NetLoc.Localizer.Str("Problem creating folder") + " {0}\n{1}",
                                              fileSpec,
                                              ex.Message));
                return false;
            }
            return true;
        }
		
        /// <summary>
        /// Returns the files in the indicated folder that match the filter.
        /// </summary>
        /// <param name="folder">The folder to search.</param>
        /// <param name="fileFilter">The file filter to look for.</param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> GetFilesInFolder(string folder,
                                             string fileFilter)
        {

            // This is an iterator, so nothing runs until the caller starts enumerating. A missing
            // folder or a bad filter therefore throws at the first MoveNext, not at the call. Only
            // the top level is searched.
            DirectoryInfo di = new DirectoryInfo(folder);
            FileInfo[] fis = di.GetFiles(fileFilter);
            foreach (FileInfo fi in fis)
            {
                yield return fi;
            }
        }

        /// <summary>
        /// Returns whether or not matching files are present in the indicated folder.
        /// </summary>
        /// <param name="folder">The folder to search.</param>
        /// <param name="fileFilter">The file filter to look for.</param>
        /// <returns></returns>
		public static bool FilesExistInFolder(string folder,
			                                  string fileFilter)
		{
			DirectoryInfo di = new DirectoryInfo(folder);
			try
			{
				FileInfo[] arfiScripturetextfiles = di.GetFiles(fileFilter);
				// GetUpperBound(0) is -1 for an empty array, so this returns true exactly when at
				// least one file matched. A missing folder or an invalid filter throws, which the
				// catch turns into false.
				return arfiScripturetextfiles.GetUpperBound(0) > -1;
			}
			catch
			{
				return false;
			}
		}

        /// <summary>
        /// Returns whether or not the specified folder exists.
        /// </summary>
        /// <param name="fileSpec"></param>
        /// <returns></returns>
        public static bool FolderExists(string fileSpec)
        {
            DirectoryInfo di = new DirectoryInfo(fileSpec);
            return di.Exists;
        }

        /// <summary>
        /// Copies a file from one place to another.
        /// </summary>
        /// <param name="sourceFilespec"></param>
        /// <param name="destFilespec"></param>
        /// <param name="overwrite">Whether or not to overwrite the destination file if it exists.</param>
        /// <returns></returns>
        public static bool CopyFile( string sourceFilespec, string destFilespec, bool overwrite )
        {
            // A missing source returns false with no message, unlike the exception path below.
            FileInfo fi = new FileInfo( sourceFilespec );
            try
            {
                if( !fi.Exists )
                    return false;

                FileInfo fi2 = new FileInfo( destFilespec );
                // The destination's attributes are reset before the copy so a read-only target can
                // be overwritten. If overwrite is false and the target exists, CopyTo throws, a
                // message is shown and false is returned, but the target's attributes have already
                // been reset.
                if( fi2.Exists )
                    fi2.Attributes = FileAttributes.Normal;

                fi.CopyTo( fi2.FullName, overwrite );
            }
            catch( System.Exception ex )
            {
                MessageBox.Show(String.Format(NetLoc.Localizer.Str("Problem copying file") + " {0} " + NetLoc.Localizer.Str("to") + " {1}:\n{2}",
                                              sourceFilespec,
                                              destFilespec,
                                              ex.Message));
                return false;
            }
            return true;
        }
        // Copies the Scripture text file from one folder to another by whether or not it is the same, or
        // overwrites it depending on the overwrite input parameter.  If the file to copy is a higher
        // version than the version in the destination folder (or the destination file doesn't exist),
        // then it gets copied over to the destination.  If it is the same version, and the overwrite
        // flag is set, then it is overwritten.
        public static bool CopyVersionedTextFile(string sourceFilespec, string destFilespec, bool overwriteSameVersion)
		{
			// This overload discards whether a copy actually took place.
			bool bFile = false;
			return CopyVersionedTextFile(sourceFilespec, destFilespec, overwriteSameVersion, ref bFile);
		}
		
        /// <summary>
        /// It returns false only when the source is missing, a version cannot be read, or the copy
        /// throws. Deciding not to copy still returns true, so FileWasCopied is the only sign that
        /// the file changed. For example, source 2.0 against destination 1.9 copies. Source 1.3
        /// against destination 1.10 compares minor 3 with 10 and does not copy.
        /// </summary>
        public static bool CopyVersionedTextFile(string sourceFilespec, string destFilespec, bool overwriteSameVersion, ref bool FileWasCopied)
        {
            FileInfo fiSource = new FileInfo(sourceFilespec);
            FileInfo fiDest = new FileInfo(destFilespec);

            bool copyIt = false;
			// It is reset before any early return so callers never see a stale true.
			FileWasCopied = false;

            // A missing source gets a message without exception text and returns false before any
            // version check.
            if (!fiSource.Exists)
            {
                MessageBox.Show(string.Format(NetLoc.Localizer.Str("Problem copying file") + " {0} " + NetLoc.Localizer.Str("to") + " {1}:",
                                                sourceFilespec,
                                                destFilespec));
                return false;
            }
            // A missing destination is always copied, and neither file's version is read.
            if (!fiDest.Exists)
            {
                copyIt = true;
            }
            else if (FilesAreSame(sourceFilespec, destFilespec))
            {
                // In this case there is no upgrade issue. It is the exact same file.
                copyIt = overwriteSameVersion;
            }
            else
            {
                // Versions are read only when the contents differ. If either read fails,
                // GetTextFileVersion has already shown a message. If neither file has a version
                // line, both stay at 0.0 and the equal-version branch applies, so the copy depends
                // on overwriteSameVersion.
                int srcMajorVer = 0;
                int srcMinorVer = 0;
                if (!GetTextFileVersion(sourceFilespec, ref srcMajorVer, ref srcMinorVer))
                    return false;
                int destMajorVer = 0;
                int destMinorVer = 0;
                if (!GetTextFileVersion(destFilespec, ref destMajorVer, ref destMinorVer))
                    return false;
                // A source with a lower version leaves copyIt false, so the method skips the copy
                // and still returns true.
                if (srcMajorVer == destMajorVer && srcMinorVer == destMinorVer)
                {
                    // This has the same version as the one in the destination directory.
                    copyIt = overwriteSameVersion;
                }
                else if (srcMajorVer > destMajorVer)
                {
                    copyIt = true;
                }
                else if ((srcMajorVer == destMajorVer) && (srcMinorVer > destMinorVer))
                {
                    copyIt = true;
                }
            }
            if (copyIt)
            {
                try
                {
                    // The destination's attributes are reset so the overwriting CopyTo can replace
                    // a read-only file.
                    if (fiDest.Exists)
                        fiDest.Attributes = FileAttributes.Normal;

                    fiSource.CopyTo(destFilespec, true);
					FileWasCopied = true;
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show( string.Format(NetLoc.Localizer.Str("Problem copying file") + " {0} " + 
                                                   NetLoc.Localizer.Str("to") + " {1}:\n{2}", 
                                                   sourceFilespec, 
                                                   destFilespec, 
                                                   ex.Message ));
                    return false;
                }
            }
            return true;
        }

        // Returns the version number of the specified file.
        public static bool GetTextFileVersion(string filespec, ref int majorVer, ref int minorVer)
        {
            // The pattern matches '#', optional spaces, "version", optional spaces, an optional
            // '=', digits, any one character and more digits, ignoring case. "# Version = 1.2"
            // yields major 1 and minor 2.
            Regex regex = new Regex(@"#[ ]*version[ ]*=?[ ]*([0-9]+).([0-9]+)", RegexOptions.IgnoreCase);
            SCRIPTURETEXTFILELib.SCTextFile stf = null;
            bool retVal = true;
            try
            {
                stf = new SCRIPTURETEXTFILELib.SCTextFileClass();
                stf.OpenTextFile( filespec );
                // Only the first nine lines are read, from i = 1 to 9. If none match, majorVer and
                // minorVer keep the values the caller passed in and the method still returns true.
                for( int i = 1; i < 10; i++ )
                {
                    string line = stf.ReadLine();
                    Match m = regex.Match( line );
                    if( m.Success )
                    {
                        // Convert.ToInt16 throws for digit runs beyond the Int16 range. The catch
                        // turns that into a message and a false result.
                        majorVer = Convert.ToInt16( m.Groups[1].Value );
                        minorVer = Convert.ToInt16( m.Groups[2].Value );
                        break;
                    }
                }
            }
            catch( System.Exception ex )
            {
                MessageBox.Show( string.Format(NetLoc.Localizer.Str("Problem reading file") + " {0}:\n{1}",
                                                filespec,
                                                ex.Message ) );
                retVal = false;
            }
            // Close runs on both the success path and the failure path because the catch does not
            // rethrow.
            if( stf != null )
                stf.Close();
            return retVal;
        }
        /// <summary>
        /// The loop reads one line from each file per pass and stops at the first pair that
        /// differs, giving false. At the first point where both files return an empty string, it
        /// returns true. Any exception, such as a missing file, gives false silently.
        /// </summary>
        public static bool FilesAreSame(string filespec1, string filespec2)
        {
            SCRIPTURETEXTFILELib.SCTextFile stf1 = null;
            SCRIPTURETEXTFILELib.SCTextFile stf2 = null;
            bool retVal = false;
            try
            {
                stf1 = new SCRIPTURETEXTFILELib.SCTextFileClass();
                stf2 = new SCRIPTURETEXTFILELib.SCTextFileClass();
                stf1.OpenTextFile( filespec1 );
                stf2.OpenTextFile( filespec2 );
                string s1, s2;
                do
                {
                    s1 = stf1.ReadLine();
                    s2 = stf2.ReadLine();
                    if( s1 == "" && s2 == "" )
                    {
                        retVal = true;
                        break;
                    }
                }
                while( s1 == s2 );
            }
            catch
            {
                // do nothing
            }
            if( stf1 != null )
                stf1.Close();
            if( stf2 != null )
                stf2.Close();
            return retVal;
        }
        /// <summary>
        /// Sets the passed file's attributes.
        /// </summary>
        /// <param name="fileSpec"></param>
        /// <param name="fileAttributes"></param>
		public static void SetFileAttributes(string fileSpec, FileAttributes fileAttributes)
		{
			// Missing files and failures to set attributes are both ignored, and nothing tells the
			// caller which happened.
			FileInfo fi = new FileInfo(fileSpec);
			if (fi.Exists)
			{
				try
				{
					fi.Attributes = fileAttributes;
				}
				catch
				{
					// do nothing
				}
			}
		}
        /// <summary>
        /// Determines whether or not the current user has read-write permission.
        /// </summary>
        /// <param name="filespec"></param>
        /// <returns></returns>
        public static bool FolderIsWritable(string filespec)
        {
            // Write access is tested by actually creating and deleting a probe file named
            // testwrite.tmp in the folder.
            FileInfo fi = new FileInfo(ParatextUtils.WithBSlash(filespec) + "testwrite.tmp");
            FileStream fs = null;
            try
            {
                // A probe file left over from an earlier run is unlocked and deleted first. If it
                // still exists afterwards, the folder is reported as not writable.
                if (fi.Exists)
                {
                    // Turn off Read-Only if set, so that we can do it.
                    fi.Attributes = FileAttributes.Normal;
                    fi.Delete();
                }
                if (fi.Exists)
                    return false;

                // The file is created, closed and deleted. Any exception along the way, such as
                // access denied or a missing folder, becomes false. The second Close in finally
                // does no harm after the first.
                fs = fi.Create();
                fs.Close();
                fi.Delete();
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return true;
        }

        /// <summary>
        /// Each entry is followed by '\0' and one more '\0' ends the list, so {"a","b"} becomes
        /// "a\0b\0\0". A null array gives "", not "\0".
        /// </summary>
        private static string StringArrayToMultiString( string[] stringArray )
        {
            string multiString = "";
            if (stringArray == null)
                return "";

            for( int i = 0; i < stringArray.Length; i++ )
            {
                multiString += stringArray[i] + '\0';
            }

            multiString += '\0';
            return multiString;
        }

        /// <summary>
        /// Makes sure that the destination file has the form folder\filename - does NOT create the folder.
        /// </summary>
        /// <param name="destFileSpec"></param>
        /// <returns></returns>
        public static bool FileSpecIsValid( string destFileSpec )
        {
        	// Do this in a robust manner - we are relying on error trapping so that we can
        	// catch invalid filespecs.
			try
			{
            	// The FileInfo constructor throws for illegal path characters, and the catch turns
            	// that into false.
            	System.IO.FileInfo fi = new System.IO.FileInfo(destFileSpec);
            	// The check compares the passed text, ignoring case, with the directory that
            	// FileInfo resolved. "C:\x\y.txt" starts with "C:\x" and passes. A bare "y.txt"
            	// resolves to the current directory, does not start with it, and fails.
            	if (!destFileSpec.ToLower().StartsWith(fi.DirectoryName.ToLower()))
                	return false;

            	return true;
			}
			catch
			{
				return false;
			}
        }
        
        /// <summary>
        /// Get the Folder name of a file spec (uses name even if just a name)
        /// </summary>
        /// <returns></returns>
        public static string GetFolderName(string fileSpec)
        {
            try
            {
                // FileInfo resolves a relative name against the current directory, so a bare name
                // returns that directory, not "".
                System.IO.FileInfo fi = new System.IO.FileInfo(fileSpec);
                return fi.Directory.ToString();
            }
            catch
            {
                // The fallback runs only when FileInfo throws. It cuts the text at the last
                // backslash, so "a\b" gives "a". A backslash at index 0, or none at all, gives "".
                if (fileSpec.LastIndexOf("\\") > 0)
                    return fileSpec.Substring(0, fileSpec.LastIndexOf("\\"));
                return "";
            }
        }

        /// <summary>
        /// Get just the filename from a filespec (uses name even if just a name)
        /// </summary>
        /// <returns></returns>
        public static string GetFileName(string fileSpec)
        {
            try
            {
                // A relative or bare name works here too, because only the final path component is
                // returned.
                System.IO.FileInfo fi = new System.IO.FileInfo(fileSpec);
                return fi.Name;
            }
            catch
            {
                // The fallback takes the text after the last backslash. With the backslash at
                // index 0 or absent, it returns "".
                if (fileSpec.LastIndexOf("\\") > 0)
                    return fileSpec.Substring(fileSpec.LastIndexOf("\\") + 1);
                return "";
            }
        }

        /// <summary>
        /// Get the modification date of a file
        /// </summary>
        /// <returns></returns>
        public static DateTime GetModificationDT(string fileSpec)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(fileSpec);
                // A missing file and an invalid path both return default(DateTime), so callers
                // cannot tell them apart from the value alone.
                if (fi.Exists)
                {
                    return fi.LastWriteTime;
                }
                return new DateTime();
            }
            catch
            {
                return new DateTime();
            }
        }

        /// <summary>
        /// Get the size of a file
        /// </summary>
        /// <returns></returns>
        public static long GetFileSize(string fileSpec)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(fileSpec);
                // Length throws for a missing file, so 0 means either an empty file or a file that
                // could not be read.
                return fi.Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Renames all the project text files to use the new naming convention.  Doesn't handle chapter naming  
        /// yet.  Also renames .bak versions.
        /// </summary>
        /// <param name="scrText"></param>
        /// <param name="newFileNameForm"></param>
        /// <param name="newFileNamePrePart"></param>
        /// <param name="newFileNamePostPart"></param>
        public static bool RenameProjectTextFiles(ScrText scrText,
                                                    string newFileNameForm,
                                                    string newFileNamePrePart,
                                                    string newFileNamePostPart)
        {
            // vref only carries the book number to the FileName calls. newPT is a second ScrText
            // with the same folder and versification but the new naming settings, so the two
            // FileName calls give the old and new name of each book.
            VerseRef vref = new VerseRef("GEN 1:1");
            vref.Versification = scrText.Versification;
            ScrText newPT = new ScrText();
            newPT.Directory = scrText.Directory;
            newPT.Versification = scrText.Versification;
            newPT.FileNameForm = newFileNameForm;
            newPT.FileNamePrePart = newFileNamePrePart;
            newPT.FileNamePostPart = newFileNamePostPart;
            newPT.FileNameChapterNumberForm = scrText.FileNameChapterNumberForm;
            // A project filed by chapter is rejected by an exception rather than by a false
            // result, and nothing has been renamed at that point.
            if ((scrText.FiledByChapter))
                throw new ArgumentException("By Chapter not supported");
            // Renaming stops at the first failure and returns false, and books already renamed
            // keep their new names.
            foreach (int nBook in scrText.BooksPresentSet.SelectedBookNumbers())
            {
                vref.BookNum = nBook;
                string oldFileName = scrText.FileName(vref.BookNum);
                string newFileName = newPT.FileName(vref.BookNum);
                if (!RenameFile(oldFileName, newFileName))
                    return false;
                // The last three characters are replaced with "bak", so "X.txt" maps to "X.bak". A
                // book without a .bak file passes because RenameFile skips missing sources.
                oldFileName = oldFileName.Substring(0, oldFileName.Length - 3) + "bak";
                newFileName = newFileName.Substring(0, newFileName.Length - 3) + "bak";
                if (!RenameFile(oldFileName, newFileName))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A missing source counts as success. MoveTo throws when the destination already exists,
        /// which shows a message and returns false.
        /// </summary>
        public static bool RenameFile(string sourceFileSpec, string destFileSpec)
        {
            try
            {
                FileInfo fi = new FileInfo(sourceFileSpec);
                if (fi.Exists)
                    fi.MoveTo(destFileSpec);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(NetLoc.Localizer.Str("Problem renaming file:") + 
                                string.Format(" {0}\n{1} > {2}", ex.Message, sourceFileSpec, destFileSpec));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The path is passed with a leading "&gt;", unlike in WriteTextToFile. The encoding is set
        /// after the file is created and before the text is written. Every failure returns false
        /// without a message.
        /// </summary>
        public static bool AppendTextToFile(string text, string fileSpec, string encoding)
        {

            SCRIPTURETEXTFILELib.SCTextFile outputTextFile = null;
            try
            {
                outputTextFile = new SCRIPTURETEXTFILELib.SCTextFileClass();
                outputTextFile.CreateTextFile(">" + fileSpec);
                outputTextFile.Encoding = encoding;
                outputTextFile.Write( text );
            }
            catch
            {
                return false;
            }
            finally
            {
                if( outputTextFile != null )
                    outputTextFile.Close();
            }
            return true;
        }

        /// <summary>
        /// Get file extension from file spec (uses name even if just a name)
        /// </summary>
        /// <returns></returns>
        public static string GetFileExtension(string fileSpec)
        {
            // Extension includes the leading dot and is empty when the name has none.
            System.IO.FileInfo fi = new System.IO.FileInfo(fileSpec);
            return fi.Extension;
        }

        /// <summary>
        /// StreamReader's default UTF-8 reading, with byte-order-mark detection, is used only to
        /// find the encoding marker. The file must exist, or the exception reaches the caller.
        /// </summary>
        public static string ScanFileForEncoding(string fileSpec)
        {
            using (StreamReader sr = new StreamReader(fileSpec))
            {
                string text = sr.ReadToEnd();
                return ScanTextForEncoding(text);
            }
        }


        public static string ScanTextForEncoding(string text)
        {
            // Group 2 is the word after "encoding" or "codepage" and '='. The word must be
            // followed by whitespace, so "encoding = utf8 " gives "utf8", but the same marker at
            // the very end of the text, with nothing after it, gives "".
            Regex regEncoding = new Regex(@"(encoding|codepage)\s*=\s*(\w+?)\s", (RegexOptions.IgnoreCase));
            Match m = regEncoding.Match(text);
            if (m.Success)
            {
                return m.Groups[2].Value;
            }
            return "";
        }

        /// <summary>
        /// Write the text to the given file, using the specified encoding.
        /// </summary>
        public static bool WriteTextToFile(string text, string fileSpec, string encoding)
        {
            SCRIPTURETEXTFILELib.SCTextFile outputTextFile = null;
            try
            {
                outputTextFile = new SCRIPTURETEXTFILELib.SCTextFileClass();
                // The encoding is assigned after CreateTextFile and before Write, the same order
                // used in AppendTextToFile.
                outputTextFile.CreateTextFile(fileSpec);
                outputTextFile.Encoding = encoding;
                outputTextFile.Write(text);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (outputTextFile != null)
                    outputTextFile.Close();
            }
            return true;
        }
        /// <summary>
        /// Read some or all of the text from a text file using the encoding specified.
        /// </summary>
        public static bool ReadFile(string fileSpec, ref string text, int bytesToRead, string encoding)
        {
            SCRIPTURETEXTFILELib.SCTextFile inputTextFile = null;
            try
            {
                // Passing -1 means the whole file: the count becomes the file length from
                // FileInfo.Length, cast to int.
                int byteCount = bytesToRead;
                if (bytesToRead == -1)
                {
                    System.IO.FileInfo fi = new FileInfo(fileSpec);
                    byteCount = (int)fi.Length;
                }
                inputTextFile = new SCRIPTURETEXTFILELib.SCTextFileClass();
                inputTextFile.OpenTextFile(fileSpec);
                inputTextFile.Encoding = encoding;
                text = inputTextFile.Read(byteCount);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (inputTextFile != null)
                    inputTextFile.Close();
            }
            return true;
        }

        /// <summary>
        /// Write a binary file.  The data represented is specified by the byte array.  The file name is specified also.
        /// </summary>
        /// <param name="byteData"></param>
        /// <param name="tmpFileName"></param>
        /// <returns></returns>
        public static bool WriteBinaryFile(byte[] byteData, string tmpFileName)
        {
            System.IO.FileInfo fi = new FileInfo(tmpFileName);
            FileStream f = null;
            BinaryWriter bw = null;
            try
            {
                // FileMode.Create replaces an existing file or creates a new one. Closing the
                // writer in finally also closes the stream, so the later f.Close has nothing left
                // to do.
                f = new System.IO.FileStream(tmpFileName, System.IO.FileMode.Create);
                bw = new BinaryWriter(f);
                bw.Write(byteData);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (bw != null)
                    bw.Close();
                if (f != null)
                    f.Close();
            }
            return true;
        }

        /// <summary>
        /// Copies the entire folder.  If the sub folder doesn't exist, it is created.
        /// </summary>
        public static bool CopyFolder(string sourceFolder, string destFolder)
        {
            // GetDirectories sits outside the try, so a missing source folder throws to the caller
            // instead of returning false.
            DirectoryInfo diSource = new DirectoryInfo(sourceFolder);
            DirectoryInfo[] subFolders = diSource.GetDirectories();
            try
            {
                foreach (DirectoryInfo subDiSource in subFolders)
                {
                    // Subfolders are created and filled depth-first before the files at this level
                    // are copied.
                    string subDestFolder = Path.Combine(destFolder, subDiSource.Name);
                    if (!FolderExists(subDestFolder))
                    {
                        if (!CreateFolder(subDestFolder))
                            return false;
                    }
                    if (!CopyFolder(subDiSource.FullName, subDestFolder))
                        return false;
                }
            }
            catch
            {
                return false;
            }
            
            try
            {
                FileInfo[] sourceFileInfos = diSource.GetFiles();
                
                foreach (FileInfo sourceFileInfo in sourceFileInfos)
                {
                    // Files are copied with overwrite false, so an existing destination file makes
                    // CopyFile show a message and end the whole copy with false. destFolder itself
                    // must already exist, because only subfolders are created here.
                    if (!CopyFile(sourceFileInfo.FullName, Path.Combine(destFolder, sourceFileInfo.Name), false))
                        return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copy file from one encoding to a new file using a new encoding.
        /// </summary>
        /// <returns></returns>
        public static bool CopyFileAndConvertEncoding(string sourceFileSpec, string sourceEncoding, string destinationFileSpec, string destinationEncoding)
        {
            // The whole source is read in one call, sized by its length on disk, and written out
            // in the destination encoding. Every failure returns false with no message.
            SCRIPTURETEXTFILELib.SCTextFile sourceFile = null;
            SCRIPTURETEXTFILELib.SCTextFile destinationFile = null;
            try
            {
                sourceFile = new SCRIPTURETEXTFILELib.SCTextFileClass();
                sourceFile.OpenTextFile(sourceFileSpec);
                sourceFile.Encoding = sourceEncoding;
                FileInfo fiSource = new FileInfo(sourceFileSpec);

                // An existing destination is sent to the recycle bin first, and its result is not
                // checked.
                if (File.Exists(destinationFileSpec))
                    SHDeleteFile(destinationFileSpec);

                destinationFile = new SCRIPTURETEXTFILELib.SCTextFileClass();
                // Here the encoding is set before CreateTextFile, while WriteTextToFile sets it
                // after.
                destinationFile.Encoding = destinationEncoding;
                destinationFile.CreateTextFile(destinationFileSpec);
                string textBuffer = sourceFile.Read((int)fiSource.Length);
                destinationFile.Write(textBuffer);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (sourceFile != null)
                    sourceFile.Close();
                if (destinationFile != null)
                    destinationFile.Close();
            }
            return true;
        }

		/// <summary>
		/// Get the path that the second filespec is relative to the baseDirectory filespec.
		/// Note that baseDirectory is not allowed to be a filespec, it needs to be a directory spec.
		/// Credits:  http://stackoverflow.com/questions/275689/how-to-get-relative-path-from-absolute-path/32113484#32113484
		/// </summary>
		public static string RelativeFileName(string baseDirectory, string fullPath)
		{
			// Both paths are normalised with GetFullPath, and only the base has trailing
			// separators trimmed. A base of "C:\a\" and a path of "C:\a\b\c.txt" give "C:\a", then
			// Substring(5) gives "b\c.txt".
			if (!Path.IsPathRooted(fullPath))
				throw new ArgumentException("FullPath must be rooted.");
			baseDirectory = Path.GetFullPath(baseDirectory).TrimEnd('\\', '/');
			fullPath = Path.GetFullPath(fullPath);

			// The base must be followed by a separator, so a sibling folder whose name starts
			// with the base's name is not under it, and letter case is ignored. A path equal to
			// the base fails this check too.
			if (!fullPath.StartsWith(baseDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("FullPath must be under BaseDirectory here.");

			return fullPath.Substring(baseDirectory.Length + 1);
		}
    }
}
