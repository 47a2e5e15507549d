using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Alvetro.Common.Licence.EUtil;
using Alvetro.Utils;
using NaviModel.Photogrammetry.NavDataProvider;

namespace NaviModel.Photogrammetry.Data_Handling
{
    /// <summary> Handles the writing and reading of system wide ENU offsets to/from a file shared by all systems. </summary>
    public class INSOffsetGlobalDataHandler : IINSDataHandler, IINSOffsetReader, IINSOffsetWriter
    {
        /// <summary>Name of the file where the values are kept.</summary>
        private const string FileName = "INSOffsets.txt";
        /// <summary>Character that indicates a comment.</summary>
        private const char CommentChar = '#';

        /// <summary> Instance of the logger that is used internally for reporting errors</summary>
        private readonly ISLAMLogger logger;

        /// <summary>The directory where the file for saving/loading ENU offsets resides.</summary> 
        private readonly string insOffsetDirectory;
        /// <summary>Full path of the file for saving/loading ENU offsets</summary>
        private readonly string insOffsetFullPath;
        /// <summary>Serial number of the scanning device resolving the ENU offsets</summary>
        private readonly string serialNumber;

        /// <summary>Class constructor.</summary>
        /// <param name="serialNumber">Serial number of the scanning device. This is the identifier of the offsets</param>
        /// <param name="programData">The top root directory . Same for all systems</param>
        /// <param name="logger">Instance of the logger</param>
        public INSOffsetGlobalDataHandler(string serialNumber, string programData, ISLAMLogger logger = null)
        {
            this.serialNumber = serialNumber;
            this.logger = logger;

            // One file under the shared root holds one line per device serial number, so every
            // system reads and writes the same file.
            insOffsetDirectory = Path.Combine(programData, "INSOffset");
            insOffsetFullPath = Path.Combine(insOffsetDirectory, FileName);

            // The default offset stands whenever the file has no valid line for this serial.
            Offset = new INSOffsetENU();

            if (!Directory.Exists(insOffsetDirectory))
            {
                Directory.CreateDirectory(Path.Combine(programData, "INSOffset"));
            }

            // Reading in the constructor creates the file with a default line if it is missing.
            Read();
        }

        /// <summary> Checks if the file exists. If yes, returns null else creates the file and returns default values.</summary>
        /// <returns>(file does not exist): Default ENU offset settings or (file exists) null </returns>
        private INSOffsetENU FileExistElseCreateDefault()
        {
            // Returns null when the file exists so that Read falls through to parsing it.
            return INSOffsetFileExists() == true ? null : CreateINSOffsetFileWithDefault();
        }

        /// <summary> Create a file with default values </summary>
        private INSOffsetENU CreateINSOffsetFileWithDefault()
        {
            // Creates an empty file first, so Write then takes the update path and appends this
            // device's line.
            File.Create(insOffsetFullPath).Close();

            Write();

            return Offset;
        }
        /// <summary> Checks whether the INS offset file already exists</summary>
        private bool INSOffsetFileExists()
        {
            return File.Exists(insOffsetFullPath);
        }

        /// <summary> Read lines not starting with <see cref="CommentChar"/>, not empty and containing <see cref="serialNumber"/> at first index</summary>
        /// <returns> Returns the ENU offsets </returns>
        private INSOffsetENU ReadINSOffsetFromFile()
        {
            // A copy of the lines is edited so that index i stays aligned with the original file
            // while invalid lines are commented out.
            List<string> oldLines = File.ReadAllLines(insOffsetFullPath).ToList();

            List<string> newLines = new List<string>(oldLines);

            bool invalidLines = false;

            for (int i = 0; i < oldLines.Count; i++)
            {
                string line = oldLines[i];

                // Ignore if line is empty or a comment
                if (line.Length == 0 || line[0] == CommentChar)
                    continue;

                // Split the current line
                string[] splittedLine = line.Split(',');

                // Ignore if line is empty
                if (!splittedLine.Any())
                    continue;

                // Ignore lines that do not contain the serialnumbner
                if (splittedLine.First() != serialNumber)
                    continue;


                // Expects the serial followed by six values: X, Y, Z, Yaw, Pitch and Roll, as
                // written by CreateLineToWrite.
                if (splittedLine.Length != 7)
                {
                    logger?.LogCrashMessage(
                        $"Line with unexpected amount of segments encountered.\n" +
                        $"Path: {insOffsetFullPath}\n" +
                        $"Line: {i}\n" +
                        $"Segments: {splittedLine.Length}"
                    );
                    // The bad line is commented out and a default line is appended, so the next
                    // read finds a valid entry for this serial.
                    InvalidLine(ref newLines, line, i);
                    invalidLines = true;
                    continue;
                }
                if (!INSOffsetENU.TryParse(splittedLine, out var error, out INSOffsetENU parsedOffset))
                {
                    logger?.LogCrashMessage(
                        $"Line with invalid data encountered.\n" +
                        $"Path: {insOffsetFullPath}\n" +
                        $"Line: {i}\n" +
                        $"Reason: {error.FriendlyName()}"
                    );
                    InvalidLine(ref newLines, line, i);
                    invalidLines = true;
                    continue;
                }

                // The first valid line for the serial wins and later ones are ignored.
                Offset = parsedOffset;
                break;
            }

            // The file is rewritten only when something was repaired.
            if (invalidLines)
            {
                Write(newLines.ToArray());
            }

            // Offset is either the parsed value, a default set by InvalidLine, or whatever Offset
            // held before the call.
            return Offset; // return default
        }

