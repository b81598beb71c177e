/*
 * Decides whether two files hold the same bytes. It compares sizes first, and only files of equal
 * size are read in full and hashed with the chosen algorithm. The two digests are then compared
 * byte by byte.
 */
using System.Linq;
using System.Security.Cryptography;
using TalnoRex.Enums;
using ZetaLongPaths;

namespace TalnoRex.Helpers
{
    class FileComparisonHelper
    {
        public static bool CheckIfEqual(ZlpFileInfo baseFile, ZlpFileInfo targetFile, CompareTypes compareType)
        {
            // Cheap shortcut: a 10-byte file and an 11-byte file return false without either file
            // being opened.
            if (baseFile.Length != targetFile.Length)
                return false;

            byte[] firstHash;
            byte[] secondHash;

            using (var baseFileStream = ZetaStreamHelper.GetFileStream(baseFile, System.IO.FileAccess.Read))
            using (System.IO.FileStream targetFileStream = ZetaStreamHelper.GetFileStream(targetFile, System.IO.FileAccess.Read))
            {
                // Only SHA1 selects SHA-1; every other CompareTypes value falls through to MD5.
                if (compareType == CompareTypes.SHA1)
                {
                    firstHash = SHA1.Create().ComputeHash(baseFileStream);
                    secondHash = SHA1.Create().ComputeHash(targetFileStream);
                }
                else
                {
                    firstHash = MD5.Create().ComputeHash(baseFileStream);
                    secondHash = MD5.Create().ComputeHash(targetFileStream);
                }
            }

            return firstHash.SequenceEqual(secondHash);
        }
    }
}
