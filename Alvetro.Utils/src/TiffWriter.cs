/*
 * Writes an uncompressed, LZW or Deflate TIFF image, optionally carrying GeoTIFF georeferencing,
 * to a stream that must support seeking. The constructor writes the header with a placeholder
 * directory offset. It also sizes the offset and size tables, with one entry per row for scan-line
 * storage or one per tile. Pixel data is then appended either directly at a caller-chosen index or
 * through addTile/addPackedTile, which queue tiles, compress them in parallel batches and write
 * them in call order. Done flushes the queue, builds and sorts the directory entries from
 * TiffOptions, writes their out-of-line values and then the directory, and finally patches the
 * header to point at it.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    public partial class TiffWriter
    {
        /// <summary>
        /// TILES is an alias of Tiled, so both names select tile storage.
        /// </summary>
        public enum StorageTypes { ScanLine = 0, Tiled = 1, TILES = Tiled }
        /// <summary>
        /// ARGB is an alias of RGBA. ColorMap has no case in Done's tag switch or in the
        /// int-to-byte conversion, so neither produces sample tags or pixel bytes for it.
        /// </summary>
        public enum PixelFormats { RGBA=0, RGB=1, GrayScale=2, ColorMap=3, ARGB = RGBA }
        /// <summary>
        /// The numeric values are written unchanged as the compression tag's value, so they must
        /// stay equal to the TIFF compression codes.
        /// </summary>
        public enum CompressionTypes { None = 1, LZW = 5, Deflate = 8 }
        /// <summary>
        /// The numeric value of each member is written as-is into the per-sample format tag, and
        /// BYTE is an alias of UINT.
        /// </summary>
        public enum SampleFormats { UINT = 1, TwosCompliment = 2, FLOAT = 3, UNDEF = 4, BYTE = UINT }
        /// <summary>
        /// Holds every setting Done turns into directory entries. The constructor and the tile math
        /// read the sizes, so they must be final before the TiffWriter is created.
        /// </summary>
        public class TiffOptions {
            public StorageTypes storageType;
            public PixelFormats pixelFormat;
            public CompressionTypes CompressionType = CompressionTypes.None;
            public int ImageHeight = 256;
            public int ImageWidth = 256;
            public int TileHeight = 64;
            public int TileWidth = 64;
            public SampleFormats sampleFormat = SampleFormats.UINT;
            /// <summary>
            /// Defaults to the moment the options object is built, not the moment the file is
            /// finished.
            /// </summary>
            public DateTime CreationDate = DateTime.Now;
            public string Artist;
            public string Copyright;
            public string HostComputer;
            public string ImageDescription;
            /// <summary>
            /// Initialised from appName, so it is non-null unless the caller clears it, and Done
            /// then writes it as a text tag.
            /// </summary>
            public string Software = appName();
            public string nodata;
            /// <summary>
            /// Note the argument order: height first, then width.
            /// </summary>
            public TiffOptions(int H, int W) {
                ImageHeight = H;
                ImageWidth = W;
            }
            /// <summary>
            /// Replaces any earlier geoTiffOptions, so calling either overload discards what a
            /// previous call set. The last call wins.
            /// </summary>
            public void addGeoTiffInfo(EMatrix transformMatrix, GeodesyCalculator geo = null) {
                geoTiffOptions = new GeoTiffOptions();
                geoTiffOptions.ModelTransformationTag = new double[16];
                int c = 0;
                // Copies the matrix row by row, so index c equals j*4+i. For example, element
                // [1,3] lands at index 7.
                for (int j = 0; j < 4; j++) for (int i = 0; i < 4; i++) {
                        geoTiffOptions.ModelTransformationTag[c++] = transformMatrix[j, i];
                    }
                geoTiffOptions.setGeodesy(geo);
            }
            /// <summary>
            /// Stores the pixel scale plus a single tie point that pairs a default-constructed
            /// raster point with the given upper-left model coordinate. Like the matrix overload,
            /// it replaces any existing geoTiffOptions.
            /// </summary>
            public void addGeoTiffInfo(EVector2D UpperLeftCornerOfImageEN_m, EVector2D Scale, GeodesyCalculator geo = null) {
                geoTiffOptions = new GeoTiffOptions();
                geoTiffOptions.ModelPixelScale = Scale;
                geoTiffOptions.tiePoints.Add(new GeoTiffOptions.TiePoint(new EVector2D(), UpperLeftCornerOfImageEN_m));
                geoTiffOptions.setGeodesy(geo);
            }
            public GeoTiffOptions geoTiffOptions;
            /// <summary>
            /// Builds the default Software text as the application name, a space, and the version.
            /// </summary>
            private static string appName() {
                var N = EUtil.GetApplicationName();
                var V = EUtil.GetApplicationVersionSVNRevCompensated();
                return N + " " + V;
            }
            /// <summary>
            /// Georeferencing data that Done writes only when TiffOptions.geoTiffOptions is
            /// non-null.
            /// </summary>
            public class GeoTiffOptions {
                public bool usingGeodesy;
                /// <summary>
                /// Each EPSG field keeps -1 to mean "not set", and Done skips the matching tag in
                /// that case.
                /// </summary>
                public int EPSG_GeographicTypeGeoKey = -1;
                public int EPSG_Datum = -1;
                public int EPSG_Ellipsoid = -1;
                public int EPSG_ProjectionSystem = -1;
                public int EPSG_ProjectionCode = -1;
                /// <summary>
                /// Filled only by the corner-and-scale addGeoTiffInfo overload. Callers may add
                /// more points before Done.
                /// </summary>
                public List<TiePoint> tiePoints = new List<TiePoint>();
                public double[] ModelTransformationTag;
                public EVector2D ModelPixelScale;
                public class TiePoint {
                    public EVector2D raster;
                    public EVector2D model;
                    public TiePoint(EVector2D RasterPoint, EVector2D ModelPoint) {
                        raster = RasterPoint;
                        model = ModelPoint;
                    }
                }
                public GeoTiffOptions() {
                }

                /// <summary>
                /// Returns null rather than an empty array when there are no points, which is what
                /// makes Done skip the tie-point tag.
                /// </summary>
                public double[] getTiePoints() {
                    if (tiePoints.Count == 0) return null;
                    // Six doubles per point, raster x,y,z followed by model x,y,z. For example,
                    // two points give a 12-element array.
                    double[] RET = new double[tiePoints.Count * 6];
                    for (int i = 0; i < tiePoints.Count; i++) {
                        RET[i * 6 + 0] = tiePoints[i].raster.x;
                        RET[i * 6 + 1] = tiePoints[i].raster.y;
                        // The z components are always written as 0, because only 2D points are
                        // kept.
                        RET[i * 6 + 2] = 0;

                        RET[i * 6 + 3] = tiePoints[i].model.x;
                        RET[i * 6 + 4] = tiePoints[i].model.y;
                        RET[i * 6 + 5] = 0;
                    }
                    return RET;
                }

                /// <summary>
                /// With a null calculator or no reference system, usingGeodesy stays false and
                /// every ID stays -1. Otherwise the projection system ID is always set, and the
                /// datum, ellipsoid, projection and base-system IDs are set only when those parts
                /// exist.
                /// </summary>
                internal void setGeodesy(GeodesyCalculator geo) {
                    if (geo != null && geo.getReferenceSystem() != null) {
                        usingGeodesy = true;
                        EPSG_ProjectionSystem = geo.getReferenceSystem().ID;
                        if (geo.GetDatum() != null) {
                            EPSG_Datum = geo.GetDatum().ID;
                            EPSG_Ellipsoid = geo.GetDatum().ellipsoid.ID;
                        }
                        if (geo.getReferenceSystem().projection != null) {
                            EPSG_ProjectionCode = geo.getReferenceSystem().projection.ID;
                        }
                        if (geo.getReferenceSystem().baseSystem != null) {
                            EPSG_GeographicTypeGeoKey = geo.getReferenceSystem().baseSystem.ID;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Destination for header, pixel data and directory. Done seeks it back to offset 4, so it
        /// must be seekable.
        /// </summary>
        Stream outStream;
        /// <summary>
        /// Stream position where each strip or tile starts, indexed by strip row or tile number.
        /// Filled by the addImageData paths and written as the offsets tag in Done.
        /// </summary>
        int[] stripOffsets;
        /// <summary>
        /// Byte length of each strip or tile after compression. Each entry is computed as the
        /// position after writing minus the start offset.
        /// </summary>
        int[] stripSize;
        TiffOptions options;
        /// <summary>
        /// Writes the 8-byte header immediately, so every later offset is measured from the start
        /// of target.
        /// </summary>
        public TiffWriter(TiffWriter.TiffOptions options, Stream target) {
            this.options = options;
            outStream = target;
            writeShort(0x4949);//little endian
            writeShort(0x2A);//magic number
            // Done later seeks back to this 4-byte field and overwrites it with the real directory
            // position.
            writeInt(0);//no IFD for now
            int n = options.ImageHeight;
            // For tiled storage the table size is the tile count, rounding partial tiles up. For
            // example, a 1000x600 image with 256x256 tiles gives (1255/256)=4 by (855/256)=3, so
            // 12 entries. For scan-line storage it stays ImageHeight, with one strip per row.
            if (options.storageType == StorageTypes.Tiled) {
                //calc number of tiles
                int W = ((options.ImageWidth + options.TileWidth - 1) / options.TileWidth);
                int H = ((options.ImageHeight + options.TileHeight - 1) / options.TileHeight);
                n = W * H;
            }
            stripOffsets = new int[n];
            stripSize = new int[n];
        }
        /// <summary>
        /// Must be called once, after all pixel data has been added. It leaves the stream
        /// positioned just after the patched header field and flushes the stream without closing
        /// it.
        /// </summary>
        public void Done() {
            // Writes any tiles still queued by addTile/addPackedTile, so their offsets exist
            // before the offset tag is built.
            flush();
            int SamplesPerPixel = 0;
            List<IFDTags> tags = new List<IFDTags>();
            tags.Add(new IFDTags(256, options.ImageWidth));
            tags.Add(new IFDTags(257, options.ImageHeight));
            // Stays 8 for every sample format except FLOAT, which uses 32 bits per sample.
            ushort bitsPerSample = 8;
            if (options.sampleFormat == SampleFormats.UINT) {
                bitsPerSample = 8;
            }
            if (options.sampleFormat == SampleFormats.FLOAT) {
                bitsPerSample = 32;
            }
            // Starts as the RGB photometric value, and only GrayScale switches it.
            ushort pmi = 2;
            switch (options.pixelFormat) {
                case PixelFormats.RGBA:
                    tags.Add(new IFDTags(277, (ushort)4));
                    tags.Add(new IFDTags(258, bitsPerSample, bitsPerSample, bitsPerSample, bitsPerSample));
                    // Added only in the four-channel case, to describe the channel beyond RGB.
                    tags.Add(new IFDTags(338, (ushort)1));
                    SamplesPerPixel = 4;
                    break;
                case PixelFormats.RGB:
                    tags.Add(new IFDTags(277, (ushort)3));
                    tags.Add(new IFDTags(258, bitsPerSample, bitsPerSample, bitsPerSample));
                    SamplesPerPixel = 3;
                    break;
                case PixelFormats.GrayScale:
                    tags.Add(new IFDTags(277, (ushort)1));
                    tags.Add(new IFDTags(258, bitsPerSample));
                    SamplesPerPixel = 1;
                    pmi = 1;
                    break;
            }
            tags.Add(new IFDTags(259, (ushort)options.CompressionType));
            tags.Add(new IFDTags(262, (ushort)pmi));
            // Omitted for UINT, which TIFF readers assume by default. Otherwise there is one entry
            // per sample, and SamplesPerPixel is still 0 for ColorMap.
            if (options.sampleFormat != SampleFormats.UINT) {
                var sf = new ushort[SamplesPerPixel];
                for (int i = 0; i < sf.Length; i++) sf[i] = (ushort)options.sampleFormat;
                tags.Add(new IFDTags(339,sf));
            }
            switch (options.storageType) {
                case StorageTypes.ScanLine:
                    tags.Add(new IFDTags(273, stripOffsets));
                    // The value 1 declares one row per strip, matching the constructor sizing the
                    // tables to ImageHeight.
                    tags.Add(new IFDTags(278, 1));
                    tags.Add(new IFDTags(279, stripSize));
                    break;
                case StorageTypes.Tiled:
                    tags.Add(new IFDTags(322, options.TileWidth));
                    tags.Add(new IFDTags(323, options.TileHeight));
                    tags.Add(new IFDTags(324, stripOffsets));
                    tags.Add(new IFDTags(325, stripSize));
                    break;
            }

            if (options.geoTiffOptions != null) {
                EVector2D scale = options.geoTiffOptions.ModelPixelScale;
                if (scale != null) {
                    // The third scale component is always 0.
                    tags.Add(new IFDTags(33550, scale.x, scale.y, 0));
                }
                if (options.geoTiffOptions.getTiePoints() != null) {
                    tags.Add(new IFDTags(33922, options.geoTiffOptions.getTiePoints()));
                }
                if (options.geoTiffOptions.ModelTransformationTag != null) {
                    tags.Add(new IFDTags(34264, options.geoTiffOptions.ModelTransformationTag));
                }
                if (options.geoTiffOptions.usingGeodesy) {
                    // The (ushort) casts keep only the low 16 bits of each ID.
                    if (options.geoTiffOptions.EPSG_Ellipsoid != -1) {
                        tags.Add(new IFDTags(2056, (ushort)options.geoTiffOptions.EPSG_Ellipsoid));
                    }
                    if (options.geoTiffOptions.EPSG_ProjectionSystem != -1) {
                        tags.Add(new IFDTags(3072, (ushort)options.geoTiffOptions.EPSG_ProjectionSystem));
                    }
                    if (options.geoTiffOptions.EPSG_ProjectionCode != -1) {
                        tags.Add(new IFDTags(3074, (ushort)options.geoTiffOptions.EPSG_ProjectionCode));
                    }
                    tags.Add(new IFDTags(1024, 1)); //GTModelTypeGeoKey Projected
                    tags.Add(new IFDTags(1025, 1)); //GTRasterTypeGeoKey  Pixel is area
                    if (options.geoTiffOptions.EPSG_GeographicTypeGeoKey!=-1) {
                        // The short argument binds to the int overload, so this key is stored as a
                        // 32-bit LONG, unlike the ushort keys around it.
                        tags.Add(new IFDTags(2048, (short)options.geoTiffOptions.EPSG_GeographicTypeGeoKey));
                    }
                    if (options.geoTiffOptions.EPSG_Datum != -1) {
                        tags.Add(new IFDTags(2050, (ushort)options.geoTiffOptions.EPSG_Datum));
                    }
                }
            }
            // Fixed 19-character form, which becomes 20 bytes with the terminator.
            tags.Add(new IFDTags(306, options.CreationDate.ToString("yyyy:MM:dd HH:mm:ss")));
            if (options.Artist != null) {
                tags.Add(new IFDTags(315, options.Artist));
            }
            if (options.Copyright != null) {
                tags.Add(new IFDTags(33432, options.Copyright));
            }
            if (options.HostComputer != null) {
                tags.Add(new IFDTags(316, options.HostComputer));
            }
            if (options.ImageDescription != null) {
                tags.Add(new IFDTags(270, options.ImageDescription));
            }
            if (options.Software != null) {
                tags.Add(new IFDTags(305, options.Software));
            }
            if (options.nodata != null) {
                tags.Add(new IFDTags(42113, options.nodata));
            }
            // Directory entries must be in ascending tag order.
            tags.Sort();
            // All out-of-line value blocks are written first. Each writeValues call records its
            // own stream position into valOrOffset, which writeTag needs afterwards.
            foreach (var tag in tags) {
                tag.writeValues(this);
            }

            // The directory begins right after the last value block, and this position is what
            // gets patched into the header.
            uint ifdStart = (uint)outStream.Position;
            writeShort((UInt16)tags.Count);
            foreach (var tag in tags) {
                tag.writeTag(this);
            }
            this.writeInt(0);//no more IFD directories
            // Rewrites the placeholder written by the constructor.
            outStream.Seek(4, SeekOrigin.Begin);
            writeInt(ifdStart);
            outStream.Flush();
        }
        /// <summary>
        /// Writes one strip or tile immediately at the current stream end under the given index.
        /// The argb array must hold at least a full row (scan-line) or a full tile.
        /// </summary>
        public void addImageData(int index, int[] argb) {
            var dump = getBytes(argb);
            addImageData(index, dump);
        }
        /// <summary>
        /// Float samples are copied as raw 4-byte values with no conversion.
        /// </summary>
        public void addImageData(int index, float[] pixels) {
            var dump = getBytes(pixels);
            addImageData(index, dump);            
        }
        /// <summary>
        /// Records the start position first and derives the size from the position after writing,
        /// so the stored size is the compressed length.
        /// </summary>
        void addImageData(int index, byte[] pixels) {
            stripOffsets[index] = (int)outStream.Position;
            addImageData(pixels, outStream);
            stripSize[index] = (int)outStream.Position - stripOffsets[index];
        }
        /// <summary>
        /// Used both for direct writes to outStream and for compressing into a MemoryStream in
        /// compressTile.
        /// </summary>
        void addImageData(byte[] pixels, Stream stream) {
            switch(options.CompressionType) {
                case CompressionTypes.None:
                    stream.Write(pixels, 0, pixels.Length);
                    break;
                case CompressionTypes.LZW:
                    var lzw = new LZWEncoder(stream);
                    lzw.Write(pixels, 0, pixels.Length);
                    lzw.Close();
                    break;
                case CompressionTypes.Deflate:
                    writeZlib(pixels, stream);
                    break;
            }
        }
        /// <summary>
        /// The bytes are written exactly as given. They must already be compressed with
        /// options.CompressionType, for example output of compressTile or compressEmptyTile.
        /// </summary>
        public void addCompressedImageData(int index, byte[] compressedPixels) {
            stripOffsets[index] = (int)outStream.Position;
            outStream.Write(compressedPixels, 0, compressedPixels.Length);
            stripSize[index] = (int)outStream.Position - stripOffsets[index];
        }
        /// <summary>
        /// Copies the floats' in-memory bytes. On a little-endian machine this matches the
        /// little-endian byte order declared in the header.
        /// </summary>
        private static byte[] getBytes(float[] pixels) {
            float[] floatValues = pixels;
            byte[] b = new byte[floatValues.Length * 4];
            GCHandle handle = GCHandle.Alloc(floatValues, GCHandleType.Pinned);
            // The array is pinned so the garbage collector cannot move it during the raw copy. The
            // handle is freed right after.
            Marshal.Copy(handle.AddrOfPinnedObject(), b, 0, b.Length);
            handle.Free();
            return b;
        }
        private byte[] getBytes(int[] argb) {
            // The pixel count comes from the row width for scan-line storage and from the tile
            // size otherwise, not the array length, so argb must hold at least that many entries.
            // For GrayScale or ColorMap nothing is converted and null is returned.
            int npix = options.storageType == StorageTypes.ScanLine ? options.ImageWidth : options.TileWidth * options.TileHeight;
            byte[] ret = null;
            int index = 0;
            // Each int is read as 0xAARRGGBB. For example, 0x80FF8000 gives R=0xFF, G=0x80,
            // B=0x00, and A=0x80 in the RGBA branch, where alpha is written last.
            if (options.pixelFormat == TiffWriter.PixelFormats.RGB) {
                ret = new byte[npix * 3];
                for (int i = 0; i < npix; i++) {
                    ret[index++] = (byte)((argb[i] >> 16) & 255);
                    ret[index++] = (byte)((argb[i] >> 8) & 255);
                    ret[index++] = (byte)((argb[i] >> 0) & 255);
                }
            }
            else if (options.pixelFormat == TiffWriter.PixelFormats.RGBA) {
                ret = new byte[npix * 4];
                for (int i = 0; i < npix; i++) {
                    ret[index++] = (byte)((argb[i] >> 16) & 255);
                    ret[index++] = (byte)((argb[i] >> 8) & 255);
                    ret[index++] = (byte)((argb[i] >> 0) & 255);
                    ret[index++] = (byte)((argb[i] >> 24) & 255);
                }
            }
            return ret;
        }
        /// <summary>
        /// Builds a full tile filled with a single ARGB colour and returns it compressed, ready for
        /// addCompressedImageData or addPackedTile.
        /// </summary>
        public byte[] compressEmptyTile(int ARGB) {
            int npix = options.TileWidth * options.TileHeight;
            byte[] ret = null;
            byte A = (byte)((ARGB >> 24) & 255);
            byte R = (byte)((ARGB >> 16) & 255);
            byte G = (byte)((ARGB >> 8) & 255);
            byte B = (byte)((ARGB >> 0) & 255);
            int index = 0;
            if (options.pixelFormat == TiffWriter.PixelFormats.RGB) {
                ret = new byte[npix * 3];
                for (int i = 0; i < npix; i++) {
                    ret[index++] = R;
                    ret[index++] = G;
                    ret[index++] = B;
                }
            } else if (options.pixelFormat == TiffWriter.PixelFormats.RGBA) {
                ret = new byte[npix * 4];
                for (int i = 0; i < npix; i++) {
                    ret[index++] = R;
                    ret[index++] = G;
                    ret[index++] = B;
                    ret[index++] = A;
                }
            }
            return compressTile(ret);
        }
        /// <summary>
        /// The float counterpart, filling every cell of a tile with cellValue before compressing.
        /// </summary>
        public byte[] compressEmptyTile(float cellValue) {
            var B = new float[options.TileWidth * options.TileHeight];
            for (int i = 0; i < B.Length; i++) {
                B[i] = cellValue;
            }
            return compressTile(B);
        }

        /// <summary>
        /// Converts the pixels with the same rules as getBytes, so the array needs at least
        /// TileWidth*TileHeight entries when storage is Tiled.
        /// </summary>
        public byte[] compressTile(int[] argb) {
            return compressTile(getBytes(argb));
        }
        public byte[] compressTile(float[] pixels) {
            return compressTile(getBytes(pixels));
        }
        /// <summary>
        /// Compresses into a private MemoryStream, so it does not touch outStream or the offset
        /// tables. That is what lets flush run it from parallel workers.
        /// </summary>
        private byte[] compressTile(byte[] b) {
            using (var ms = new MemoryStream(b.Length * 4)) {
                addImageData(b, ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Queues an already-compressed tile. Its index is assigned when it is written, in the
        /// order of addTile/addPackedTile calls.
        /// </summary>
        public void addPackedTile(byte[] b) {
            var tile = new Tile();
            tile.packed = b;
            tiles.Add(tile);
            flushIfRequired();
        }
        /// <summary>
        /// Holds either raw pixels awaiting compression or the compressed bytes. packed is filled
        /// in flush for tiles from addTile.
        /// </summary>
        private class Tile {
            public int[] pixels;
            public byte[] packed;
        }
        /// <summary>
        /// Queues the tile for both compression and output. The caller should not change the array
        /// before it is flushed.
        /// </summary>
        public void addTile(int[] pixels) {
            var tile = new Tile();
            tile.pixels = pixels;
            tiles.Add(tile);
            tiles_to_pack.Add(tile);
            flushIfRequired();
        }
        private void flushIfRequired() {
            if (shouldflush()) flush();
        }
        /// <summary>
        /// Flushes once more than 50 tiles await compression or more than 200 are queued in total.
        /// </summary>
        private bool shouldflush() {
            if (tiles_to_pack.Count > 50) return true;
            if (tiles.Count > 200) return true;
            return false;
        }
        /// <summary>
        /// Compresses the pending tiles in parallel, then writes every queued tile sequentially in
        /// insertion order, so tile numbers follow call order and continue across flushes through
        /// tileindex.
        /// </summary>
        private void flush() {
            System.Threading.Tasks.Parallel.ForEach(tiles_to_pack,packTile);
            foreach (var t in tiles) {
                addCompressedImageData(tileindex++,t.packed);
            }
            tiles.Clear();
            tiles_to_pack.Clear();
        }
        private void packTile(Tile t) {
            t.packed = compressTile(t.pixels);
        }
        List<Tile> tiles = new List<Tile>();
        List<Tile> tiles_to_pack = new List<Tile>();
        int tileindex = 0;
        /// <summary>
        /// One 12-byte directory entry. values holds data that does not fit the 4-byte field, and
        /// it is written before the directory by writeValues.
        /// </summary>
        private class IFDTags : IComparable<IFDTags> {
            public enum ifdTypes { BYTE = 1, ASCII = 2, SHORT = 3, LONG = 4, 
                RATIONAL = 5, SBYTE = 6, UNDEF = 7, SSHORT = 8, SLONG = 9, SRATIONAL = 10, FLOAT = 11, DOUBLE = 12}
            uint ID;
            ifdTypes type;
            byte[] values;
            /// <summary>
            /// Holds either the inline value or, once writeValues runs, the offset of the
            /// out-of-line bytes.
            /// </summary>
            uint valOrOffset;
            /// <summary>
            /// Number of values of the given type, not bytes.
            /// </summary>
            uint nVals;
            int IComparable<IFDTags>.CompareTo(IFDTags other) {
                return ID.CompareTo(other.ID);
            }
            
            public IFDTags(UInt16 id, params int[] vals) {
                common32Bit(id, ifdTypes.LONG, vals);
            }
            /// <summary>
            /// Doubles are 8 bytes each, so they are always stored out of line via values.
            /// </summary>
            public IFDTags(ushort id, params double[] vals) {
                this.ID = id;
                type = IFDTags.ifdTypes.DOUBLE;
                nVals = (uint)vals.Length;
                values = new byte[vals.Length * 8];
                GCHandle handle = GCHandle.Alloc(vals, GCHandleType.Pinned);
                Marshal.Copy(handle.AddrOfPinnedObject(), values, 0, values.Length);
                handle.Free();
            }
            /// <summary>
            /// Allows another 32-bit type such as SLONG with the same inline-or-offset handling.
            /// </summary>
            public IFDTags(UInt16 id, IFDTags.ifdTypes type, params int[] vals) {
                common32Bit(id, type, vals);
            }

            public IFDTags(UInt16 id, string s) {
                while (s.Length < 4) s += " "; //this seems required to make windows explorer able to parse custom tags.
                // After the padding the count is at least 5 bytes, so text never fits inline and
                // always goes through values.
                this.ID = id;
                type = ifdTypes.ASCII;
                nVals = (uint)(s.Length + 1);
                values = new byte[nVals];
                System.Text.Encoding.ASCII.GetBytes(s, 0, s.Length, values, 0);
                values[nVals - 1] = 0;
            }

            void common32Bit(ushort id, IFDTags.ifdTypes type, int[] vals) {
                this.ID = id;
                this.type = type;
                this.nVals = (uint)vals.Length;
                // A single 32-bit value fits the entry itself, so no out-of-line bytes are kept.
                if (vals.Length == 1) {
                    valOrOffset = (uint)vals[0];
                    return;
                }
                this.values = new byte[vals.Length* 4];
                GCHandle handle = GCHandle.Alloc(vals, GCHandleType.Pinned);
                Marshal.Copy(handle.AddrOfPinnedObject(), values, 0, values.Length);
                handle.Free();
            }
            public IFDTags(UInt16 id, params ushort[] vals) {
                this.ID = id;
                this.type = ifdTypes.SHORT;
                this.nVals = (uint)vals.Length;
                // A single short sits inline in the 32-bit field.
                if (vals.Length == 1) {
                    this.valOrOffset = vals[0];
                    return;
                }
                // Two shorts are packed into the 32-bit field so they stay inline.
                if (vals.Length == 2) {
                    this.valOrOffset = vals[0];
                    this.valOrOffset = this.valOrOffset << 16;
                    this.valOrOffset |= vals[1];
                    return;
                }
                // Three or more shorts exceed 4 bytes and are stored out of line.
                this.values = new byte[vals.Length * 2];
                GCHandle handle = GCHandle.Alloc(vals, GCHandleType.Pinned);
                Marshal.Copy(handle.AddrOfPinnedObject(), values, 0, values.Length);
                handle.Free();
            }
            /// <summary>
            /// Only entries with out-of-line bytes write anything here, and their valOrOffset is
            /// overwritten with the position written to.
            /// </summary>
            internal void writeValues(TiffWriter w) {
                if (values != null) {
                    this.valOrOffset = (uint)w.outStream.Position;
                    w.outStream.Write(values, 0, values.Length);
                }
            }
            /// <summary>
            /// Writes tag, type, count and value-or-offset as 2+2+4+4 little-endian bytes.
            /// </summary>
            internal void writeTag(TiffWriter w) {
                w.writeShort(this.ID);
                w.writeShort((ushort)this.type);
                w.writeInt(this.nVals);
                w.writeInt(this.valOrOffset);
            }
        }
        /// <summary>
        /// Scratch buffer shared by writeShort and writeInt, which use only its first 4 bytes.
        /// </summary>
        byte[] buf = new byte[1000];
        /// <summary>
        /// Writes the low 16 bits, least significant byte first. Higher bits are dropped.
        /// </summary>
        void writeShort(uint val) {
            buf[0] = (byte)(val & 255);
            buf[1] = (byte)((val >> 8) & 255);
            outStream.Write(buf, 0, 2);
        }
        /// <summary>
        /// Writes all 32 bits, least significant byte first.
        /// </summary>
        void writeInt(uint val) {
            buf[0] = (byte)(val & 255);
            buf[1] = (byte)((val >> 8) & 255);
            buf[2] = (byte)((val >> 16) & 255);
            buf[3] = (byte)((val >> 24) & 255);
            outStream.Write(buf, 0, 4);
        }
    }
}
