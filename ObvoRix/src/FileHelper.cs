/*
 * Computes a lowercase hexadecimal SHA-256 digest of a stream's full contents.
 */
using ObvoRix.Interfaces;
using System;
using System.IO;
using System.Security.Cryptography;

namespace ObvoRix
{
    public class FileHelper : IFileHelper
    {
        public string CalculateHash(Stream stream)
        {
            using(var sha256 = SHA256.Create())
            {
                // The hash is taken from the start of the stream, and the position is reset
                // afterwards so the caller can read the stream again. The stream must therefore be
                // seekable.
                stream.Position = 0;
                var hashBytes = sha256.ComputeHash(stream);
                stream.Position = 0;
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
