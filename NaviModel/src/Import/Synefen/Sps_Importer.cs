/*
 * Reads a line-based survey text file into a Sps_Document. Header lines before the first record
 * are kept as text, and record lines become Sps_Record entries holding line, station and
 * coordinates. One array of lines is parsed in two phases that share a position index. Any line in
 * the record phase that does not match the pattern throws.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NaviModel.Import.Synefen
{
    public class Sps_Document
    {
        public string filename;

        public List<string> HeaderList = new List<string>();
        public List<Sps_Record> records = new List<Sps_Record>();

    }
    public class Sps_Importer
    {
        public static Sps_Document ImportFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("File not found: " + filePath);
            }

            // Read all lines from the file
            string[] lines = File.ReadAllLines(filePath, Encoding.UTF8);
            Sps_Document spsDocument = new Sps_Document();

            // Stored without its directory or extension.
            spsDocument.filename = Path.GetFileNameWithoutExtension(filePath);

            // Parse header information
            Regex headerRegex = new Regex(@"(H[0-9][0-9])\s*?(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // Shared by both loops, so record parsing resumes at the first line starting with R.
            int recordIndex = 0;
            for (; recordIndex < lines.Length; recordIndex++)
            {
                if (lines[recordIndex].StartsWith("R")) break; // Stop parsing headers when we hit the first record
                // The match is unanchored, and lines without an H code are dropped. The lazy
                // whitespace matches nothing, so the stored text keeps the code followed by its
                // original spacing.
                Match headerMatch = headerRegex.Match(lines[recordIndex]);
                if (headerMatch.Success)
                {
                    spsDocument.HeaderList.Add(headerMatch.Groups[1].Value + headerMatch.Groups[2].Value);
                }
            }

            // Parse record information
            Regex recordRegex = new Regex(@"R\s*(\d+\.\d+)\s*(\d+\.\d+)(\w*)\s*(\d+(?:\.\d+)?)\s*(\d+(?:\.\d+)?)\s*(\d+(?:\.\d+)?)\s*(\d+(?:\.\d+)?)\s*(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            // Every line between the first R line and EOF must match, so even a blank line here
            // throws.
            for (int i = recordIndex; i < lines.Length; i++)
            {
                if (lines[i].StartsWith("EOF")) break;// Stop parsing records when we hit the end of the file
                Match recordMatch = recordRegex.Match(lines[i]);
                if (recordMatch.Success)
                {
                    Sps_Record record = new Sps_Record();
                    record.LineNumber = Convert.ToDouble(recordMatch.Groups[1].Value, CultureInfo.InvariantCulture);
                    record.StationNumber = Convert.ToDouble(recordMatch.Groups[2].Value, CultureInfo.InvariantCulture);
                    record.Easting = Convert.ToDouble(recordMatch.Groups[6].Value, CultureInfo.InvariantCulture);
                    record.Northing = Convert.ToDouble(recordMatch.Groups[7].Value, CultureInfo.InvariantCulture);
                    record.Depth = 0;

                    spsDocument.records.Add(record);

                }
                else
                {
                    // The reported line is the zero-based array index.
                    throw new FormatException("Invalid record at line " + i + "Content: " + lines[i]);
                }

            }

            return spsDocument;
        }
    }
}
