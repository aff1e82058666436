/*
 * Stand-in for SCTextFile of the COM type library SCRIPTURETEXTFILELib: one text file opened for
 * reading or created for writing, read and written in a named encoding.
 */
namespace SCRIPTURETEXTFILELib
{
    public interface SCTextFile
    {
        /// <summary>
        /// Opens an existing file for reading.
        /// </summary>
        void OpenTextFile(string path);

        /// <summary>
        /// Creates (or empties) a file for writing; a path starting with ">" is appended to
        /// instead.
        /// </summary>
        void CreateTextFile(string path);

        /// <summary>
        /// A code page number such as "1252" or "65001", or an encoding name such as "utf8";
        /// "" reads and writes UTF-8. It may be set before or after the file is opened, as long as
        /// it is before the first read or write.
        /// </summary>
        string Encoding { get; set; }

        void Write(string text);

        /// <summary>
        /// Reads byteCount bytes (fewer at the end of the file) and returns their text.
        /// </summary>
        string Read(int byteCount);

        /// <summary>
        /// The next line with its line end ("\r\n" or "\n", none on a last line without one), or
        /// "" at the end of the file, so that an empty line ("\r\n") and the end differ.
        /// </summary>
        string ReadLine();

        /// <summary>
        /// Closes the file; does nothing when no file was opened.
        /// </summary>
        void Close();
    }
}
