/*
 * Imports UKOOA P5/94 pipeline files and the program's own saved pipe files, and shows each pipe
 * as a 3D polyline in the project. Raw P5 files go through LoadFromUkooaFile: H records are
 * collected and turned into a geodesy by ProcessHeader and configureProjection, then P records
 * become points by ExtractPoint. Saved files are written by DoFileSave and read back by the
 * instance Load, which use the same "#key=value" header and "x y z" lines. GetFileType sorts a
 * file into one path or the other for the menu command, drag-and-drop and the static Load
 * overloads. Both paths compare the file geodesy with the project geodesy through
 * checkHeaderGeodesy before the pipe is added.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.IO;
using SelroNor;
using System.Globalization;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Common.ESerializer;
using System.Drawing;
using NaviModel.ProjectTree;
using Alvetro.MGeodesy;
using Alvetro.Utils;

namespace NaviModel
{
    public class EUkooaP5Pipe : ETopping
    {
        /// <summary>
        /// Pipe diameter in metres; DerivePipeDiameter converts inch values, and DrawGL derives the
        /// drawn sizes from it.
        /// </summary>
        private double m_diameter;
        /// <summary>
        /// Vertices of the pipe; null until a load succeeds, and DoFileSave, GetBoundingBox,
        /// GetMouseTouchPoint and getPolylineCollection use it without a null check.
        /// </summary>
        private EPolyline3D m_coordinates;

        public double Diameter { get { return m_diameter; } set { m_diameter = value; } }
        /// <summary>
        /// Raw diameter text from the H32 header record, kept as read and shown beside the parsed
        /// diameter in the property grid.
        /// </summary>
        public string DiameterInHeader { get { return m_diameterInHeader; } set { m_diameterInHeader = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public EPolyline3D Coordinates { get { return m_coordinates; } set { m_coordinates = value; } }
        public string Source { get { return m_source; } set { m_source = value; } }
        public Color Color { get { return m_color; } set { m_color = value; } }

        /// <summary>
        /// Menu entry: asks the user for a file and passes it to Load(EFileInfo), which works out
        /// from the file's content which import path to use.
        /// </summary>
        public static void s_onEUkooaP5Pipe()
        {
            fs fs2 = AutoForm.getFromUser<fs>("Select UKOOA P5/94 format File");
            if (fs2 != null) { Load(new EFileInfo(fs2.fn)); }


        }



        /// <summary>
        /// Builds the property grid; entries are bound by field-name strings, so those strings must
        /// match the fields above.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addString("Pipe Description", "m_name", "This is full description of the imported pipe.");
            // The factor 39.37007874015748 is inches per metre, so the grid shows the metre value
            // in inches; for example 0.32385 m shows as 12.75.
            dgc.addFloat("Pipe Diameter", "m_diameter", "inches", 39.37007874015748, "Diameter Listed in Header = " + m_diameterInHeader);
            dgc.addStringReadOnly("Source File", m_source).setReadOnly(true);
            dgc.addCategory("View");

            var colorEntry=(dynamicEntry) dgc.addColor("Color", "m_color", "Color of this line");


            // Pushes a new colour to the polyline at once, so the change shows before DrawGL next
            // sets it.
            colorEntry.onChanged += () =>
             {
                 if (m_coordinates != null)
                 {
                     m_coordinates.lineColor = m_color;
                 }
             };

            

        }


        /// <summary>
        /// Stores name, source file, diameter and colour under fixed keys; the vertices are not
        /// part of this record, they are kept in the file written by DoFileSave.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref m_name, "Pipe_Name", m_name);
            ser.SerializeString(ref m_source, "UkooaFile", m_source);
            ser.SerializeDouble(ref m_diameter, "Pipe_Diameter", m_diameter);
            ser.SerializeColor(ref m_color, "Pipe_DrawingColor", m_color);

        }

        protected override string GetSaveFolderName()
        {
            return P5PipesManager.savefolder;
        }


        public override string GetFileExtension()
        {
            return P5PipesManager.fileExtension;
        }

        /// <summary>
        /// Gets the pipes manager, creating it when the project has none, adds this pipe to it and
        /// selects it.
        /// </summary>
        public override void addToProject()
        {
            var pm = GlobalSingleton.DataModel.GetP5PipesManager(true);
            pm.AddChild(this);
            Select(this);
        }

        /// <summary>
        /// Writes the format that Load reads and that GetFileType recognises as type 1: the first
        /// line must start with "#p594Source=", and "#unit=m" comes before the diameter and points,
        /// so Load reads them with a factor of 1.
        /// </summary>
        protected override bool DoFileSave(string absolutePath)
        {
            var sw = EFile.writeFile(absolutePath);
            if (sw == null)
                return false;

            var ci = CultureInfo.InvariantCulture;
            sw.WriteLine("#p594Source=" + m_source);
            sw.WriteLine("#pipe=" + m_name);
            sw.WriteLine("#unit=m");
            sw.WriteLine("#geodesy=" + GlobalSingleton.DataModel.GetGeodesy().ToPrj());
            sw.WriteLine("#pipeDiameter=" + m_diameter.ToString("F6", ci));
            sw.WriteLine("#pipeDiameterInHeader="+m_diameterInHeader);

            // Null vertices are skipped, and values use invariant culture with five decimals, so a
            // point is written as a line such as "512345.12000 6012345.50000 -85.00000".
            foreach (var c in m_coordinates.m_vPoints)
            {
                if (c == null)
                    continue;
                var x = c.x.ToString("F5", ci);
                var y = c.y.ToString("F5", ci);
                var z = c.z.ToString("F5", ci);

                sw.WriteLine(x + " " + y + " " + z);
            }
            sw.Close();

            return true;
            
        }

        protected override void Save()
        {
            // do nothing
        }

        

        /// <summary>
        /// Loads a file of the program's own format into a new pipe and adds it to the project only
        /// if Load succeeds.
        /// </summary>
        public static void LoadFromAlvetroFile(string sFile)
        {
            var eup = new EUkooaP5Pipe();
            eup.selFileInfo.filepath = sFile;
            if (!eup.Load()) { return; }

            eup.addToProject();
        }

        /// <summary>
        /// Reads the file written by DoFileSave: header keys are matched without regard to case,
        /// and any other line that parses to three numbers becomes a vertex. Returns false if the
        /// file is missing, cannot be opened or the user cancels on a geodesy mismatch.
        /// </summary>
        protected override bool Load()
        {

            if (!File.Exists(selFileInfo.filepath))
                return false;
            base.Load();
            var sr = EFile.readTextFile(selFileInfo.filepath,false);
            if (sr == null)
                return false;

            
            // The factor applies only to lines read after "#unit", so that key has to come before
            // the diameter and the points.
            double unitConversion = 1;
            double[] c = new double[3];
            var lv = new List<EVector3D>();
            while (true)
            {
                var line = sr.ReadLine();
                if (line == null)
                    break;
                if (line.StartsWith("#"))
                {

                    // A line with a second '=' gives more than two tokens and is ignored.
                    var tok = line.Split(new char[] { '=' });
                    if (tok.Length == 2)
                    {
                        var key = tok[0].ToLower();
                        var val = tok[1];
                        if (key == "#geodesy")
                        {
                            var geodesy = SimpleGeodesy.Load(val);
                            // A geodesy mismatch the user cancels stops the load before any
                            // vertices are stored.
                            if (!checkHeaderGeodesy(geodesy))
                                return false;
                        }

                        else if (key == "#unit")
                        {
                            // Factor that turns the file's unit into metres; with "#unit=m" it is
                            // 1.
                            unitConversion = EUtil.convert(1.0, val, "m");
                        }
                        else if (key == "#p594source")
                        {
                            m_source = val;
                        }
                        else if (key == "#pipe")
                        {
                            m_name = val;
                        }
                        else if (key == "#pipediameter")
                        {
                            double pipeDiameter = 0;
                            EUtil.Parse(val, ref pipeDiameter, unitConversion);
                            m_diameter = pipeDiameter;
                        }
                        else if (key == "#pipediameterinheader")
                        {
                            
                            m_diameterInHeader = val;
                        }


                    }
                }
                else if (Geometry.parseLine(line, c, unitConversion) == c.Length)
                {
                    var evec = new EVector3D(c[0], c[1], c[2]);
                    lv.Add(evec);
                }
            }
            if (lv == null)
                return false;
            // Replaces any earlier vertices with the points just read.
            m_coordinates = new EPolyline3D(lv, 1);

            sr.Close();
            sr.Dispose();

            return true;
        }

        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox eb = new EBoundingBox();
            m_coordinates.ExpandBounds(eb);
            return eb;
        }



        /// <summary>
        /// Offers the drop action for every existing dropped file that GetFileType accepts; the
        /// action loads them one by one through Load(IEnumerable).
        /// </summary>
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            var fileList = new List<EFileInfo>();
            foreach (var f in di.Files)
            {
                if (f.Exists)
                {
                    var fileType = GetFileType(f);
                    if (fileType > 0)
                    {
                        fileList.Add(f);
                    }
                }
            }
            da.Add(fileList, "UKooa P5/94 Format Pipeline File", Load, "P594");




        }

        /// <summary>
        /// Returns 1 for a saved pipe file (".p5pipe" extension and a first line starting
        /// "#P594SOURCE="), 2 for a raw UKOOA file whose first line is an H31 record or a valid P
        /// data line, and 0 otherwise.
        /// </summary>
        private static int GetFileType(EFileInfo file)
        {
            if (file.FileExtension.ToUpper() == ".P5PIPE" && file.FirstLine.ToUpper().StartsWith("#P594SOURCE="))
            {
                return 1;
            }

            if (file.FirstLine.ToUpper().StartsWith("H31"))
            {
                return 2;
            }

            if (IsP594Dataline(file.FirstLine.ToUpper()))
            {
                return 2;
            }
            
            return 0; //File is not of supported type
        }

        /// <summary>
        /// Nothing is drawn until coordinates exist. The sizes come from the diameter in metres:
        /// with 0.32385 m, points are 0.485775 m and the line is 32.385 cm.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            if (m_coordinates == null)
                return;
            base.DrawGL(Glp);

            

            m_coordinates.m_dPointSize_m =  m_diameter *1.5;
            m_coordinates.m_dLineDiameter_cm = m_diameter * 100.0;
            m_coordinates.lineColor = m_color;
            m_coordinates.DrawGL(Glp);


        }

        public static void Load(IEnumerable<EFileInfo> obj)
        {
            foreach (var f in obj)
            {
                Load(f);
            }
        }

        /// <summary>
        /// Sends the file to the loader for its type; unsupported files (type 0) are ignored
        /// without a message.
        /// </summary>
        public static void Load(EFileInfo file)
        {
            var fileType = GetFileType(file);
            if (fileType == 1)
            {
                LoadFromAlvetroFile(file.fn);
                return;
            }

            if (fileType == 2)
            {
                LoadFromUkooaFile(file.fn);
                return;
            }
            
           
        }


        /// <summary>
        /// Checks that a line looks like a P5/94 position record: exactly 80 characters, a leading
        /// 'P', numeric fields at fixed columns and hemisphere letters N/S at index 34 and W/E at
        /// index 45. The fields at index 46 and 55 are the ones ExtractPoint reads as easting and
        /// northing. The caller passes the line in upper case, so the letter checks need no
        /// lower-case forms.
        /// </summary>
        private static bool IsP594Dataline(string inData)
        {


            if (inData.Length != 80) { return false; }

            if (!inData.StartsWith("P")) { return false; }

            if (NotNumeric(inData.Substring(17, 8))) { return false; }
            if (NotNumeric(inData.Substring(25, 9))) { return false; }
            if (inData.Substring(34, 1) != "N" && inData.Substring(34, 1) != "S") { return false; }
            if (NotNumeric(inData.Substring(35, 10))) { return false; }
            if (inData.Substring(45, 1) != "W" && inData.Substring(45, 1) != "E") { return false; }
            if (NotNumeric(inData.Substring(46, 9))) { return false; }
            if (NotNumeric(inData.Substring(55, 9))) { return false; }

            return true;
        }

        private static bool NotNumeric(string inData)
        {
            return !IsNumeric(inData);
        }

        /// <summary>
        /// Parses with the current culture's default number rules; only success matters, the value
        /// is discarded.
        /// </summary>
        private static bool IsNumeric(string inData)
        {
            double userValue = 0.0;

            return double.TryParse(inData, out userValue);




        }


        /// <summary>
        /// Reads a raw UKOOA P5/94 file: H lines are collected, and the first P line triggers
        /// ProcessHeader once before any point is taken. Returns false if the user cancels, no
        /// point can be read, or anything throws, including failing to open the file.
        /// </summary>
        private static bool LoadFromUkooaFile(string fileName)
        {
            // Set on the first P line to show that the header has been processed; H lines after
            // that are collected but never processed.
            bool inHeaderSection = false;
            bool fileHasGeodesyError = false;
            bool proceed = true;

            string pipeName = null;
            string diameterInHeader = "";
            double pipeDiameter = 0;
            List<EVector3D> vPoints = new List<EVector3D>();
            EVector3D newPoint = new EVector3D();

            List<string> header = new List<string>();




            try
            {
                var sr = File.OpenText(fileName);
                string readLine;
                while ((readLine = sr.ReadLine()) != null)
                {
                    if (readLine.StartsWith("H"))
                    {
                        header.Add(readLine);
                    }
                    else if (readLine.StartsWith("P"))
                    {
                        if (!inHeaderSection)
                        {
                            inHeaderSection = true;
                            // The user may cancel here (missing header or geodesy mismatch); the
                            // loop stops and no pipe is created.
                            if (!ProcessHeader(header, ref pipeName, ref pipeDiameter,ref diameterInHeader, ref fileHasGeodesyError))
                            {
                                proceed = false;
                                break;
                            }
                        }

                        // Lines whose fixed columns do not parse are skipped; ExtractPoint assigns
                        // a new vector each time, so list entries are not shared.
                        if (ExtractPoint(readLine, ref newPoint))
                        {
                            vPoints.Add(newPoint);
                        }



                    }
                }

                sr.Close();
                sr.Dispose();
                if (!proceed)
                {
                    return false;
                }
                if (vPoints.Count == 0)
                {
                    return false;
                }


                // Name defaults to "New Pipe" when there is no H31 record; only the file name, not
                // the full path, is kept as the source.
                var up = new EUkooaP5Pipe
                {
                    m_coordinates = new EPolyline3D(vPoints, 1),
                    m_name = pipeName == null ? "New Pipe" : pipeName,
                    m_diameter = pipeDiameter,
                    m_diameterInHeader = diameterInHeader,
                    m_source = Path.GetFileName(fileName),
                    EModel = { Name = "UKOOA P594 Pipeline" }

                };
                up.addToProject();

                return true;

            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Reads easting from index 46 (9 characters), northing from index 55 (9) and depth or
        /// height from index 64 (6), all with invariant culture; a short line or a bad number makes
        /// Substring or Convert throw, and the method returns false.
        /// </summary>
        private static bool ExtractPoint(string readLine, ref EVector3D newPoint)
        {


            try
            {
                double n = 0.0;
                double e = 0.0;
                double z = 0.0;

                e = Convert.ToDouble(readLine.Substring(46, 9), CultureInfo.InvariantCulture);
                n = Convert.ToDouble(readLine.Substring(55, 9), CultureInfo.InvariantCulture);
                z = Convert.ToDouble(readLine.Substring(64, 6), CultureInfo.InvariantCulture);


                newPoint = new EVector3D(e, n, z);
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Turns the collected H records into an ellipsoid and projection, then asks
        /// checkHeaderGeodesy to compare them with the project. The record type is read from
        /// characters 1 to 3, so "H31 ..." gives 31 and "H501..." gives 501. Each record is parsed
        /// inside its own try, so one bad record is skipped and the rest are still used.
        /// </summary>
        private static bool ProcessHeader(List<string> header, ref string pipeName, ref double pipeDiameter,ref string DiameterInHeader, ref bool geodesyCheck)
        {
            if (header.Count == 0)
            {
                // With no header there is nothing to compare; a choice of 1 stops the import, any
                // other choice goes on with the project geodesy.
                var userChoice = EMessageBox.Show("The P5 file contains no Header records.  Do you want to use the Project Geodesy ?", "Missing Geodesy Definition", "Use Project Geodesy|Cancel", MessageIcon.Warning);
                if (userChoice == 1) { return false; }
                else return true;
            }

            


            double userValue = 0.0;
            double metreConversion = 1;
            int status = 0;
            string projectionName = "";
            #region workVariables
            string tempVal;

            AlvetroReferenceSystem.AlvetroEllipsoid myEllipsoid = new AlvetroReferenceSystem.AlvetroEllipsoid();
            
            AlvetroReferenceSystem.AlvetroProjection myProjection = new AlvetroReferenceSystem.AlvetroProjection();

            #endregion


            
            foreach (string record in header)
            {

                try
                {

                    if (record.Trim().Length > 4)
                    {
                        int recordType = Convert.ToInt32(record.Substring(1, 3).Trim());
                        switch (recordType)
                        {
                            case 31:
                                pipeName = record.Substring(32).Trim();
                                break;
                            case 32:
                                DiameterInHeader = record.Substring(32).Trim();
                                pipeDiameter = DerivePipeDiameter(DiameterInHeader);
                                
                                break;
                            case 42:
                                // Ellipsoid name at index 32 (24 characters), semi-major axis at
                                // 56 and inverse flattening at 68 (12 characters each).
                                myEllipsoid.Name = record.Substring(32, 24).Trim();
                                if (double.TryParse(record.Substring(56, 12).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out userValue))
                                {
                                    myEllipsoid.SemiMajor = userValue;
                                    status += 1;
                                }

                                if (double.TryParse(record.Substring(68, 12).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out userValue))
                                {
                                    myEllipsoid.InverseFlattening = userValue;
                                    status += 2;
                                }

                                break;
                            case 45:
                                // Lower-cased here because configureProjection matches lower-case
                                // phrases.
                                projectionName = record.Substring(32).Trim().ToLower();
                                break;
                            case 46:
                                // A trailing hemisphere letter is removed before parsing, so "31n"
                                // gives zone 31; text that does not parse leaves zone 0.
                                tempVal = record.Substring(32).Trim().ToLower();
                                if (tempVal.EndsWithIgnoreCase("n") || tempVal.EndsWithIgnoreCase("s"))
                                {
                                    tempVal = tempVal.Substring(0, tempVal.Length - 1);
                                }

                                // The parsed zone is written to myProjection.
                                int myZone = 0;
                                int.TryParse(tempVal, out myZone);
                                myProjection.Zone = myZone;

                                break;
                            case 47:
                                metreConversion = 1.0;

                                break;
                            case 48:
                                myProjection.FirstParallel = GetAngleFromDMSH(record.Substring(32, 12).ToLower());
                                // The second parallel is read only when the record reaches 56
                                // characters; otherwise it is 0.
                                myProjection.SecondParallel = record.Length < 56 ? 0.0 : GetAngleFromDMSH(record.Substring(44, 12).ToLower());
                                break;
                            case 49:
                                myProjection.Longitude = GetAngleFromDMSH(record.Substring(32, 12).ToLower());
                                break;
                            case 501:
                                myProjection.Latitude = GetAngleFromDMSH(record.Substring(32, 12).ToLower());
                                myProjection.Longitude = GetAngleFromDMSH(record.Substring(44, 12).ToLower());
                                break;
                            case 502:
                                // False easting and northing are read from 12-character fields at
                                // index 32 and 44 and multiplied by metreConversion.
                                myProjection.Easting = GetNumericValue(record.Substring(32, 12), metreConversion);
                                myProjection.Northing = GetNumericValue(record.Substring(44, 12), metreConversion);
                                break;
                            case 511:
                                myProjection.Scale = GetNumericValue(record.Substring(32, 12));
                                break;
                            default:
                                break;
                        }



                    }
                }
                catch (Exception)
                {


                }

            }
            // Must run after all records are read, since UTM detection depends on scale, zone,
            // easting and northing.
            configureProjection(projectionName, ref myProjection);

            return checkHeaderGeodesy(new SimpleGeodesy(new AlvetroReferenceSystem(myEllipsoid, myProjection)));
        }

        /// <summary>
        /// Returns true when the geodesies match or the user chooses to keep the project geodesy,
        /// and false on a choice of 1 or any exception. compareOther returns bit flags: 1 for
        /// ellipsoid and 2 for projection differences, so a result of 3 gives " ( Ellipsoid and
        /// Projection Settings )".
        /// </summary>
        private static bool checkHeaderGeodesy(SimpleGeodesy fileGeodesy)
        {
            try
            {
                var geodesyCompareResult = GlobalSingleton.DataModel.GetGeodesy().compareOther(fileGeodesy);
                var userMessage = "";
                if (geodesyCompareResult > 0)
                {
                    if ((geodesyCompareResult & 1) == 1)
                    {
                        userMessage = "Ellipsoid";
                    }

                    if ((geodesyCompareResult & 2) == 2)
                    {
                        if (userMessage.Length > 0)
                        {
                            userMessage += " and ";
                        }

                        userMessage += "Projection";
                    }

                    userMessage = " ( " + userMessage + " Settings )";

                    var userChoice = EMessageBox.Show("The Geodesy defined in the P5 file is different to the Project Geodesy" + userMessage + ". \n\n Do you want to continue with the Project Geodesy ?", "Geodesy Definition Mismatch", "Use Project Geodesy|Cancel", MessageIcon.Warning);
                    if (userChoice == 1) { return false; }

                }


                return true;


            }
            catch (Exception)
            {

                return false;
            }




        }

        /// <summary>
        /// Sets the projection name to the description, and the type to Custom unless the
        /// description says transverse mercator. A description that also contains "gauss kruger"
        /// gives GAUSS_KRUEGER. Otherwise UTM is chosen only when the scale is 0.9996, the zone is
        /// not 0 and the false easting is 500000, with northing 0 for north and 10000000 for south.
        /// Any other combination stays Custom.
        /// </summary>
        private static void configureProjection(string description, ref AlvetroReferenceSystem.AlvetroProjection myProjection)
        {


            #region determineProjectionType

            myProjection.ProjectionType = AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.Custom;


            myProjection.Name = description;
            if (description.Contains("transverse mercator"))
            {
                #region setTransverseMercator

                if (description.Contains("gauss kruger"))
                {
                    
                        myProjection.ProjectionType = AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.GAUSS_KRUEGER;
                    
                

                }
                else
                {
                    #region checkUtm
                    if (AlvetroReferenceSystem.CompareFloatingPointValue(myProjection.Scale, 0.9996, 9))
                    {
                        if (myProjection.Zone != 0)
                        {
                            if (AlvetroReferenceSystem.CompareFloatingPointValue(myProjection.Easting, 500000, 9))
                            {
                                //UTM
                                if (AlvetroReferenceSystem.CompareFloatingPointValue(myProjection.Northing, 0, 9))
                                {
                                    myProjection.ProjectionType = AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.UTM_NORTH;

                                }
                                else
                                {
                                    if (AlvetroReferenceSystem.CompareFloatingPointValue(myProjection.Northing, 10000000, 9))
                                    {
                                        myProjection.ProjectionType = AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.UTM_SOUTH;
                                    }
                                }
                            }
                        }





                    }

                    #endregion
                }
                #endregion
            }


            #endregion





        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {

            return new TouchedObject(m_coordinates.TouchAlong(glp), this);
        }

        /// <summary>
        /// Answers two requests: a capability query, where it reports one line, and a polyline
        /// request, where it adds the vertices under the object label. Any other task returns
        /// false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isSingleLine = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                pcp.addLine(this, m_coordinates.m_vPoints, GetLabel());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cuts the field down to its first sign, point or digit and its last digit, then parses
        /// with invariant culture and scales it. For example "  500000.00 m" becomes "500000.00".
        /// Empty, non-numeric or unparseable text gives 0.0.
        /// </summary>
        private static double GetNumericValue(string inData, double cartesianFactor = 1)
        {
            try
            {

                if (inData.Length == 0) return 0.0;
                int startPoint = 0;
                int endPoint = inData.Length - 1;
                if (!LocateNumericData(inData, ref startPoint, 1, true)) { return 0.0; }
                if (!LocateNumericData(inData, ref endPoint, -1, false)) { return 0.0; }
                double userValue = 0.0;
                if (!double.TryParse(inData.Substring(startPoint, endPoint - startPoint + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out userValue))
                {
                    return 0.0;
                }
                return userValue * cartesianFactor;

            }
            catch (Exception)
            {

                return 0.0;
            }



        }

        /// <summary>
        /// Moves the pointer by direction until it finds a digit, or, when testOnSign is set, '+',
        /// '-' or '.'. Returns false when it runs past either end. The pointer is left at the found
        /// character, which GetNumericValue uses as a substring bound.
        /// </summary>
        private static bool LocateNumericData(string inData, ref int pointer, int direction, bool testOnSign = true)
        {

            do
            {
                int foundNumeric;
                if (int.TryParse(inData.Substring(pointer, 1), out foundNumeric))
                {
                    return true;
                }
                else
                {
                    if (testOnSign)
                    {
                        if (inData.Substring(pointer, 1) == "+") { return true; }
                        if (inData.Substring(pointer, 1) == "-") { return true; }
                        if (inData.Substring(pointer, 1) == ".") { return true; }
                    }
                }

                pointer = pointer + direction;
                if (pointer < 0)
                {
                    return false;
                }
            } while (pointer < inData.Length);




            return false;
        }

        /// <summary>
        /// Reads a 12-character angle as three digits of degrees, two of minutes, six of seconds
        /// and a hemisphere letter at index 11, where 's' or 'w' makes it negative. For example
        /// "0523030.000n" gives 52 + 30/60 + 30/3600 = 52.508333. Callers pass lower-case text, and
        /// a string shorter than 12 characters gives 0.0.
        /// </summary>
        private static double GetAngleFromDMSH(string inData)
        {
            try
            {
                double returnVal = 1.0;
                double dVal;
                double mVal;
                double sVal;
                double.TryParse(inData.Substring(0, 3), out dVal);
                double.TryParse(inData.Substring(3, 2), out mVal);
                double.TryParse(inData.Substring(5, 6), out sVal);
                if (inData.Substring(11, 1) == "s" || inData.Substring(11, 1) == "w")
                {
                    returnVal = -1;
                }
                return (dVal + mVal / 60 + sVal / 60 / 60) * returnVal;


            }
            catch (Exception)
            {

                return 0.0;
            }
        }

        /// <summary>
        /// Squeezes runs of spaces, takes the first token as the number and converts from inches
        /// when the second token is "inch", so "12.75 inch" gives 0.32385. Any other unit leaves
        /// the number as it is, and a first token that does not parse gives 0.
        /// </summary>
        private static double DerivePipeDiameter(string inData)
        {
            double myDiameter =0;
            while (inData.Contains("  "))
            {
                inData=inData.Replace("  "," ");
            }
            var tok = inData.Split(new char[] { ' ' });

            if (double.TryParse(tok[0], out var d))
            {
                myDiameter = d;
            }

            if (tok.Length > 1 && tok[1].ToLower() == "inch")
            {
                myDiameter = myDiameter * 0.0254;

            }
            return myDiameter;

        }
        private string m_name ="";
        private string m_source = "";
        private string m_diameterInHeader = "";
        private Color m_color = Color.White;

        #region fs
        /// <summary>
        /// Form model shown by s_onEUkooaP5Pipe; ExposeGui binds the fields by reference, so the
        /// user's input lands in them.
        /// </summary>
        private class fs : AutoForm.Host
        {
            public string fn = null;
            public double diameter = 0;


            public void ExposeGui(AutoControl.Handler v)
            {
                v.File("Ukoaa file", ref fn, "UKOOA P5/94 Format File|*.*");
                v.Double("Diameter", ref diameter, "\"");
            }
        }
        #endregion
        public EUkooaP5Pipe() { }
    }
}
