/*
 * Packs a directory tree into a single GZip stream in its own record format, not a .zip archive,
 * and unpacks it again. Each record is a four-byte count of name characters, the relative path as
 * two-byte chars, a four-byte content length and the raw content, all in BitConverter's machine
 * byte order. CompressDirectory writes one record per file through CompressFile.
 * DecompressToDirectory calls DecompressFile in a loop until no further record can be read,
 * recreating subdirectories as needed.
 */
using FenbeRa.SystemUtils;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace FenbeRa.FileUtils
{
    public class ZipFile
    {
        public delegate void ProgressDelegate(String sMessage, double progress);      // progress is value from 0 to 1

        static private readonly (double t_min, double t_max) _fileReadTimeRange = (0.0, 1.0);

        public static void CompressDirectory(string sInDir, string sOutFile, ProgressDelegate progress = null)
        {
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
            // Skips the input directory plus one separator. Example: for "C:\data",
            // "C:\data\sub\a.txt" yields "sub\a.txt".
            int iDirLen = (sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar) ? sInDir.Length : sInDir.Length + 1;
            using (FileStream outFile = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
                using (GZipStream str = new GZipStream(outFile, CompressionMode.Compress))
                    for (int i = 0; i < sFiles.Length; i++)
                    {
                        String sRelativePath = sFiles[i].Substring(iDirLen);
                        // Progress is reported before each file as index / count, so the last
                        // value sent is (n-1)/n.
                        if (progress != null)
                            progress(sRelativePath, ((double)i) / (double)sFiles.Length);
                        CompressFile(sInDir, sRelativePath, str);
                    }
        }
        /// <summary>
        /// Any exception is logged and swallowed, so CompressDirectory goes on with the next file.
        /// </summary>
        public static void CompressFile(string sDir, string sRelativePath, GZipStream zipStream)
        {
            try
            {
                //Compress file name
                string sFilePath = Path.Combine(sDir, sRelativePath);
                var fileInfo = new FileInfo(sFilePath);
                char[] chars = sRelativePath.ToCharArray();

                // The length counts characters, not bytes; each char then takes sizeof(char), two
                // bytes.
                zipStream.Write(BitConverter.GetBytes(chars.Length), 0, sizeof(int));
                foreach (char c in chars)
                    zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(char));

                //Compress file content
                zipStream.Write(BitConverter.GetBytes(fileInfo.Length), 0, sizeof(int));
                using (Stream s = File.OpenRead(sFilePath))
                {
                    byte[] bytes = new byte[65536];
                    int i;
                    while ((i = s.Read(bytes, 0, bytes.Length)) > 0)
                        zipStream.Write(bytes, 0, i);
                }
            }
            catch (Exception err)
            {
                EZLogger.Error("File compression error: " + sRelativePath + " : " + err.ToString());
            }
        }
        /// <summary>
        /// Returns false at the end of the stream, when fewer than four bytes remain for the next
        /// name length. It also returns false on a negative length or on content cut short.
        /// readedBytes accumulates across calls and feeds the progress value.
        /// </summary>
        private static bool DecompressFile(string sDir, GZipStream zipStream, ref long readedBytes, long maxReadLength, ProgressDelegate progress)
        {
            //Decompress file name

            var bytes = new byte[sizeof(int)];
            if (zipStream.Read(bytes, 0, bytes.Length) < bytes.Length)
                return false;
            readedBytes += sizeof(int);

            int iFileNameLenght = BitConverter.ToInt32(bytes, 0);
            if (iFileNameLenght < 0)
                return false;
            readedBytes += sizeof(int);


            bytes = new byte[sizeof(char)];
            var sb = new StringBuilder();
            for (int i = 0; i < iFileNameLenght; i++)
            {
                zipStream.Read(bytes, 0, bytes.Length);
                char ch = BitConverter.ToChar(bytes, 0);
                sb.Append(ch);
            }

            readedBytes += iFileNameLenght;

            //Decompress file content    
            string sFileRelativePath = sb.ToString();
            bytes = new byte[sizeof(Int32)];
            zipStream.Read(bytes, 0, bytes.Length);

            var size = BitConverter.ToInt32(bytes, 0);
            // The whole file content is held in memory before it is written out.
            bytes = new byte[size];

            double progressScale = 0.8;

            // Progress fires each time readedBytes crosses a new 2 MB boundary. Example: crossing
            // 4,000,000 with maxReadLength 10,000,000 gives 0.8 × 4,000,000 / 10,000,000 = 0.32.
            long progressPerM = 2000000;	// progress step every 2 MB
            long progressBef = readedBytes / progressPerM;
            int i_z = 0;
            // Read may return fewer bytes than requested, so the loop repeats until the buffer is
            // full; a result of 0 or less means the stream ended early.
            while (i_z < bytes.Length)
            {
                var avC = zipStream.Read(bytes, i_z, bytes.Length - i_z);
                if (avC <= 0)
                    return false;
                var progressAft = readedBytes / progressPerM;
                if (progressBef < progressAft)
                {
                    if (progress != null)
                    {
                        var t = progressScale * (progressAft * progressPerM) / (double)maxReadLength;
                        progress(sFileRelativePath, t);
                    }
                    progressBef = progressAft;
                }

                i_z += avC;
                readedBytes += avC;
            }

            //Write decompressed file to file
            string sFilePath = Path.Combine(sDir, sFileRelativePath);
            String sDirPath = Path.GetDirectoryName(sFilePath);
            if (!Directory.Exists(sDirPath))
                Directory.CreateDirectory(sDirPath);
            using (FileStream s = new FileStream(sFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                s.Write(bytes, 0, (int)size);

            return true;
        }

        /// <summary>
        /// The input file is opened with FileShare.None, so other handles cannot open it while
        /// decompression runs. Progress starts at 0.0 and ends at 1.0 once the loop stops.
        /// </summary>
        public static void DecompressToDirectory(string sCompressedFile, string sDir, ProgressDelegate progress = null)
        {
            using (FileStream inFile = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                long iFileLen = inFile.Length;
                long iReadedLen = 0;

                using (GZipStream zipStream = new GZipStream(inFile, CompressionMode.Decompress, true))
                {
                    if (progress != null) //pocatek cteni souboru
                        progress(string.Empty, 0.0);

                    while (DecompressFile(sDir, zipStream, ref iReadedLen, iFileLen, progress)) ;

                    if (progress != null) //Konec posledniho souboru
                        progress(string.Empty, 1.0);
                }
            }
        }
    }
}
