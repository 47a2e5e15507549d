/*
 * Exports points from DTM surfaces or a point cloud database to a text file, one line per point.
 * PointExportFactory builds a provider that yields each point as a double array ordered like its
 * AttributeNameList. It also builds a PointWriterAscii on that provider and a settings form, which
 * fills in the writer's file name and format string. ExportPoints shows the form, confirms any
 * overwrite, and then queues a PointWriterCommand. That command runs the writer and reports the
 * saved file or the error through a callback. The writer turns its format string into a chain of
 * formatters and applies the chain to each point array the provider streams.
 */
using System.Collections.Generic;
using NaviModel.pointcloud.Exporters;
using NaviModel.Pointcloud.Database;
using NaviModel.Pointcloud;
using Alvetro.Utils;
using System;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using System.IO;
using System.Text;
using System.Linq;
using SelroNor;

namespace NaviModel.Pointcloud.Exporters
{
    #region EXPORT FACTORY

    public class PointExportFactory
    {
        #region ENUMERATIONS

        /// <summary>
        /// Ascii is the only writer type; CreatePointWriter throws NotSupportedException for any
        /// other value.
        /// </summary>
        public enum WriterTypes
        {
            Ascii,
        }

        /// <summary>
        /// Chooses how the items of the data source list are cast and which provider is built for
        /// them.
        /// </summary>
        public enum FactoryTypes
        {
            Dtm,
            PointCloud
        }

        public enum ExporterUITypes
        {
            AutoForm
        }

        #endregion

        #region VARIABLES
        List<object> _dataSourceList;
        private FactoryTypes _factoryType;
        #endregion

        #region FUNCTIONS
        public PointExportFactory(List<object> dataSourceList, FactoryTypes factoryType)
        {
            _dataSourceList = dataSourceList;
            _factoryType = factoryType;
        }

        /// <summary>
        /// Each item is cast with "as", so an item of the wrong type becomes null in the converted
        /// list. The point cloud provider then keeps only the first entry.
        /// </summary>
        public IPointProvider CreatePointProvider()
        {
            if (_factoryType == FactoryTypes.PointCloud)
            {
                return new PointProviderPointCloud(_dataSourceList.ConvertAll(x => x as DatabasePointcloud));
            }

            if (_factoryType == FactoryTypes.Dtm)
            {
                return new PointProviderDtm(_dataSourceList.ConvertAll(x => x as DtmInfo));
            }

            throw new NotSupportedException("Unsupported FactoryTypes Type: " + _factoryType.ToString());
        }

        public IPointWriter CreatePointWriter(WriterTypes writerType, IPointProvider dataProvider)
        {
            if (writerType == WriterTypes.Ascii)
            {
                return new PointWriterAscii(dataProvider);
            }

            throw new NotSupportedException("Unsupported WriterTypes Type: " + writerType.ToString());
        }

        /// <summary>
        /// The returned object is later cast to AutoForm.Host in ExportPoints, so it must be one
        /// for the dialog to receive its host.
        /// </summary>
        public IPointExportUI CreateExportPointGui(ExporterUITypes exporterGuiType, string label, IPointProvider pointProvider, List<IPointWriter> pointWriterList)
        {
            if(exporterGuiType == ExporterUITypes.AutoForm)
            {
                return new PointsAndAttributesSettings(label, pointProvider, pointWriterList);
            }

            throw new NotSupportedException("Unsupported ExportUITypes Type: " + exporterGuiType.ToString());

        }

