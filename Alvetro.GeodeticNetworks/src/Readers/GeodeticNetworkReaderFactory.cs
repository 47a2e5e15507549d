/*
 * Decides which network reader suits a source file and builds it. GetReaderTypeFromSource requires
 * the file to exist, then picks a probe by case-insensitive extension: ".mdb" files are opened
 * through OLE DB and must hold at least one JCFLog row, while ".xml" files must parse and have a
 * BaselineCalibrationExport root with a Version attribute. CreateGeodeticNetworkReader maps a
 * ReaderTypes value to a reader and falls back to GeodeticNetworkNullReader. The class holds no
 * state.
 */
using System;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Alvetro.GeodeticNetworks.Readers
{
    public class GeodeticNetworkReaderFactory : IGeodeticNetworkAbstractReaderFactory
    {
        public GeodeticNetworkReaderFactory()
        {
        }

        public IGeodeticNetworkReader CreateGeodeticNetworkReader(ReaderTypes readerType, string readerSource, out string errorMessage)
        {
            // Only the catch below writes this, so it stays empty on every successful path and an
            // empty string means no construction error.
            errorMessage = string.Empty;
            try
            {
                // Any ReaderTypes value without a case here leaves the switch and reaches the
                // null-reader fallback with errorMessage still empty.
                switch (readerType)
                {
                    case ReaderTypes.Fusion1Db:
                        return new GeodeticNetworkFusion1Reader(readerSource);
                    case ReaderTypes.Fusion2Xml:
                        return new GeodeticNetworkFusion2ReaderXml(readerSource);
                    case ReaderTypes.NotSupported:
                        return new GeodeticNetworkNullReader();
                }
            }
            catch (Exception e)
            {
                errorMessage = "Error creating Network reader of type " + readerType.ToString() + " using source " + readerSource + ". " + e.Message;
            }
            // The method never returns null: an unmatched type or a failed creation still yields a
            // GeodeticNetworkNullReader, whose queries give empty lists or nulls.
            return new GeodeticNetworkNullReader();
        }

        public ReaderTypes GetReaderTypeFromSource(string readerSource, out string errorStr)
        {
            // The existence check runs first, so a missing file is reported as missing even when
            // its extension is supported.
            errorStr = string.Empty;
            // 1) File exists?
            if (!File.Exists(readerSource))
            {
                errorStr = "Source file " + readerSource + " does not exists.";
                return ReaderTypes.NotSupported;
            }
            // 2) Check ALVETRO Fusion.mdb returns true if able to open it as OleDb
            if (readerSource.ToLower(CultureInfo.InvariantCulture).EndsWith(".mdb"))
            {
                // Lower-casing with the invariant culture makes the extension test
                // case-insensitive, so "Survey.MDB" takes this branch.
                string errorStrF1;
                bool bIsF1 = IsFusion1Db(readerSource, out errorStrF1);
                if (bIsF1)
                {
                    return ReaderTypes.Fusion1Db;
                }
                else
                {
                    errorStr = errorStrF1;
                    return ReaderTypes.NotSupported;
                }
            }
            // 3) Check Fusion 2 aka SatStar3 xml
            else if (readerSource.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml"))
            {
                string errorStrF2;
                bool bIsF2 = IsFusion2Xml(readerSource, out errorStrF2);
                if (bIsF2)
                {
                    return ReaderTypes.Fusion2Xml;
                }
                else
                {
                    // The XML probe can reject a file that parses without setting its message, so
                    // errorStr may be empty here.
                    errorStr = errorStrF2;
                    return ReaderTypes.NotSupported;
                }
            }
            errorStr = "No supported readers found for source file " + readerSource;
            return ReaderTypes.NotSupported;
        }

        protected bool IsFusion2Xml(string readerSource, out string errorString)
        {
            errorString = string.Empty;
            XDocument doc = null;
            try
            {
                // Any load failure, whether from I/O or from malformed XML, is caught and turned
                // into false with the exception message.
                doc = XDocument.Load(readerSource);
            }
            catch (Exception ex)
            {
                errorString = ex.Message;
                return false;
            }

            // A root with no child elements is rejected before the name check, and this and the
            // later structural rejections leave errorString empty.
            if (!doc.Root.HasElements)
            {
                return false;
            }

            var root = doc.Root;
            if (root == null)
            {
                return false;
            }

            //Check Fusion 2 SatStar3 sig
            if (root.Name != "BaselineCalibrationExport")
            {
                return false;
            }

            //Check Fusion 2 SatStar3 Version sig
            if (!root.HasAttributes)
            {
                return false;
            }

            // Only the presence of the Version attribute is checked; its value is not read.
            return root.Attribute("Version") == null ? false : true;
        }

        protected bool IsFusion1Db(string readerSource, out string errorStr)
        {
            errorStr = string.Empty;
            //Check Fusion.mdb
            string connectionString = string.Empty;
            // The OLE DB provider follows the process bitness: ACE in a 64-bit process, Jet
            // otherwise.
            if (Environment.Is64BitProcess)
            {
                connectionString = new OleDbConnectionStringBuilder { Provider = "Microsoft.ACE.OLEDB.12.0", DataSource = readerSource }.ConnectionString;
            }
            else
            {
                connectionString = new OleDbConnectionStringBuilder { Provider = "Microsoft.Jet.OLEDB.4.0", DataSource = readerSource }.ConnectionString;
            }
            bool isF1 = false;
            using (OleDbConnection dbconn = new OleDbConnection(connectionString))
            {
                try
                {
                    dbconn?.Open();
                    // The inner try separates query failures, such as a missing JCFLog table, from
                    // connection failures, which the outer catch handles.
                    try
                    {
                        OleDbCommand dbCommand = new OleDbCommand() { CommandText = "SELECT COUNT(*) FROM JCFLog", Connection = dbconn };
                        int iObsRecordCount = (int)dbCommand.ExecuteScalar();
                        if (iObsRecordCount <= 0)
                        {
                            errorStr = "Invalid Fusion 1 database. The JCFLog table is empty.";
                        }
                        // A count of zero fails the probe with the empty-table message, and any
                        // positive count accepts the file.
                        isF1 = iObsRecordCount > 0 ? true : false;
                    }
                    catch (Exception ex)
                    {
                        errorStr = readerSource + " is not a Fusion 1 database. " + ex.Message;
                        isF1 = false;
                    }
                }
                catch (Exception ex)
                {
                    // When the connection fails to open, errorStr is replaced with a multi-line
                    // message built from the exception and fixed guidance lines.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Unable to connect to Fusion 1 database " + readerSource + ". " + ex.Message);
                    sb.AppendLine("The MS Access database engine 2010 has been corrupted by an MS Office or similar update.");
                    sb.AppendLine("To solve this issue try uninstalling the MS Access database engine 2010 and rerun the NaviModel installer.");
                    sb.AppendLine("Alternatively, manually install the database engine from https://www.microsoft.com/en-us/download/details.aspx?id=13255");
                    errorStr = sb.ToString();
                    isF1 = false;
                }
                finally
                {
                    dbconn?.Close();
                }
            }
            return isF1;
        }
    }
}
