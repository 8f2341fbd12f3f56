/*
 * Resolves one day's data file for a vdp number and index from a local temp directory, unpacking
 * it first from a dated .tar or .tar.gz archive under Dir when it is not already there. GetFile
 * builds the file name and asks TempDir whether it exists; if not, it calls CheckArchive and then
 * ExtractArchive, which derive the same catalog path and check the plain .tar before the .tar.gz.
 * Reads are coordinated through TempDir's protect marks: the method waits while a name is marked,
 * sets the mark, reads, and clears it in finally. A missing archive or a read error inside the try
 * gives an empty array, which callers treat as "not available here".
 */
using System;
using System.Collections.Generic;
using System.IO;

using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;

namespace DataClients
{
    public class FileClient
    {
        private string dir;
        public string Dir
        {
            get { return dir; }
            set { dir = value; }
        }
        /// <summary>
        /// Path separator taken from SupportClasses._Directory.Slash; it is used both for the temp
        /// file path and for the archive catalog path.
        /// </summary>
        private char split = SupportClasses._Directory.Slash;
        

        public FileClient()
        {
            fileClient("Y:\\data");
        }

        public FileClient(string directory)
        {
            fileClient(directory);
        }

        /// <summary>
        /// Shared constructor body: TempDir.StartCheckDir runs before Dir is assigned, so every
        /// instance triggers it whatever directory is passed.
        /// </summary>
        private void fileClient(string directory)
        {
            TempDir.StartCheckDir();

            Dir = directory;
        }

        public byte[] GetFile(DateTime time, UInt16 vdp, UInt16 index)
        {
            // Name is yyyyMMdd, a dot, vdp as two digits, then index; vdp 5 with index 1 gives the
            // suffix ".051", while index 10 gives ".0510" because D1 only sets a minimum width.
            string fileName = time.ToString("yyyyMMdd") + "." + vdp.ToString("D2") + index.ToString("D1");
            string filePath = TempDir.GetTempDirectory() + split + fileName;

            // ExtractArchive is only reached after CheckArchive confirms an archive exists.
            if (!TempDir.IsExist(fileName))
            {
                if (!CheckArchive(time, vdp))
                    return new byte[0] { };

                if (!ExtractArchive(time, vdp))
                    return new byte[0] { };
            }

            // Checked again because ExtractArchive returns true once an archive exists, even if
            // extraction logged an error or the archive lacked this name.
            if (!TempDir.IsExist(fileName))
                return new byte[0] { };

            // Polls once a second while the name is marked as protected, with no time limit.
            while (TempDir.IsProtect(fileName))
                System.Threading.Thread.Sleep(1000);

            // The mark is set before opening and is cleared in the finally block after reading or
            // after a logged read error.
            TempDir.AddProtect(fileName);
            using (Stream source = File.OpenRead(filePath))
            {
                List<byte> bytes = new List<byte>();
                try
                {
                    // Reads one byte at a time up to the stream length and collects them in a list
                    // before converting to an array.
                    for (int i = 0; i < source.Length; i++)
                    {
                        bytes.Add((byte)source.ReadByte());
                    }

                    return bytes.ToArray();
                }
                catch (Exception ex)
                {
                    SupportClasses.Logger.Add("Can't read file: " + fileName, SupportClasses.Logger.Level.Error);
                    SupportClasses.Logger.Add(ex.Message, SupportClasses.Logger.Level.Error);
                    SupportClasses.Logger.Add(ex.StackTrace, SupportClasses.Logger.Level.Error);

                    return new byte[0] { };
                }
                finally
                {
                    TempDir.RemoveProtect(fileName);
                }
            }
        }

        private bool CheckArchive(DateTime time, UInt16 vdp)
        {
            // Catalog path is Dir/yyyy/MM/dd/vdp, with vdp padded to two digits (vdp 7 gives
            // "07"); the archive name adds ".tar" or ".tar.gz".
            string catalogName = Dir + split + time.Year.ToString("D4") + split + time.Month.ToString("D2") + split + time.Day.ToString("D2") + split + vdp.ToString("D2");

            string tarArchiveFileName = catalogName + ".tar";
            string tarGzipArchiveFileName = catalogName + ".tar.gz";

            // The plain .tar is checked first, matching the order ExtractArchive uses.
            if (File.Exists(tarArchiveFileName))
            {
                return true;
            }

            if (File.Exists(tarGzipArchiveFileName))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Repeats CheckArchive's path derivation, so any change to the archive layout must be made
        /// in both methods.
        /// </summary>
        private bool ExtractArchive(DateTime time, UInt16 vdp)
        {
            string catalogName = Dir + split + time.Year.ToString("D4") + split + time.Month.ToString("D2") + split + time.Day.ToString("D2") + split + vdp.ToString("D2");

            string tarArchiveFileName = catalogName + ".tar";
            string tarGzipArchiveFileName = catalogName + ".tar.gz";

            if (File.Exists(tarArchiveFileName))
            {
                ExtractTar(tarArchiveFileName, TempDir.GetTempDirectory());
                return true;
            }

            if (File.Exists(tarGzipArchiveFileName))
            {
                ExtractTarGZ(tarGzipArchiveFileName, TempDir.GetTempDirectory());
                return true;
            }

            return false;
        }

        /// <summary>
        /// The gzip stream decompresses the file and feeds it to the tar reader, which writes
        /// entries into destFolder; exceptions are logged and not rethrown.
        /// </summary>
        private void ExtractTarGZ(string gzArchiveName, string destFolder)
        {
            using (Stream stream = File.OpenRead(gzArchiveName))
            {
                using (var gzipStream = new GZipInputStream(stream))
                {
                    try
                    {
                        using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzipStream))
                        {
                            tarArchive.ExtractContents(destFolder);
                        }
                    }
                    catch (Exception ex)
                    {
                        SupportClasses.Logger.Add("Can't extract: " + gzArchiveName, SupportClasses.Logger.Level.Error);
                        SupportClasses.Logger.Add(ex.Message, SupportClasses.Logger.Level.Error);
                        SupportClasses.Logger.Add(ex.StackTrace, SupportClasses.Logger.Level.Error);
                    }
                }
            }
        }
        /// <summary>
        /// Same extraction without decompression; errors are logged and swallowed, so
        /// ExtractArchive still returns true.
        /// </summary>
        private void ExtractTar(string tarFileName, string destFolder)
        {
            using (Stream inStream = File.OpenRead(tarFileName))
            {
                try
                {
                    using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(inStream))
                    {
                        tarArchive.ExtractContents(destFolder);
                    }
                }
                catch (Exception ex)
                {
                    SupportClasses.Logger.Add("Can't extract: " + tarFileName, SupportClasses.Logger.Level.Error);
                    SupportClasses.Logger.Add(ex.Message, SupportClasses.Logger.Level.Error);
                    SupportClasses.Logger.Add(ex.StackTrace, SupportClasses.Logger.Level.Error);
                }
            }
        }
    }
}
