/*
 * Stores and restores an Absolute Ocean user name and password as byte strings scattered through a
 * file of random filler bytes, and reports whether the object from
 * AbsoluteOcean_DataModel.GetAbsoluteOcean is configured. Saving first fills the whole file with
 * filler, then writes a start offset into byte 0 and lays out each string as a length byte
 * followed by data bytes. Each data byte's value plus one is the distance to the next byte.
 * Loading walks the same offsets from byte 0 through ReadItemFromFile and decodes both strings as
 * UTF-8. Save and load must therefore keep exactly the same layout and field order, with the user
 * name before the password.
 */
using System;
using Alvetro.Utils;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace NaviModel.AbsoluteOcean
{
    public static class AbsoluteOcean_Utils
    {
        internal static bool IsAbsoluteOceanConfigured()
        {
            AbsoluteOcean object_absoluteOcean = AbsoluteOcean_DataModel.GetAbsoluteOcean();
            if (object_absoluteOcean is null)
            {
                // access not configured
                return false;
            }
            else
            {
                // Check if it is configured
                return object_absoluteOcean.IsAbsoluteOceanConfigured();
            }
        }
        /// <summary>
        /// Loads absolute ocean user credentials
        /// </summary>
        public static AbsoluteOcean LoadAbsoluteOceanConfiguration(string filePath)
        {
            // Create a new object
            AbsoluteOcean result = new AbsoluteOcean();
            // Check if the file does not exist
            if (!File.Exists(filePath))
            {
                // A missing file yields a new object on which UpdateConfiguration was never
                // called, so callers always get a non-null result.
                return result;
            }
            // Temporary pointer
            int pointer;
            // Username and password in utf-8 encoding
            byte[] userName = null;
            byte[] userPassword = null;

            // Open file to read
            using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                // Read start pointer
                pointer = reader.ReadByte();

                // Make sure that this is not a reset file
                if (pointer >= reader.BaseStream.Length)
                {
                    // Byte 0 holds the start offset, so an offset at or past the end of the file,
                    // as in a one-byte file, means nothing was stored and the unconfigured object
                    // is returned.
                    return result;
                }
                // Read username
                reader.BaseStream.Position = pointer;
                // The pointer is passed by reference, so after the user name has been read it
                // already points at the password's length byte, where the second call starts.
                if (!ReadItemFromFile(reader, ref pointer, ref userName))
                {
                    // Username read unsuccessful
                    return result;
                }
                // Read password
                if (!ReadItemFromFile(reader, ref pointer, ref userPassword))
                {
                    // Password read unsuccessful
                    return result;
                }
            }
            // Update configuration
            result.UpdateConfiguration(true, Encoding.UTF8.GetString(userName), Encoding.UTF8.GetString(userPassword));

            // Successful read of file
            return result;
        }

        /// <summary>
        /// Reads one length-prefixed item starting at pointer and leaves pointer just past the gap
        /// after its last byte. Example: pointer 50 holds length 1 and position 51 holds 65, so
        /// pointer ends at 51 + 66 = 117. Returns false if any position is at or past the end of
        /// the file or the stream throws, and buffer may then be partly filled. A length of zero
        /// succeeds with an empty buffer.
        /// </summary>
        private static bool ReadItemFromFile(BinaryReader reader, ref int pointer, ref byte[] buffer)
        {
            // Every stream error is caught here, so a truncated or unreadable file comes back as
            // false rather than as an exception.
            try
            {
                // Move pointer
                reader.BaseStream.Position = pointer;
                // Check if at end of the file
                if (pointer >= reader.BaseStream.Length)
                {
                    return false;
                }
                // Read length
                int length = reader.ReadByte();

                // Move pointers
                pointer += 1;

                // Allocate space and read data
                buffer = new byte[length];
                // Each byte sits at its own computed position, so the loop seeks before every read
                // instead of reading sequentially.
                for (int i = 0; i < length; i++)
                {
                    // Check if at end of the file
                    if (pointer >= reader.BaseStream.Length)
                    {
                        return false;
                    }
                    // Read the byte
                    reader.BaseStream.Position = pointer;
                    buffer[i] = reader.ReadByte();
                    // Increment pointer
                    pointer += (buffer[i] + 1);
                }
                // Success
                return true;
            }
            catch
            {
                // Return fail
                return false;
            }
        }
        /// <summary>
        /// Save absolute ocean credentials
        /// </summary>
        public static void SaveAbsoluteOceanConfiguration(bool persist, byte[] userName, byte[] userPassword)
        {
            // Both the delete and the save target a fixed file name in the folder returned by
            // EUtil.GetProgramDataFolder.
            string absoluteOceanPath = Path.Combine(EUtil.GetProgramDataFolder(), "AbsoluteOceanCredentials.dat");
            // Check if file already exists
            if (File.Exists(absoluteOceanPath))
            {
                // Any earlier file is removed first, so a call with persist false leaves no stored
                // credentials behind.
                File.Delete(absoluteOceanPath);
            }
            // Check if this is not a persist operation
            if (!persist)
            {
                return;
            }

            // Random start pointer of the real data
            byte startPointer = GetRandomBytes(41, 126);
            // Obfuscation initial phase of adding random numbers
            int initialPhaseItems = 1 + startPointer + GetObfuscationSpaceCount(userName) + GetObfuscationSpaceCount(userPassword);
            // Write data to file
            using (BinaryWriter writer = new BinaryWriter(File.Open(absoluteOceanPath, FileMode.Create)))
            {
                // Write initial random phase
                for (int i = 0; i < initialPhaseItems; i++)
                {
                    // The filler count covers the start offset, one byte per length prefix, each
                    // data byte's value plus one, and one spare byte. Every position written below
                    // therefore lies inside the file, and the file ends one byte past the final
                    // pointer. Example: start 50, user name byte 65 and password byte 66 give 1 +
                    // 50 + 67 + 68 = 186 bytes, while the final pointer is 185.
                    writer.Write(GetRandomBytes(41, 126));
                }

                // Write real data
                // Pointers
                writer.BaseStream.Position = 0;
                // Seeking back to 0 overwrites the first filler byte with the offset the loader
                // reads first. The offset is always at least 41, so the data never lands on byte
                // 0.
                writer.Write(startPointer);
                int pointer = startPointer;

                // Username
                writer.BaseStream.Position = pointer;
                // Write length
                writer.Write((byte)userName.Length);
                pointer += 1;
                for (int i = 0; i < userName.Length; i++)
                {
                    // Write data
                    writer.BaseStream.Position = pointer;
                    // The written byte doubles as the gap to the next position, matching the step
                    // in ReadItemFromFile.
                    writer.Write(userName[i]);
                    // Increment pointers with random and position
                    pointer += (userName[i] + 1);
                }

                // Password
                writer.BaseStream.Position = pointer;
                // Write length
                writer.Write((byte)userPassword.Length);
                // The password's length byte goes exactly where the user name walk ended, which is
                // where the loader's second call starts.
                pointer += 1;
                for (int i = 0; i < userPassword.Length; i++)
                {
                    // Write data
                    writer.BaseStream.Position = pointer;
                    writer.Write(userPassword[i]);
                    // Increment pointers with random and position
                    pointer += (userPassword[i] + 1);
                }
            }
        }

        /// <summary>
        /// Draws single bytes from the cryptographic generator and keeps the first one between
        /// lower and upper inclusive. With 41 and 126, each draw succeeds with a chance of 86 in
        /// 256. After 1000 failed draws lower itself is returned, so the result is always in range.
        /// </summary>
        private static byte GetRandomBytes(byte lower, byte upper)
        {
            // Generate byte
            byte[] bytes = new byte[1];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                // availablility of a random number is = (upper bound - lower bound) / upper bound so for a 95 range with an max 1000 trials.
                for (int i = 0; i < 1000; i++)
                {
                    rng.GetBytes(bytes);
                    if (bytes[0] >= lower && bytes[0] <= upper)
                    {
                        return bytes[0];
                    }
                }
            }
            // No number found, return lower limit
            return lower;
        }

        /// <summary>
        /// Returns how many file positions one item spans: one for its length byte, plus each
        /// byte's value plus one. Example: bytes 65 and 66 give 66 + 67 + 1 = 134.
        /// </summary>
        private static int GetObfuscationSpaceCount(byte[] array)
        {
            int count = 0;
            for(int i = 0; i < array.Length; i++)
            {
                count += (array[i] + 1);
            }
            return count + 1;
        }
    }

}
