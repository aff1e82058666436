/*
 * Appends trace output to a UTF-8 file and keeps a running count of the characters in it. When the
 * count passes maxLen, the oldest fifth of the text is cut off and the file is rewritten. If the
 * file can't be read at startup, the listener switches to a second file named after the current
 * process id. Writes, trimming and LogData all hold the same lock, and the writer is closed and
 * reopened around every full read or rewrite of the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Will append content to a file but limit the content to a maximum size then looses
    /// the oldest content.
    /// </summary>
    public class LogTraceListener : TraceListener
    {
        private string logFilePath;
        private TextWriter logWriter;
        private int maxLen;
        private int size;
        private object syncHandle = new Object();

        /// <summary>
        /// Create a new LogTraceListener
        /// </summary>
        /// <param name="logFilePath">the path to the log file</param>
        /// <param name="maxLen">The maximum number of characters before rollover occurs.</param>
        public LogTraceListener(string logFilePath, int maxLen)
        {
            this.logFilePath = logFilePath;
            this.maxLen = maxLen;

            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(logFilePath))))
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFilePath)));

            size = 0;
            if (File.Exists(logFilePath))
            {
                try
                {
                    // size counts characters, not bytes, which matches maxLen being a character
                    // count.
                    size = File.ReadAllText(logFilePath, Encoding.UTF8).Length;
                }
                catch (IOException)
                {
                    // file locked (by another running application probably)
                    logFilePath += "." + Process.GetCurrentProcess().Id;
                    // For example, log.txt becomes log.txt.1234 for process 1234. The count then
                    // starts from that file if it already exists.
                    this.logFilePath = logFilePath;
                    if (File.Exists(logFilePath))
                    {
                        size = File.ReadAllText(logFilePath, Encoding.UTF8).Length;
                    }
                }
            }
            // Opened in append mode, so existing content stays and new writes go to the end.
            logWriter = new StreamWriter(logFilePath, true, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the filepath of the log file.
        /// </summary>
        public string LogFilePath
        {
            get
            {
                return logFilePath;
            }
        }

        /// <summary>
        /// Reads and returns the contents of the log.
        /// </summary>
        public string LogData
        {
            get
            {
                lock (syncHandle)
                {
                    // The writer is closed so its buffered text reaches the file and the file can
                    // be read. It is then reopened for appending.
                    logWriter.Close();
                    string data = File.ReadAllText(logFilePath, Encoding.UTF8);
                    logWriter = new StreamWriter(logFilePath, true, Encoding.UTF8);
                    return data;
                }
            }
        }

        /// <summary>
        /// Close the file writer.
        /// </summary>
        public override void Close()
        {
            base.Close();
            lock (syncHandle)
            {
                logWriter.Close();
            }
        }

        /// <summary>
        /// flush the file writer to disk.
        /// </summary>
        public override void Flush()
        {
            base.Flush();
            lock (syncHandle)
            {
                logWriter.Flush();
            }
        }

        /// <summary>
        /// Write a message.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void Write(string message)
        {
            lock (syncHandle)
            {
                logWriter.Write(message);
                size += message.Length;

                CheckLength();
            }
        }

        /// <summary>
        /// Write a message and include a cr lf at the end.
        /// </summary>
        /// <param name="message">the message to write.</param>
        public override void WriteLine(string message)
        {
            lock (syncHandle)
            {
                logWriter.WriteLine(message);
                // The extra 2 counts the CR LF line ending that WriteLine adds.
                size += message.Length + 2;

                CheckLength();
            }
        }

        /// <summary>
        /// Check to see if we've exceeded the maximum length. If we have, then
        /// remove 20% of the existing text and save it back to disk.
        /// </summary>
        private void CheckLength()
        {
            if (size > maxLen)
            {
                logWriter.Close();
                StringBuilder sb = new StringBuilder(File.ReadAllText(logFilePath, Encoding.UTF8));
                // Example: with maxLen 1000 and size 1001, the first 1001/5 = 200 characters are
                // dropped and size becomes 801. The cut is by character count, so it can fall in
                // the middle of a line. size is reset from the actual text, which corrects any
                // drift in the running count.
                sb.Remove(0, sb.Length / 5);
                File.WriteAllText(logFilePath, sb.ToString(), Encoding.UTF8);
                size = sb.Length;
                logWriter = new StreamWriter(logFilePath, true, Encoding.UTF8);
            }
        }
    }
}
