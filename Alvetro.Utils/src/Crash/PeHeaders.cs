using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
namespace Alvetro.Utils.Crash
{
    /// <summary>
    /// Reads the DOS, file, optional and section headers of a PE image, either from a loaded module
    /// in memory or from a stream, so crash reports can show the image's build details.
    /// </summary>
    internal class PeHeaders
    {
        /// <summary>
        /// Set from the optional header magic; any value other than the 64-bit magic is treated as
        /// 32-bit.
        /// </summary>
        private bool _is32bit = false;

        private IMAGE_DOS_HEADER dosHeader;
        private IMAGE_FILE_HEADER fileHeader;
        private IMAGE_OPTIONAL_HEADER32 optionalHeader32;
        private IMAGE_OPTIONAL_HEADER64 optionalHeader64;
        private IMAGE_SECTION_HEADER[] imageSectionHeaders;

        /// <summary>
        /// Private so that instances come only from the factory methods, which always call Load
        /// before returning.
        /// </summary>
        private PeHeaders()
        {
            // empty.
        }

        /// <summary>
        /// The manifest module's HINSTANCE is the base address where the loader mapped the image,
        /// so the headers are read from memory rather than from the file on disk.
        /// </summary>
        public static PeHeaders FromAssembly(Assembly assembly)
        {
            return FromUnmanagedPtr(Marshal.GetHINSTANCE(assembly.ManifestModule));
        }

        /// <summary>
        /// The pointer must be the start of a mapped PE image; nothing here checks the DOS or NT
        /// signatures, so any other address yields garbage or an access violation.
        /// </summary>
        public static PeHeaders FromUnmanagedPtr(IntPtr memoryPtr)
        {
            PeHeaders headers = new PeHeaders();
            headers.Load(memoryPtr, 0);

            return headers;
        }

        /// <summary>
        /// Stream variant: every field is read sequentially after one seek to e_lfanew, so the
        /// stream must be positioned at the DOS header on entry.
        /// </summary>
        private void Load(System.IO.Stream stream)
        {
            BinaryReader br = new BinaryReader(stream);
            dosHeader = FromBinaryReader<IMAGE_DOS_HEADER>(br);

            // e_lfanew is an offset from the start of the file, which is why the seek uses
            // SeekOrigin.Begin.
            stream.Seek(dosHeader.e_lfanew, SeekOrigin.Begin);
            // The four-byte NT signature is read only to move past it; its value is not checked.
            UInt32 ntHeadersSignature = br.ReadUInt32();
            fileHeader = FromBinaryReader<IMAGE_FILE_HEADER>(br);

            // Peeking at the magic consumes two bytes, so they are handed back as lookahead to
            // fill the first two bytes of the optional header structure.
            UInt16 peOptionalHeaderSignature = br.ReadUInt16();
            _is32bit = !(peOptionalHeaderSignature == IMAGE_NT_OPTIONAL_HDR64_MAGIC);
            // Bytes are packed high byte first, for example 0x020B becomes { 0x02, 0x0B }.
            byte[] peOptionalHeaderSignatureData = new byte[] { (byte)(peOptionalHeaderSignature >> 8), (byte)(peOptionalHeaderSignature & 0xFF) };
            if (_is32bit)
            {
                optionalHeader32 = FromBinaryReader<IMAGE_OPTIONAL_HEADER32>(br, peOptionalHeaderSignatureData);
            }
            else optionalHeader64 = FromBinaryReader<IMAGE_OPTIONAL_HEADER64>(br, peOptionalHeaderSignatureData);

            // Section headers follow the optional header directly, so the reader must sit just
            // past it; this relies on the structure sizes matching SizeOfOptionalHeader.
            imageSectionHeaders = new IMAGE_SECTION_HEADER[fileHeader.NumberOfSections];
            for (int headerNo = 0; headerNo < imageSectionHeaders.Length; ++headerNo)
            {
                imageSectionHeaders[headerNo] = FromBinaryReader<IMAGE_SECTION_HEADER>(br);
            }
        }

