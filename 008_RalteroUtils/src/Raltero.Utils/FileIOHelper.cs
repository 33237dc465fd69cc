/*
 * Writes and reads byte files with an MD5 checksum appended, going through a temporary sibling
 * file so a half-written file can be detected. WriteFile stores the payload plus its 16-byte
 * digest in path + suffix, copies that over the target, then deletes the temporary file. ReadFile
 * prefers a temporary file whose checksum verifies and promotes it over the target; otherwise it
 * verifies the target itself, and it returns null when neither check passes.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Raltero.Utils
{
    public static class FileIOHelper
    {
        private const string TemporarySuffix = "._temp_";

        /// <summary>
        /// Size of an MD5 digest; the stored layout is the payload followed by exactly these bytes.
        /// </summary>
        private const int ChecksumBytes = 16;

        public static void WriteFile(string filePath, byte[] fileBytes)
        {
            string text = filePath + "._temp_";

            WriteFileWithChecksum(text, fileBytes);
            // The copy keeps the trailing checksum, so ReadFile can verify the target directly.
            File.Copy(text, filePath, overwrite: true);
            File.Delete(text);
        }

        public static byte[] ReadFile(string filePath)
        {
            var destinationFileName = filePath;
            var temp = filePath + "._temp_";
            // The temporary file is only considered when the target exists; a temporary file on
            // its own gives null.
            if (File.Exists(destinationFileName))
            {
                byte[] fileBytes;
                // A verified temporary file means a write finished its first step but may not have
                // finished the copy, so it is promoted to the target before returning.
                if (File.Exists(temp) && ReadFileWithChecksum(temp, out fileBytes))
                {
                    File.Copy(temp, filePath, overwrite: true);
                    File.Delete(temp);
                    return fileBytes;
                }

                if (ReadFileWithChecksum(destinationFileName, out fileBytes))
                {
                    return fileBytes;
                }
            }

            return null;
        }

        private static void WriteFileWithChecksum(string fileName, byte[] fileBytes)
        {
            byte[] checksumBytes = GetChecksumBytes(fileBytes);
            using var binaryWriter = new BinaryWriter(File.Open(fileName, FileMode.Create));
            binaryWriter.Write(fileBytes);
            binaryWriter.Write(checksumBytes);
        }

        private static bool ReadFileWithChecksum(string fileName, out byte[] fileBytes)
        {
            fileBytes = null;
            var checksumBytes = new byte[16];
            using (var fileStream = File.Open(fileName, FileMode.Open))
            {
                using var binaryReader = new BinaryReader(fileStream);
                // A file too short to hold a digest is rejected. A file of exactly 16 bytes gives
                // an empty payload, whose digest is then compared.
                if (fileStream.Length < ChecksumBytes)
                {
                    return false;
                }

                // Example: a 100-byte file gives an 84-byte payload followed by the 16 checksum
                // bytes.
                fileBytes = new byte[fileStream.Length - ChecksumBytes];
                try
                {
                    binaryReader.Read(fileBytes, 0, (int)fileStream.Length - ChecksumBytes);
                    binaryReader.Read(checksumBytes, 0, ChecksumBytes);
                }
                catch (Exception e)
                {
                    Console.Write(e);
                    return false;
                }
            }

            // The digest is recomputed from the payload just read and compared byte by byte with
            // the stored one; any difference makes the read fail.
            byte[] checksum = GetChecksumBytes(fileBytes);
            if (checksum.Length != checksumBytes.Length)
            {
                return false;
            }

            for (int i = 0; i < checksum.Length; i++)
            {
                if (!checksum[i].Equals(checksumBytes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private static byte[] GetChecksumBytes(byte[] data)
        {
            var md5 = MD5.Create();
            return md5.ComputeHash(data);
        }
    }
}
