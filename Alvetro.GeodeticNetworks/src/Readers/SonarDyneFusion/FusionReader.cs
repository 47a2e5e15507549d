/*
 * Reads a Fusion 1 survey database through OLE DB. Open connects to the file, and Initialize then
 * loads the JCFLog table sorted by sequence number, parses its text rows into nested
 * GenericSectionExtract sections, and loads the measured rows of ObsLog. Calls must come in that
 * order, because the observation queries, the section list, the version and GetCRS all read the
 * tables and _sectionList that Initialize fills. GetCRS turns the Spheroid and Projection sections
 * into a CRSReference. The observation methods filter ObsLog by source, destination or project
 * point names and wrap each row as a FusionObservationMeasureOwt, which converts millisecond times
 * into one-way travel time and range.
 */
using Alvetro.GDAL.CRS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Alvetro.GeodeticNetworks.Readers.SonarDyneFusion
{
    public class FusionReader : IDisposable
    {
        #region Protected data members
        /// <summary>
        /// Set by Open as soon as the file is found, before connecting, and used in the messages
        /// Initialize throws.
        /// </summary>
        private String _dbFileName = String.Empty;
        private String _connectionString;
        private OleDbConnection _connection;
        /// <summary>
        /// Holds the JCFLog rows; after filling it is replaced by a copy sorted on Sequence Number,
        /// so parsing follows sequence order.
        /// </summary>
        private DataTable _jcfDataTable;
        /// <summary>
        /// Holds only ObsLog rows whose Status is 'Measured'; every observation query and
        /// NumberOfObservations read this table.
        /// </summary>
        private DataTable _obsDataTable;
        /// <summary>
        /// Flat list of the parsed sections in the order each one closed, so a nested section comes
        /// before the section that contains it.
        /// </summary>
        private List<GenericSectionExtract> _sectionList = new List<GenericSectionExtract>();
        /// <summary>
        /// Taken from the name=value row that follows the [Start] row; stays empty if that row does
        /// not split into exactly two parts.
        /// </summary>
        private String _sVersionNumber = String.Empty;
        #endregion

        #region Public methods and properties

        public FusionReader()
        {

        }

        /// <summary>
        /// Throws Fusion1ReaderException early when the path does not exist. Otherwise it picks the
        /// OLE DB provider by process bitness: ACE 12.0 for a 64-bit process and Jet 4.0 for a
        /// 32-bit one.
        /// </summary>
        public void Open(String fusionDatabaseFile)
        {
            // Ensure that database file exists.
            if (!File.Exists(fusionDatabaseFile))
            {
                throw new Fusion1ReaderException("Fusion database file "+fusionDatabaseFile+" does not exist.");
            }

            // Assign the filename used for the database.
            _dbFileName = fusionDatabaseFile;

            // Assemble the connection string based on the
            // database name assigned to the object.
            if (Environment.Is64BitProcess)
            {
                // The millenium upgrade added a new provider for 64Bit system.
                _connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + _dbFileName;
            }
            else
            {
                _connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _dbFileName;
            }

            // A failure while creating or opening the connection is rethrown as
            // Fusion1ReaderException with the original message plus installation hints; only the
            // message is kept, not the caught exception.
            try
            {
                // Create the connection and start
                // the database.
                _connection = new OleDbConnection(_connectionString);
                _connection.Open();
            }
            catch (Exception e)
            {
                StringBuilder errMsgB = new StringBuilder();
                errMsgB.AppendLine("Unable to connect to Fusion 1 database "+fusionDatabaseFile + ". " + e.Message);
                errMsgB.AppendLine("The MS Access database engine 2010 has been corrupted by an MS Office or similar update.");
                errMsgB.AppendLine("To solve this issue try uninstalling the MS Access database engine 2010 and rerun the NaviModel installer.");
                errMsgB.AppendLine("Alternatively, manually install the database engine from https://www.microsoft.com/en-us/download/details.aspx?id=13255");
                throw new Fusion1ReaderException(errMsgB.ToString());
            }
        }

        /// <summary>
        /// Path from the last Open call that found the file; empty before Open.
        /// </summary>
        public String FusionDatabaseFileName
        {
            get { return _dbFileName;  }
        }

        /// <summary>
        /// Does nothing when no connection was ever created; otherwise closes it and keeps the
        /// object, so Dispose can call this again.
        /// </summary>
        public void Close()
        {
            if (_connection != null)
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Requires the connection from Open to be open, otherwise it throws. Returns false when
        /// JCFLog or the measured ObsLog query yields no rows, and otherwise whether parsing
        /// produced at least one section. JCF parsing runs before ObsLog loads, so sections and
        /// version are set even when it then returns false for missing observations.
        /// </summary>
        public bool Initialize()
        {
            if (_connection == null)
            {
                throw new Fusion1ReaderException("Unable to fetch Geodesy settings. No available database connection to file " + _dbFileName );
            }

            if (_connection.State != ConnectionState.Open)
            {
                throw new Fusion1ReaderException("Unable to fetch Geodesy settings. No connection exists for database file " + _dbFileName );
            }

            // Create and populate the JCF table.
            _jcfDataTable = new DataTable("JCFLog");
            bool sectionsFound;
            using (OleDbDataAdapter jcfAdapter = new OleDbDataAdapter("SELECT * FROM JCFLog", _connection))
            
            {
                int rowsReturned = jcfAdapter.Fill(_jcfDataTable);

                // Sorting through the default view and copying back with ToTable orders the rows
                // by Sequence Number. The parser depends on this order because it reads each row
                // together with the one after it.
                _jcfDataTable.DefaultView.Sort = "Sequence Number ASC";
                _jcfDataTable = _jcfDataTable.DefaultView.ToTable();

                // An empty JCFLog returns before parsing and before ObsLog is queried.
                if (rowsReturned <= 0)
                {
                    return false;
                }

               sectionsFound = FetchSectionsFromDataSet(_jcfDataTable, rowsReturned);
            }

            _obsDataTable = new DataTable("ObsLog");
            using (OleDbDataAdapter obsAdapter = new OleDbDataAdapter("SELECT * FROM ObsLog WHERE Status='Measured'", _connection))
            {
                int rowsReturned = obsAdapter.Fill(_obsDataTable);
                if (rowsReturned <= 0)
                {
                    return false;
                }
            }

            return sectionsFound;
        }

        /// <summary>
        /// Method to fetch from the <param name="jcfDataTable"></param> data set
        /// the corresponding vector of JCFSections. If a tag is found where no
        /// ending tag exists the an exception will be thrown. Similar the program
        /// will also throw in the case that a tag expects a value, but no one
        /// is found. The method will do an initial fetch of the version number,
        /// which is assumed to be the second row in the data set, and then iterate
        /// over the remaining rows and create the JCF sections.
        /// </summary>
        /// <param name="jcfDataTable"></param>
        /// <param name="noRows"></param>
        private bool FetchSectionsFromDataSet(DataTable jcfDataTable, int noRows)
        {
            // tags tracks the names of open sections; JcfSectionStack holds the chain of open
            // sections, and _topLevelSection points at the innermost one, which receives
            // attributes.
            Stack<String> tags = new Stack<string>();
            Stack<GenericSectionExtract> JcfSectionStack = new Stack<GenericSectionExtract>();

            GenericSectionExtract _topLevelSection = null;

            // Each step reads row i and row i+1, because a section header is recognised only by
            // the '[' row after it, so the loop stops one short. Example: rows 'Spheroid = WGS84',
            // '[', 'Type = Standard', ']' open a section named Spheroid with value WGS84, give it
            // one attribute and close it.
            for (int i = 0; i < (noRows - 1); i++)
            {
                String ss = String.Empty;

                try
                {
                    ss = jcfDataTable.Rows[i]["JCF Text"] as String;
                    String ssNext = jcfDataTable.Rows[i + 1]["JCF Text"] as String;

                    // The row after [Start] carries the version as name=value. The next step
                    // visits that row again as an ordinary row, and it is dropped there if no
                    // section is open yet.
                    if (ss == jcfStartTag)
                    {
                        string name, value;
                        if (ExtractNameAndValue(ssNext, out name, out value) == 2)
                        {
                            _sVersionNumber = value;
                        }
                        continue;
                    }
                    else if (IsNewTag(ss, ssNext))
                    {
                        // Extract the subsection name and possible
                        // value.
                        string name, value;
                        // result is the number of parts after splitting on '='. One part gives a
                        // section with only a name, two give a name and a value, and any other
                        // count creates no section.
                        int result = ExtractNameAndValue(ss, out name, out value);

                        // Strip simple characters from the beginning and
                        // the end of the name.
                        char[] charsToTrim = { '\t', ' ', '\"',';' };
                        tags.Push(name.TrimEnd(charsToTrim));

                        GenericSectionExtract section;
                        if (result == 1)
                        {
                            section = new GenericSectionExtract(name);
                        }
                        else if (result == 2)
                        {
                            section = new GenericSectionExtract(name, value);
                        }
                        else
                        {
                            section = null;
                        }

                        if (section != null)
                        {
                            JcfSectionStack.Push(section);
                            _topLevelSection = section;
                        }

                        continue;
                    }
                    else if (IsEndTag(ss, ssNext))
                    {
                        // The closing section goes into the flat list before it is popped, and it
                        // is also added as a child of the enclosing section. An end tag with no
                        // open section makes Peek throw, and the catch below reports that with the
                        // row index.
                        _sectionList.Add(JcfSectionStack.Peek());

                        // tags is popped in step with the section stack.
                        tags.Pop();
                        var jcfCurrentSection = JcfSectionStack.Pop();

                        if (JcfSectionStack.Count > 0)
                        {
                            _topLevelSection = JcfSectionStack.Peek();

                            // If the section needs to be seen from a higher org level
                            // add the section.
                            if (jcfCurrentSection != null)
                            {
                                _topLevelSection.Add(jcfCurrentSection);
                            }

                        }
                        else
                        {
                            // With no enclosing section left, attribute rows are skipped until the
                            // next header opens a section.
                            _topLevelSection = null;
                        }

                        continue;
                    }

                    // Rows outside any section, such as those before the first header, are
                    // skipped.
                    if (JcfSectionStack.Count <= 0)
                    {
                        continue;
                    }

                    // Extract attribute value pair.
                    string name2, value2;
                    int nameAndValue = ExtractNameAndValue(ss, out name2, out value2);
                    // Only name=value rows become attributes; rows with no '=' or with several are
                    // ignored.
                    if (nameAndValue == 2)
                    {
                        _topLevelSection?.Add(name2, value2);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a null row text or unbalanced brackets, is wrapped
                    // with the row text and index, and the original is kept as the inner
                    // exception.
                    throw new Fusion1ReaderException("Error parsing " + ss + " from JCF [Row index=" + i + "]. " + e.Message, e);
                }
            }

            // True when at least one section was closed during parsing.
            return (_sectionList.Count > 0);
        }

        /// <summary>
        /// Method to determine if the current row is an end tag.
        /// </summary>
        /// <param name="currentRow"></param>
        /// <param name="nextRow"></param>
        private bool IsEndTag(String currentRow, String nextRow)
        {
            // A row is an end tag only if, after trimming whitespace, it equals TagEnd exactly.
            if (string.Compare(currentRow.Trim(), TagEnd, StringComparison.Ordinal) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to identify if the two arguments is identified as a new tag.
        /// </summary>
        /// <param name="currentRow"></param>
        /// <param name="nextRow"></param>
        private bool IsNewTag(String currentRow, String nextRow)
        {
            // The current row starts a section when the row after it, trimmed, is exactly
            // TagBegin; the current row's own content does not matter.
            if (String.Compare(nextRow.Trim(), TagBegin, StringComparison.Ordinal) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to extract the name and possible value of a JCF
        /// text string passed in the argument <param name="rowString"></param>. 
        /// A row not having a value associated would still return 1 and
        /// the name would be returned.
        /// </summary>
        /// <param name="rowString"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static int ExtractNameAndValue(String rowString, out String name, out String value)
        {
            char[] charsToTrim = { '\t', ' ', '\"', ';' };
            name = String.Empty;
            value = String.Empty;

            var semicolonSeperator = new char[] { '=' };
            // Splitting on '=' with empty entries removed: 'Datum = ED50;' gives two parts,
            // trimmed to name Datum and value ED50. '=x' gives one part, taken as the name, and
            // 'a=b=c' gives three, which leaves both outputs empty.
            string[] tagSplit = rowString.Split(semicolonSeperator, StringSplitOptions.RemoveEmptyEntries);
            int noItemsReceived = tagSplit.Length;

            if (noItemsReceived == 1)
            {
                name = tagSplit[0].Trim(charsToTrim);
            }
            else if (noItemsReceived == 2)
            {
                // Extract name and value.
                name = tagSplit[0].Trim(charsToTrim);
                value = tagSplit[1].Trim(charsToTrim);
            }

            // Callers use this count, not the outputs, to tell a bare name (1) from a name=value
            // pair (2).
            return noItemsReceived;
        }

        /// <summary>
        /// Property returning the version number that was identified when
        /// parsing the database file JCF table.
        /// </summary>
        public String Version
        {
            get { return _sVersionNumber; }
        }

        /// <summary>
        /// Property returning the vector of JCF section that was
        /// parsed from the version 1 Fusion database. The section are
        /// available after calling Initialize.
        /// </summary>
        /// <returns></returns>
        public List<GenericSectionExtract> SectionList
        {
            get { return _sectionList; }
        }

        public int NumberOfObservations
        {
            // Counts the measured rows; this works only after Initialize has loaded ObsLog.
            get { return _obsDataTable.Rows.Count; }
        }

        public List<FusionObservationMeasureOwt> GetObservationsAsOWTFor(String fromName, String toName)
        {
            // EscapeFilterValue doubles single quotes in point names, so a name containing a quote
            // stays inside the filter's string literal.
            DataRow[] obsRows = _obsDataTable.Select("Source='" + EscapeFilterValue(fromName) + "' AND Dest='" + EscapeFilterValue(toName) + "'");
            List<FusionObservationMeasureOwt> listOfObservations = new List<FusionObservationMeasureOwt>();

            foreach (DataRow obsRow in obsRows)
            {
                Convert.ToDouble(obsRow["Value Time"], CultureInfo.InvariantCulture);
                DateTime dateTime = Convert.ToDateTime(obsRow["Date Time"]);
                String obsType = Convert.ToString(obsRow["Obs Type"]);
                Double correctedObs = Convert.ToDouble(obsRow["Corrected Obs"], CultureInfo.InvariantCulture);
                Double turnAroundTime = Convert.ToDouble(obsRow["Turnaround Time"], CultureInfo.InvariantCulture);
                double soundVelocity = Convert.ToDouble(obsRow["Sound Velocity"], CultureInfo.InvariantCulture);
                double defaultError = Convert.ToDouble(obsRow["Default Error"], CultureInfo.InvariantCulture);
                double scaleFactor = Convert.ToDouble(obsRow["Scale Factor"], CultureInfo.InvariantCulture);

                // Values are stored in their raw units; the conversion to one-way seconds happens
                // in the observation's properties.
                FusionObservationMeasureOwt fusionObs = new FusionObservationMeasureOwt(dateTime, obsType, correctedObs, turnAroundTime, soundVelocity, defaultError, scaleFactor);
                listOfObservations.Add(fusionObs);
            }

   
            return listOfObservations;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubling a single quote is how a DataTable filter escapes it inside a quoted
            // literal; null is returned as null.
            return value?.Replace("'", "''");
        }

        private static double CalculateOWTObsTime(string obsType, double correctedObservation)
        {
            if (String.Compare(obsType, "TwoWayRange", StringComparison.Ordinal) == 0)
            {
                return correctedObservation * 0.5;
            }

            return correctedObservation;
        }

        private static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0,System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        private static DateTime UnixTimeStampToDateTime(int days)
        {
            // Unix timestamp is days past epoch
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddDays(days).ToLocalTime();
            return dateTime;
        }

        public List<(string,string,string)> GetDistinctObservations()
        {
            DataView view = new DataView(_obsDataTable);
            // ToTable with distinct set to true keeps one row per unique Name, Source and Dest
            // combination; the tuple below is reordered to (Source, Dest, Name).
            DataTable distinctValues = view.ToTable(true, "Name", "Source", "Dest");

            var observations = new List<(string, string, string)>();

            foreach (DataRow row in distinctValues.Rows)
            {
                var observation = (row["Source"].ToString(), row["Dest"].ToString(), row["Name"].ToString());
                observations.Add(observation);
            }

            return observations;

        }

        /// <summary>
        /// Keeps the distinct observations whose source or destination is a point of the 'Array'
        /// section whose value equals projectName, with at most one tuple per observation name.
        /// </summary>
        public List<(string, string, string)> GetDistinctObservations(string projectName)
        {
            var observations = GetDistinctObservations();

            // Collect all the point names defined for this project.
            var projectSections = SectionList.FindAll(x => x.SectionName == "Array");
            var geodesySections = SectionList.FindAll(x => x.SectionName == "Reference" && x.Count() > 0);

            // Matches on SectionValue, so projectName is the value written on the Array header
            // row.
            var projectSection = projectSections.Find(x => x.SectionValue == projectName);

            // Get the number of items in the project array.
            var noItems = projectSection.CountSubsections();

            var pointNamesInProject = new List<string>();
            // Each subsection of the project array adds its value as a point name.
            for (int i = 0; i < noItems; i++)
            {
                pointNamesInProject.Add(projectSection[i].SectionValue);
            }


            // Now parse the observations and check each
            // if it is in the project array. If the source or
            // destination is not present they are filtered.
            var retval = new List<(string, string, string)>();
            // A tuple whose source and destination are both project points is added twice here;
            // for example ('A','B','R1') with points A and B appears twice.
            foreach (var ss in observations)
            {
                foreach (var p in pointNamesInProject)
                {
                    if ( String.Compare(p, ss.Item1, StringComparison.Ordinal) == 0
                        || String.Compare(p, ss.Item2, StringComparison.Ordinal) == 0)
                    {
                        retval.Add(ss);
                    }
                }
            }


            // ObservationComparer treats tuples with the same Name as equal, so Distinct keeps the
            // first tuple for each name and removes those repeats.
            return retval.Distinct(new ObservationComparer()).ToList();

        }

        /// <summary>
        /// Closes the connection and releases both loaded tables; the null checks cover a reader
        /// that was never initialized.
        /// </summary>
        public void Dispose()
        {
            Close();

            _jcfDataTable?.Dispose();
            _obsDataTable?.Dispose();
        }

        /// <summary>
        /// Method to parse the Geodetic settings parameters.
        /// </summary>
        /// <returns></returns>
        public CRSReference GetCRS()
        {
            // Reads attributes from _sectionList, so the values come from whatever Initialize
            // parsed.
            CRSReference crsReference = new CRSReference();

            // Now extract all the relevant sections related to ellipsoid parameters.
            var spheroidSections = new JcfSection(_sectionList, "Spheroid", out string surveySpheroid);
            spheroidSections.GetAttribute("DatumDescription", out string datumDescription);
            spheroidSections.GetAttribute("EllipsoidDescription", out string description);
            spheroidSections.GetAttribute("Datum", out string datumName);
            spheroidSections.GetAttribute("Method", out string datumTransformMethodName);
            spheroidSections.GetAttribute("ScaleFactor", out double datumTransformScaleFactor);
            spheroidSections.GetAttribute("XShift", out double xShiftMeters);
            spheroidSections.GetAttribute("YShift", out double yShiftMeters);
            spheroidSections.GetAttribute("ZShift", out double zShiftMeters);
            spheroidSections.GetAttribute("XRotation", out double xRotationArcsec);
            spheroidSections.GetAttribute("YRotation", out double yRotationArcsec);
            spheroidSections.GetAttribute("ZRotation", out double zRotationArcsec);
            spheroidSections.GetAttribute("Type", out string type);

            // Axis and flattening values are read and applied only when Type is exactly 'User
            // Defined' (ordinal, case-sensitive); the type name is passed to SetEllipsoidType in
            // every case.
            if (String.Compare(type, "User Defined", StringComparison.Ordinal) == 0)
            {
                spheroidSections.GetAttribute("SemiMajorAxis", out double semiMajorAxis);
                spheroidSections.GetAttribute("SemiMinorAxis", out double semiMinorAxis);
                spheroidSections.GetAttribute("InverseFlattening", out double inverseFlattening);

                crsReference.SetUserDefinedEllipsoide(semiMajorAxis, semiMinorAxis, inverseFlattening);
            }

            // Set the type of ellipsoid;
            crsReference.SetEllipsoidType(type);
            crsReference.SetEllipsoideDescription(description);

            // Set WGS84 transformation settings.
            crsReference.SetTransformParametres(datumTransformScaleFactor,
                xShiftMeters, yShiftMeters, zShiftMeters,
                xRotationArcsec, yRotationArcsec, zRotationArcsec);
            
            // Set datum description and datum.
            crsReference.SetDatumDescription(datumDescription);
            crsReference.SetDatum(datumName, datumTransformMethodName);
            

            // Now extract all the relevant sections related to projection parameters.
            var projectionSections = new JcfSection(_sectionList, "Projection", out string surveyProjection);
            // Both the datum and the projection read an attribute named ScaleFactor, one from the
            // Spheroid section and one from the Projection section.
            projectionSections.GetAttribute("Description", out string projectionDescription);
            projectionSections.GetAttribute("Type", out string projectionType);
            projectionSections.GetAttribute("FalseEastings", out double projectionFalseEasting);
            projectionSections.GetAttribute("FalseNorthings", out double projectionFalseNorthing);
            projectionSections.GetAttribute("LatitudeOfOrigin", out double latitudeOfOrigin);
            projectionSections.GetAttribute("LongitudeOfOrigin", out double longitudeOfOrigin);
            projectionSections.GetAttribute("ScaleFactor", out double projectionTransformScaleFactor);
            projectionSections.GetAttribute("Spheroid", out string projectionSpheroid);

            // Set projection description.
            crsReference.SetProjectionDescription(projectionDescription);
            crsReference.SetProjectionType(projectionType);
            crsReference.SetFalseEastingNorting(projectionFalseEasting, projectionFalseNorthing);
            crsReference.SetLatLongOfOrigin(latitudeOfOrigin, longitudeOfOrigin);
            crsReference.SetProjectionScaleFactor(projectionTransformScaleFactor);
            crsReference.SetProjectionSpheroid(projectionSpheroid);

            // Called once, after every ellipsoid, datum and projection setter has supplied its
            // value.
            crsReference.UpdateCrsSettings();
            return crsReference;
        }

        #endregion

        #region Public static members
        /// <summary>
        /// Markers compared ordinally against JCF Text: jcfStartTag against the untrimmed row,
        /// TagBegin and TagEnd against trimmed rows.
        /// </summary>
        public static String jcfStartTag = "[Start]";
        public static String TagBegin = "[";
        public static String TagEnd = "]";
        #endregion



        #region Private classes and comparing

        /// <summary>
        /// Holds one ObsLog row with times in milliseconds, velocity in m/s and error in metres,
        /// and works out one-way time and range on demand. For obsType 'TwoWayRange' the times are
        /// halved; any other type is used as is.
        /// </summary>
        [Serializable]
        public class FusionObservationMeasureOwt : Common.ESerializer.ESerializable
        {
            private DateTime dateTime;
            private String obsType;
            private Double correctedObsRaw_ms;
            private Double turnAroundTime_ms;
            private double soundVelocity_mps;
            private double defaultError_m;
            private double scaleFactor;

            public FusionObservationMeasureOwt()
            {

            }

            public FusionObservationMeasureOwt(DateTime dateTime, String obsType, Double correctedObsRaw_ms,
                Double turnAroundTime_ms, double soundVelocity_mps, double defaultError_m, double scaleFactor)
            {
                this.dateTime = dateTime;
                this.obsType = obsType;
                this.correctedObsRaw_ms = correctedObsRaw_ms;
                this.turnAroundTime_ms = turnAroundTime_ms;
                this.soundVelocity_mps = soundVelocity_mps;
                this.defaultError_m = defaultError_m;
                this.scaleFactor = scaleFactor;
            }

            public DateTime DateTime => dateTime;

            public string ObservationType => obsType;

            /// <summary>
            /// Corrected observation in OWT seconds
            /// </summary>
            public double CorrectedObservationRawOwt_s => ObsTime2Owt(obsType, correctedObsRaw_ms) * 1e-3;

            /// <summary>
            /// OWT seconds (correct for TAT)
            /// </summary>
            public double CorrectedObservationTatCorrectedOwt_s => ObsTime2Owt(obsType, GetObservationTATCorrected_ms()) * 1e-3;

            /// <summary>
            /// TAT time in seconds
            /// </summary>
            public double TurnaroundTime_s => turnAroundTime_ms * 1e-3;

            public double SoundVelocity_mps => soundVelocity_mps;

            /// <summary>
            /// This is the default 1 sigma error as specified in the SAM.
            /// toUnitMeter scale factor reported by SAM
            /// </summary>
            public double DefaultError_m => defaultError_m;
            
            public double ScaleFactor => scaleFactor;

            public double GetCorrectedObservationOwt_s()
            {
                return CorrectedObservationRawOwt_s;
            }

            /// <summary>
            /// Range is the TAT-corrected one-way time multiplied by sound velocity. Example:
            /// TwoWayRange with a 20 ms corrected observation, 4 ms turnaround and 1500 m/s gives
            /// (20 - 4) / 2 = 8 ms, which is 0.008 s and 12 m; the raw one-way value would be 0.010
            /// s.
            /// </summary>
            public double GetCorrectedObservationRange_m()
            {
                return CorrectedObservationTatCorrectedOwt_s * SoundVelocity_mps;
            }

            /// <summary>
            /// Turnaround is subtracted before any halving, so for two-way ranges the halving
            /// applies to the corrected total.
            /// </summary>
            private double GetObservationTATCorrected_ms()
            {
                return correctedObsRaw_ms - turnAroundTime_ms;
            }

            /// <summary>
            /// Ordinal, case-sensitive match on 'TwoWayRange'; every other type, including null, is
            /// treated as already one-way.
            /// </summary>
            private static double ObsTime2Owt(string obsType, double obs)
            {
                if (string.Compare(obsType, "TwoWayRange", StringComparison.Ordinal) == 0)
                {
                    return obs * 0.5;
                }

                return obs;

            }

            /// <summary>
            /// Passes one-way times in seconds and range in metres, but the turnaround time in
            /// milliseconds as stored; scaleFactor and obsType are not passed on.
            /// </summary>
            public GeodeticNetworkFusion1ReaderObservationMeasurement toGeodeticNetworkFusion1ReaderObservationMeasurement()
            {   
                return new GeodeticNetworkFusion1ReaderObservationMeasurement(dateTime,
                    GetCorrectedObservationOwt_s(), CorrectedObservationTatCorrectedOwt_s,
                    GetCorrectedObservationRange_m(), turnAroundTime_ms, soundVelocity_mps, defaultError_m);      
            }


            /// <summary>
            /// Each field is paired with a key and a default value: DateTime.MinValue for the time,
            /// an empty string for the type, and NaN for each number.
            /// </summary>
            public void Serialize(Common.ESerializer.ESerializer ser)
            {
                ser.SerializeDateTime(ref dateTime, "ObsDateTime", DateTime.MinValue);
                ser.SerializeString(ref obsType, "ObsType", string.Empty);
                ser.SerializeDouble(ref correctedObsRaw_ms, "ObsCorrectedRaw", Double.NaN);
                ser.SerializeDouble(ref turnAroundTime_ms, "ObsTurnAroundTime", Double.NaN);
                ser.SerializeDouble(ref soundVelocity_mps, "ObsSoundVelocity", Double.NaN);
                ser.SerializeDouble(ref defaultError_m, "ObsDefaultError", Double.NaN);
                ser.SerializeDouble(ref scaleFactor, "ObsScaleFactor", Double.NaN);
            }

            public void SerializeList(string sListName, List<Common.ESerializer.ESerializable> v, bool bSaving)
            {
            }

            /// <summary>
            /// Returns the same fixed name as the static s_GetTypeName, so the type can be named
            /// with or without an instance.
            /// </summary>
            public string GetTypeName()
            {
                return s_GetTypeName();
            }

            public static string s_GetTypeName()
            {
                return "FusionObservationMeasureOwt";
            }
        }

        private class UnorderedTupleComparer<T> : IEqualityComparer<Tuple<T, T, T>>
        {
            private IEqualityComparer<T> comparer;

            public UnorderedTupleComparer(IEqualityComparer<T> comparer = null)
            {
                this.comparer = comparer ?? EqualityComparer<T>.Default;
            }


            public bool Equals(Tuple<T, T, T> x, Tuple<T, T, T> y)
            {
                return comparer.Equals(x.Item3, y.Item3); 
            }

            public int GetHashCode(Tuple<T, T, T> obj)
            {
                return comparer.GetHashCode(obj.Item1) ^ comparer.GetHashCode(obj.Item2);
            }
        }

        /// <summary>
        /// Class to handle observations.
        /// </summary>
        private class ObservationComparer : IEqualityComparer<(string, string, string)>
        {

            /// <summary>
            /// Equals methods that only compares on item three. Intended to be used
            /// when calling .Distinct on a list of tuples.
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public bool Equals((string, string, string) x, (string, string, string) y)
            {
               return (string.Compare(x.Item3, y.Item3, CultureInfo.InvariantCulture, CompareOptions.None) == 0);
            }

            /// <summary>
            /// Hashes only Name, like Equals, so tuples that differ only in Source or Dest land in
            /// the same bucket and count as equal.
            /// </summary>
            public int GetHashCode((string, string, string) obj)
            {
               return obj.Item3.GetHashCode();
            }
        }

        #endregion






    }
}
