/*
 * Stand-in for the SCTextFileClass coclass of the COM type library SCRIPTURETEXTFILELib: reads and
 * writes a text file in the encoding named by Encoding (a code page number, or a name as an
 * "encoding = ..." marker gives it, such as utf8). A leading byte order mark is skipped on reading;
 * none is written.
 */
using System.IO;
using System.Text;

namespace SCRIPTURETEXTFILELib
{
    public class SCTextFileClass : SCTextFile
    {
        private FileStream stream;
        /// <summary>
        /// Made on the first read, in the Encoding of that moment; ReadLine reads through
        /// lineReader, Read through decoder.
        /// </summary>
        private StreamReader lineReader;
        private Decoder decoder;
        private string encoding = "";

        public void OpenTextFile(string path)
        {
            stream = new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        public void CreateTextFile(string path)
        {
            if (path.StartsWith(">"))
                stream = new FileStream(path.Substring(1), FileMode.Append, FileAccess.Write);
            else
                stream = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        public string Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        public void Write(string text)
        {
            byte[] data = TextEncoding().GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        public string Read(int byteCount)
        {
            bool atStart = stream.Position == 0;
            byte[] data = new byte[byteCount];
            int read = 0;
            int count;
            while (read < byteCount && (count = stream.Read(data, read, byteCount - read)) > 0)
                read += count;
            if (decoder == null)
                decoder = TextEncoding().GetDecoder();
            char[] chars = new char[decoder.GetCharCount(data, 0, read)];
            decoder.GetChars(data, 0, read, chars, 0);
            string text = new string(chars);
            return atStart && text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        public string ReadLine()
        {
            if (lineReader == null)
                lineReader = new StreamReader(stream, TextEncoding(), true);
            StringBuilder line = new StringBuilder();
            int c;
            while ((c = lineReader.Read()) != -1)
            {
                line.Append((char)c);
                if (c == '\n')
                    break;
            }
            return line.ToString();
        }

        public void Close()
        {
            if (stream != null)
                stream.Close();
        }

        /// <summary>
        /// "1252" is code page 1252; "utf8", "utf16" and the like are read as "utf-8", "utf-16";
        /// other names go to Encoding.GetEncoding as they are.
        /// </summary>
        private System.Text.Encoding TextEncoding()
        {
            int codePage;
            if (encoding == "")
                return new UTF8Encoding(false);
            if (int.TryParse(encoding, out codePage))
                return System.Text.Encoding.GetEncoding(codePage);
            string name = encoding.ToLowerInvariant();
            if (name.StartsWith("utf") && !name.StartsWith("utf-"))
                name = "utf-" + name.Substring(3);
            return System.Text.Encoding.GetEncoding(name);
        }
    }
}
