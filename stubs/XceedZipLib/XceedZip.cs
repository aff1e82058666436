/*
 * Stand-in for the XceedZip class of the Xceed Zip COM component (XceedZipLib), which cannot be
 * had. It hands the work on to SharpZipLib and raises the component's events in the component's
 * order. ListZipContents raises ListingFile for each file entry, then ZipComment once. Unzip
 * raises UnzipPreprocessingFile for each file entry; for an entry the handler does not exclude, it
 * unzips the entry with the password the handler gave (when the entry is encrypted), then raises
 * UnzippingMemoryFile once with all the bytes and FileStatus once as completed. Folder entries are
 * passed over. Entries go to memory only, and spanned sets are not read, so InsertDisk is never
 * raised.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace XceedZipLib
{
    public class XceedZip
    {
        /// <summary>Path of the archive that ListZipContents and Unzip read.</summary>
        public string ZipFilename { get; set; }

        public xcdDiskSpanning SpanMultipleDisks { get; set; }

        /// <summary>The stand-in never creates an archive.</summary>
        public xcdCurrentOperation CurrentOperation
        {
            get { return xcdCurrentOperation.xcdCurrentOperNone; }
        }

#pragma warning disable 67 // never raised: spanned sets are not read
        public event _IXceedZipEvents_InsertDiskEventHandler InsertDisk;
#pragma warning restore 67
        public event _IXceedZipEvents_ListingFileEventHandler ListingFile;
        public event _IXceedZipEvents_ZipCommentEventHandler ZipComment;
        public event _IXceedZipEvents_UnzipPreprocessingFileEventHandler UnzipPreprocessingFile;
        public event _IXceedZipEvents_UnzippingMemoryFileEventHandler UnzippingMemoryFile;
        public event _IXceedZipEvents_FileStatusEventHandler FileStatus;

        /// <summary>Lists the archive's file entries through ListingFile, then its comment through ZipComment.</summary>
        public void ListZipContents()
        {
            using (ZipFile zipFile = new ZipFile(ZipFilename))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    if (!entry.IsFile)
                        continue;
                    ListingFile?.Invoke(entry.Name, entry.Comment ?? "", (int)entry.Size, (int)entry.CompressedSize,
                        Ratio(entry), xcdFileAttributes.xcdNormal, (int)entry.Crc, entry.DateTime,
                        entry.DateTime, entry.DateTime, Method(entry), entry.IsCrypted, 0,
                        false, xcdSkippingReason.xcdSkipNone);
                }
                string comment = zipFile.ZipFileComment;
                ZipComment?.Invoke(ref comment);
            }
        }

        /// <summary>Unzips to memory each file entry that UnzipPreprocessingFile does not exclude.</summary>
        public void Unzip()
        {
            using (ZipFile zipFile = new ZipFile(ZipFilename))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    if (!entry.IsFile)
                        continue;
                    string destFilename = entry.Name;
                    xcdFileAttributes attributes = xcdFileAttributes.xcdNormal;
                    DateTime lastModified = entry.DateTime;
                    DateTime lastAccessed = entry.DateTime;
                    DateTime created = entry.DateTime;
                    string password = "";
                    bool excluded = false;
                    xcdUnzipDestination destination = xcdUnzipDestination.xcdDestinationMemory;
                    UnzipPreprocessingFile?.Invoke(entry.Name, entry.Comment ?? "", ref destFilename,
                        (int)entry.Size, (int)entry.CompressedSize, ref attributes, (int)entry.Crc,
                        ref lastModified, ref lastAccessed, ref created, Method(entry), entry.IsCrypted,
                        ref password, 0, ref excluded, xcdSkippingReason.xcdSkipNone, false, ref destination);
                    if (excluded)
                        continue;

                    if (entry.IsCrypted)
                        zipFile.Password = password;
                    object data;
                    using (Stream input = zipFile.GetInputStream(entry))
                    using (MemoryStream output = new MemoryStream())
                    {
                        input.CopyTo(output);
                        data = output.ToArray();
                    }
                    UnzippingMemoryFile?.Invoke(entry.Name, ref data, true);
                    FileStatus?.Invoke(entry.Name, (int)entry.Size, (int)entry.CompressedSize, (int)entry.Size,
                        100, Ratio(entry), true);
                }
            }
        }

        private static short Ratio(ZipEntry entry)
        {
            return entry.Size == 0 ? (short)0 : (short)(100 - entry.CompressedSize * 100 / entry.Size);
        }

        private static xcdCompressionMethod Method(ZipEntry entry)
        {
            return entry.CompressionMethod == CompressionMethod.Stored
                ? xcdCompressionMethod.xcdStored : xcdCompressionMethod.xcdDeflated;
        }
    }
}
