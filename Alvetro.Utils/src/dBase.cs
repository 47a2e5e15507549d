/*
 * Reads and writes dBase tables (.dbf) whose values are all kept as strings. A file is a 32-byte
 * header, one 32-byte descriptor per field, a 0x0D terminator, then fixed-width records each led
 * by a deletion flag byte, with a 0x1A end marker added on save. load parses the header and then
 * the records; set and setF add columns and records on demand and set the column type; save
 * recomputes each field width and decimal count from the data before writing, so widths never have
 * to be set by hand.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Alvetro.Utils
{
	public class dBase
    {
        public Head head = new Head();
        /// <summary>
        /// Each Record holds its values by position in head.vFields.
        /// </summary>
        public List<Record> records = new List<Record>();


        /// <summary>
        /// m_nOffset is read and written as stored and not recomputed on save.
        /// </summary>
        [DebuggerDisplay("Name {m_sName}")]
        public class dBaseField
        {
            public string m_sName = "";
            public char m_cType;
            public int m_nOffset;
            public byte m_nSize;
            public byte m_nDecimals;
            public byte m_nFlags;

            /// <summary>
            /// Consumes exactly 32 bytes: 11 name bytes cut at the first zero, type, 4-byte offset,
            /// size, decimals, flags, then 13 bytes skipped.
            /// </summary>
            public void Read(BinaryReader br)
            {
                char[] iSmallBuf = br.ReadChars(11);
                m_sName = "";
                for (int i = 0; i < 11; i++)
                {
                    if (iSmallBuf[i] == 0)
                        break;
                    m_sName += iSmallBuf[i];
                }

                m_cType = br.ReadChar();
                m_nOffset = br.ReadInt32();
                m_nSize = br.ReadByte();
                m_nDecimals = br.ReadByte();
                m_nFlags = br.ReadByte();
                br.ReadInt32();
                br.ReadByte();
                br.ReadBytes(8);
            }


            /// <summary>
            /// Also emits 32 bytes; only the first 10 name characters are copied, so the 11th byte
            /// stays zero, and each character is cast to a single byte.
            /// </summary>
            internal void Write(BinaryWriter bw)
            {
                FileStream fs = (FileStream)bw.BaseStream;
                byte[] buffer = new byte[11];
                for (int i = 0; i < 10; ++i)
                {
                    byte v = 0;
                    if (i < m_sName.Length)
                    {
                        v = (byte)m_sName[i];
                    }
                    buffer[i] = v;
                }
                bw.Write(buffer);
                bw.Write((byte)m_cType);
                bw.Write(m_nOffset);
                bw.Write(m_nSize);
                bw.Write(m_nDecimals);
                bw.Write(m_nFlags);
                bw.Write((int)0);
                bw.Write((byte)0);
                bw.Write(new byte[8]);
            }
        }

        /// <summary>
        /// Header values needed only while reading or writing, kept apart from Head.
        /// </summary>
        private class HeadMeta
        {
            public byte fileType;
            public int numRecords;
            public ushort headerSize;
            public ushort recordSize;
            public byte tableFlags;
            public byte codePageMark;
        }

        public class Head
        {
            public int year;
            public byte month;
            public byte day;
            public List<dBaseField> vFields = new List<dBaseField>();

            /// <summary>
            /// Attempts to ensure that fields are unique and no longer than 10 chars.
            /// </summary>
            public void OptimizeFields()
            {
                // Find unique names
                HashSet<string> up = new HashSet<string>();
                foreach (var item in vFields)
                {
                    string s = item.m_sName;
                    string append = s;
                    // Names over 10 characters are cut to 10; a cut that clashes with an earlier
                    // name becomes its first 9 characters plus a counter, e.g. "LongFieldName1"
                    // and "LongFieldName2" become "LongFieldN" and "LongFieldN1".
                    if (append.Length > 10)
                    {
                        append = append.Substring(0, 10);
                        if (!up.Contains(append))
                        {
                            up.Add(append);
                            item.m_sName = append;
                        }
                        else
                        {
                            int index = 1;
                            while (up.Contains(append))
                            {
                                append = append.Substring(0, 9) + index;
                                index++;
                            }
                            up.Add(append);
                            item.m_sName = append;
                        }

                    }
                    else
                    {
                        // Names of 10 characters or fewer are kept unchanged but recorded, so
                        // later cut names avoid them.
                        up.Add(append);
                    }
                }

            }

            /// <summary>
            /// Case-sensitive linear lookup; an unknown name is appended as a new 'C' field whose
            /// size stays 0 until save computes it.
            /// </summary>
            internal int getIndex(string column)
            {
                for (int i = 0; i < vFields.Count; i++)
                {
                    if (vFields[i].m_sName == column)
                    {
                        return i;
                    }
                }
                dBaseField dbf = new dBaseField();
                dbf.m_sName = column;
                dbf.m_cType = 'C';
                vFields.Add(dbf);
                return vFields.Count - 1;
            }

            public string[] getFieldNames()
            {
                string[] names = new string[vFields.Count];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = vFields[i].m_sName;
                }
                return names;
            }

            /// <summary>
            /// Replaces all field descriptors with text fields; existing records keep their values
            /// at their old positions.
            /// </summary>
            public void setFields(string[] fields)
            {
                vFields = new List<dBaseField>(fields.Length);
                foreach (string f in fields)
                {
                    dBaseField dbf = new dBaseField();
                    dbf.m_sName = f;
                    dbf.m_cType = 'C';
                    vFields.Add(dbf);
                }
            }
        }


        public class Record
        {
            public bool deleted;
            public string[] fields;

            /// <summary>
            /// Only grows the array: a fresh array holds nulls, while slots added to an existing
            /// one are set to "", e.g. length 2 grown to 5 gives "" in slots 2 to 4.
            /// </summary>
            public void ensureRecordSize(int size)
            {
                if (fields == null)
                {
                    fields = new string[size];
                    return;
                }
                if (size <= fields.Length)
                {
                    return;
                }
                string[] newF = new string[size];
                for (int i = 0; i < fields.Length; i++)
                {
                    newF[i] = fields[i];
                }
                for (int i = fields.Length; i < newF.Length; i++)
                {
                    newF[i] = "";
                }
                fields = newF;
                return;
            }
            /// <summary>
            /// Any non-negative index works; the array grows to i + 1 first.
            /// </summary>
            public void set(int i, string value)
            {
                ensureRecordSize(i + 1);
                fields[i] = value;
            }

            /// <summary>
            /// A negative or out-of-range index, a missing array or a null slot all read as "",
            /// which lets saving treat short records as blank.
            /// </summary>
            public string get(int i)
            {
                if (i < 0)
                {
                    return "";
                }
                if (fields == null)
                {
                    return "";
                }
                if (i >= fields.Length)
                {
                    return "";
                }
                string tmp = fields[i];
                if (tmp == null)
                {
                    return "";
                }
                return tmp;
            }

            /// <summary>
            /// Does nothing unless every index is within the array; kept values stay in their
            /// original order.
            /// </summary>
            public void remove(List<int> indicesToRemove)
            {
                if (AreIndicesValid(indicesToRemove, fields.Length))
                {
                    var newArray = new string[fields.Length - indicesToRemove.Count];
                    int newIndex = 0;
                    for (int oldIndex = 0; oldIndex < fields.Length; oldIndex++)
                    {
                        if (!indicesToRemove.Contains(oldIndex))
                        {
                            newArray[newIndex] = fields[oldIndex];
                            newIndex++;
                        }
                    }
                    fields = newArray;
                }
            }

            public static bool AreIndicesValid(List<int> indices, int arrayLength)
            {
                // An empty list counts as valid and leaves the values unchanged.
                return indices.All(index => index >= 0 && index < arrayLength);
            }
        }

        /// <summary>
        /// Returns without writing when the writer or record list is null. Widths and decimals are
        /// recomputed on head and then summed from h; save passes this.head, so both refer to the
        /// same fields.
        /// </summary>
        internal void saveHead(Head h, BinaryWriter bw)
        {
            if (bw == null)
            {
                return;
            }
            if (records == null)
            {
                return;
            }
            HeadMeta meta = new HeadMeta();
            meta.fileType = 3;
            meta.numRecords = records.Count;
            // 32-byte header, 32 bytes per field and one terminator byte, e.g. 3 fields give 32 +
            // 96 + 1 = 129.
            meta.headerSize = (ushort)(32 + h.vFields.Count * 32 + 1);
            meta.recordSize = 1; // One byte deletion flag

            meta.tableFlags = 0x00;
            meta.codePageMark = 87;

            for (int i = 0; i < head.vFields.Count; i++)
            {
                head.vFields[i].m_nSize = calculateFieldSize(i);
                head.vFields[i].m_nDecimals = calculateDecimals(i);
            }
            foreach (var f in h.vFields)
            {
                meta.recordSize += f.m_nSize;
            }

            // Writes 32 header bytes: type, year since 1900, month and day, record count, header
            // size, record size, 16 zeros, flags, code page mark and 2 zeros.
            bw.Write(meta.fileType);
            bw.Write((byte)(h.year - 1900));
            bw.Write(h.month);
            bw.Write(h.day);
            bw.Write(meta.numRecords);
            bw.Write(meta.headerSize);
            bw.Write(meta.recordSize);
            for (int i = 0; i < 16; i++)
            {
                bw.Write((byte)0x00);
            }
            bw.Write(meta.tableFlags);
            bw.Write(meta.codePageMark);
            for (int i = 0; i < 2; i++)
            {
                bw.Write((byte)0x00);
            }
            foreach (var f in h.vFields)
            {
                f.Write(bw);
            }

            bw.Write((byte)0x0d);
        }

        /// <summary>
        /// Width is the longest stored text in the column across all records, 0 for an empty
        /// column, capped at 255 because the size is one byte.
        /// </summary>
        private byte calculateFieldSize(int column)
        {
            int len = 0;
            for (int i = 0; i < records.Count; i++)
            {
                Record r = records[i];
                if (r != null)
                {
                    string s = r.get(column);
                    if (s.Length > len)
                    {
                        len = s.Length;
                    }
                }
            }
            if (len > 255)
            {
                len = 255;
            }
            return (byte)len;
        }
        /// <summary>
        /// Only 'N' columns get decimals: the most digits after the first '.', e.g. "12.345" gives
        /// 3; a '.' at position 0, as in ".5", is not counted.
        /// </summary>
        private byte calculateDecimals(int column)
        {
            if (head.vFields[column].m_cType != 'N')
            {
                return 0;
            }
            int decimals = 0;
            for (int i = 0; i < records.Count; i++)
            {
                Record r = records[i];
                if (r != null)
                {
                    string s = r.get(column);
                    int di = s.IndexOf('.');
                    if (di > 0)
                    {
                        int d = s.Length - di - 1;
                        if (d > decimals)
                        {
                            decimals = d;
                        }
                    }
                }
            }
            if (decimals > 255)
            {
                decimals = 255;
            }
            return (byte)decimals;
        }

        /// <summary>
        /// Replaces head, throws unless the first byte is 3, and derives the field count from the
        /// header size, e.g. 129 gives (129 - 33) / 32 = 3; the final ReadByte consumes the 0x0D
        /// terminator.
        /// </summary>
        HeadMeta loadHead(BinaryReader br)
        {
            HeadMeta meta = new HeadMeta();

            head = new Head();

            meta.fileType = br.ReadByte();
            if (meta.fileType != 0x03)
                throw new Exception("This is not a .dbf file!");
            head.year = br.ReadByte() + 1900;
            head.month = br.ReadByte();
            head.day = br.ReadByte();
            meta.numRecords = br.ReadInt32();
            meta.headerSize = br.ReadUInt16();
            meta.recordSize = br.ReadUInt16();
            br.ReadBytes(16);
            meta.tableFlags = br.ReadByte();
            meta.codePageMark = br.ReadByte();
            br.ReadBytes(2);
            int iRead = 32 + 1;
            int iField = 32;
            int fieldCount = (meta.headerSize - iRead) / iField;
            FileStream fs = (FileStream)br.BaseStream;
            for (int i = 0; i < fieldCount; i++)
            {
                dBaseField f = new dBaseField();
                f.Read(br);
                head.vFields.Add(f);
            }
            br.ReadByte();
            return meta;
        }

        /// <summary>
        /// Reads each record as one flag byte, '*' meaning deleted, then each field's m_nSize bytes
        /// in field order, decoded as ASCII and trimmed.
        /// </summary>
        void loadRecords(FileStream fs, BinaryReader br, HeadMeta meta)
        {
            records = new List<Record>();
            for (int iRecord = 0; iRecord < meta.numRecords; iRecord++)
            {
                Record rec = new Record();
                // Each record gets exactly one slot per field.
                rec.fields = new string[head.vFields.Count];
                records.Add(rec);
                char del = (char)br.ReadByte();
                rec.deleted = del == '*';
                for (int iField = 0; iField < head.vFields.Count; iField++)
                {
                    byte[] data = br.ReadBytes(head.vFields[iField].m_nSize);
                    // A zero-width field reads no bytes and stores "".
                    if (head.vFields[iField].m_nSize == 0)
                    {
                        rec.fields[iField] = "";
                    }
                    else
                    {
                        string s = Encoding.ASCII.GetString((byte[])data);
                        string s2 = s.Trim();

                        // For every type the trimmed text is what gets stored; the parses below do
                        // not change the value kept.
                        if (head.vFields[iField].m_cType == 'N')
                        {
                            double numValue = 0;
                            if (double.TryParse(s2, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out numValue))
                            {
                                rec.fields[iField] = s2;
                            }
                            else
                            {
                                rec.fields[iField] = s2;
                            }
                        }
                        else if (head.vFields[iField].m_cType == 'C')
                        {
                            rec.fields[iField] = s2;
                        }
                        else if (head.vFields[iField].m_cType == 'F')
                        {
                            double floatValue = 0;
                            if (double.TryParse(s2, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.Currency | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out floatValue))
                            {
                                rec.fields[iField] = s2;
                            }
                            else
                            {
                                rec.fields[iField] = s2;
                            }
                        }
                        else if (head.vFields[iField].m_cType == 'D')
                        {
                            int year = 0, month = 0, day = 0;

                            // Uses the untrimmed text; a 'D' field shorter than 8 bytes makes
                            // Substring throw, which load returns as its error message.
                            int.TryParse(s.Substring(0, 4), out year);
                            int.TryParse(s.Substring(4, 2), out month);
                            int.TryParse(s.Substring(6, 2), out day);
                            rec.fields[iField] = s2;
                        }
                        else
                        {
                            rec.fields[iField] = s2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Failures are reported through the returned string, not as exceptions: "" on success,
        /// otherwise the exception message.
        /// </summary>
        public string load(string fn)
        {

            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                // Opened read-only; closing br also closes fs.
                fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs, System.Text.Encoding.ASCII);
                HeadMeta meta = loadHead(br);
                loadRecords(fs, br, meta);
                // Consumes a trailing end-of-file byte when exactly one byte is left.
                if (fs.Position == fs.Length - 1)
                {
                    byte end = br.ReadByte();
                }
                br.Close();
            }
            catch (Exception e)
            {
                if (br != null)
                    br.Close();

                return e.Message;
            }
            return ""; // no error detected
        }


        /// <summary>
        /// A null record is written as deleted, with every field blank.
        /// </summary>
        private void saveRecord(Record record, BinaryWriter bw)
        {

            if (record == null)
            {
                record = new Record();
                record.deleted = true;
            }
            FileStream fs = (FileStream)bw.BaseStream;
            // Write out deleted flag
            bw.Write(record.deleted ? (byte)'*' : (byte)' ');
            for (int j = 0; j < head.vFields.Count; ++j)
            {
                dBaseField dbf = head.vFields[j];
                string s = record.get(j);

                // Values longer than the field are cut; shorter 'C' values are padded on the
                // right, others on the left, e.g. "3.2" in a 5-wide 'N' field becomes "  3.2".
                if (s.Length > dbf.m_nSize)
                {
                    s = s.Substring(0, dbf.m_nSize);
                }
                while (s.Length < dbf.m_nSize)
                {
                    if (dbf.m_cType == 'C')
                    {
                        s += " ";
                    }
                    else
                    {
                        s = " " + s;
                    }
                }
                // Encoding.ASCII writes '?' in place of non-ASCII characters.
                byte[] data = Encoding.ASCII.GetBytes(s);
                bw.Write(data);
            }
        }

        /// <summary>
        /// Set value for record, column. If column not found, column is added.
        /// Record is created if not existing.
        /// </summary>
        /// <param name="record">Which record.</param>
        /// <param name="column">Column name.</param>
        /// <param name="value">Value</param>
        internal void set(int record, string column, string value)
        {
            int i = head.getIndex(column);
            // The type is reset on every call, so the last setter used on a column decides its
            // type.
            head.vFields[i].m_cType = 'C';
            getRecord(record).set(i, value);
        }
        /// <summary>
        /// Set value for record, column. If column not found, column is added.
        /// Record is created if not existing.
        /// </summary>
        /// <param name="record">Which record.</param>
        /// <param name="column">Column name.</param>
        /// <param name="value">Value</param>
        internal void set(int record, string column, double value)
        {
            int i = head.getIndex(column);
            head.vFields[i].m_cType = 'N';
            // Invariant culture keeps '.' as the decimal separator, e.g. 1.5 is stored as "1.5".
            getRecord(record).set(i, value.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Set value for record, column. If column not found, column is added.
        /// Record is created if not existing.
        /// </summary>
        /// <param name="record">Which record.</param>
        /// <param name="column">Column name.</param>
        /// <param name="value">Value</param>
        internal void setF(int record, string column, double value)
        {
            int i = head.getIndex(column);
            head.vFields[i].m_cType = 'F';
            Record r = getRecord(record);
            // Scientific form with 10 decimals, e.g. 1234.5 becomes "1.2345000000e+003".
            string s = value.ToString("e10", CultureInfo.InvariantCulture);
            r.set(i, s);
        }

        /// <summary>
        /// Get the record specified. Create new records if the number is higher than 
        /// the actual number of records.
        /// </summary>
        /// <param name="record">Index of record.</param>
        /// <returns>The record.</returns>
        private Record getRecord(int record)
        {
            // Padding records have no fields array and are therefore saved as blank, not deleted.
            while (records.Count <= record)
            {
                records.Add(new Record());
            }
            return records[record];
        }

        /// <summary>
        /// Joins values with ';' without quoting and reuses sb by clearing its length.
        /// </summary>
        private void writeFields(StreamWriter sw, string[] fields, StringBuilder sb)
        {
            sb.Length = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(';');
                }
                sb.Append(fields[i]);
            }
            sw.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Writes the field names as the first line, then one line per record; a record with fewer
        /// values than fields yields a shorter line.
        /// </summary>
        internal void saveAsCsv(StreamWriter sw)
        {
            if (sw == null)
            {
                return;
            }
            StringBuilder sb = new StringBuilder(1000);
            string[] names = head.getFieldNames();
            writeFields(sw, names, sb);
            for (int iRecords = 0; iRecords < records.Count; iRecords++)
            {
                Record record = records[iRecords];
                writeFields(sw, record.fields, sb);
            }
        }
        /// <summary>
        /// Writes records in list order with no separators, as each has the fixed width set in the
        /// header.
        /// </summary>
        private void saveRecords(List<Record> records, BinaryWriter bw)
        {
            FileStream fs = (FileStream)bw.BaseStream;
            foreach (Record record in records)
            {
                saveRecord(record, bw);
            }
        }

        /// <summary>
        /// Creates the target folder, then writes header, records and the 0x1A end marker.
        /// Path.GetDirectoryName returns "" for a bare file name, so no folder is created then.
        /// </summary>
        internal void save(string fn)
        {
            string dir = Path.GetDirectoryName(fn);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            BinaryWriter bw = new BinaryWriter(new FileStream(fn, FileMode.Create, FileAccess.Write));
            // The header must be written before the records, because saveHead sets each m_nSize
            // that saveRecord pads and cuts to.
            saveHead(this.head, bw);
            saveRecords(records, bw);
            bw.Write((byte)0x1a); // End of file marker.
            bw.Close();
        }
    }
}
