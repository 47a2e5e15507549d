/*
 * Converts geoid and height grids from several source formats into one common binary grid file,
 * and reads that file back. Every converter writes to a path from EFileHandling.getTempFileName.
 * The layout is six doubles for two axes (start, end, step each), two 32-bit counts, the grid as
 * 32-bit floats, then the source type as an int and the input path as a length-prefixed string.
 * Which source axis lands in the first slots differs per converter. ReadGeoidHeader and ReadGbin
 * parse this layout, and both call GridElementCount to check the counts against the remaining
 * bytes before touching the grid. CreateBinGeoidFile picks a converter by extension, or tries each
 * type in turn until one succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.Definitions
{
    public static class HeightCalc
    {
        /// <summary>
        /// Mirrors the fixed header of the common binary grid: each axis as start, end and step,
        /// then the point count per axis. Type and SourceFile come from the trailer after the grid.
        /// They stay default, or SourceFile becomes "N/A", when the trailer cannot be read.
        /// </summary>
        public struct GeoidHeader
        {
            public double StartE;
            public double EndE;
            public double DeltaE;
            public double StartN;
            public double EndN;
            public double DeltaN;
            /// <summary>
            /// Number of grid values along the first axis; ReadGbin expects NoOfE × NoOfN floats,
            /// and GridElementCount rejects negative counts.
            /// </summary>
            public int NoOfE;
            public int NoOfN;

            /// <summary>
            /// Read from the int trailer; the cast accepts any int, so a value outside this enum is
            /// kept as is.
            /// </summary>
            public GeoidTypes Type;
            public string SourceFile;
        }
        /// <summary>
        /// Source formats the converters understand, each with a label attached through
        /// EnumDisplayName. The numeric value is written into every output trailer and cast back by
        /// the readers, so the numbers must stay as declared for written files to read back as the
        /// same type.
        /// </summary>
        public enum GeoidTypes
        {
            [EnumDisplayName(DisplayName = "(none)")]
            NONE = 0,
            [EnumDisplayName(DisplayName = "ALVETRO/KMS (gri)")]
            EIVAkms = 1,
            [EnumDisplayName(DisplayName = "EGG 97 (bin)")]
            EGG97 = 2,
            [EnumDisplayName(DisplayName = "GCG05 Germany (txt)")]
            GCG05 = 3,
            [EnumDisplayName(DisplayName = "VORF (vrf)")]
            VORF = 4,
            [EnumDisplayName(DisplayName = "US Geoid Models (bin)")]
            USGEOID09 = 5,
            [EnumDisplayName(DisplayName = "Canada Grid (byn)")]
            BYN = 6,
            [EnumDisplayName(DisplayName = "Gravsoft Gravity Grid (bin)")]
            Gravsoft = 7,           
        }

        /// <summary>
        /// Reads only the header and trailer, seeking past the grid instead of loading it. A
        /// missing file gives a default header: all zero, Type NONE, SourceFile null. A file
        /// shorter than the 56-byte header lets the read throw, and bad counts throw
        /// InvalidDataException from GridElementCount. Only a failure while reading the trailer is
        /// caught.
        /// </summary>
        public static GeoidHeader ReadGeoidHeader(string binPath)
        {
            if (!File.Exists(binPath))
                return default;

            using (BinaryReader binReader = new BinaryReader(File.OpenRead(binPath)))
            {
                GeoidHeader header = default(GeoidHeader);
                header.StartE = binReader.ReadDouble();
                header.EndE = binReader.ReadDouble();
                header.DeltaE = binReader.ReadDouble();

                header.StartN = binReader.ReadDouble();
                header.EndN = binReader.ReadDouble();
                header.DeltaN = binReader.ReadDouble();

                header.NoOfE = binReader.ReadInt32();
                header.NoOfN = binReader.ReadInt32();

                // Counts are checked against the bytes left before seeking, so a corrupted header
                // cannot move the position past the end of the file.
                long iElements = GridElementCount(header, binReader.BaseStream);

                // Each grid value is a 4-byte float; e.g. 100 × 200 values skips 80,000 bytes to
                // land on the trailer.
                binReader.BaseStream.Seek(iElements * sizeof(float), SeekOrigin.Current);
                // Files without a full trailer end up in the catch. Type stays as read if only the
                // string fails.
                try
                {
                    header.Type = (GeoidTypes) binReader.ReadInt32();

                    header.SourceFile = binReader.ReadString();
                }
                catch (Exception e)
                {
                    header.SourceFile = "N/A";
                }
            
                return header;
            }
        }
        /// <summary>
        /// Loads the whole grid as doubles widened from the stored floats, returning the header
        /// through the out parameter. A missing file gives null and a default header. Values keep
        /// the order the converter wrote them in.
        /// </summary>
        public static double[] ReadGbin(string binPath, out GeoidHeader header)
        {
            header = default(GeoidHeader);
            if (!File.Exists(binPath))
                return null;

            using (BinaryReader binReader = new BinaryReader(File.OpenRead(binPath)))
            {
                header.StartE = binReader.ReadDouble();
                header.EndE = binReader.ReadDouble();
                header.DeltaE = binReader.ReadDouble();

                header.StartN = binReader.ReadDouble();
                header.EndN = binReader.ReadDouble();
                header.DeltaN = binReader.ReadDouble();

                header.NoOfE = binReader.ReadInt32();
                header.NoOfN = binReader.ReadInt32();

                // The cast cannot overflow because GridElementCount has already rejected counts
                // above int.MaxValue.
                int iElements = (int)GridElementCount(header, binReader.BaseStream);

                double[] values = new double[iElements];

                for (int i = 0; i < iElements; i++)
                {
                    values[i] = binReader.ReadSingle();
                }
                // Same trailer handling as ReadGeoidHeader: a missing or short trailer leaves the
                // values intact and marks SourceFile as N/A.
                try
                {
                    header.Type = (GeoidTypes)binReader.ReadInt32();

                    header.SourceFile = binReader.ReadString();
                }
                catch (Exception e)
                {
                    header.SourceFile = "N/A";
                }
                return values;
            }
        }

        /// <summary>
        /// Validates header counts before any seek or allocation. The product is taken in long so
        /// that e.g. 50,000 × 50,000 = 2,500,000,000 does not wrap around int; that value exceeds
        /// int.MaxValue and throws. A smaller count still throws when count × 4 bytes is more than
        /// the stream holds past the current position. That position must be just after the header.
        /// </summary>
        private static long GridElementCount(GeoidHeader header, Stream stream)
        {
            if (header.NoOfE < 0 || header.NoOfN < 0)
                throw new InvalidDataException("Invalid grid dimensions");
            long elements = (long)header.NoOfE * header.NoOfN;
            if (elements > int.MaxValue || elements * sizeof(float) > stream.Length - stream.Position)
                throw new InvalidDataException("Grid dimensions do not match file size");
            return elements;
        }


        #region Create from other
        /// <summary>
        /// Converts a file whose format is known only from its extension. .vrf, .gri and .byn go
        /// straight to their single converter, and any exception from it reaches the caller. Any
        /// other extension starts a trial loop: the guessed type first, then every other GeoidTypes
        /// value in declared order, catching and logging each failure. Returns true with the path
        /// from the first converter that succeeds, otherwise false with outPath null.
        /// </summary>
        public static bool CreateBinGeoidFile(string inputFile, out string outPath)
        {
            outPath = null;
            // Lower-cased so that e.g. ".VRF" matches; a null input path gives a null extension
            // and falls through to the trial loop.
            string extension = Path.GetExtension(inputFile)?.ToLower();


            if (extension == ".vrf")
            {
                if (CreateBinGeoidFile(inputFile, GeoidTypes.VORF, out var path))
                {
                    outPath = path;
                    return true;
                }
                return false;
            }

            if (extension == ".gri")
            {
                if (CreateBinGeoidFile(inputFile, GeoidTypes.EIVAkms, out var path))
                {
                    outPath = path;
                    return true;
                }
                return false;
            }
            if (extension == ".byn")
            {
                if (CreateBinGeoidFile(inputFile, GeoidTypes.BYN, out var path))
                {
                    outPath = path;
                    return true;
                }
                return false;
            }
            var types = Enum.GetValues(typeof(GeoidTypes));
            List<GeoidTypes> readers = new List<GeoidTypes>();

            // Unknown extensions try the EIVAkms text reader first; .gra is tried as EIVAkms, .txt
            // as GCG05 and .bin as Gravsoft.
            GeoidTypes guess = GeoidTypes.EIVAkms;
            if (extension == ".vrf")
                guess = GeoidTypes.VORF;
            if (extension == ".gri")
                guess = GeoidTypes.EIVAkms;
            if (extension == ".gra")
                guess = GeoidTypes.EIVAkms;
            if (extension == ".txt")
                guess = GeoidTypes.GCG05;
            if (extension == ".bin")
                guess = GeoidTypes.Gravsoft;
            if (extension == ".byn")
                guess = GeoidTypes.BYN;

            readers.Add(guess);
            // The guess is excluded here so it is not tried twice.
            readers.AddRange(((IEnumerable<GeoidTypes>)types).Cast<GeoidTypes>().Where(x => x != guess));

            foreach (GeoidTypes x in readers)
            {
                // A converter that throws is logged to the console and the loop moves on; one that
                // returns false is skipped silently.
                try
                {
                    if (CreateBinGeoidFile(inputFile, x, out var path))
                    {
                        outPath = path;
                        return true;
                    }
                }

                catch (Exception e)
                {
                    Console.WriteLine("Could not use type: " + x.ToString());
                    Console.WriteLine(e);
                }
            }


            outPath = null;
            return false;

        }

        /// <summary>
        /// Dispatches to the converter for the given type. Several converters set outPath to their
        /// temp file before validating input, so outPath can be non-null after a false return; the
        /// extension-based overload discards it in that case.
        /// </summary>
        public static bool CreateBinGeoidFile(string inputFile, GeoidTypes type, out string outPath)
        {
            switch (type)
            {
                case GeoidTypes.Gravsoft:
                    return ReadGravsoftAndConvertToBin(inputFile, out outPath);
                case GeoidTypes.EIVAkms:
                    return ReadAndAsciiAndConvertToBin(inputFile, out outPath);
                case GeoidTypes.EGG97:
                    return ReadEGG97AndConvertToBin(inputFile, out outPath);
                case GeoidTypes.GCG05:
                    return ReadGCG05AsciiAndConvertToBin(inputFile, out outPath);
                case GeoidTypes.VORF:
                    return ReadVorfAsciiAndConvertToBin(inputFile, out outPath);
                case GeoidTypes.USGEOID09:
                    return ReadGEOID09AndConvertToAscii(inputFile, out outPath);
                case GeoidTypes.BYN:
                    return ReadBynAndConvertToBin(inputFile, out outPath);
                default:
                    outPath = null;
                    return false;
            }
        }


        /// <summary>
        /// Converts a binary grid that starts with the int 777, six doubles and three zero ints,
        /// followed by a stream of floats. The N range and deltaN give the count written first (e),
        /// and the E range gives the second (n). The N values also go into the first axis slots.
        /// </summary>
        static bool ReadGravsoftAndConvertToBin(string inputFile, out string outPath)
        {
            outPath = EFileHandling.getTempFileName(".tmp");



            using (BinaryReader reader = new BinaryReader(File.OpenRead(inputFile)))
            {
                using (BinaryWriter writer = new BinaryWriter(File.Open(outPath, FileMode.Create)))
                {
                    int val = reader.ReadInt32();
                    // Magic value check: any other leading int means the file is not this layout,
                    // so the trial loop can move on to the next type.
                    if (val != 777)
                        return false;
                    double startE = reader.ReadDouble();
                    double endE = reader.ReadDouble();
                    double startN = reader.ReadDouble();
                    double endN = reader.ReadDouble();
                    double deltaE = reader.ReadDouble();
                    double deltaN = reader.ReadDouble();

                    int noDataVal = reader.ReadInt32();
                    int fileType = reader.ReadInt32();
                    int unknown = reader.ReadInt32();


                    // Only the all-zero variant of these three ints is handled; any other is
                    // rejected.
                    if (noDataVal != 0 || fileType != 0 || unknown != 0)
                        return false;

                    // Counts are span divided by step, rounded to nearest, plus one: e.g. startN
                    // 54, endN 58, deltaN 0.5 gives (int)(1.5 + 8) = 9.
                    int e = (int)(1.5 + (endN - startN) / deltaN);
                    int n = (int)(1.5 + (endE - startE) / deltaE);
                    if (e <= 0 || n <= 0)
                        throw new Exception("No Eastings or Northings");
                    writer.Write(startN);
                    writer.Write(endN);
                    writer.Write(deltaN);

                    writer.Write(startE);
                    writer.Write(endE);
                    writer.Write(deltaE);

                    writer.Write(e);
                    writer.Write(n);

                    List<float> sss = new List<float>();
                    // Reads floats until the end of the file; 9999 marks missing data and is
                    // stored as 0. A trailing partial float makes ReadSingle throw.
                    while (reader.BaseStream.Position != reader.BaseStream.Length)
                    {
                        float read = reader.ReadSingle();
                        if (read == 9999)
                            read = 0;
                        sss.Add(read);

                    }

                    int length = sss.Count;
                    int width = n;
                    int height = e;
                    if (length / width %1 != 0)
                        return false;
                    // Values per stored row; it is larger than e when rows carry padding.
                    int strideSize = length / width;



                    // Accepts rows that are exact or rows that carry the same padding throughout.
                    // E.g. n = 4 rows of e = 9 values, stored as 10 each: length 40, strideSize
                    // 10, remainder 4, lengthErrors 1, and 4 / 1 equals width 4. Uneven padding
                    // makes the quotient differ from width and the file is rejected.
                    int remainder = length - (height * width);
                    int lengthErrors = (strideSize - height);
                    if (lengthErrors != 0 && (remainder / lengthErrors) != width)
                        return false;

                    // Copies the first e values of each of the n rows, dropping anything stored at
                    // row × strideSize + e and beyond.
                    for (int i = 0; i < n; i++)
                    {
                        var height_row = i;
                        for (int j = 0; j < e; j++)
                        {
                            int index = height_row * strideSize + j;
                            float read = sss[index];

                            writer.Write(read);
                        }
                    }



                    // Trailer that ReadGeoidHeader and ReadGbin read back after the grid.
                    writer.Write((int)GeoidTypes.Gravsoft);
                    writer.Write(inputFile);
                }
            }
            return true;
        }
        /// <summary>
        /// Converts a binary grid whose header holds six angles as integer triples (degrees,
        /// minutes, seconds × 10000), followed by one int per point divided by 1000. Exactly widths
        /// × heights ints are read with no size check, so a short file throws EndOfStreamException.
        /// The N range, step and count go into the first header slots.
        /// </summary>
        static bool ReadEGG97AndConvertToBin(string inputFile, out string outPath)
        {
            outPath = EFileHandling.getTempFileName(".tmp");
            using (BinaryReader reader = new BinaryReader(File.OpenRead(inputFile)))
            {
                using (BinaryWriter writer = new BinaryWriter(File.Open(outPath,FileMode.Create)))
                {
                    // C# evaluates arguments left to right, so the three ReadInt32 calls consume
                    // degrees, minutes and seconds in file order.
                    double startE = calcDecimalDeg(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                    double endE = calcDecimalDeg(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                    double startN = calcDecimalDeg(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

                    double endN = calcDecimalDeg(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                    double deltaE = calcDecimalDeg(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                    double deltaN = calcDecimalDeg(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

                    int widths = (int)(1.5 + (endN - startN) / deltaN);
                    int heights = (int)(1.5 + (endE - startE) / deltaE);
                    if (widths <= 0 || heights <= 0)
                        throw new Exception("No Eastings or Northings");
                    int num = widths*heights;
                    writer.Write(startN);
                    writer.Write(endN);
                    writer.Write(deltaN);

                    writer.Write(startE);
                    writer.Write(endE);
                    writer.Write(deltaE);

                    writer.Write(widths);
                    writer.Write(heights);

                    for (int i = 0; i < num; i++)
                    {
                        // E.g. a stored 45123 becomes 45.123.
                        float read = reader.ReadInt32() / 1000f;
                        writer.Write(read);
                    }
                    writer.Write((int)GeoidTypes.EGG97);
                    writer.Write(inputFile);
                }
            }
            return true;
        }
        /// <summary>
        /// Reads a value from a byte buffer in the requested byte order. The bytes are copied and
        /// reversed only when that order differs from the machine's, e.g. big-endian 00 01 on a
        /// little-endian machine becomes 01 00 and reads as 1. Working on a copy leaves the header
        /// buffer unchanged.
        /// </summary>
        private static short ReadInt16(byte[] buffer, int startIndex, bool bigEndian)
        {
            byte[] temp = new byte[sizeof(short)];
            Array.Copy(buffer, startIndex, temp, 0, sizeof(short));
            if ((bigEndian && BitConverter.IsLittleEndian) || (!bigEndian && !BitConverter.IsLittleEndian))
                Array.Reverse(temp);
            return BitConverter.ToInt16(temp, 0);
        }
        /// <summary>
        /// Same byte-order handling as ReadInt16, over four bytes.
        /// </summary>
        private static int ReadInt32(byte[] buffer, int startIndex, bool bigEndian)
        {
            byte[] temp = new byte[sizeof(int)];
            Array.Copy(buffer, startIndex, temp, 0, sizeof(int));
            if ((bigEndian && BitConverter.IsLittleEndian) || (!bigEndian && !BitConverter.IsLittleEndian))
                Array.Reverse(temp);
            return BitConverter.ToInt32(temp, 0);
        }
        /// <summary>
        /// Same byte-order handling as ReadInt16, over eight bytes.
        /// </summary>
        private static double ReadDouble(byte[] buffer, int startIndex, bool bigEndian)
        {
            byte[] temp = new byte[sizeof(double)];
            Array.Copy(buffer, startIndex, temp, 0, sizeof(double));
            if ((bigEndian && BitConverter.IsLittleEndian) || (!bigEndian && !BitConverter.IsLittleEndian))
                Array.Reverse(temp);
            return BitConverter.ToDouble(temp, 0);
        }

        /// <summary>
        /// Converts a grid with an 80-byte header read at fixed offsets; only typeFlag 1 with 2- or
        /// 4-byte values is accepted. Header integers are scaled by mult to give bounds and steps,
        /// with columnCount and rowCount supplying the E and N steps. Each stored value becomes
        /// value / scalar as a float, and the missing marker becomes 0. E goes into the first
        /// header slots.
        /// </summary>
        static bool ReadBynAndConvertToBin(string inputFile, out string outPath)
        {
            outPath = EFileHandling.getTempFileName(".tmp");
            using (BinaryReader reader = new BinaryReader(File.OpenRead(inputFile)))
            {

                byte[] headerBuffer = new byte[80];
                if (reader.Read(headerBuffer, 0, 80) != 80)
                    return false;
                // The flag at offset 48 is read in machine order. A zero reads as zero in either
                // byte order, so zero means big-endian data and anything else little-endian.
                bool bigEndian = BitConverter.ToInt16(headerBuffer, 48) == 0;

                Int32 minY = ReadInt32(headerBuffer, 0, bigEndian);
                Int32 maxY = ReadInt32(headerBuffer, 4, bigEndian);
                Int32 minX = ReadInt32(headerBuffer, 8, bigEndian);
                Int32 maxX = ReadInt32(headerBuffer, 12, bigEndian);
                Int16 rowCount = ReadInt16(headerBuffer, 16, bigEndian);
                Int16 columnCount = ReadInt16(headerBuffer, 18, bigEndian);
                Int16 columnWidth = ReadInt16(headerBuffer, 20, bigEndian);
                Int16 typeFlag = ReadInt16(headerBuffer, 22, bigEndian);
                Double scalar = ReadDouble(headerBuffer, 24, bigEndian);
                Int16 sizeFlag = ReadInt16(headerBuffer, 32, bigEndian);
                Int16 unitFlag = ReadInt16(headerBuffer, 50, bigEndian);

                if (typeFlag != 1 || (sizeFlag != 2 && sizeFlag != 4))
                {
                    return false;
                }

                // mult equals 1/3600, and a nonzero unitFlag divides it by 1000 more; e.g. minY
                // 144000 with unitFlag 0 gives startN 40.0.
                double mult = 0.0002777777777777778;
                if (unitFlag != 0)
                    mult /= 1000.0;

                // Values are multiplied by the reciprocal of scalar; e.g. scalar 1000 turns a
                // stored 1234 into 1.234.
                float scalefactor = (float)(1 / scalar);
                float multi_sec = scalefactor;

                int miss = 0;
                int wrong = 0;

                using (BinaryWriter writer = new BinaryWriter(File.Open(outPath,FileMode.Create)))
                {
                    double startN = minY * mult;
                    double endN = maxY * mult;
                    double startE = minX * mult;
                    double endE = maxX * mult;
                    double deltaE = columnCount * mult;
                    double deltaN = rowCount * mult;
                    // Same count rule as the other converters; e.g. a 10-degree span with a 0.5
                    // step gives (int)(1.5 + 20) = 21.
                    int e = (int)(1.5 + (endE - startE) / deltaE);
                    int n = (int)(1.5 + (endN - startN) / deltaN);
                    if (e <= 0 || n <= 0)
                        throw new Exception("No Eastings or Northings");
                    int num = e * n;

                    writer.Write(startE);
                    writer.Write(endE);
                    writer.Write(deltaE);

                    writer.Write(startN);
                    writer.Write(endN);
                    writer.Write(deltaN);

                    writer.Write(e);
                    writer.Write(n);

                    // 2-byte values use Int16.MaxValue as the missing marker. 4-byte values use
                    // 9999 × scalar truncated to int, e.g. 9,999,000 for scalar 1000.
                    if (sizeFlag == 2)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            // Passes the endianness detected from the header flag.
                            Int16 read = reader.ReadInt16(bigEndian);
                            if (read == Int16.MaxValue)
                            {
                                miss++;
                                multi_sec = 0;
                            }
                                
                            else
                            {
                                // A stored 0 is counted in wrong and raised to 1 before scaling,
                                // so with a nonzero scalefactor an output of 0 marks only missing
                                // points.
                                if (read == 0)
                                {
                                    wrong++;
                                    read++;
                                }
                                multi_sec = read * scalefactor;
                            }

                            writer.Write(multi_sec);
                        }
                    }
                    else
                    {
                        Int32 maxVal = (int)(9999 * scalar);
                        for (int i = 0; i < num; i++)
                        {
                            Int32 read = reader.ReadInt32(bigEndian);
                            if (read == maxVal)
                            {                                
                                miss++;
                                multi_sec = 0;
                            }

                            else
                            {
                                if (read == 0)
                                {
                                    wrong++;
                                    read++;
                                }
                                multi_sec = read * scalefactor;
                            }
                            writer.Write(multi_sec);
                        }
                    }

                    writer.Write((int)GeoidTypes.BYN);
                    writer.Write(inputFile);

                }
            }
            return true;
        }
        /// <summary>
        /// Converts degrees, minutes and seconds × 10000 to decimal degrees. The sign comes only
        /// from h, since minutes and seconds are added to |h| before negating. E.g. (-5, 30,
        /// 180000): sec = 18 / 60 = 0.3, min = 30.3 / 60 = 0.505, result -5.505.
        /// </summary>
        static double calcDecimalDeg(int h, int m, int s10000)
        {
            int neg = 1;
            double sec = s10000 / 10000.0 / 60.0;
            double min = (double)(sec + m) / 60;
            if (h < 0)
            {
                neg = -1;
                h *= -1;
            }

            return (double)(min + h) * neg;
        }

        /// <summary>
        /// http://geodeq.noaa.gov/software/GEOID_09/Geoid2009ConversionProgram.html
        /// </summary>
        static bool ReadGEOID09AndConvertToAscii(string inputFile, out string outPath)
        {
            // Converts a grid whose header is four doubles and three ints. The third int must be
            // 1, or the file is rejected as not this format or not little-endian. The second
            // double minus 360 becomes the N start. Rows of jl four-byte values are copied as raw
            // bytes, so they must already be little-endian floats for ReadGbin's ReadSingle. Row
            // order is reversed on output, and jl is written as the first count.
            outPath = EFileHandling.getTempFileName(".tmp");

            using (BinaryReader reader = new BinaryReader(File.OpenRead(inputFile)))
            {
                double startE = reader.ReadDouble();
                double startN = reader.ReadDouble() - 360;
                double deltaE = reader.ReadDouble();
                double deltaN = reader.ReadDouble();
                var il = reader.ReadInt32();
                var jl = reader.ReadInt32();
                var er = reader.ReadInt32();
                if (er != 1)
                    throw new Exception("File was not in Geoid2009 format, or not Little Endian");
                // Rejects empty counts and grids larger than the bytes left; the long cast keeps
                // il × jl × 4 from overflowing.
                if (il <= 0 || jl <= 0 || (long)il * jl * 4 > reader.BaseStream.Length - reader.BaseStream.Position)
                    throw new Exception("File was not in Geoid2009 format, or not Little Endian");

                // End values are start + step × (count − 1); e.g. start 10, step 0.5 and 5 points
                // end at 12.
                double endN = startN + deltaN * (jl - 1);
                double endE = startE + deltaE * (il - 1);

                List<byte[]> grid = new List<byte[]>();
                for (int i = 0; i < il; i++)
                {
                    grid.Add(reader.ReadBytes(jl * 4));
                }
                // Reverses row order: stored rows r0, r1, r2 are written as r2, r1, r0.
                grid.Reverse();
                using (BinaryWriter writer = new BinaryWriter(File.Open(outPath,FileMode.Create)))
                {
                    writer.Write(startN);
                    writer.Write(endN);
                    writer.Write(deltaN);

                    writer.Write(startE);
                    writer.Write(endE);
                    writer.Write(deltaE);

                    writer.Write(jl);
                    writer.Write(il);
                    foreach (byte[] bytes in grid)
                    {
                        writer.Write(bytes);
                    }
                    writer.Write((int)GeoidTypes.USGEOID09);
                    writer.Write(inputFile);
                }

                return true;
            }
        }

        /// <summary>
        /// http://geodaesie.info/content/deutsches-hoehennetz-degree-2016
        /// </summary>
        static bool ReadGCG05AsciiAndConvertToBin(string inputFile, out string outPath)
        {
            // Converts a whitespace-separated text grid, skipping '#' and blank lines. Each line
            // gives the first column to ys, the second to xs and the third as the value. Axis
            // sizes are the distinct values per column, and the value count must equal their
            // product. Values go out in file order, with the xs axis in the first header slots. A
            // line with fewer than three numbers or an unparsable token throws.
            string[] inputRows = File.ReadAllLines(inputFile);

            List<float> zs = new List<float>();
            List<double> xs = new List<double>();
            List<double> ys = new List<double>();

            foreach (var item in inputRows)
            {
                if (item.StartsWith("#") || string.IsNullOrWhiteSpace(item))
                    continue;
                var split = item.Split(new char[] { ' ', '\t' }).Where(x => !string.IsNullOrEmpty(x))
                    .Select(number => double.Parse(number.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture))
                    .ToList();

                ys.Add(split[0]);
                xs.Add(split[1]);
                zs.Add((float)split[2]);
            }

            // Distinct values come from grouping on value × 100000 truncated to int, so values
            // closer than about 1e-5 merge. LINQ keeps groups in first-seen order, so ElementAt(0)
            // and ElementAt(1) are the first two distinct values in the file.
            var cnteast = ys.GroupBy(x => (int)(x * 100000)).Select(x => x.First());
            var cntnorth = xs.GroupBy(x => (int)(x * 100000)).Select(x => x.First());

            var startnorth = xs.First();
            var endnorth = xs.Last();
            // This step is taken from the first two data lines, so xs must change from line to
            // line; fewer than two data lines make ElementAt throw.
            var deltanorth = xs.ElementAt(1) - xs.ElementAt(0);

            var endwest = ys.Last();
            var startwest = ys.First();
            // First distinct ys minus the second, positive when ys decrease through the file; e.g.
            // 55.0 then 54.9 gives 0.1.
            var deltawest = cnteast.ElementAt(0) - cnteast.ElementAt(1);

            var eastcnt = cnteast.Count();
            var northcnt = cntnorth.Count();
            var totalcnt = eastcnt * northcnt;

            if (zs.Count != totalcnt)
                throw new Exception("Wrong number of values");

            outPath = EFileHandling.getTempFileName(".tmp");
            using (BinaryWriter writer = new BinaryWriter(File.Open(outPath, FileMode.Create)))
            {
                writer.Write(startnorth);
                writer.Write(endnorth);
                writer.Write(deltanorth);

                // endwest is written before startwest, so the second axis starts at the last ys
                // value.
                writer.Write(endwest);
                writer.Write(startwest);
                writer.Write(deltawest);

                writer.Write(northcnt);
                writer.Write(eastcnt);

                foreach (var item in zs)
                {
                    writer.Write(item);
                }
                writer.Write((int)GeoidTypes.GCG05);
                writer.Write(inputFile);
            }

            return true;
        }

        /// <summary>
        /// Builds a regular grid from scattered text points by triangulation. Each non-comment line
        /// becomes a point, plus a copy with the first two columns swapped and every coordinate ×
        /// 1000 rounded to 4 decimals; the Triangulator sees the copies. Extents and steps come
        /// from the distinct coordinates, each axis limited to 2000 points. Every node is evaluated
        /// through tri.UpdateZ and scaled back by 1000.
        /// </summary>
        static bool ReadVorfAsciiAndConvertToBin(string inputFile, out string outPath)
        {
            string[] inputRows = File.ReadAllLines(inputFile);
            List<EVector3D> points = new List<EVector3D>();
            List<EVector3D> scaledPoints = new List<EVector3D>();
            foreach (var item in inputRows)
            {
                if (item.StartsWith("#") || string.IsNullOrWhiteSpace(item))
                    continue;
                var split = item.Split(new char[] { ' ', '\t' }).Where(x => !string.IsNullOrEmpty(x))
                    .Select(number => double.Parse(number.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture))
                    .ToList();
                points.Add(new EVector3D(split));

                scaledPoints.Add(new EVector3D(
                    Math.Round(split[1] * 1000, 4),
                    Math.Round(split[0] * 1000, 4),
                    Math.Round(split[2] * 1000, 4)
                ));

            }


            // Distinct, sorted coordinates per axis, merging values that agree in value × 100000
            // truncated to int; dist feeds the N axis and dist_n the E axis.
            var dist = points.GroupBy(x => (int)(x.x * 100000)).Select(x => x.First().x).OrderBy(x => x).ToList();
            var dist_n = points.GroupBy(x => (int)(x.y * 100000)).Select(x => x.First().y).OrderBy(x => x).ToList();

            var startn = dist.Min(x => x);
            var endn = dist.Max(x => x);
            // The step is the smallest gap between neighbouring distinct values, rounded to 8
            // decimals; e.g. 1.0, 1.25, 1.5, 2.0 gives 0.25. A single distinct value leaves no
            // gaps and Min throws.
            var deltan = dist.Zip(dist.Skip(1), (x, y) => y - x).Min(x => x);
            deltan = Math.Round(deltan, 8);


            var starte = dist_n.Min(x => x);
            var ende = dist_n.Max(x => x);
            var deltae = dist_n.Zip(dist_n.Skip(1), (x, y) => y - x).Min(x => x);
            deltae = Math.Round(deltae, 8);

            uint eastehast = (uint)(1.5 + (ende - starte) / deltae);
            uint northhasteht = (uint)(1.5 + (endn - startn) / deltan);

            // An axis with more than 1999 points gets step span / 1999, making the count
            // (uint)(1.5 + 1999) = 2000. E.g. a span of 10 with step 0.001 would give 10001 points
            // and becomes 2000 points about 0.005 apart.
            uint max_size = 1999;
            if (eastehast > max_size)
            {
                deltae = (ende - starte) / (max_size);
                eastehast = (uint)(1.5 + (ende - starte) / deltae);
            }
            if (northhasteht > max_size)
            {
                deltan = (endn - startn) / (max_size);
                northhasteht = (uint)(1.5 + (endn - startn) / deltan);
            }

            float[] zs = new float[eastehast* northhasteht];

            // doubleScale is a static field set before construction, so its value is shared with
            // any other use of Triangulator.
            Triangulator.doubleScale = 10000;
            Triangulator tri = new Triangulator(scaledPoints, null);

            for (int i = 0; i < eastehast; i++)
            {
                for (int j = 0; j < northhasteht; j++)
                {
                    // Row-major index: row j runs southward from endn and column i increases from
                    // starte, so row 0 is the northern edge.
                    long index = j * eastehast + i;
                    double north = endn - (j * deltan);
                    EVector3D eval = new EVector3D(
                        Math.Round(((i * deltae) + starte) * 1000, 4),
                        Math.Round((north) *1000, 4), 
                        0);
                    tri.UpdateZ(eval);

                    // Undoes the × 1000 scaling applied to the triangulated points.
                    zs[index] = (float)eval.z / 1000;
                }
            }

            outPath = EFileHandling.getTempFileName(".tmp");
            using (BinaryWriter writer = new BinaryWriter(File.Open(outPath, FileMode.Create)))
            {
                writer.Write(starte);
                writer.Write(ende);
                writer.Write(deltae);

                writer.Write(startn);
                writer.Write(endn);
                writer.Write(deltan);

                // The counts are uint here; BinaryWriter writes them as 4 bytes, which is what the
                // readers' ReadInt32 expects.
                writer.Write(eastehast);
                writer.Write(northhasteht);

                foreach (var item in zs)
                {
                    writer.Write(item);
                }
                writer.Write((int)GeoidTypes.VORF);
                writer.Write(inputFile);
            }

            return true;
        }
        #endregion
        #region Ascii
        /// <summary>
        /// Lazily yields every number in a text file after skipping headerLines lines, so the file
        /// opens on first enumeration and closes when enumeration ends. Blank lines are skipped,
        /// and the Ctrl-Z character (U+001A) becomes a space so it is not parsed as a number. An
        /// unparsable token throws FormatException during enumeration.
        /// </summary>
        static IEnumerable<float> ReadAscii(string inputFile, int headerLines)
        {
            using (StreamReader file = File.OpenText(inputFile))
            {
                for (int i = 0; i < headerLines; i++)
                    file.ReadLine();
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    line = line.Replace('\u001A', ' ');
                    var readln = line.Split(new char[] { ' ', '\t' })
.Where(x => !string.IsNullOrWhiteSpace(x))
.Select(number => float.Parse(number.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture));
                    // readln is a lazy query, so Count() and the foreach below each parse the
                    // line.
                    var cnt = readln.Count();
                    if (cnt != 6)
                        Console.WriteLine();
                    foreach (var item in readln)
                    {
                        yield return item;
                    }

                    

                }


            }
        }

        /// <summary>
        /// Converts a text grid whose parameter line is the first line containing a '.'. That line
        /// holds six numbers: start and end latitude, start and end longitude, latitude step,
        /// longitude step. Lines up to and including it are counted and skipped when ReadAscii
        /// streams the values, which are written in file order. Longitude goes into the first
        /// header slots and its count first. The value count is checked only after the file is
        /// written, and a mismatch throws.
        /// </summary>
        public static bool ReadAndAsciiAndConvertToBin(string inputFile, out string outPath)
        {
            List<double> passline;
            int headerlines = 0;
            using (var file = File.OpenText(inputFile))
            {
                var thisline = file.ReadLine();
                headerlines++;
                try
                {
                    // If no line contains '.', ReadLine returns null at end of file and Contains
                    // throws; that is reported as a missing header.
                    while (!thisline.Contains("."))
                    {
                        thisline = file.ReadLine();
                        headerlines++;
                    }

                }
                catch (Exception e)
                {
                    throw new Exception("Could not find header");
                }
                passline = thisline.Split(new char[] { ' ', '\t' })
.Where(x => !string.IsNullOrEmpty(x))
.Select(number => double.Parse(number.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture))
.ToList();

                if (passline.Count() != 6)
                    throw new Exception("Header has wrong number of arguments");
            }
            var vals = ReadAscii(inputFile, headerlines);

            double startLat = passline.ElementAt(0);
            double endLat = passline.ElementAt(1);
            double startLon = passline.ElementAt(2);
            double endLon = passline.ElementAt(3);
            double deltaLat = passline.ElementAt(4);
            double deltaLon = passline.ElementAt(5);
            // E.g. latitudes 54 to 58 with step 0.5: (int)(8 + 0.5) + 1 = 9 points.
            int noOfLa = (int)(((endLat - startLat) / deltaLat) + 0.5) + 1;
            int noOfLo = (int)(((endLon - startLon) / deltaLon) + 0.5) + 1;

            int totalCnt = noOfLa * noOfLo;
            outPath = EFileHandling.getTempFileName(".tmp");

            int cnt = 0;
            using (BinaryWriter bw = new BinaryWriter(File.Open(outPath, FileMode.Create)))
            {
                bw.Write(startLon);
                bw.Write(endLon);
                bw.Write(deltaLon);
                bw.Write(startLat);
                bw.Write(endLat);
                bw.Write(deltaLat);
                bw.Write(noOfLo);
                bw.Write(noOfLa);
                // Times the value copy and prints the milliseconds to the console; the output file
                // does not depend on it.
                System.Diagnostics.Stopwatch watch = new Stopwatch();
                watch.Start();
                foreach (var item in vals)
                {
                    bw.Write(item);
                    cnt++;
                }
                Console.WriteLine(watch.ElapsedMilliseconds);

                bw.Write((int)GeoidTypes.EIVAkms);
                bw.Write(inputFile);
            }

            if (cnt != totalCnt)
                throw new Exception(string.Format("Wrong number of values. Was {0}, should be {1}, diff: {2}", cnt, totalCnt, cnt - totalCnt));
            if (cnt > int.MaxValue)
                throw new Exception("Too many values. You should get smaller files for the area you need");

            return true;
        }
        #endregion
    }
}