        /// <summary> Create default offset settings</summary>
        private string CreateDefaultLine()
        {
            // This resets the live Offset as well as producing the text for the line.
            Offset = new INSOffsetENU()
            {
                X = 0.0d,
                Y = 0.0d,
                Z = 0.0d,
                Yaw = 0.0d,
                Pitch = 0.0d,
                Roll = 0.0d
            };

            return CreateLineToWrite();
        }

        /// <summary> Make <paramref name="line"/> comment and insert next line with default INS offset settings in file </summary>
        private void InvalidLine(ref List<string> newLines, string line, int index)
        {
            // The prefix makes later reads skip the old line while keeping it in the file.
            string commentedLine = $"{CommentChar}{line}";
            string defaultLine = CreateDefaultLine();

            newLines[index] = commentedLine;
            newLines.Add(defaultLine);
        }
        /// <summary> Write the <see cref="Offset"/> settings to file</summary>
        private void WriteINSOffsetToFile()
        {
            List<string> linesToWrite = File.ReadAllLines(insOffsetFullPath).ToList();
            string lineToWrite = CreateLineToWrite();
            List<string> updatedLines = UpdateLinesToWrite(linesToWrite, lineToWrite);

            Write(updatedLines.ToArray());
        }

        /// <summary> Create a line to write</summary>
        private string CreateLineToWrite()
        {
            // InvariantCulture keeps the decimal point as '.', since ',' is the field separator
            // and locale formatting would break parsing.
            return serialNumber + "," +
                   Offset.X.ToString(CultureInfo.InvariantCulture) + "," +
                   Offset.Y.ToString(CultureInfo.InvariantCulture) + "," +
                   Offset.Z.ToString(CultureInfo.InvariantCulture) + "," +
                   Offset.Yaw.ToString(CultureInfo.InvariantCulture) + "," +
                   Offset.Pitch.ToString(CultureInfo.InvariantCulture) + "," +
                   Offset.Roll.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary> Get updated lines to write with added serialnumber</summary>
        private List<string> UpdateLinesToWrite(List<string> existingLines, string lineToWrite)
        {
            List<string> newLines = new List<string>(existingLines);
            bool serialNumberExist = false;
            for (int i = 0; i < newLines.Count; i++)
            {
                // Only the first line whose first field matches the serial is replaced. A line
                // commented out with '#' never matches, because its first field starts with the
                // prefix.
                if (newLines[i].Split(',').First() == serialNumber)
                {
                    newLines[i] = lineToWrite;
                    serialNumberExist = true;
                    break;
                }
            }

            if (!serialNumberExist)
                newLines.Add(lineToWrite);

            return newLines;
        }

        /// <summary> Write <paramref name="linesToWrite"/> to file </summary>
        private void Write(string[] linesToWrite)
        {
            File.WriteAllLines(insOffsetFullPath, linesToWrite);
        }
        
        /// <summary> INS Offset Settings</summary>
        public INSOffsetENU Offset { get; set; }

        /// <summary> Handles the reading of ENU offsets </summary>
        public INSOffsetENU Read()
        {
            return FileExistElseCreateDefault() ?? ReadINSOffsetFromFile();
        }

        /// <summary> Handles the writing of ENU offsets </summary>
        public void Write()
        {
            // For a missing file, CreateINSOffsetFileWithDefault calls back into Write, which then
            // takes the update path with the current Offset.
            if (!INSOffsetFileExists())
            {
                CreateINSOffsetFileWithDefault();
                return;
            }

            WriteINSOffsetToFile();
        }
    }
}