        /// <summary>
        /// Asks the export settings of the sources' points (type, format, file) and writes them in a
        /// command, reporting the saved file.
        /// </summary>
        public static void ExportPoints(List<object> dataSourceList, FactoryTypes factoryType, string label)
        {
            // The provider is shared by the writer and the settings form, so accept/reject choices
            // made in the form reach the provider the writer later reads.
            var factory = new PointExportFactory(dataSourceList, factoryType);
            var pointProvider = factory.CreatePointProvider();
            var pointWriter = factory.CreatePointWriter(PointExportFactory.WriterTypes.Ascii, pointProvider);
            var pointExportGui =
                factory.CreateExportPointGui(PointExportFactory.ExporterUITypes.AutoForm, label, pointProvider,
                    new System.Collections.Generic.List<IPointWriter> { pointWriter });


            AutoForm af = new AutoForm(pointExportGui as AutoForm.Host, "Export points", 300, false) { Width = 500 };

            // Shows the settings form modally and returns true only if the user confirms.
            var res = af.ShowDialog(GlobalSingleton.MF);

            if (res)
            {
                // Takes the writer chosen in the form, which carries the file name and format
                // string set there.
                var pointWriterSettings = pointExportGui.GetSelectedExportWriter(true);
                if (System.IO.File.Exists(pointWriterSettings.FileName))
                {
                    var overwrite = Alvetro.Utils.EMessageBox.ShowWarning("Export file " + pointWriterSettings.FileName + " already exists. " +
                        "Do you want to overwrite?", "File Exists", "Yes|No");
                    // An answer of 1 abandons the export, leaving the existing file and the saved
                    // settings unchanged.
                    if (overwrite == 1)
                    {
                        return;
                    }
                }
                // Settings are saved only after the overwrite question is passed, so a cancelled
                // export stores nothing.
                pointExportGui.PersistSettings();
                // The callback receives the exception message on failure or the file name on
                // success, and shows its message boxes through GlobalSingleton.MF_BeginInvoke.
                var command = new PointWriterCommand(pointWriterSettings, (s, exception) =>
                {
                    if (exception != null)
                    {
                        GlobalSingleton.MF_BeginInvoke(() => Alvetro.Utils.EMessageBox.ShowError(s, "Point Export Error"));
                        return;
                    }

                    GlobalSingleton.MF_BeginInvoke(() =>
                    {
                        // Button index 0 is "OK" and does nothing; index 1 opens the folder
                        // containing the saved file path s.
                        var answer = Alvetro.Utils.EMessageBox.Show("Point export file saved successfully.", "Point Export", "OK|Open containing folder{folder}");
                        if (answer == 0)
                        {
                            return;
                        }

                        if (answer == 1)
                        {
                            Alvetro.Utils.EUtil.OpenFolder(s);
                        }
                    });
                });
                // The export runs when the command manager executes the command, not inside this
                // method.
                GlobalSingleton.CmdManager.AddCommand(command);
            }
        }

        #endregion
    }
    #endregion

    #region EXPORT HELPER

    public class PointExportHelper
    {
        #region FUNCTIONS

        /// <summary>
        /// Builds the braced attribute token the formatters parse; for example, ("Depth", "3")
        /// gives "{Depth,3}".
        /// </summary>
        public static string Attribute2ElementString(string attribute, string formatString)
        {
            return "{" + attribute + "," + formatString + "}";
        }

        /// <summary>
        /// Strips spaces and braces from both ends, then needs exactly one comma. A numeric second
        /// part becomes "F" plus the number, so "{Depth, 3}" gives "Depth" and "F3". Any other
        /// text, such as "N1", is returned verbatim. A false result leaves both outputs empty.
        /// </summary>
        public static bool TryElementString2AttributeItems(string elementString, out string attribute, out string formatString)
        {
            attribute = string.Empty;
            formatString = string.Empty;
            var elemParts = elementString.TrimStart(' ', '{').TrimEnd(' ', '}').Split(',');

            if (elemParts.Length != 2)
            {
                return false;
            }

            attribute = elemParts[0].Trim();
            var formatterPart = elemParts[1].Trim();
            int numDecimals;
            if (int.TryParse(formatterPart, out numDecimals))
            {
                formatString = "F" + numDecimals.ToString();
            }
            else
            {
                formatString = formatterPart;
            }

            return true;
        }

        #endregion
    }
    #endregion

    public class PointProviderDtm : IPointProvider
    {
        #region VARIABLES

        private List<DtmInfo> _dtmInfoList;
        /// <summary>
        /// Fixed column order of every array this provider yields; indices 0 to 6 in
        /// GetPointsInMetersWithAttributes must follow it.
        /// </summary>
        private readonly List<string> _dbRawPointAttributeList = new List<string> { "Easting", "Northing", "Depth", "Backscatter", "Range", "Angle", "Quality" };
        private long _numberOfPoints;
        /// <summary>
        /// This literal equals double.MaxValue. It fills the columns a record does not carry.
        /// </summary>
        private readonly double NoDataValue = 1.7976931348623157E+308;
        private IPointProviderFilter _providerFilter = new PointProviderNullFilter();

        #endregion

        #region FUNCTIONS

