/*
 * Describes one path and works out facts about it only when asked: existence, directory, size,
 * extensions, ASCII, CSV and XYZ detection, the first 100 bytes and the first three lines. Each
 * fact is cached after its first computation and never refreshed, so later changes to the file are
 * not seen. The checks build on each other: IsXyz and IsCsvStyle need IsAscii, and IsAscii needs
 * Exists. An optional coordinate system WKT string can be attached.
 */
using System;
using System.IO;
using Alvetro.Utils;

namespace NaviModel
{
    public class EFileInfo
    {
        #region PublicDynamicProperties

        public bool IsXyz
        {
            get { return getcachedbool(ref _isXyz, calculate_is_xyz); }
        }

        public bool IsCsvStyle
        {
            get { return getcachedbool(ref _iscsv, calculate_is_csv_style); }
        }

        public bool IsAscii
        {
            get { return getcachedbool(ref _isAscii, calculate_is_ascii); }
        }

        public bool IsDirectory
        {
            get { return getcachedbool(ref _isDir, calculate_is_directory); }
        }

        public bool Exists
        {
            get { return getcachedbool(ref _exists, calculate_is_file); }
        }

        public long Length
        {
            get { return getcachedlong(ref _length, calculate_file_size); }
        }

        public string FileExtension
        {
            get { return getcachedstring(ref _fileExtension, calculate_file_extension); }
        }

        public string DirectoryExtension
        {
            get { return getcachedstring(ref _directoryExtension, calculate_directory_extension); }
        }

        public bool HasCrsInfo
        {
            get
            {
                // True only after AddCrsWKT has stored non-empty text.
                return !string.IsNullOrEmpty(_crsWkt);
            }

        }


        public string GetCrsInfoAsWkt()
        {
            return _crsWkt;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The int caches hold -1 for not computed yet, 0 for false and 1 for true.
        /// </summary>
        private int _isXyz = -1;
        private int _iscsv = -1;
        private int _isAscii = -1;
        private int _isDir = -1;
        private int _exists = -1;
        /// <summary>
        /// long.MinValue marks the length as not computed yet.
        /// </summary>
        private long _length = long.MinValue;
        /// <summary>
        /// Changing fn after a value has been cached does not recompute that value.
        /// </summary>
        public string fn;
        private byte[] _firstBytes;
        private string[] _headerlines;
        private string _fileExtension;
        private string _directoryExtension;
        private string _crsWkt;

        #endregion

        #region PublicProperties

        public EFileInfo()
        { }

        public EFileInfo(string fn)
        {
            this.fn = fn;
        }

        public string FirstLine => GetLine(0);
        
        /// <summary>
        /// A failed read caches an empty array, so later calls do not retry.
        /// </summary>
        public byte[] FirstBytes => _firstBytes ?? (_firstBytes = SafeGetFirstBytes());

        private byte[] SafeGetFirstBytes()
        {
            try
            {
                // Reads at most 100 bytes; a shorter file gives fewer.
                var reader = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read));
                var bytes = reader.ReadBytes(100);
                reader.Close();
                return bytes;
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        public string GetLine(int index)
        {
            if (_headerlines == null)
            {
                _headerlines = get_header_lines();
            }

            // Indices past the three cached lines give an empty string.
            if (index >= _headerlines.Length)
            {
                return string.Empty;
            }
            return _headerlines[index];
        }

        #endregion

        #region PrivateCacheFunctions

        /// <summary>
        /// The first call runs the calculator and stores 1 or 0; later calls only compare the
        /// stored value with 1.
        /// </summary>
        private bool getcachedbool(ref int field, Func<bool> calculatefact)
        {
            if (field == -1)
            {
                field = (calculatefact()) ? 1 : 0;
            }
            return (field == 1);
        }

        private long getcachedlong(ref long field, Func<long> calculatefact)
        {
            if (field == long.MinValue)
            {
                field = calculatefact();
            }
            return field;
        }

        private string getcachedstring(ref string field, Func<string> calculatestring)
        {
            if (field == null)
            {
                field = calculatestring();
            }
            return field;
        }

        #endregion

        #region Reading_of_heading

        private string[] get_header_lines()
        {
            // Always three entries, so GetLine indices 0 to 2 index real slots.
            var res = new string[3];
            if (!IsAscii)
            {
                return clearheader(res);
            }

            try
            {
                using (var readline = new StreamReader(fn))
                {
                    for (var i = 0; i < 3; i++)
                    {
                        // Lines missing from a short file become empty strings.
                        res[i] = readline.ReadLine() ?? "";
                    }

                    readline.Close();
                }
            }
            catch (Exception)
            {
                // On a read error, lines already read are blanked too, so the result is either the
                // real lines or all empty.
                clearheader(res);
            }

            return res;
        }

        private static string[] clearheader(string[] a)
        {
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = string.Empty;
            }

            return a;
        }

        #endregion

        #region RealCalculate_Functions

        private string calculate_file_extension()
        {
            if (!Exists)
            {
                return string.Empty;
            }
            // Lower-cased, so "Data.XYZ" gives ".xyz"; a directory gives an empty string because
            // Exists uses File.Exists.
            return Path.GetExtension(fn).ToLower();
        }

        private string calculate_directory_extension()
        {
            if (!IsDirectory)
            {
                return string.Empty;
            }

            // For a directory named "Run.DIR" this gives ".dir".
            return Path.GetExtension(fn).ToLower();
        }

        private bool calculate_is_file()
        {
            return File.Exists(fn);
        }

        private long calculate_file_size()
        {
            if (!Exists)
            {
                // A missing path or a directory has length 0.
                return 0;
            }
            var finfo = new FileInfo(fn);
            return finfo.Length;
        }

        private bool calculate_is_directory()
        {
            return Directory.Exists(fn);
        }

        private bool calculate_is_xyz()
        {
            return IsAscii && EUtil.isXYZ(fn);
        }

        private bool calculate_is_ascii()
        {
            // The comparison is case-sensitive, so ".JPG" goes on to the content check.
            var ext = Path.GetExtension(fn);
            if (ext == ".jpg" || ext==".jpeg")
            {
                return false;
            }
            return Exists && EUtil.IsAsciiFile(fn, true);
        }

        private bool calculate_is_csv_style()
        {
            if (!IsAscii)
            {
                return false;
            }

            // Reads the lines again and does not fill the cache that GetLine uses.
            var header = get_header_lines();

            return EUtil.iscsv(header);
        }

        #endregion

        public void AddCrsWKT(string crsAsWkt)
        {
            // Null or empty input keeps the existing value; any other input is trimmed and
            // replaces it.
            if (!string.IsNullOrEmpty(crsAsWkt))
            {
                var trim = crsAsWkt.Trim();
                _crsWkt = trim;
            }
        }
    }
}
