/*
 * Reads the fixed 20-byte header of each datagram in a binary stream through the Swapper and
 * leaves the stream just after that header, so the caller can read the body. nextPackage walks the
 * file using each datagram's leading size field. It accepts a datagram only when the same size is
 * repeated in its last four bytes. readAllPackageBytes and readBytes then consume the body from
 * the current position. typeFromString and stringFromType convert between the int type field and
 * its four ASCII characters.
 */
using Alvetro.Common.MGeometry;
using System;
using System.IO;
using System.Text;

namespace Alvetro.DBIO.Kmall
{
    public class KmwcdReader
    {

        /// <summary>
        /// Packs the first four ASCII bytes little-endian, so the first character lands in the low
        /// byte and matches an int read straight from the file; a string shorter than four
        /// characters throws.
        /// </summary>
        public static int typeFromString(String s)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            return bytes[3] << 24 | bytes[2] << 16 | bytes[1] << 8 | bytes[0];
        }

        /// <summary>
        /// Inverse of typeFromString: the low byte becomes the first character.
        /// </summary>
        public static String stringFromType(int type)
        {
            byte[] bytes = new byte[4];
            bytes[3] = (byte)((type >> 24) & 0xFF);
            bytes[2] = (byte)((type >> 16) & 0xFF);
            bytes[1] = (byte)((type >> 8) & 0xFF);
            bytes[0] = (byte)(type & 0xFF);
            return Encoding.ASCII.GetString(bytes);
        }


        public Swapper sw;
        public long packagepos;
        public int packagesize;

        public byte dgmversion;        //unsigned char   dgmversion;	    uint8
        public byte systemid;          //unsigned char   systemID;	    uint8
        public short echosounderid;    //unsigned short  echoSounderID;    uint16
        public int time_sec;           //unsigned long   time_sec;	        uint32
        public int time_nanosec;       //unsigned long   time_nanosec;     uint32

        /// <summary>
        /// Combines the whole seconds since the Unix epoch with the nanosecond part, using offset
        /// zero; for example 500000000 ns adds 0.5 s.
        /// </summary>
        public DateTime t   {
            get     {
                DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(time_sec);
                dateTimeOffset = dateTimeOffset.AddSeconds(time_nanosec / 1000000000.0);
                return dateTimeOffset.DateTime;
            }
        }

        public long nextpackageposition;
        public long filelength;

        public int type;// ul dataset Identifier 




        public KmwcdReader(Swapper sw)
        {
            this.sw = sw;
            filelength = sw.br.BaseStream.Length;
        }


        /**
         * returns true if there is more packages in the file
         * @return true if there is more packages in the file, false if at end of file
         */
        public bool nextPackage()
        {
            // Repeats until a datagram's trailing int equals its leading size, so a candidate that
            // fails the check is stepped over using its own size.
            do
            {
                if (nextpackageposition == filelength)
                    return false;
                // Fewer than 20 bytes left cannot hold a header.
                if (nextpackageposition + 20 > filelength)
                    return false;

                sw.br.BaseStream.Seek(nextpackageposition, SeekOrigin.Begin);

                packagepos = nextpackageposition;
                packagesize = sw.ReadInt32();
                // 24 is the smallest size that fits the 20-byte header plus the 4-byte trailing
                // size.
                if (packagesize < 24)
                    return false;
                type = sw.ReadInt32();
                dgmversion = sw.ReadByte();
                systemid = sw.ReadByte();
                echosounderid = sw.ReadInt16();
                time_sec = sw.ReadInt32();
                time_nanosec = sw.ReadInt32();

                nextpackageposition = packagepos + packagesize;

                if (nextpackageposition > filelength)
                {
                    return false;
                }
            } while (lastIntOfPackage() != packagesize);

            return true;
        }

        /// <summary>
        /// Reads the last int of the current datagram, then seeks back to just past the header so
        /// body reads start in the right place.
        /// </summary>
        private int lastIntOfPackage()
        {
            sw.br.BaseStream.Seek(nextpackageposition - 4, SeekOrigin.Begin);
            int lastInt = sw.ReadInt32();
            sw.br.BaseStream.Seek(packagepos + 20, SeekOrigin.Begin);
            return lastInt;
        }



        public byte[] readAllPackageBytes()
        {
            // Body length excludes the 20 header bytes and the 4 trailing size bytes; for example
            // a 100-byte datagram yields 76 bytes. Call only after nextPackage returned true.
            byte[] buffer = sw.br.ReadBytes(packagesize - 20 - 4);

            return buffer;
        }


        public byte[] readBytes(int num)
        {
            return sw.br.ReadBytes(num);
        }


        /// <summary>
        /// Fraction of the file passed, measured at the end of the current datagram.
        /// </summary>
        public double getProgress()
        {
            return 1.0 * nextpackageposition / filelength;
        }

    }
}
