/*
 * Turns strings and files into lowercase hex digests: SHA-256 and SHA-512 over ASCII text, BLAKE2s
 * with a 20-byte digest over UTF-8 text or a streamed file, and SHA-1 over UTF-8 text or a file.
 * The SHA-256 and SHA-512 methods format each byte themselves, and the other methods pass their
 * byte arrays to HashBytesToHexString, which writes two hex characters per byte. File methods open
 * their streams through ZetaStreamHelper and close them in finally blocks. The BLAKE2 file hash
 * can be cancelled between reads.
 */
using System;
using System.Buffers;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Blake2Fast;
using Blake2Fast.Implementation;
using ZetaLongPaths;


namespace TalnoRex.Helpers
{
    public class HashHelper
    {

        /// <summary>
        /// 10 × 1024 × 1024; chooses between the two SHA-1 implementations.
        /// </summary>
        static long tenmb = 10485760;

        public static string SHA256ToHexStr(string text)
        {
            var sha256Provider = new SHA256Managed();

            var hash = string.Empty;
            // Encoding.ASCII turns every non-ASCII character into '?', so texts that differ only
            // there hash alike; the result is 64 hex characters.
            foreach (var theByte in sha256Provider.ComputeHash(Encoding.ASCII.GetBytes(text)))
            {
                hash += theByte.ToString("x2");
            }
            return hash;
        }
        public static string SHA512ToHexStr(string text)
        {
            var sha512Provider = new SHA512Managed();

            var hash = string.Empty;
            // Same scheme as SHA256ToHexStr, giving 128 hex characters.
            foreach (var theByte in sha512Provider.ComputeHash(Encoding.ASCII.GetBytes(text)))
            {
                hash += theByte.ToString("x2");
            }
            return hash;
        }


        static byte[] ComputeHashBLAKE2(Stream data, CancellationToken? cancellationToken)
        {
            // A 20-byte digest, which HashBytesToHexString renders as 40 characters.
            Blake2sHashState hashState = Blake2s.CreateIncrementalHasher(20);
            // Rent may hand back an array larger than 32768, so the reads below use buffer.Length
            // rather than the requested size.
            byte[] buffer = ArrayPool<byte>.Shared.Rent(32768);
            int bytesRead;
            // An empty stream never enters the loop and yields the digest of empty input.
            while ((bytesRead = data.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Cancellation is checked only after a read that returned data. The buffer is
                // returned first because the throw skips the Return call at the end.
                if (cancellationToken != null && cancellationToken.Value.IsCancellationRequested)
                {
                    ArrayPool<byte>.Shared.Return(buffer);
                    hashState.Finish();
                    cancellationToken.Value.ThrowIfCancellationRequested();
                }
                hashState.Update(buffer.AsSpan(0, bytesRead));
            }
            ArrayPool<byte>.Shared.Return(buffer);
            return hashState.Finish();
        }
        public static string GetBlake2Hash(ZlpFileInfo file, CancellationToken? cancellationToken = null)
        {
            FileStream fileReader = null;
            try
            {
                // For reads, GetFileStream uses FileMode.OpenOrCreate, so a missing file is
                // created empty and hashed rather than reported.
                fileReader = ZetaStreamHelper.GetFileStream(file, System.IO.FileAccess.Read);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    fileReader.Close();
                }
                catch (Exception)
                {

                }
                throw;
            }
            catch (System.ComponentModel.Win32Exception winex)
            {
                //ignore errors like:
                /*
                 Win32Exception (0x80004005): Das Netzwerkkennwort ist falsch. at 
                 */
                try
                {
                    fileReader?.Close();
                }
                catch (Exception)
                {
                }
                // These open errors give null instead of a hash, so callers must handle null.
                return null;
            }
            try
            {
              
                return HashBytesToHexString(ComputeHashBLAKE2(fileReader, cancellationToken));
            }
            catch (OperationCanceledException)
            {
                // Cancellation skips the console message below and reaches the caller unchanged.
                throw;
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot create hash for:" + file.FullName + "  maybe the file is not accessible");
                throw e;
            }
            finally
            {
                fileReader?.Close();
            }
        }
        public static string GetBlake2Hash(string data)
        {
            try
            {
                // Hashes UTF-8 bytes, unlike SHA256ToHexStr and SHA512ToHexStr, which use ASCII.
                return HashBytesToHexString(Blake2s.ComputeHash(20, Encoding.UTF8.GetBytes(data)));
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot create hash maybe the file is not accessible");
                throw e;
            }
        }
     

        static SHA1 sha1 = SHA1.Create();

        public static string GetSha1Hash(ZlpFileInfo file)
        {


            // Opened outside the try, so an open failure reaches the caller without the console
            // message.
            FileStream fileReader = ZetaStreamHelper.GetFileStream(file, System.IO.FileAccess.Read);

            string hashresult = "";

            try
            {
                // Both branches compute the same SHA-1 digest and only the implementation class
                // differs; for example, a 20 MiB file uses SHA1CryptoServiceProvider.
                if (file.Length > HashHelper.tenmb)
                {
                    using (var hasher = new SHA1CryptoServiceProvider())
                        hashresult = HashBytesToHexString(hasher.ComputeHash(fileReader));
                }
                else
                {
                    using (var hasher = new SHA1Managed())
                        hashresult = HashBytesToHexString(hasher.ComputeHash(fileReader));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot create hash for:" + file.FullName + "  maybe the file is not accessible");
                throw e;
            }
            finally
            {
                fileReader?.Close();
            }

            return hashresult;
        }

        public static string GetSha1Hash(string data)
        {


            string hashresult = "";
            try
            {
                // Here the threshold is compared with the character count, not a byte count.
                if (data.Length > HashHelper.tenmb)
                {
                    using (var hasher = new SHA1CryptoServiceProvider())
                        hashresult = HashBytesToHexString(hasher.ComputeHash(Encoding.UTF8.GetBytes(data)));
                }
                else
                {
                    using (var hasher = new SHA1Managed())
                        hashresult = HashBytesToHexString(hasher.ComputeHash(Encoding.UTF8.GetBytes(data)));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot create hash maybe the file is not accessible");
                throw e;
            }

            return hashresult;
        }

        public static string HashBytesToHexString(byte[] hashBytes)
        {
            // Example: byte 0xAB (171) gives 171/16 = 10 → 'a' and 171%16 = 11 → 'b', so "ab"; an
            // empty array gives an empty string.
            int resultLength = hashBytes.Length * 2;
            char[] hashResult = new char[resultLength];

            int sourceByteCounter = 0;
            int hashResultCounter = 0;
            hashResultCounter = 0;
            for (; hashResultCounter < resultLength; hashResultCounter += 2)
            {
                byte sourceByte = hashBytes[sourceByteCounter++];
                hashResult[hashResultCounter] = GetHexValue(sourceByte / 16);
                hashResult[hashResultCounter + 1] = GetHexValue(sourceByte % 16);
            }

            return new string(hashResult);
        }

        private static char GetHexValue(int i)
        {
            if (i < 0 || i > 15)
                throw new ArgumentOutOfRangeException("i", "i must be between 0 and 15.");

            // 48 is '0' in ASCII and 97 is 'a', so 0–9 map to digits and 10–15 map to 'a'–'f'.
            if (i < 10)
            {
                return (char)(i + 48);
            }
            else
            {
                return (char)((i - 10 + 97));
            }
        }


    }
}
