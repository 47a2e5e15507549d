using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    /// <summary>
    /// This is a native implementation of writing tar files, 
    /// No compression must be used for simplicity
    /// </summary>
    public class TarFile
    {
        List<TarFileContent> content = new List<TarFileContent>();

        public TarFile() { }

        public void addFile(TarFileContent c)
        {
            content.Add(c);
        }

        /// <summary>
        /// The fields below fill 257 bytes, and Size pads the struct to one 512-byte tar block with
        /// zeros.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512)] // forces to keep the order they were in the struct and how they marsh it to bytes
        struct TarHeader
        {
            /// <summary>
            /// Not nul terminated! - 
            /// Some implementations do not recognize when the name takes the entire space, 
            /// so it needs to nulls at the end to atleast 1 char terminate it.
            /// In the case when the name fills to the end, some implementations (i.e. android) assume
            /// the name your filename is FILENAME (unterminated) and thus
            /// dont recognize directories properly and interprets this as a file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string fileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string mode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string uid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string gid;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string fileSize; // NB! 500 is translated to rubbish because of the spaces.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string modTime;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string checksum;
            /// <summary>
            /// Offset 156 in the header; with the sizes above, checksum lies at offsets 148 to 155.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public byte linkType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string nameOfLink;

        }

        /// <summary>
        /// TarFileContent class to store files
        /// </summary>
        public class TarFileContent
        {
            public string fileName;
            public byte[] content = new byte[0];
            /// <summary>
            /// 493 decimal is 0755 octal, so toStr writes "0000755" in the 8-byte field.
            /// </summary>
            public int mode = 493; // = 755 octal
            public int uid = 1;
            public int gid = 1;
            public DateTime modTime = DateTime.Now;
            /// <summary>
            /// Type represents simple char type
            /// </summary>
            public enum linkIndicators
            {
                NormalFile = 48,   // 0  -- archivefile (preferred code)
                HardLink = 49,     // 1
                SymLink = 50,      // 2
                CharDev = 51,      // 3
                BlockDev = 52,     // 4
                Dir = 53,          // 5
                FIFO = 54          // 6
                // currently no support for more extended types.....
            }
            public linkIndicators type = linkIndicators.NormalFile;

            public TarFileContent(String fileName)
            {
                this.fileName = fileName;
            }
        }


        private static byte[] StructureToByteArray(object obj)
        {

            // Matches the Size of TarHeader; a smaller buffer would cut the header short.
            int len = 512;

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.Copy(arr, 0, ptr, len);

            Marshal.StructureToPtr(obj, ptr, true);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;

        }

        /// <summary>
        /// Just create string of integer val as an octal number - right-aligned - this is what tar wants
        /// </summary>
        /// <param name="val"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        private string toStr(int val, int n)
        {
            string r = "";

            while (n > 1)
            {
                // Writes exactly n-1 octal digits, padded with leading zeros, and keeps only the
                // low 3*(n-1) bits. For example, toStr(500, 12) gives "00000000764".
                r = (val & 7) + r;
                n--;
                val >>= 3;
            }

            return r;
        }

        /// <summary>
        /// Calculates chechsum for one TarHeader
        /// </summary>
        private string calcChecksum(TarHeader th)
        {
            byte[] b = StructureToByteArray(th);

            int i, chk = 0;
            // Tar computes the checksum as if the checksum field itself held eight spaces. Offsets
            // 148 to 155 hold that field.
            for (i = 0; i < 8; i++) // 8 spaces in chksum place
                b[i + 148] = (byte)' '; // set empty char


            for (i = 0; i < b.Length; i++)
                chk += b[i];

            // Six digits followed by a null byte. The largest possible sum is 512*255 = 130560,
            // which fits in six octal digits.
            return toStr(chk, 7);
        }

        public void write(Stream ms)
        {
            byte[] empty = new byte[512];

            // write header
            foreach (TarFileContent f in content)
            {
                TarHeader th = new TarHeader();
                th.fileName = f.fileName;
                th.mode = toStr(f.mode, 8);
                th.uid = toStr(f.uid, 8);
                th.gid = toStr(f.gid, 8);
                th.fileSize = toStr(f.content.Length, 12);
                th.linkType = (byte)f.type;
                th.nameOfLink = "";
                // The cast applies to the whole TimeSpan, so this gives whole seconds since the
                // Unix epoch in UTC.
                th.modTime = toStr((int)(f.modTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds, 12);
                // Must run after every other field is set, because the checksum covers all of the
                // header bytes.
                th.checksum = calcChecksum(th);

                byte[] bt = StructureToByteArray(th);

                ms.Write(bt, 0, 512);

                // write content
                ms.Write(f.content, 0, f.content.Length);
                // Pads the content to a multiple of 512 bytes. A length of 700 gives 512-188 = 324
                // bytes of padding; an exact multiple gives 512, which is reset to 0.
                int cnt = 512 - (f.content.Length & 511);
                if (cnt == 512)
                    cnt = 0;
                ms.Write(empty, 0, cnt);
            }

            // write file end
            ms.Write(empty, 0, 512);
            // Tar marks the end of an archive with two zero-filled blocks.
            ms.Write(empty, 0, 512);

        }
    }
}