        /// <summary>
        /// Memory variant: index is a byte offset from memPtr and advances by the size of each
        /// structure read.
        /// </summary>
        private void Load(IntPtr memPtr, Int64 index)
        {
            long baseIndex = index;
            dosHeader = FromMemoryPtr<IMAGE_DOS_HEADER>(memPtr, ref index);

            // e_lfanew counts from the image base, so it is added to the starting offset and not
            // to the position after the DOS header.
            index = baseIndex + dosHeader.e_lfanew;
            // Skips the four-byte NT signature without checking it.
            index += 4; // skip ntHeadersSignature
            fileHeader = FromMemoryPtr<IMAGE_FILE_HEADER>(memPtr, ref index);

            // Peeks at the magic without advancing index, so the optional header structure read
            // next still starts with its own Magic field.
            Int16 peOptionalHeaderSignature = Marshal.ReadInt16(new IntPtr(memPtr.ToInt64() + index));
            _is32bit = !(peOptionalHeaderSignature == IMAGE_NT_OPTIONAL_HDR64_MAGIC);
            if (_is32bit)
            {
                optionalHeader32 = FromMemoryPtr<IMAGE_OPTIONAL_HEADER32>(memPtr, ref index);
            }
            else optionalHeader64 = FromMemoryPtr<IMAGE_OPTIONAL_HEADER64>(memPtr, ref index);

            // Section headers are read back to back right after the optional header; a section
            // count of zero leaves an empty array, not null.
            imageSectionHeaders = new IMAGE_SECTION_HEADER[fileHeader.NumberOfSections];
            for (int headerNo = 0; headerNo < imageSectionHeaders.Length; ++headerNo)
            {
                imageSectionHeaders[headerNo] = FromMemoryPtr<IMAGE_SECTION_HEADER>(memPtr, ref index);
            }
        }

        /// <summary>
        /// Marshals a blittable structure from the reader; lookahead bytes already taken from the
        /// stream go in front of the buffer and only the remainder is read.
        /// </summary>
        private static T FromBinaryReader<T>(BinaryReader reader, byte[] lookahead = null)
        {
            byte[] buffer = new byte[Marshal.SizeOf(typeof(T))];
            int index = 0;
            if (lookahead != null)
            {
                Array.Copy(lookahead, buffer, 0);
                index = lookahead.Length;
            }
            // The read's return value is ignored, so a short stream leaves the tail of the buffer
            // zeroed instead of failing.
            reader.Read(buffer, index, buffer.Length - index);
            // The buffer is pinned so its address stays fixed while PtrToStructure copies from it.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            T theStructure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();

            return theStructure;
        }

        /// <summary>
        /// Reads a T at memPtr + index and moves index past it, so successive calls walk the
        /// headers in order.
        /// </summary>
        private static T FromMemoryPtr<T>(System.IntPtr memPtr, ref Int64 index)
        {
            T theStructure = (T)Marshal.PtrToStructure(new IntPtr(memPtr.ToInt64() + index), typeof(T));
            index += Marshal.SizeOf(typeof(T));
            return theStructure;
        }

        #region InnerTypes
        /// <summary>
        /// Explicit offsets match the 40-byte on-disk section header, with Characteristics at
        /// offset 36.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct IMAGE_SECTION_HEADER
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] Name;
            [FieldOffset(8)]
            public UInt32 VirtualSize;
            [FieldOffset(12)]
            public UInt32 VirtualAddress;
            [FieldOffset(16)]
            public UInt32 SizeOfRawData;
            [FieldOffset(20)]
            public UInt32 PointerToRawData;
            [FieldOffset(24)]
            public UInt32 PointerToRelocations;
            [FieldOffset(28)]
            public UInt32 PointerToLinenumbers;
            [FieldOffset(32)]
            public UInt16 NumberOfRelocations;
            [FieldOffset(34)]
            public UInt16 NumberOfLinenumbers;
            [FieldOffset(36)]
            public DataSectionFlags Characteristics;