        public PointProviderDtm(List<DtmInfo> dtmInfoList)
        {
            ProvideAccepted = true;
            ProvideRejected = true;

            _dtmInfoList = dtmInfoList;

            // Sums the beams of all surfaces as ulong. Convert.ToInt64 throws OverflowException if
            // the total exceeds long.MaxValue. The count ignores the accept/reject flags and the
            // filter, so it can exceed the number of points yielded.
            ulong numPoints = 0;
            foreach (var item in dtmInfoList)
            {
                numPoints += item.sur.GetBeams();
            }
            _numberOfPoints = Convert.ToInt64(numPoints);
        }

        public IEnumerable<double[]> GetPointsInMetersWithAttributes()
        {
            foreach (var singleDtm in _dtmInfoList)
            {
                // Export Points partition by partition
                foreach (var databaseRecordList in singleDtm.sur.tree.db.pointDB.iteratePoints(null))
                {
                    foreach (var recordObj in databaseRecordList)
                    {
                        // The single "|" evaluates both sides. A record passes if its accepted
                        // state equals ProvideAccepted or its rejected state equals
                        // ProvideRejected, so with both true, accepted and rejected records pass.
                        if((recordObj.IsAccepted == ProvideAccepted)
                            | (recordObj.IsRejected == ProvideRejected))
                        { 
                            // A fresh array per point, so callers may keep the yielded arrays.
                            var resultArray = new double[AttributeCount];
                            resultArray[0] = recordObj.X;
                            resultArray[1] = recordObj.Y;
                            resultArray[2] = recordObj.Z;
                            // Optional columns get NoDataValue when the record lacks them, so the
                            // array length and order never change.
                            resultArray[3] = recordObj.hasbackscatter ? recordObj.backscatter : NoDataValue;
                            resultArray[4] = recordObj.hasrange ? recordObj.range_sec : NoDataValue;
                            resultArray[5] = recordObj.hasangle ? recordObj.angle_deg : NoDataValue;
                            resultArray[6] = recordObj.hasquality ? recordObj.quality : NoDataValue;
                            // Passed by ref so the filter may adjust or replace the array; a false
                            // result drops the point.
                            if (_providerFilter.ApplyFilter(ref resultArray))
                            {
                                yield return resultArray;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region PROPERTIES

        public List<string> AttributeNameList
        {
            get
            {
                return _dbRawPointAttributeList;
            }
        }
        public long PointCount
        {
            get
            {
                return _numberOfPoints;
            }
        }

        public int AttributeCount
        {
            get
            {
                return _dbRawPointAttributeList.Count;
            }
        }
        public double NoData
        {
            get
            {
                return NoDataValue;
            }
        }

        public bool ProvideAccepted { get; set; }

        public bool ProvideRejected { get; set; }

        public IPointProviderFilter ProviderFilter
        {
            get
            {
                return _providerFilter;
            }

            set
            {
                _providerFilter = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Default filter: passes every point unchanged.
    /// </summary>
    class PointProviderNullFilter : IPointProviderFilter
    {
        public bool ApplyFilter(ref double[] pointToFilter)
        {
            return true;
        }
    }

    public class PointProviderPointCloud : IPointProvider
    {
        #region VARIABLES

        private DatabasePointcloud _dataSource;
        private IPointProviderFilter _pointProviderFilter = new PointProviderNullFilter();

        private readonly double NoDataValue = 1.7976931348623157E+308;

        #endregion

        #region FUNCTIONS

        public PointProviderPointCloud(List<DatabasePointcloud> dataSourceList)
        {
            // Only the first database is used. First() throws InvalidOperationException on an
            // empty list.
            _dataSource = dataSourceList.First();
        }

        public IEnumerable<double[]> GetPointsInMetersWithAttributes()
        {
            // Read once per enumeration because AttributeCount builds a new name list each time it
            // is read.
            var resultCount = this.AttributeCount;
            var dataPoints = _dataSource.GetRecords_IEnumerable_m();
            foreach (var point in dataPoints)
            {
                var resultArray = new double[resultCount];
                resultArray[0] = point.X;
                resultArray[1] = point.Y;
                resultArray[2] = point.Z;
                var resultIndex = 3;
                // Fills from index 3 in header order, so the header's non-XYZ attributes plus
                // three must not exceed AttributeCount, or the write throws
                // IndexOutOfRangeException.
                foreach (var attribute in point.Header.Attributes_Excl_XYZ)
                {
                    resultArray[resultIndex++] = point.GetValueAsDouble(attribute);
                }
                if (_pointProviderFilter.ApplyFilter(ref resultArray))
                {
                    yield return resultArray;
                }
            }
        }

        #endregion

        #region PROPERTIES

        public List<string> AttributeNameList
        {
            get
            {
                // Builds a new list from the database viewer's attributes, XYZ included, on every
                // read.
                return _dataSource.databaseViewer.attributesInfo.Attributes_Incl_XYZ.Select(x => x.name).ToList();
            }
        }
        public long PointCount
        {
            get
            {
                return _dataSource.TotalPointCount;
            }
        }

        public int AttributeCount
        {
            get
            {
                return this.AttributeNameList.Count;
            }
        }
        public double NoData
        {
            get
            {
                return NoDataValue;
            }
        }

        public bool ProvideAccepted { get; set; }

        public bool ProvideRejected { get; set; }

        public IPointProviderFilter ProviderFilter 
        { 
            get
            {
                return _pointProviderFilter;
            }
         
            set
            {
                _pointProviderFilter = value;
            }
        }
        #endregion
    }

    public class PointWriterAscii : IPointWriter
    {
        #region VARIABLES

        private readonly IPointProvider _provider;
        private string _exportFileName = string.Empty;
        private string _formatString = string.Empty;
        private List<IFormatter> _formatterChain = new List<IFormatter>();
        #endregion

        #region FUNCTIONS

        public PointWriterAscii(IPointProvider dataProvider)
        {
            _provider = dataProvider;
        }

        /// <summary>
        /// Splits on "{" and "&lt;", dropping empty pieces, then puts the start character back on
        /// each piece that ends with its matching end character. For example,
        /// "{Easting,2}&lt;comma&gt;{Northing,2}" gives "Easting,2}", "comma&gt;" and
        /// "Northing,2}", which become two attribute formatters around a comma separator. Pieces
        /// ending with neither character are dropped.
        /// </summary>
        private List<IFormatter> UpdateFormatterChain(string formatString, IPointProvider provider)
        {
            var formatterSplittedList = new List<IFormatter>();
            var elementArray = formatString.Split(new string[] { FormatterFactory.AttributteStartChar, FormatterFactory.SeperatorStartChar }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var elementString in elementArray)
            {
                var trimmedElementString = elementString.Trim();
                // Text after a closing brace, such as "Depth,2} m", is cut back to "Depth,2}" so
                // the piece still counts as an attribute token.
                if (trimmedElementString.Contains(FormatterFactory.AttributteEndChar) && !trimmedElementString.EndsWith(FormatterFactory.AttributteEndChar))
                {
                    trimmedElementString = TrimInvalidEndingChars(FormatterFactory.AttributteEndChar, trimmedElementString);
                }
                if (trimmedElementString.Contains(FormatterFactory.SeperatorEndChar) && !trimmedElementString.EndsWith(FormatterFactory.SeperatorEndChar))
                {
                    trimmedElementString = TrimInvalidEndingChars(FormatterFactory.SeperatorEndChar, trimmedElementString);
                }

                if (trimmedElementString.EndsWith(FormatterFactory.AttributteEndChar))
                {
                    trimmedElementString = FormatterFactory.AttributteStartChar + trimmedElementString;
                    var currentFormatter = FormatterFactory.CreateAttributeFormatter(trimmedElementString, provider);
                    formatterSplittedList.Add(currentFormatter);

                }
                else if (trimmedElementString.EndsWith(FormatterFactory.SeperatorEndChar))
                {
                    trimmedElementString = FormatterFactory.SeperatorStartChar + trimmedElementString;
                    var separatorFormatter = FormatterFactory.CreateSeparator(trimmedElementString);
                    formatterSplittedList.Add(separatorFormatter);
                }
            }
            return formatterSplittedList;
        }

        /// <summary>
        /// Scans from the end for the last occurrence of the end character and removes everything
        /// after it. For example, "Depth,2}abc" has '}' at index 7, so Remove(8, 3) gives
        /// "Depth,2}". If the character is absent, s is returned unchanged. char.Parse needs a
        /// one-character string.
        /// </summary>
        private string TrimInvalidEndingChars(string attributeEndChar, string s)
        {
            var iStart = s.Length - 1;
            var i = iStart;
            var charToCheck = char.Parse(attributeEndChar);
            var finalStr = s;
            for (; i >= 0; i--)
            {
                if (s[i].CompareTo(charToCheck) == 0)
                {
                    finalStr = s.Remove(i + 1, iStart - i);
                    break;
                }
            }
            return finalStr;
        }

        /// <summary>
        /// Writes to FileName, so FileName and FormatString must be set before this is called.
        /// </summary>
        public void Execute(progressCallback onProgressChanged)
        {
            WriteExport(_exportFileName, onProgressChanged);
        }

        #endregion


        #region PROPERTIES

        public string FormatString
        {
            get
            {
                return _formatString;
            }
            // Setting the format string rebuilds the formatter chain, so the chain always matches
            // the current string and provider.
            set
            {
                _formatString = value;
                _formatterChain = UpdateFormatterChain(_formatString, _provider);
            }
        }

        public bool ProvideAccepted
        {
            get
            {
                return _provider.ProvideAccepted;
            }
            set
            {
                _provider.ProvideAccepted = value;
            }
        }

        public bool ProvideRejected
        {
            get
            {
                return _provider.ProvideRejected;
            }
            set
            {
                _provider.ProvideRejected = value;
            }
        }

        public string WriterName
        {
            get
            {
                return "Ascii";
            }
        }

        public string WriterFileExtension
        {
            get
            {
                return ".xyz";
            }
        }
        public string FileName
        {
            get
            {
                return _exportFileName;
            }

            set
            {
                _exportFileName = value;
            }
        }
        #endregion

        #region STATIC FUNCTIONS

        /// <summary>
        /// Returns without creating or touching the file when the chain is empty, such as when
        /// FormatString was never set.
        /// </summary>
        private void WriteExport(string fileName, progressCallback onProgressChanged)
        {
            if(_formatterChain.Count <= 0)
            {
                return;
            }
            long pointCount = _provider.PointCount;
            long pointCounter = 0;

            if (onProgressChanged != null)
            {
                onProgressChanged(0.0, "Exporting points");
            }
            var NoDataValue = _provider.NoData;

            // The StreamWriter creates the file or overwrites an existing one; ExportPoints asks
            // about overwriting beforehand.
            using (var outputStream = new StreamWriter(fileName))
            {
                var builder = new StringBuilder();
                foreach (var currentPoint in _provider.GetPointsInMetersWithAttributes())
                {
                    // One line per point is the concatenation of every formatter's output. With
                    // the chain above and a point [1.234, 5.678, …], the line is "1.23,5.68".
                    foreach (var formatter in _formatterChain)
                    {
                        builder.Append(formatter.WriteElement(currentPoint));
                    }

                    var lineToPrint = builder.ToString();

                    outputStream.WriteLine(lineToPrint);
                    // The builder is cleared and reused for the next point.
                    builder.Clear();

                    //Progress reporting
                    pointCounter++;
                    // Reports every 1000 points as a fraction of the provider's PointCount. With
                    // 2500 points, it reports 0.4 and 0.8, then 1.0 after the loop.
                    if (pointCounter % 1000 == 0)
                    {
                        var progress = (double)pointCounter;
                        progress /= pointCount;
                        if (onProgressChanged != null)
                        {
                            onProgressChanged(progress, "Exporting points");
                        }
                    }
                }
                outputStream.Flush();
                outputStream.Close();

                if (onProgressChanged != null)
                {
                    onProgressChanged(1.0, "Exporting points completed");
                }
            }
        }

        /// <summary>
        /// Returns "N/A" for values within 1E-12 of the no-data marker; other values are printed
        /// with the given format in invariant culture.
        /// </summary>
        private static string FormatValue(double value, string formatString, double NoDataValue)
        {
            if (Math.Abs(value - NoDataValue) < 1E-12)
            {
                return "N/A";
            }
            return value.ToString(formatString, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }

    public class PointWriterCommand : Command
    {
        #region VARIABLES
        protected IPointWriter _writer;
        protected Action<string, Exception> onWritingComplete;
        #endregion

        #region FUNCTIONS
        /// <summary>
        /// The command takes the writer's name, "Ascii" for PointWriterAscii, as its own name.
        /// </summary>
        public PointWriterCommand(IPointWriter writer, Action<string, Exception> onWritingComplete) : base (writer.WriterName)
        {
            _writer = writer;
            this.onWritingComplete = onWritingComplete;
        }
        #endregion

        #region PUBLICS

        /// <summary>
        /// Also runs on failure: an exception triggers the callback once with the message and the
        /// exception. On success it receives the file name and null.
        /// </summary>
        override public void Execute()
        {
            try
            {
                _writer.Execute(OnProgressChanged);
            }
            catch (Exception ex)
            {
                onWritingComplete(ex.Message,ex);
                return;
            }
            // The file name is read only after a successful write and passed with a null
            // exception.
            var fileName = _writer.FileName;
            onWritingComplete(fileName,null);
        }

        #endregion
    }
}