            /// <summary>
            /// Builds the name from all eight chars, so a short name keeps its trailing NUL padding
            /// in the string.
            /// </summary>
            public string Section
            {
                get { return new string(Name); }
            }
        }

        [Flags]
        public enum DataSectionFlags : uint
        {
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            TypeReg = 0x00000000,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            TypeDsect = 0x00000001,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            TypeNoLoad = 0x00000002,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            TypeGroup = 0x00000004,
            /// <summary>
            /// The section should not be padded to the next boundary. This flag is obsolete and is replaced by IMAGE_SCN_ALIGN_1BYTES. This is valid only for object files.
            /// </summary>
            TypeNoPadded = 0x00000008,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            TypeCopy = 0x00000010,
            /// <summary>
            /// The section contains executable code.
            /// </summary>
            ContentCode = 0x00000020,
            /// <summary>
            /// The section contains initialized data.
            /// </summary>
            ContentInitializedData = 0x00000040,
            /// <summary>
            /// The section contains uninitialized data.
            /// </summary>
            ContentUninitializedData = 0x00000080,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            LinkOther = 0x00000100,
            /// <summary>
            /// The section contains comments or other information. This is valid only for object files.
            /// </summary>
            LinkInfo = 0x00000200,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            TypeOver = 0x00000400,
            /// <summary>
            /// The section will not become part of the image. This is valid only for object files.
            /// </summary>
            LinkRemove = 0x00000800,
            /// <summary>
            /// The section contains COMDAT data. For more information, see section 5.5.6, “COMDAT Sections (Object Only).” This is valid only for object files.
            /// </summary>
            LinkComDat = 0x00001000,
            /// <summary>
            /// Reset speculative exceptions handling bits in the TLB entries for this section.
            /// </summary>
            NoDeferSpecExceptions = 0x00004000,
            /// <summary>
            /// The section contains data referenced through the global pointer (GP).
            /// </summary>
            RelativeGP = 0x00008000,
            /// <summary>
            /// Shares its value with Memory16Bit.
            /// </summary>
            MemPurgeable = 0x00020000,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            Memory16Bit = 0x00020000,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            MemoryLocked = 0x00040000,
            /// <summary>
            /// Reserved for future use.
            /// </summary>
            MemoryPreload = 0x00080000,
            /// <summary>
            /// Align data on a 1-byte boundary. Valid only for object files.
            /// </summary>
            Align1Bytes = 0x00100000,
            /// <summary>
            /// Align data on a 2-byte boundary. Valid only for object files.
            /// </summary>
            Align2Bytes = 0x00200000,
            /// <summary>
            /// Align data on a 4-byte boundary. Valid only for object files.
            /// </summary>
            Align4Bytes = 0x00300000,
            /// <summary>
            /// Align data on a 8-byte boundary. Valid only for object files.
            /// </summary>
            Align8Bytes = 0x00400000,
            /// <summary>
            /// Align data on a 16-byte boundary. Valid only for object files.
            /// </summary>
            Align16Bytes = 0x00500000,
            /// <summary>
            /// Align data on a 32-byte boundary. Valid only for object files.
            /// </summary>
            Align32Bytes = 0x00600000,
            /// <summary>
            /// Align data on a 64-byte boundary. Valid only for object files.
            /// </summary>
            Align64Bytes = 0x00700000,
            /// <summary>
            /// Align data on a 128-byte boundary. Valid only for object files.
            /// </summary>
            Align128Bytes = 0x00800000,
            /// <summary>
            /// Align data on a 256-byte boundary. Valid only for object files.
            /// </summary>
            Align256Bytes = 0x00900000,
            /// <summary>
            /// Align data on a 512-byte boundary. Valid only for object files.
            /// </summary>
            Align512Bytes = 0x00A00000,
            /// <summary>
            /// Align data on a 1024-byte boundary. Valid only for object files.
            /// </summary>
            Align1024Bytes = 0x00B00000,
            /// <summary>
            /// Align data on a 2048-byte boundary. Valid only for object files.
            /// </summary>
            Align2048Bytes = 0x00C00000,
            /// <summary>
            /// Align data on a 4096-byte boundary. Valid only for object files.
            /// </summary>
            Align4096Bytes = 0x00D00000,
            /// <summary>
            /// Align data on a 8192-byte boundary. Valid only for object files.
            /// </summary>
            Align8192Bytes = 0x00E00000,
            /// <summary>
            /// The section contains extended relocations.
            /// </summary>
            LinkExtendedRelocationOverflow = 0x01000000,
            /// <summary>
            /// The section can be discarded as needed.
            /// </summary>
            MemoryDiscardable = 0x02000000,
            /// <summary>
            /// The section cannot be cached.
            /// </summary>
            MemoryNotCached = 0x04000000,
            /// <summary>
            /// The section is not pageable.
            /// </summary>
            MemoryNotPaged = 0x08000000,
            /// <summary>
            /// The section can be shared in memory.
            /// </summary>
            MemoryShared = 0x10000000,
            /// <summary>
            /// The section can be executed as code.
            /// </summary>
            MemoryExecute = 0x20000000,
            /// <summary>
            /// The section can be read.
            /// </summary>
            MemoryRead = 0x40000000,
            /// <summary>
            /// The section can be written to.
            /// </summary>
            MemoryWrite = 0x80000000
        }

        /// <summary>
        /// Eight bytes per entry: a relative virtual address and a size.
        /// </summary>
        public struct IMAGE_DATA_DIRECTORY
        {
            public UInt32 VirtualAddress;
            public UInt32 Size;
        }

        /// <summary>
        /// Relies on the default sequential layout with only UInt16 fields before e_lfanew, so the
        /// structure is 64 bytes and e_lfanew lands at offset 60.
        /// </summary>
        public struct IMAGE_DOS_HEADER
        {      // DOS .EXE header
            public UInt16 e_magic;              // Magic number
            public UInt16 e_cblp;               // Bytes on last page of file
            public UInt16 e_cp;                 // Pages in file
            public UInt16 e_crlc;               // Relocations
            public UInt16 e_cparhdr;            // Size of header in paragraphs
            public UInt16 e_minalloc;           // Minimum extra paragraphs needed
            public UInt16 e_maxalloc;           // Maximum extra paragraphs needed
            public UInt16 e_ss;                 // Initial (relative) SS value
            public UInt16 e_sp;                 // Initial SP value
            public UInt16 e_csum;               // Checksum
            public UInt16 e_ip;                 // Initial IP value
            public UInt16 e_cs;                 // Initial (relative) CS value
            public UInt16 e_lfarlc;             // File address of relocation table
            public UInt16 e_ovno;               // Overlay number
            public UInt16 e_res_0;              // Reserved words
            public UInt16 e_res_1;              // Reserved words
            public UInt16 e_res_2;              // Reserved words
            public UInt16 e_res_3;              // Reserved words
            public UInt16 e_oemid;              // OEM identifier (for e_oeminfo)
            public UInt16 e_oeminfo;            // OEM information; e_oemid specific
            public UInt16 e_res2_0;             // Reserved words
            public UInt16 e_res2_1;             // Reserved words
            public UInt16 e_res2_2;             // Reserved words
            public UInt16 e_res2_3;             // Reserved words
            public UInt16 e_res2_4;             // Reserved words
            public UInt16 e_res2_5;             // Reserved words
            public UInt16 e_res2_6;             // Reserved words
            public UInt16 e_res2_7;             // Reserved words
            public UInt16 e_res2_8;             // Reserved words
            public UInt16 e_res2_9;             // Reserved words
            public UInt32 e_lfanew;             // File address of new exe header
        }

        /// <summary>
        /// Pack = 1 keeps the structure at 20 bytes so the next read starts exactly at the optional
        /// header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IMAGE_FILE_HEADER
        {
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            public UInt32 TimeDateStamp;
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }

        /// <summary>
        /// 32-bit layout: it has BaseOfData and 32-bit ImageBase and stack/heap sizes, which the
        /// 64-bit layout does not.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IMAGE_OPTIONAL_HEADER32
        {
            //
            // Standard fields.
            //

            public UInt16 Magic;
            public Byte MajorLinkerVersion;
            public Byte MinorLinkerVersion;
            public UInt32 SizeOfCode;
            public UInt32 SizeOfInitializedData;
            public UInt32 SizeOfUninitializedData;
            public UInt32 AddressOfEntryPoint;
            public UInt32 BaseOfCode;
            public UInt32 BaseOfData;

            //
            // NT additional fields.
            //

            public UInt32 ImageBase;
            public UInt32 SectionAlignment;
            public UInt32 FileAlignment;
            public UInt16 MajorOperatingSystemVersion;
            public UInt16 MinorOperatingSystemVersion;
            public UInt16 MajorImageVersion;
            public UInt16 MinorImageVersion;
            public UInt16 MajorSubsystemVersion;
            public UInt16 MinorSubsystemVersion;
            public UInt32 Win32VersionValue;
            public UInt32 SizeOfImage;
            public UInt32 SizeOfHeaders;
            public UInt32 CheckSum;
            public UInt16 Subsystem;
            public UInt16 DllCharacteristics;
            public UInt32 SizeOfStackReserve;
            public UInt32 SizeOfStackCommit;
            public UInt32 SizeOfHeapReserve;
            public UInt32 SizeOfHeapCommit;
            public UInt32 LoaderFlags;
            public UInt32 NumberOfRvaAndSizes;
            public IMAGE_DATA_DIRECTORY ExportTable;
            public IMAGE_DATA_DIRECTORY ImportTable;
            public IMAGE_DATA_DIRECTORY ResourceTable;
            public IMAGE_DATA_DIRECTORY ExceptionTable;
            public IMAGE_DATA_DIRECTORY CertificateTable;
            public IMAGE_DATA_DIRECTORY BaseRelocationTable;
            public IMAGE_DATA_DIRECTORY Debug;
            public IMAGE_DATA_DIRECTORY Architecture;
            public IMAGE_DATA_DIRECTORY GlobalPtr;
            public IMAGE_DATA_DIRECTORY TLSTable;
            public IMAGE_DATA_DIRECTORY LoadConfigTable;
            public IMAGE_DATA_DIRECTORY BoundImport;
            public IMAGE_DATA_DIRECTORY IAT;
            public IMAGE_DATA_DIRECTORY DelayImportDescriptor;
            public IMAGE_DATA_DIRECTORY CLRRuntimeHeader;
            public IMAGE_DATA_DIRECTORY Reserved;
        }

        /// <summary>
        /// 64-bit layout: it has no BaseOfData, and ImageBase and the stack/heap sizes are 64-bit,
        /// so every later field sits at a different offset from the 32-bit form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IMAGE_OPTIONAL_HEADER64
        {
            //
            // Standard fields.
            //

            public UInt16 Magic;
            public Byte MajorLinkerVersion;
            public Byte MinorLinkerVersion;
            public UInt32 SizeOfCode;
            public UInt32 SizeOfInitializedData;
            public UInt32 SizeOfUninitializedData;
            public UInt32 AddressOfEntryPoint;
            public UInt32 BaseOfCode;

            //
            // NT additional fields.
            //
            public UInt64 ImageBase;
            public UInt32 SectionAlignment;
            public UInt32 FileAlignment;
            public UInt16 MajorOperatingSystemVersion;
            public UInt16 MinorOperatingSystemVersion;
            public UInt16 MajorImageVersion;
            public UInt16 MinorImageVersion;
            public UInt16 MajorSubsystemVersion;
            public UInt16 MinorSubsystemVersion;
            public UInt32 Win32VersionValue;
            public UInt32 SizeOfImage;
            public UInt32 SizeOfHeaders;
            public UInt32 CheckSum;
            public UInt16 Subsystem;
            public UInt16 DllCharacteristics;
            public UInt64 SizeOfStackReserve;
            public UInt64 SizeOfStackCommit;
            public UInt64 SizeOfHeapReserve;
            public UInt64 SizeOfHeapCommit;
            public UInt32 LoaderFlags;
            public UInt32 NumberOfRvaAndSizes;
            public IMAGE_DATA_DIRECTORY ExportTable;
            public IMAGE_DATA_DIRECTORY ImportTable;
            public IMAGE_DATA_DIRECTORY ResourceTable;
            public IMAGE_DATA_DIRECTORY ExceptionTable;
            public IMAGE_DATA_DIRECTORY CertificateTable;
            public IMAGE_DATA_DIRECTORY BaseRelocationTable;
            public IMAGE_DATA_DIRECTORY Debug;
            public IMAGE_DATA_DIRECTORY Architecture;
            public IMAGE_DATA_DIRECTORY GlobalPtr;
            public IMAGE_DATA_DIRECTORY TLSTable;
            public IMAGE_DATA_DIRECTORY LoadConfigTable;
            public IMAGE_DATA_DIRECTORY BoundImport;
            public IMAGE_DATA_DIRECTORY IAT;
            public IMAGE_DATA_DIRECTORY DelayImportDescriptor;
            public IMAGE_DATA_DIRECTORY CLRRuntimeHeader;
            public IMAGE_DATA_DIRECTORY Reserved;
        }
        #endregion

        #region Constants

        /// <summary>
        /// Optional header magic values; only the 64-bit one is compared against.
        /// </summary>
        private const UInt16 IMAGE_NT_OPTIONAL_HDR32_MAGIC = 0x10b;
        private const UInt16 IMAGE_NT_OPTIONAL_HDR64_MAGIC = 0x20b;
        #endregion

        #region Properties
        /// <summary>
        /// True for any magic other than the 64-bit value; tells which of OptionalHeader32 or
        /// OptionalHeader64 was filled.
        /// </summary>
        public bool Is32BitOptionalHeader
        {
            get
            {
                return _is32bit;
            }
        }

        public IMAGE_FILE_HEADER FileHeader
        {
            get
            {
                return fileHeader;
            }
        }

        /// <summary>
        /// Holds a default value when the image uses the 64-bit header.
        /// </summary>
        public IMAGE_OPTIONAL_HEADER32 OptionalHeader32
        {
            get
            {
                return optionalHeader32;
            }
        }

        /// <summary>
        /// Holds a default value when the image uses the 32-bit header.
        /// </summary>
        public IMAGE_OPTIONAL_HEADER64 OptionalHeader64
        {
            get
            {
                return optionalHeader64;
            }
        }

        public IMAGE_SECTION_HEADER[] ImageSectionHeaders
        {
            get
            {
                return imageSectionHeaders;
            }
        }

        /// <summary>
        /// TimeDateStamp counts seconds since 1970-01-01 UTC; the current local UTC offset is then
        /// added, so the result is local time for that instant. For example 86400 gives 1970-01-02
        /// 00:00 plus the offset.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                DateTime d = new DateTime(1970, 1, 1, 0, 0, 0);
                d = d.AddSeconds(fileHeader.TimeDateStamp);
                // The offset is taken for the date being converted, so the daylight-saving rule
                // applies for that date rather than for today.
                d += TimeZone.CurrentTimeZone.GetUtcOffset(d);
                return d;
            }
        }
        #endregion
    }
}
