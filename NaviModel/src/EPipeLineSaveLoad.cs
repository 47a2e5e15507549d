/*
 * Writes a pipeline and its flag lines to a whitespace-separated text file and reads such files
 * back into a new EPipeLine. Save writes the newest layout: a version line, then lines for flag
 * distances with delta KP and diameter, colours, the reversed flag and user-defined depth sources,
 * then a column header. After the headers comes one row per pipe point, holding the pipe values,
 * one X/Y/Z/dirty group per flag line and a DCC value. LoadPipeLine takes the version from the
 * first line and hands the file to one of four loaders; from version 3 on they share
 * ReadAndParseBody for the rows and then apply the header lines to the flag lines it created.
 * Coordinates are metres in the file and centimetres in memory, so writing scales by 0.01 and
 * reading by 100.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using static NaviModel.DataModel;



namespace NaviModel
{
    /// <summary>
    /// Stateless helper: every method is static, and the only value shared between them is the
    /// format version constant.
    /// </summary>
    public class EPipeLineSaveLoad
    {
        // here add new version when loading and saving is updated
        private const int VERSION_NR = 7;

        /// <summary>
        /// Column-name prefix for a flag line type in the header Save writes. LongName maps these
        /// abbreviations back, so both switches must stay in step. Types without a case, such as
        /// UserDefined, fall back to the enum name.
        /// </summary>
        static String ShortName(EDigitizedLine.Types type) {
            switch (type) {
                case EDigitizedLine.Types.LeftSeabedInner: return "LIn";
                case EDigitizedLine.Types.LeftSeabedOuter: return "LOut";
                case EDigitizedLine.Types.RightSeabedInner: return "RIn";
                case EDigitizedLine.Types.RightSeabedOuter: return "ROut";
                case EDigitizedLine.Types.RightTrenchBottom: return "RTB";
                case EDigitizedLine.Types.RightTrenchTop: return "RTT";
                case EDigitizedLine.Types.LeftTrenchBottom: return "LTB";
                case EDigitizedLine.Types.LeftTrenchTop: return "LTT";
                default: return type.ToString();
            }
        }

        /// <summary>
        /// Writes the pipe to fn. Before anything touches the file it checks the SaveProject
        /// feature and that every flag line has one point per pipe point. It then returns without
        /// writing when the path is null or the pipe has no records.
        /// </summary>
        public static void Save(EPipeLine pipe, string fn)
        {

            // Without the SaveProject feature nothing is written and the stored path is left as it
            // was.
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.SaveProject, null))
            {
                EMessageBox.Show("Pipes can't be saved witout a dongle, pipe was not saved!");
                GlobalSingleton.LogMessage("Pipes can't be saved witout a dongle, pipe was not saved!");
                return;
            }
            List<EFlagLine> lines = pipe.getSelectables<EFlagLine>();

            // Each output row reads the pipe and every flag line at the same idx, so a flag line
            // with a different point count would go out of range mid-write; the save is refused
            // before the file is opened.
            int pipeCount = pipe.m_vPoints_cm.Count;
            bool hasInvalidPoints = lines.Any(x => x.m_vPointList_cm.Count != pipeCount);
            if (hasInvalidPoints) {
                EMessageBox.ShowError("Not able to save the pipe\nThe pipe and flaglines is out of sync, please try to recalculate the pipeline", "Corrupt Pipe");
                ECrashLog.sLogMessage("Not able to save the pipe\nThe pipe and flaglines is out of sync, please try to recalculate the pipeline");
                return;
            }


            CultureInfo ci = CultureInfo.InvariantCulture;
            // The path is stored on the pipe before the null check, so a null fn clears the stored
            // path and then returns without writing.
            pipe.selFileInfo.filepath = fn;

            if (pipe.selFileInfo.filepath == null) {
                return;
            }

            // An empty pipe produces no file at all, not a header-only file.
            if (pipe.numberOfRecords == 0) {
                return;
            }

            string File;

            // The first entry stands for the pipe itself and PassChildFlagDist skips it. Each flag
            // line then adds its distance, suffixed r for the two inner seabed types and m for the
            // others, e.g. "0m;2.5r;10m". The reader strips both suffixes and keeps the number
            // unchanged.
            string Distances = "0m";
            foreach (EFlagLine el in lines) {
                if (el.m_type == EDigitizedLine.Types.LeftSeabedInner ||
                    el.m_type == EDigitizedLine.Types.RightSeabedInner) {
                        Distances += ";" + el.GetDistance().ToString(CultureInfo.InvariantCulture) + "r";
                }
                else {
                    Distances += ";" + el.GetDistance().ToString(CultureInfo.InvariantCulture) + "m";
                }


            }

            // Three space-separated tokens. The readers split this line on spaces and take the
            // text after the colon in tokens 1 and 2, so the key words are never checked but the
            // values must contain no spaces. The diameter is converted from cm to metres with four
            // decimals.
            string Line1 = "#FlagDist:[" + Distances + "]" + " DealtKP:" + pipe.m_deltaKp.ToString(ci) + " Diameter:" + (pipe.getPipeDiameterGeneral_cm() * 0.01).ToString("F4", ci);

            // One signed ARGB integer per flag line, in the same order as the columns below.
            // GetColors splits on ';', '[' and ']' and drops empty pieces, so the trailing
            // separator is ignored on load and the leading key fails the integer parse.
            string sHeader2_1 = "#FlagColor:[";
            foreach (EFlagLine el in lines) {
                sHeader2_1 = sHeader2_1 + el.col.ToArgb().ToString() + ";";
            }
            sHeader2_1 = sHeader2_1.TrimEnd('|');
            sHeader2_1 += "]";

            // Always written as False. From version 5 on the loader needs this fourth line to
            // exist and returns null without it.
            string sHeader3 = "#Reversed: " + false.ToString();
            // Lists only user-defined lines whose depth comes from other lines, as
            // name(mode:dep1,dep2) entries separated by spaces. Import_UserDefinedFlaglines parses
            // this same shape to rebuild m_vBaseDepthOn.
            string UserZHeader = "#UserFlagZ: ";


            // On load the fixed pipe columns are blanked or mapped to None by SplitTrim and
            // LongName, as long as none of them ends in _X or contains User. Flag lines are
            // therefore found only through the X columns appended below.
            string sHeader4 = "#KP(km)  BasedOn        Status SSource Burial     BSource            Pipe_X           Pipe_Y       Pipe_Z  Pipe_U  Pipe_D";

            //Adding flaglines ends
            foreach (EFlagLine fl in lines) {

                // For user-defined lines the model name is appended with spaces turned into
                // underscores, so the column stays one whitespace-free token. GetUserDefinedNames
                // later removes the prefix and the _X suffix but keeps the underscores, so names
                // come back with underscores.
                string flName = ShortName(fl.lineType);
                if (fl.m_type == EDigitizedLine.Types.UserDefined) {
                    flName = flName + "|" + fl.EModel.Name.Replace(' ', '_');
                }
                if (fl.m_type == EDigitizedLine.Types.UserDefined && fl.depthFrom != EFlagLine.DepthFrom.Depth) {
                    UserZHeader += flName + "(" + fl.depthFrom.ToString() + ":";
                    foreach (EFlagLine fl2 in fl.m_vBaseDepthOn) {
                        string fl2Name = ShortName(fl2.lineType);
                        if (fl2.m_type == EDigitizedLine.Types.UserDefined) {
                            fl2Name = fl2Name + "|" + fl2.EModel.Name.Replace(' ', '_');
                        }
                        UserZHeader += fl2Name + ",";
                    }
                    UserZHeader = UserZHeader.TrimEnd(',');
                    UserZHeader += ") ";
                }
                // Each flag line contributes four headers matching the X, Y, Z and dirty values
                // written per row. Only the _X header survives SplitTrim on load, giving one entry
                // per flag line in column order.
                sHeader4 += string.Format(" {0,12}", flName + "_X");
                sHeader4 += string.Format(" {0,12}", flName + "_Y");
                sHeader4 += string.Format(" {0, 8}", flName + "_Z");
                sHeader4 += string.Format(" {0, 7}", flName + "_U");
            }

            sHeader4 += string.Format(" {0, 8}", "DCC");



            // The parts are joined with CRLF. The version line splits on spaces into five words,
            // and CheckVersion reads the fifth as the number.
            File = "#Alvetro Flag Format Version " + VERSION_NR.ToString() + "\r\n"
                + Line1 + "\r\n"
                + sHeader2_1 + "\r\n"
                + sHeader3 + "\r\n"
                + UserZHeader + "\r\n"
                + sHeader4
                ;

            StreamWriter outputFile;

            // A null writer from EFile.writeFile ends the save without a message.
            outputFile = EFile.writeFile(pipe.selFileInfo.filepath);
            if (outputFile == null) {
                return;
            }

            outputFile.WriteLine(File);


            // Row layout in file order: KP, BasedOn, quality, User/Calc, burial status, burial
            // source, pipe X/Y/Z, dirty flag, diameter, then one X/Y/Z/dirty group per flag line
            // and finally DCC. ReadAndParseBody for versions 6 and 7 reads exactly this order. It
            // splits on whitespace, so each text column reads back correctly only if it has no
            // spaces.
            for (int idx = 0; idx < pipe.numberOfRecords; idx++) {
                string a1 = string.Format(ci, "{0,-8:0.00000}", pipe.getKpAt(idx));
                string a1_1 = string.Format(" {0,-14}", pipe.getBasedOnAt(idx));
                string a1_2 = string.Format(" {0,-6}", pipe.m_PipeInformation[idx].m_sQuality);
                string a1_3 = string.Format(" {0,-7}", UserDefined(pipe.m_PipeInformation[idx].m_bUserQuality));
                string a1_4 = string.Format(" {0,-10}", pipe.getBurialStatusAt(idx));
                string a1_5 = string.Format(" {0,-9}", pipe.getBurialSourceAt(idx));
                // Stored points are in cm; the 0.01 factor writes metres, which the reader
                // multiplies back by 100.
                string a2 = string.Format(ci, " {0,15:0.000000}", pipe.m_vPoints_cm[idx].x * 0.01);
                string a3 = string.Format(ci, " {0,16:0.000000}", pipe.m_vPoints_cm[idx].y * 0.01);
                string a4 = string.Format(ci, " {0,12:0.000000}", pipe.m_vPoints_cm[idx].z * 0.01);
                // Both strings are eight characters wide; on load a case-insensitive search for
                // true in this token sets the dirty flag.
                string a4_2 = pipe.m_vDirtyPointList[idx] ? "    True" : "   False";
                string a7 = string.Format(ci, " {0,7:0.00000}", pipe.getPipeDiameterAt_cm(idx) * 0.01);

                var out1 = new StringBuilder();

                out1.Append(a2);
                out1.Append(a3);
                out1.Append(a4);
                out1.Append(a4_2);
                out1.Append(a7);

                StringBuilder out3 = new StringBuilder();

                foreach (EFlagLine fl in lines) {
                    string fl1 = string.Format(ci, " {0,12:0.000}", fl.m_vPointList_cm[idx].x * 0.01);
                    string fl2 = string.Format(ci, " {0,12:0.000}", fl.m_vPointList_cm[idx].y * 0.01);
                    string fl3 = string.Format(ci, " {0, 8:0.000}", fl.m_vPointList_cm[idx].z * 0.01);
                    // Padding keeps the True/False column eight characters wide. The reader
                    // applies Boolean.TryParse to this token, and a failure there drops the whole
                    // row.
                    string fl4 = (fl.m_vDirtyPointList[idx] ? "    " : "   ") + fl.m_vDirtyPointList[idx].ToString();
                    out3.Append(fl1);
                    out3.Append(fl2);
                    out3.Append(fl3);
                    out3.Append(fl4);
                }

                // DCC goes last, so the reader finds it in the first column after the last
                // complete four-column flag group.
                string a6 = string.Format(ci, " {0,8:0.00}", pipe.getDccAt(idx));
                var line = new StringBuilder();
                line.Append(a1);
                line.Append(a1_1);
                line.Append(a1_2);
                line.Append(a1_3);
                line.Append(a1_4);
                line.Append(a1_5);
                line.Append(out1);
                line.Append(out3);
                line.Append(a6);
                outputFile.WriteLine(line);


            }
            outputFile.Flush();
            outputFile.Close();
        }

        /// <summary>
        /// Maps a version-1 column header to a line type by substring search on full enum names, in
        /// a fixed order where the first match wins, e.g. "LeftSeabedInner_X" gives
        /// LeftSeabedInner. Returns false and leaves output unchanged when no name is contained.
        /// </summary>
        static bool getTypes(string sHeaderPart, ref EDigitizedLine.Types output) {
            if (sHeaderPart.Contains(EDigitizedLine.Types.Cover.ToString())) {
                output = EDigitizedLine.TypeFromString("Cover");
            }
            else if (sHeaderPart.Contains(EDigitizedLine.Types.Pipe.ToString())) {
                output = EDigitizedLine.TypeFromString("Pipe");
            }
            else if (sHeaderPart.Contains(EDigitizedLine.Types.LeftSeabedInner.ToString())) {
                output = EDigitizedLine.TypeFromString("LeftSeabedInner");
            }
            else if (sHeaderPart.Contains(EDigitizedLine.Types.LeftSeabedOuter.ToString())) {
                output = EDigitizedLine.TypeFromString("LeftSeabedOuter");
            }
            else if (sHeaderPart.Contains(EDigitizedLine.Types.RightSeabedInner.ToString())) {
                output = EDigitizedLine.TypeFromString("RightSeabedInner");
            }
            else if (sHeaderPart.Contains(EDigitizedLine.Types.RightSeabedOuter.ToString())) {
                output = EDigitizedLine.TypeFromString("RightSeabedOuter");
            }
            else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the format version from the file's first line, or -1 when the file is missing,
        /// cannot be opened or is empty. A first line without the word Version counts as version 1.
        /// With five or more space-separated words the fifth must be an integer, e.g. "#Alvetro
        /// Flag Format Version 7" gives 7.
        /// </summary>
        static int CheckVersion(string sFile) {
            int iRet = -1;
            if (File.Exists(sFile)) {
                StreamReader streamReader = EUtil.openStreamReader(sFile, false, 0);
                if (streamReader == null) {
                    return -1;
                }
                string firstLine = streamReader.ReadLine();
                // Only the first line is needed; the reader is closed before any loader opens the
                // file again.
                streamReader.Close();
                if (firstLine == null) {
                    return -1;
                }
                if (firstLine.Contains("Version")) {
                    string[] words = firstLine.Split(' ');
                    if (words.Count() >= 5) {
                        if (!Int32.TryParse(words[4], out iRet)) {
                            iRet = -1;
                        }
                    }
                    else {
                        // Shorter version lines have every character other than digits and dots
                        // removed, and the remainder is handed to EUtil.Parse.
                        EUtil.Parse(Regex.Replace(firstLine, "[^.0-9]", ""), ref iRet, 1d);
                    }
                }
                else {
                    iRet = 1;
                }
            }

            return iRet;
        }

        /// <summary>
        /// Parses the two version-1 header lines. Tokens of the first line are taken by position: 0
        /// holds the minimum KP after '(', 2 the maximum before ')', 4 the bracketed distance list,
        /// and 5 to 8 hold delta KP and the easting, northing and depth offsets after '='. One
        /// EFFLine is made per recognised column group of the second line, and the result carries
        /// (min KP, max KP, delta KP).
        /// </summary>
        static EVector3D PassHeaders(string sHeader1, string sHeader2, ref double dEastingOffset, ref double dNothingOffset, ref double dDepthOffset, ref EFFLine[] result) {
            // int.MinValue in all three components is the not-parsed marker the caller tests; it
            // is replaced only when a column group is recognised.
            EVector3D vFirstData = new EVector3D(-2147483648, -2147483648, -2147483648);
            try {
                String[] firstLine = sHeader1.Split(' ');
                String[] secondLine = sHeader2.Split(' ');
                double dMinKP = ConvertTo.Double(firstLine[0].Split('(')[1]);
                double dMaxKP = ConvertTo.Double(firstLine[2].Split(')')[0]);
                double dDeltaKP = ConvertTo.Double(firstLine[5].Split('=')[1]);
                dEastingOffset = ConvertTo.Double(firstLine[6].Split('=')[1]);
                dNothingOffset = ConvertTo.Double(firstLine[7].Split('=')[1]);
                dDepthOffset = ConvertTo.Double(firstLine[8].Split('=')[1]);
                // Assumes two leading non-coordinate columns and three columns per line, e.g. 11
                // non-empty tokens give (11-2)/3 = 3 lines.
                int numbersOfFlags = (sHeader2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length - 2) / 3;
                result = new EFFLine[numbersOfFlags];
                int nCount = 0;
                // Commas become dots so distances written with a decimal comma still parse.
                // distances[n] pairs with the n-th recognised column group, so the list must
                // follow the column order.
                string[] distances = firstLine[4].Replace("[", "").Replace("]", "").Replace(",", ".").Split(';');
                for (int j = 0; j < secondLine.Length;) {
                    EDigitizedLine.Types flagType = EDigitizedLine.Types.Pipe;
                    if (getTypes(secondLine[j], ref flagType)) {
                        result[nCount] = new EFFLine() {
                            m_type = flagType,
                            m_dist = ConvertTo.Double(distances[nCount])
                        };
                        if (vFirstData.x == -2147483648) {
                            vFirstData.x = dMinKP;
                            vFirstData.y = dMaxKP;
                            vFirstData.z = dDeltaKP;
                        }
                        nCount++;
                        // The Y and Z headers that follow a recognised X header contain the same
                        // type name, so they are skipped; otherwise one line would be created
                        // three times.
                        j += 3;
                    }
                    else {
                        j++;
                    }
                }
            }
            catch (Exception) {
                ECrashLog.sLogMessage("ERROR!!");
                ECrashLog.sLogMessage(String.Format("sHeader1: {0}\nsHeader2: {1}\ndEastingOffset: {2}\ndNothingOffset: {3}\ndDepthOffset: {4}", sHeader1, sHeader2, dEastingOffset, dNothingOffset, dDepthOffset));
                ECrashLog.sLogAssert(false, 64578248u);
            }
            return vFirstData;
        }



        /// <summary>
        /// Loads the version-1 layout: two header lines, then rows of KP, an optional BasedOn
        /// column and one X/Y/Z triple per line in metres with the header offsets added. The first
        /// Pipe-typed triple becomes the pipe, and every other triple becomes a child flag line.
        /// Returns null for a name not ending in .eff (any case), a missing file or a non-numeric
        /// first field, and an empty pipe when the headers cannot be parsed.
        /// </summary>
        static EPipeLine MakeLinesFromEFF_Ver1(string sFile, ProjectSettings.FlagSettings fs) {
            EPipeLine pipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            if (!sFile.ToLower().EndsWith(".eff")) {
                return null;
            }
            if (!File.Exists(sFile)) {
                return null;
            }
            StreamReader reader = new StreamReader(sFile);

            string sHeader1 = reader.ReadLine();
            string sHeader2 = reader.ReadLine();

            double dGlobalEastingOffset = 0;
            double dGlobalNorthingOffset = 0;
            double dGlobalDepthOffset = 0;
            EFFLine[] result = null;

            List<string> vStatus = new List<string>();
            List<double> vKp = new List<double>();
            List<bool> vDirtyPoints = new List<bool>();
            double dMinKp = Int32.MaxValue;
            double dMaxKp = Int32.MinValue;
            EVector3D vFirstPoints = PassHeaders(sHeader1, sHeader2, ref dGlobalEastingOffset, ref dGlobalNorthingOffset, ref dGlobalDepthOffset, ref result);
            // Only the all-marker result counts as a header failure.
            if (vFirstPoints.x == -2147483648 && vFirstPoints.y == -2147483648 && vFirstPoints.z == -2147483648) {
                EMessageBox.ShowError("Error in Pipe file, not able to parse header lines", "Bad Pipe file");
                return pipe;
            };

            while (!reader.EndOfStream) {
                string[] line = reader.ReadLine().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double[] dOutput = new double[result.Length];

                double dKp = 0;




                try {
                    // KP is parsed with the invariant culture, so a decimal comma here ends the
                    // load with a message and null.
                    dKp = Convert.ToDouble(line[0], CultureInfo.InvariantCulture);
                }
                catch {
                    EMessageBox.Show("Something seems to be wrong with: " + sFile + "\nThe first Field should be KP, but \"" + line[0] + "\" was found instead");
                    return null;
                }
                string sBasetOn = "";
                // Coordinates start after KP, or after BasedOn when the header names it. When the
                // header also mentions DOL, BasedOn is read from the third token and coordinates
                // start one column later.
                int vStartIndex = 1;
                if (sHeader2.Contains("BasedOn")) {
                    if (sHeader2.Contains("DOL")) {
                        sBasetOn = line[2];
                        vStartIndex = 3;
                    }
                    else {
                        sBasetOn = line[1];
                        vStartIndex = 2;
                    }
                }
                int counter = 0;
                // counter indexes result in header order, so each row must list its triples in the
                // same order as the header column groups.
                for (int j = vStartIndex; j < line.Length - 1; j += 3) {
                    if (result[counter].m_vPointList_cm == null) {
                        result[counter].m_vPointList_cm = new trackedList<EVector3D>("PipeList");
                    }

                    // The header offsets are added in metres and the sum is scaled to cm, e.g.
                    // 12.5 with a 100 m easting offset stores 11250.
                    result[counter].m_vPointList_cm.Add(new EVector3D((ConvertTo.Double(line[j]) + dGlobalEastingOffset) * 100,
                        (ConvertTo.Double(line[j + 1]) + dGlobalNorthingOffset) * 100,
                        (ConvertTo.Double(line[j + 2]) + dGlobalDepthOffset) * 100));
                    counter++;
                }

                vKp.Add(dKp);
                if (dKp < dMinKp) dMinKp = dKp;
                if (dKp > dMaxKp) dMaxKp = dKp;
                vStatus.Add(sBasetOn);
                vDirtyPoints.Add(false);
            }

            reader.Close();
            foreach (EFFLine effl in result) {
                effl.m_sName = effl.m_type.ToString();
                // Polylines receive the cm points with a 0.01 scale, i.e. in metres.
                effl.m_polyline.SetPoints(effl.m_vPointList_cm, 0.01);
            }

            foreach (EFFLine effl in result) {
                // Only the first Pipe-typed group is used. Its points and the per-row KP, BasedOn
                // and dirty lists go to the pipe, while the KP range and step come from the header
                // rather than the rows.
                if (effl.m_type == EDigitizedLine.Types.Pipe) {
                    pipe.EModel.Name = effl.m_sName;
                    pipe.m_vPoints_cm = effl.m_vPointList_cm;
                    pipe.m_vKPList = vKp;
                    pipe.m_vPointList_Types = vStatus;
                    pipe.m_vDirtyPointList = vDirtyPoints;
                    pipe.m_polyline = effl.m_polyline;
                    pipe.m_minKP = vFirstPoints.x;
                    pipe.m_maxKP = vFirstPoints.y;
                    pipe.m_deltaKp = vFirstPoints.z;
                    pipe.EModel.Name = pipe.minKP + " - " + pipe.maxKP + " (Pipe)";
                    pipe.Refresh(pipe);
                    // One default PipeInformation per point keeps that array the same length as
                    // the point list.
                    pipe.m_PipeInformation = new EPipeLine.PipeInformation[pipe.m_vPoints_cm.Count];
                    for (int vCount = 0; vCount < pipe.m_vPoints_cm.Count; vCount++) {
                        pipe.m_PipeInformation[vCount] = new EPipeLine.PipeInformation();
                    }
                    break;
                }
            }

            foreach (EFFLine effl in result) {
                if (effl.m_type != EDigitizedLine.Types.Pipe) {
                    // Flag colours come from the project flag settings; the pipe's own group is
                    // not added as a child.
                    effl.m_nColor = GetColorfromFlagType(pipe.m_aColor, effl.m_type, fs);
                    pipe.AddChild(effl.ToFlagLine(pipe));
                }
            }
            // Burial status, pipe information and the bounding box are derived only after all flag
            // lines are attached.
            pipe.FindBurialStatus();
            pipe.Refresh(pipe);
            pipe.CollectPipeInformation(true, true);

            pipe.SetBoundingBox();
            pipe.m_nLoadedFromEFFVersion = 1;
            return pipe;
        }

        /// <summary>
        /// Parses the flag distance token, e.g. "#FlagDist:[0m;2.5r;10m]". Cutting nine characters
        /// leaves ":[0m;2.5r;10m]", brackets are removed and splitting gives ":0m", "2.5r" and
        /// "10m". The first piece is skipped, so the result is [2.5, 10].
        /// </summary>
        static double[] PassChildFlagDist(string sInput) {
            List<double> vCounter = new List<double>();

            if (sInput.ToLower().Contains("flagdist:")) {
                int len = "flagdist:".Length;
                sInput = sInput.Substring(len, sInput.Length - len);
            }
            sInput = sInput.Replace("[", "");
            sInput = sInput.Replace("]", "");
            string[] words = sInput.Split(';');
            // Index 0 is the pipe's own entry and is skipped, including the leftover colon.
            for (int i = 1; i < words.Length; i++) {
                double dMultiplyer = 1;
                words[i] = words[i].Replace("m", "");
                // Both the r and m suffixes are dropped and the multiplier stays 1, so each kind
                // yields its written number. Entries that fail to parse are left out, which makes
                // the array shorter than the flag list.
                if (words[i].Contains("r")) {
                    words[i] = words[i].Replace("r", "");
                }
                Double outPut = 0;
                if (Double.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out outPut)) {
                    vCounter.Add(outPut * dMultiplyer);
                }
            }
            return vCounter.ToArray();
        }

        /// <summary>
        /// Splits a column header on spaces and tabs and blanks every Y, Z and U column and every
        /// Pipe column. User-defined names are kept even if they contain Pipe. Mostly X columns and
        /// plain labels remain, in header order.
        /// </summary>
        static string[] SplitTrim(string sInput) {
            string[] saRet = sInput.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int counter = 0; counter < saRet.Length; counter++) {
                if (saRet[counter].EndsWith("_Y") || saRet[counter].EndsWith("_Z") || saRet[counter].EndsWith("_U") || (saRet[counter].Contains("Pipe") && !saRet[counter].ToLower().Contains("userdefined"))) {
                    saRet[counter] = "";
                }
            }
            return saRet;
        }
        /// <summary>
        /// Inverse of ShortName for an X column. Tokens containing User become UserDefined, and any
        /// other token, including blanks and labels such as BasedOn, becomes None so the callers
        /// can drop it.
        /// </summary>
        static EDigitizedLine.Types LongName(string sType) {
            sType = sType.Replace("_X", "");
            switch (sType) {
                case "LIn": return EDigitizedLine.Types.LeftSeabedInner;
                case "LOut": return EDigitizedLine.Types.LeftSeabedOuter;
                case "RIn": return EDigitizedLine.Types.RightSeabedInner;
                case "ROut": return EDigitizedLine.Types.RightSeabedOuter;
                case "Cover": return EDigitizedLine.Types.Cover;
                case "Pipe": return EDigitizedLine.Types.Pipe;
                case "RTT": return EDigitizedLine.Types.RightTrenchTop;
                case "RTB": return EDigitizedLine.Types.RightTrenchBottom;
                case "LTT": return EDigitizedLine.Types.LeftTrenchTop;
                case "LTB": return EDigitizedLine.Types.LeftTrenchBottom;
                default:
                    if (sType.Contains("User"))
                        return EDigitizedLine.Types.UserDefined;
                    return EDigitizedLine.Types.None;
            }
        }
        /// <summary>
        /// One type per flag line X column, in column order; this order must match the flag groups
        /// in each row, because types are assigned by index.
        /// </summary>
        static EDigitizedLine.Types[] GetChildLineTypes(string sInput) {
            string[] words = SplitTrim(sInput);
            List<EDigitizedLine.Types> vRetList = new List<EDigitizedLine.Types>();
            for (int i = 0; i < words.Length; i++) {
                EDigitizedLine.Types current = LongName(words[i]);
                if (current != EDigitizedLine.Types.None)
                    vRetList.Add(current);
            }
            return vRetList.ToArray();
        }


        /// <summary>
        /// Any casing of ok becomes "OK"; every other value becomes "NA".
        /// </summary>
        static string GetStatus(string sStatus) {
            return sStatus.ToLower() == "OK".ToLower() ? "OK" : "NA";
        }

        /// <summary>
        /// Written as the source column; UserDefined(string) reads it back.
        /// </summary>
        static string UserDefined(bool bSource) {
            return bSource ? "User" : "Calc";
        }

        /// <summary>
        /// Only calc, in any case, means calculated; any other text, including an empty token,
        /// counts as user-set.
        /// </summary>
        static bool UserDefined(string sSource) {
            return sSource.ToLower() == "calc" ? false : true;
        }

        /// <summary>
        /// Colour for a standard flag type, taken from the project flag settings with the alpha
        /// byte forced to 0xFF so the line is opaque. With no settings every type gets the fixed
        /// value below.
        /// </summary>
        public static int GetColorfromFlagType(int[] aColor, EDigitizedLine.Types type, ProjectSettings.FlagSettings fs) {
            if (fs == null) {
                return 0xFF0000; //red
            }

            if (type == EDigitizedLine.Types.LeftSeabedInner)
                return fs.lsi.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.RightSeabedInner)
                return fs.rsi.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.LeftSeabedOuter)
                return fs.lso.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.RightSeabedOuter)
                return fs.rso.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.Cover)
                return fs.cov.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.RightTrenchBottom)
                return fs.rtb.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.RightTrenchTop)
                return fs.rtt.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.LeftTrenchBottom)
                return fs.ltb.color.ToArgb() | (0xff << 24);
            if (type == EDigitizedLine.Types.LeftTrenchTop)
                return fs.ltt.color.ToArgb() | (0xff << 24);

            // Types without a settings entry, such as Pipe, UserDefined and None, get
            // int.MinValue. The version 3 and later loaders use the colour line from the file for
            // user-defined lines instead.
            return int.MinValue;
        }

        /// <summary>
        /// Loads the version-2 layout: three header lines, then rows of KP, five status columns,
        /// the pipe X/Y/Z and one X/Y/Z triple per flag line, all in metres. Flag lines are created
        /// from the first accepted row, and distances, delta KP and diameter come from the second
        /// header line.
        /// </summary>
        static EPipeLine NewMakeLinesFromEFF_Ver2(string sFile, ProjectSettings.FlagSettings fs) {
            CultureInfo ci = CultureInfo.InvariantCulture;
            EPipeLine pipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            bool bParsed;
            double dMinKp = Int32.MaxValue;
            double dMaxKp = Int32.MinValue;
            EFlagLine[] vFlagLines = null;
            List<string> vStatus = new List<string>();
            List<string> vSourceStatus = new List<string>();
            List<string> vBurialStatus = new List<string>();
            List<string> vBurialSourceStatus = new List<string>();

            StreamReader streamReader = new StreamReader(sFile);
            string sHeader1 = streamReader.ReadLine();
            string sHeader2 = streamReader.ReadLine();
            string sHeader3 = streamReader.ReadLine();
            string file;
            while ((file = streamReader.ReadLine()) != null) {
                double dKp = 0;
                string sBasedOn = "";
                string sStatus = "";
                string sSourceStatus = "";
                string sBurialStatus = "";
                string sBurialSourceStatus = "";
                EVector3D vPipe = new EVector3D();
                List<EVector3D> vValues = new List<EVector3D>();

                string[] words = file.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Rows with fewer than nine tokens, such as blank lines, are skipped without
                // notice; a row with any unparsable number is dropped as a whole.
                if (words.Length >= 9) {
                    bParsed = true;
                    bParsed &= Double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dKp);
                    if (bParsed) {
                        dMinKp = Math.Min(dMinKp, dKp);
                        dMaxKp = Math.Max(dMaxKp, dKp);
                        sBasedOn = words[1];
                        sStatus = words[2];
                        sSourceStatus = words[3];
                        sBurialStatus = words[4];
                        sBurialSourceStatus = words[5];
                        bParsed &= Double.TryParse(words[6], NumberStyles.Float, CultureInfo.InvariantCulture, out vPipe.x);
                        bParsed &= Double.TryParse(words[7], NumberStyles.Float, CultureInfo.InvariantCulture, out vPipe.y);
                        bParsed &= Double.TryParse(words[8], NumberStyles.Float, CultureInfo.InvariantCulture, out vPipe.z);

                        // Flag triples start at token 9 and are read three at a time, stored in
                        // cm.
                        for (int i = (3 * 3); bParsed && words.Length > i; i += 3) {
                            EVector3D vCurrent = new EVector3D();
                            bParsed &= Double.TryParse(words[i + 0], NumberStyles.Float, CultureInfo.InvariantCulture, out vCurrent.x);
                            bParsed &= Double.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out vCurrent.y);
                            bParsed &= Double.TryParse(words[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out vCurrent.z);
                            if (bParsed) {
                                vValues.Add(vCurrent * 100);
                            }
                        }
                    }

                    if (bParsed) {
                        pipe.m_vPoints_cm.Add(vPipe * 100);
                        pipe.m_vKPList.Add(dKp);
                        pipe.m_vPointList_Types.Add(sBasedOn);
                        pipe.m_vDirtyPointList.Add(false);

                        vStatus.Add(sStatus);
                        vSourceStatus.Add(sSourceStatus);
                        vBurialStatus.Add(sBurialStatus);
                        vBurialSourceStatus.Add(sBurialSourceStatus);

                        // The first accepted row fixes how many flag lines exist; each later row
                        // adds one point to each of them.
                        if (vFlagLines == null) {
                            vFlagLines = new EFlagLine[vValues.Count];
                            for (int i = 0; i < vValues.Count; i++) {
                                vFlagLines[i] = new EFlagLine(pipe);
                                vFlagLines[i].m_vPointList_cm = new trackedList<EVector3D>("flagline");
                                vFlagLines[i].m_vDirtyPointList = new List<bool>();
                            }
                        }
                        for (int i = 0; i < vValues.Count; i++) {
                            vFlagLines[i].m_vPointList_cm.Add(vValues[i]);
                            vFlagLines[i].m_vDirtyPointList.Add(false);
                        }
                    }
                }
            }
            streamReader.Close();
            // Token 0 of the second header line holds the distance list, and tokens 1 and 2 hold
            // delta KP and diameter after their colons. If either fails to parse, the flag lines
            // keep their default distance and type.
            string[] headerWords = sHeader2.Split(' ');
            bParsed = true;
            bParsed &= Double.TryParse(headerWords[1].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double dDeltaKP);
            bParsed &= Double.TryParse(headerWords[2].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double dDiameter);
            if (bParsed) {
                pipe.m_deltaKp = dDeltaKP;
                pipe.setDiameterGeneral(dDiameter);
                double[] flDist = PassChildFlagDist(headerWords[0]);
                EDigitizedLine.Types[] flTypes = GetChildLineTypes(sHeader3);
                // Distances and types are applied by index, so the header must list at least as
                // many flag lines as the rows. vFlagLines is null when no row was accepted; the
                // exception that follows reaches LoadPipeLine's catch, which shows it and returns
                // null.
                for (int i = 0; i < vFlagLines.Length; i++) {
                    vFlagLines[i].SetDistance(flDist[i]);
                    vFlagLines[i].m_type = flTypes[i];
                }
            }
            pipe.m_minKP = dMinKp;
            pipe.m_maxKP = dMaxKp;
            // Unlike version 1, the KP range comes from the rows read, formatted to three decimals
            // with the invariant culture.
            pipe.EModel.Name = "Pipe - " + pipe.m_minKP.ToString("F3", ci) + " - " + pipe.m_maxKP.ToString("F3", ci);

            // Builds one PipeInformation per point from the status lists, which grew together with
            // the points, so index i refers to the same row.
            pipe.m_PipeInformation = new EPipeLine.PipeInformation[pipe.m_vPoints_cm.Count];
            for (int i = 0; i < pipe.m_vPoints_cm.Count; i++) {
                pipe.m_PipeInformation[i] = new EPipeLine.PipeInformation();
                pipe.m_PipeInformation[i].m_sQuality = GetStatus(vStatus[i]);
                pipe.m_PipeInformation[i].m_bUserQuality = UserDefined(vSourceStatus[i]);
                pipe.m_PipeInformation[i].m_sBurialStatus = vBurialStatus[i];
                pipe.m_PipeInformation[i].m_sBurialSource = vBurialSourceStatus[i];
            }

            pipe.m_polyline.SetPoints(pipe.m_vPoints_cm, 0.01);
            pipe.m_polyline.Update();

            foreach (EFlagLine effl in vFlagLines) {
                // Each flag line is given a new polyline before its points and its settings colour
                // are set.
                effl.m_polyline = new EPolyline3D();
                effl.m_polyline.SetPoints(effl.m_vPointList_cm, 0.01);
                effl.m_nColor = GetColorfromFlagType(pipe.m_aColor, effl.m_type, fs);
                effl.m_polyline.SetColor((uint)effl.m_nColor);
                effl.m_polyline.Update();
                effl.EModel.Name = effl.m_type.ToString();
                pipe.AddChildNoLog(effl);
            }
            pipe.CollectPipeInformation(false, false);
            pipe.SetBoundingBox();
            pipe.Refresh(pipe);
            pipe.m_nLoadedFromEFFVersion = 2;
            return pipe;
        }

        /// <summary>
        /// Reads every remaining row into the pipe lists, the four status lists, vdcc and the flag
        /// lines, which it creates on the first accepted row. nVersion only controls whether the
        /// dirty (6+) and diameter (7+) columns are expected before the flag groups. Flag groups
        /// always have four columns: X, Y, Z and dirty.
        /// </summary>
        static void ReadAndParseBody(StreamReader streamReader, ref EPipeLine pipe, ref double dMinKp, ref double dMaxKp, ref List<string> vStatus, ref List<string> vSSource, ref List<string> vBurial, ref List<string> vBSource, ref EFlagLine[] vFlagLines, int nVersion, List<double> vdcc) {
            string svLine;
            bool bParsed = true;
            List<double> vDiameters = new List<double>();
            while ((svLine = streamReader.ReadLine()) != null) {
                try {
                    double dKp = 0;
                    double dcc = double.NaN;
                    string sBasedOn = "";
                    string sStatus = "";
                    string sSourceStatus = "";
                    string sBurialStatus = "";
                    string sBurialSourceStatus = "";
                    EVector3D vPipe = new EVector3D();
                    bool bDirty = false;
                    List<EVector3D> vValues = new List<EVector3D>();
                    List<bool> vDirty = new List<bool>();
                    // Tabs also count as separators, and runs of separators are merged.
                    string[] words = svLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 9) {
                        bParsed = true;
                        bParsed &= Double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dKp);
                        if (bParsed) {
                            dMinKp = Math.Min(dMinKp, dKp);
                            dMaxKp = Math.Max(dMaxKp, dKp);
                            sBasedOn = words[1];
                            sStatus = words[2];
                            sSourceStatus = words[3];
                            sBurialStatus = words[4];
                            sBurialSourceStatus = words[5];
                            bParsed &= Double.TryParse(words[6], NumberStyles.Float, CultureInfo.InvariantCulture, out vPipe.x);
                            bParsed &= Double.TryParse(words[7], NumberStyles.Float, CultureInfo.InvariantCulture, out vPipe.y);
                            bParsed &= Double.TryParse(words[8], NumberStyles.Float, CultureInfo.InvariantCulture, out vPipe.z);
                            // c0 is the next unread column; it moves past the optional dirty and
                            // diameter columns, so flag groups start at token 9, 10 or 11.
                            int c0 = 9;
                            if (nVersion >= 6) {
                                // Any token containing true, in any case, marks the pipe point
                                // dirty.
                                bDirty = words[9].ToLower().Contains("true");
                                c0++;
                            }
                            if (nVersion >= 7) {
                                // The diameter is added even when it fails to parse, as 0, and the
                                // list ends up on the pipe polyline in row order.
                                bool bDiameterParsed = Double.TryParse(words[10], NumberStyles.Any, CultureInfo.InvariantCulture, out double dDiameterTemp);
                                vDiameters.Add(dDiameterTemp);
                                c0++;
                            }

                            // Continues while a complete four-column group fits. For a version-7
                            // row with two flag lines and DCC, 20 tokens: groups at 11 to 14 and
                            // 15 to 18, then c0 = 19 and 20 > 22 fails, leaving token 19 for DCC.
                            while (bParsed && words.Length > c0 + 3) {
                                try {
                                    EVector3D vCurrent = new EVector3D();
                                    bool bDirtyCurrent = false;
                                    bParsed &= Double.TryParse(words[c0 + 0], NumberStyles.Float, CultureInfo.InvariantCulture, out vCurrent.x);
                                    bParsed &= Double.TryParse(words[c0 + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out vCurrent.y);
                                    bParsed &= Double.TryParse(words[c0 + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out vCurrent.z);
                                    // The dirty token must be True or False in any case; any other
                                    // value clears bParsed, ends the loop and drops the whole row,
                                    // including the pipe point.
                                    bParsed &= Boolean.TryParse(words[c0 + 3], out bDirtyCurrent);
                                    if (bParsed) {
                                        vValues.Add(vCurrent * 100);
                                        vDirty.Add(bDirtyCurrent);
                                    }
                                    c0 += 4;
                                }
                                catch {
                                    c0 = int.MaxValue;
                                }
                            }
                            //dcc is output
                            if (c0 < words.Length && Double.TryParse(words[c0], NumberStyles.Float, CultureInfo.InvariantCulture, out double dcc1)) {
                                dcc = dcc1;
                            }

                        }
                        // The pipe lists, the four status lists and vdcc grow together, so index i
                        // in each refers to the same row; PipeInfo depends on that.
                        if (bParsed) {
                            pipe.m_vPoints_cm.Add(vPipe * 100);
                            pipe.m_vKPList.Add(dKp);
                            pipe.m_vPointList_Types.Add(sBasedOn);
                            pipe.m_vDirtyPointList.Add(bDirty);
                            vStatus.Add(sStatus);
                            vSSource.Add(sSourceStatus);
                            vBurial.Add(sBurialStatus);
                            vBSource.Add(sBurialSourceStatus);
                            vdcc.Add(dcc);

                            // Later rows must carry the same number of flag groups. A row with
                            // more indexes past the array, and the resulting
                            // IndexOutOfRangeException is handled by the catch below.
                            if (vFlagLines == null) {
                                vFlagLines = new EFlagLine[vValues.Count];
                                for (int i = 0; i < vValues.Count; i++) {
                                    vFlagLines[i] = new EFlagLine(pipe);
                                    vFlagLines[i].m_vPointList_cm = new trackedList<EVector3D>("flagline");
                                    vFlagLines[i].m_vDirtyPointList = new List<bool>();
                                }
                            }
                            for (int i = 0; i < vValues.Count; i++) {
                                vFlagLines[i].m_vPointList_cm.Add(vValues[i]);
                                vFlagLines[i].m_vDirtyPointList.Add(vDirty[i]);
                            }
                        }
                    }
                }
                catch (IndexOutOfRangeException) {
                    ECrashLog.sLogMessage("!!!!!!!!!! couldn't parse line: \"" + svLine + "\"");
                    string message = "";
                    FileStream fts;
                    if ((fts = streamReader.BaseStream as FileStream) != null) {
                        message += "File: " + fts.Name + "\n";
                    }
                    message += "Couldn't parse line: " + svLine + "\n\nReading was stopped";
                    EMessageBox.ShowError(message, "Error reading pipe from .eff file");
                    break;
                }
            }

            // Per-point diameters are set only when the file had a diameter column.
            if (vDiameters.Count > 0) {
                pipe.m_polyline.m_aDiameter_m = vDiameters.ToArray();
            }

        }

        /// <summary>
        /// User-visible names of the flag lines, in the same order as GetChildLineTypes. The _X
        /// suffix and the UserDefined| prefix are removed, e.g. "UserDefined|My_line_X" gives
        /// "My_line" and "LIn_X" gives "LIn".
        /// </summary>
        static string[] GetUserDefinedNames(string sInput) {
            string[] words = SplitTrim(sInput);
            List<string> vRetList = new List<string>();
            for (int i = 0; i < words.Length; i++) {
                EDigitizedLine.Types current = LongName(words[i]);
                if (current != EDigitizedLine.Types.None) {
                    string retVal = words[i].Replace("_X", "");
                    retVal = retVal.Replace("UserDefined|", "");
                    vRetList.Add(retVal);
                }
            }
            return vRetList.ToArray();
        }


        /// <summary>
        /// Loads the version-3 layout: four header lines (version, distances with delta KP and
        /// diameter, colours, column header) followed by rows without dirty or diameter columns.
        /// User-defined flag lines take their name from the column header and their colour from the
        /// colour line; the others take their colour from the settings.
        /// </summary>
        static EPipeLine NewMakeLinesFromEFF_Ver3(string sFile, ProjectSettings.FlagSettings fs) {
            System.Globalization.CultureInfo ci = CultureInfo.InvariantCulture;
            EPipeLine pipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            bool bParsed = true;

            double dMinKp = Int32.MaxValue;
            double dMaxKp = Int32.MinValue;
            EFlagLine[] vFlagLines = null;
            List<string> vStatus = new List<string>();
            List<string> vSourceStatus = new List<string>();
            List<string> vBurialStatus = new List<string>();
            List<string> vBurialSourceStatus = new List<string>();
            List<double> vDcc = new List<double>();

            StreamReader streamReader = new StreamReader(sFile);
            string sHeader1 = streamReader.ReadLine();
            string sHeader2 = streamReader.ReadLine();
            string sHeader3 = streamReader.ReadLine();
            string sHeader4 = streamReader.ReadLine();


            // Version 0 is passed, so rows are read without dirty and diameter columns and flag
            // groups of four start at token 9.
            ReadAndParseBody(streamReader, ref pipe, ref dMinKp, ref dMaxKp, ref vStatus, ref vSourceStatus, ref vBurialStatus, ref vBurialSourceStatus, ref vFlagLines, 0, vDcc);

            streamReader.Close();
            string[] headerWords = sHeader2.Split(' ');
            double dDeltaKP = 0.0;
            double dDiameter = 0.1;
            bParsed = true;

            if (headerWords.Length >= 3) {
                bParsed &= Double.TryParse(headerWords[1].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dDeltaKP);
                bParsed &= Double.TryParse(headerWords[2].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dDiameter);
            }
            else {
                bParsed = false;
            }


            if (bParsed) {
                pipe.m_deltaKp = dDeltaKP;
                pipe.setDiameterGeneral(dDiameter);
                double[] flDist = PassChildFlagDist(headerWords[0]);
                EDigitizedLine.Types[] flTypes = GetChildLineTypes(sHeader4);
                // Parallel to flTypes, so sUsernames[i] names the flag line whose type is
                // flTypes[i].
                string[] sUsernames = GetUserDefinedNames(sHeader4);
                for (int i = 0; i < vFlagLines.Length; i++) {
                    vFlagLines[i].SetDistance(flDist[i]);
                    vFlagLines[i].m_type = flTypes[i];
                    if (vFlagLines[i].m_type == EDigitizedLine.Types.UserDefined) {
                        vFlagLines[i].EModel.Name = sUsernames[i];
                    }
                }
            }
            pipe.m_minKP = dMinKp;
            pipe.m_maxKP = dMaxKp;
            pipe.EModel.Name = "Pipe - " + pipe.m_minKP.ToString("F3", ci) + " - " + pipe.m_maxKP.ToString("F3", ci);

            pipe.m_PipeInformation = new EPipeLine.PipeInformation[pipe.m_vPoints_cm.Count];
            for (int i = 0; i < pipe.m_vPoints_cm.Count; i++) {
                pipe.m_PipeInformation[i] = new EPipeLine.PipeInformation();
                pipe.m_PipeInformation[i].m_sQuality = GetStatus(vStatus[i]);
                pipe.m_PipeInformation[i].m_bUserQuality = UserDefined(vSourceStatus[i]);
                pipe.m_PipeInformation[i].m_sBurialStatus = vBurialStatus[i];
                pipe.m_PipeInformation[i].m_sBurialSource = vBurialSourceStatus[i];
            }
            pipe.m_polyline.SetPoints(pipe.m_vPoints_cm, 0.01);
            pipe.m_polyline.Update();
            //grab all colors
            List<int> vCol = new List<int>();
            // E.g. "#FlagColor:[-1;-256;]" splits into "#FlagColor:", "-1" and "-256"; the first
            // fails the integer parse, leaving one colour per flag line.
            string[] words = sHeader3.Split(new char[] { ';', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string word in words) {
                int outPut = 0;
                if (Int32.TryParse(word, out outPut)) {
                    vCol.Add(outPut);
                }
            }
            int counter = 0;
            foreach (EFlagLine effl in vFlagLines) {
                effl.m_polyline = new EPolyline3D();
                effl.m_polyline.SetPoints(effl.m_vPointList_cm, 0.01);
                if (effl.m_type != EDigitizedLine.Types.UserDefined) {
                    effl.m_nColor = GetColorfromFlagType(pipe.m_aColor, effl.m_type, fs);
                }
                else {
                    // counter advances for every flag line, not only user-defined ones, so the
                    // colour list is indexed by flag position and needs one entry per line.
                    effl.m_nColor = vCol[counter];
                }
                counter++;
                effl.m_polyline.SetColor((uint)effl.m_nColor);
                effl.m_polyline.Update();
                if (effl.m_type != EDigitizedLine.Types.UserDefined) {
                    effl.EModel.Name = effl.m_type.ToString();
                }


                pipe.AddChildNoLog(effl);
            }
            pipe.CollectPipeInformation(false, false);
            pipe.SetBoundingBox();
            pipe.Refresh(pipe);
            pipe.m_nLoadedFromEFFVersion = 3;
            return pipe;
        }

        /// <summary>
        /// General loader for version 4 and every version not handled by the older loaders. It
        /// reads five header lines, or six from version 5 on, then the rows through
        /// ReadAndParseBody. The headers are then applied in a fixed sequence of helpers. Returns
        /// null when the file cannot be opened or a header line is missing.
        /// </summary>
        static EPipeLine NewMakeLinesFromEFF(string sFile, int nVersion, ProjectSettings.FlagSettings fs) {
            System.Globalization.CultureInfo ci = CultureInfo.InvariantCulture;
            EPipeLine pipe = new EPipeLine();

            double dMinKp = Int32.MaxValue;
            double dMaxKp = Int32.MinValue;

            StreamReader streamReader = EFile.readTextFile(sFile, true, null);
            if (streamReader == null) {
                return null;
            }
            string sHeader1 = streamReader.ReadLine();
            string sHeader2 = streamReader.ReadLine();
            string sHeader3 = streamReader.ReadLine();
            string sHeader4 = streamReader.ReadLine();
            string sHeader5 = streamReader.ReadLine();
            string pHoleCommand = "";
            // From version 5 the fourth line holds the reversed flag. The rotation moves the
            // depth-source line into sHeader4, the column header into sHeader5 and the fourth line
            // into pHoleCommand, so later code sees the same header names as version 4.
            if (nVersion >= 5) {
                pHoleCommand = streamReader.ReadLine();
                string temp = sHeader4;
                sHeader4 = sHeader5;
                sHeader5 = pHoleCommand;
                pHoleCommand = temp;
            }

            if (nVersion >= 5) {
                // pHoleCommand now holds the fourth file line, so a file shorter than four lines
                // is rejected here.
                if (pHoleCommand == null) {
                    return null;
                }
                bool bReversed = pHoleCommand.ToLower().Contains("true");
            }

            EFlagLine[] vFlagLines = null;
            List<string> vStatus = new List<string>();
            List<string> vSourceStatus = new List<string>();
            List<string> vBurialStatus = new List<string>();
            List<string> vBurialSourceStatus = new List<string>();
            List<double> vDcc = new List<double>();

            ReadAndParseBody(streamReader, ref pipe, ref dMinKp, ref dMaxKp, ref vStatus, ref vSourceStatus, ref vBurialStatus, ref vBurialSourceStatus, ref vFlagLines, nVersion, vDcc);

            streamReader.Close();

            // Missing header lines are checked only after the rows have been read; any one missing
            // returns null.
            if (sHeader1 == null) {
                return null;
            }
            if (sHeader2 == null) {
                return null;
            }
            if (sHeader3 == null) {
                return null;
            }
            if (sHeader4 == null) {
                return null;
            }
            if (sHeader5 == null) {
                return null;
            }

            // Sequence matters: ParseHeader sets types and user names first, AddFlagLineGetCover
            // then chooses colours by type, and Import_UserDefinedFlaglines matches depth sources
            // by those names.
            ParseHeader(sHeader5, pipe, vFlagLines, sHeader2, nVersion);

            PipeSettings(pipe, dMinKp, dMaxKp, ci);

            // Unlike the older loaders, the pipe is named after the file rather than its KP range.
            pipe.EModel.Name = Path.GetFileNameWithoutExtension(sFile);
            PipeInfo(pipe, vStatus, vSourceStatus, vBurialStatus, vBurialSourceStatus, vDcc);

            List<int> vCol = GetColors(sHeader3);

            AddFlagLineGetCover(pipe, vFlagLines, vCol, fs);

            Import_UserDefinedFlaglines(sHeader4, vFlagLines);
            PolylineSetup(pipe);
            PipeFinishSetup(pipe);
            return pipe;
        }

        private static void PipeFinishSetup(EPipeLine newPipe) {
            newPipe.m_bRangeOrStepChanged = false;
            newPipe.SetBoundingBox();
            // Every file of version 4 and above is recorded as loaded from version 4.
            newPipe.m_nLoadedFromEFFVersion = 4;
        }

        private static void PolylineSetup(EPipeLine newPipe) {
            newPipe.m_polyline.SetPoints(newPipe.m_vPoints_cm, 0.01);
        }

        /// <summary>
        /// Rebuilds depth sources from the user-defined depth line. E.g.
        /// "UserDefined|Top(Mode:LIn,UserDefined|Other)", where Mode is a DepthFrom member name,
        /// gives name "Top", mode "Mode" and sources "LIn" and "Other". Tokens without both '(' and
        /// ':' are ignored.
        /// </summary>
        private static void Import_UserDefinedFlaglines(string sHeader4, EFlagLine[] vFlagLines) {
            string[] words;
            words = sHeader4.Replace("#UserFlagZ:", "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++) {
                if (words[i].IndexOf('(') >= 0 && words[i].IndexOf(':') >= 0) {
                    string sName = words[i].Substring(0, words[i].IndexOf('('));
                    words[i] = words[i].Replace(sName + "(", "");
                    string flag = words[i].Substring(0, words[i].IndexOf(':'));
                    words[i] = words[i].Replace(flag + ":", "");
                    words[i] = words[i].TrimEnd(')');
                    string[] dependsOn = words[i].Split(',');

                    sName = sName.Replace("UserDefined|", "");

                    for (int p = 0; p < dependsOn.Length; p++) {
                        dependsOn[p] = dependsOn[p].Replace("UserDefined|", "");
                    }

                    // Lines and sources are matched by EModel.Name, so every flag line carrying
                    // that name gets the sources; a source name that matches no line is skipped.
                    foreach (EFlagLine fl1 in vFlagLines) {
                        if (fl1.EModel.Name == sName) {
                            for (int p = 0; p < dependsOn.Length; p++) {
                                foreach (EFlagLine fl2 in vFlagLines) {
                                    // The reference check stops a line from becoming its own depth
                                    // source even when two lines share a name.
                                    if ((object)fl1 != (object)fl2) {
                                        if (fl2.EModel.Name == dependsOn[p]) {
                                            fl1.m_vBaseDepthOn.Add(fl2);
                                        }
                                    }
                                }
                            }

                            // Enum.Parse throws on a mode that is not a DepthFrom member; the
                            // exception reaches LoadPipeLine's catch.
                            fl1.m_depthFrom = (EFlagLine.DepthFrom)Enum.Parse(typeof(EFlagLine.DepthFrom), flag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each flag line a new polyline and a colour, then attaches it to the pipe. Standard
        /// types take the settings colour; user-defined lines take the file colour at their own
        /// position. Does nothing when no row was read.
        /// </summary>
        private static void AddFlagLineGetCover(EPipeLine newPipe, EFlagLine[] vFlagLines, List<int> vCol, ProjectSettings.FlagSettings fs) {
            if (vFlagLines != null) {
                int counter = 0;
                foreach (EFlagLine effl in vFlagLines) {
                    effl.m_polyline = new EPolyline3D();
                    effl.m_polyline.SetPoints(effl.m_vPointList_cm, 0.01);
                    if (effl.m_type != EDigitizedLine.Types.UserDefined) {
                        effl.m_nColor = GetColorfromFlagType(newPipe.m_aColor, effl.m_type, fs);
                    }
                    else {
                        effl.m_nColor = vCol[counter];
                    }
                    counter++;
                    effl.m_polyline.SetColor(effl.m_nColor);
                    effl.m_polyline.Update();
                    newPipe.AddChildNoLog(effl);
                }
            }
        }

        /// <summary>
        /// Collects every integer found between ';', '[' and ']' in the colour line, in file order;
        /// non-numeric pieces such as the key are skipped.
        /// </summary>
        private static List<int> GetColors(string sHeader3) {
            List<int> vCol = new List<int>();
            string[] words = sHeader3.Split(new char[] { ';', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string word in words) {
                int outPut = 0;
                if (Int32.TryParse(word, out outPut)) {
                    vCol.Add(outPut);
                }
            }
            return vCol;
        }

        /// <summary>
        /// All the lists must have one entry per pipe point, which ReadAndParseBody ensures by
        /// adding to them together.
        /// </summary>
        private static void PipeInfo(EPipeLine newPipe, List<string> vStatus, List<string> vSSource, List<string> vBurial, List<string> vBSource, List<double> vdcc) {
            newPipe.m_PipeInformation = new EPipeLine.PipeInformation[newPipe.m_vPoints_cm.Count];
            for (int i = 0; i < newPipe.m_vPoints_cm.Count; i++) {
                newPipe.m_PipeInformation[i] = new EPipeLine.PipeInformation();
                newPipe.m_PipeInformation[i].m_sQuality = GetStatus(vStatus[i]);
                newPipe.m_PipeInformation[i].m_bUserQuality = UserDefined(vSSource[i]);
                newPipe.m_PipeInformation[i].m_sBurialStatus = vBurial[i];
                newPipe.m_PipeInformation[i].m_sBurialSource = vBSource[i];
                newPipe.m_PipeInformation[i].dcc = vdcc[i];
            }
        }

        /// <summary>
        /// The KP range is the smallest and largest KP read, so rows need not be in KP order.
        /// </summary>
        private static void PipeSettings(EPipeLine newPipe, double dMinKp, double dMaxKp, CultureInfo ci) {
            newPipe.m_minKP = dMinKp;
            newPipe.m_maxKP = dMaxKp;
        }

        /// <summary>
        /// Applies the distance header line to the pipe and the column header to the flag lines.
        /// Delta KP and diameter are read after the colons of tokens 1 and 2; distances, types and
        /// user-defined names are assigned by index.
        /// </summary>
        private static void ParseHeader(string sHeader5, EPipeLine newPipe, EFlagLine[] vFlagLines, string sHeader2, int version) {
            bool bParsed;
            string[] headerWords = sHeader2.Split(' ');
            double dDeltaKP = 0.001;
            double dDiameter = 0.5;
            bParsed = true;

            if (headerWords.Length >= 3) {
                try {
                    // If a token has no colon, indexing the split throws before TryParse runs. The
                    // defaults above then stay in place and bParsed stays true, so they are
                    // applied, while a failed TryParse sets bParsed false and nothing is applied.
                    bParsed &= Double.TryParse(headerWords[1].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dDeltaKP);
                    bParsed &= Double.TryParse(headerWords[2].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dDiameter);
                }
                catch {
                    EMessageBox.ShowError("Error Loading {0}\nWas not possible to parse DeltaKP or Diameter from the header\nDefault values will be used", newPipe.EModel.Name);
                }
            }
            else {
                bParsed = false;
            }

            if (bParsed) {
                newPipe.m_deltaKp = dDeltaKP;
                newPipe.setDiameterGeneral(dDiameter);
                double[] flDist = PassChildFlagDist(headerWords[0]);
                EDigitizedLine.Types[] flTypes = GetChildLineTypes(sHeader5);
                string[] flNamesTypes = GetUserDefinedNames(sHeader5);
                if (vFlagLines != null) {
                    // If the counts disagree, no flag line gets a distance, type or name; they
                    // keep what the EFlagLine constructor set.
                    if (flDist.Length < vFlagLines.Length || flTypes.Length != vFlagLines.Length || flNamesTypes.Length != vFlagLines.Length) {
                        return;
                    }
                    for (int i = 0; i < vFlagLines.Length; i++) {
                        vFlagLines[i].SetDistance(flDist[i]);
                        vFlagLines[i].m_type = flTypes[i];
                        if (vFlagLines[i].m_type == EDigitizedLine.Types.UserDefined) {
                            vFlagLines[i].EModel.Name = flNamesTypes[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for loading: reads the version and chooses the loader. Returns null when the
        /// version cannot be read, a loader returns null or any loader throws.
        /// </summary>
        public static EPipeLine LoadPipeLine(string sFile, ProjectSettings.FlagSettings fs) {
            EPipeLine pipe = null;
            try{
            int nVer = CheckVersion(sFile);
            // -1 means the first line could not be read. Versions other than 1 to 3, including 0
            // and numbers above VERSION_NR, go to the general loader.
            if (nVer != -1) {
                switch (nVer) {
                    case 1:
                    pipe = MakeLinesFromEFF_Ver1(sFile, fs);
                    break;
                    case 2:
                        pipe = NewMakeLinesFromEFF_Ver2(sFile, fs);
                        break;
                    case 3:
                        pipe = NewMakeLinesFromEFF_Ver3(sFile, fs);
                        break;
                    default:
                        pipe = NewMakeLinesFromEFF(sFile, nVer, fs);
                        break;
                }
            }
            } catch (System.Exception e){
                    // Exceptions from any loader, such as malformed headers that break the string
                    // splitting, are shown here; pipe is still null then because the assignment
                    // never completed.
                    EMessageBox.ShowError("LoadPipeLine", e.Message);
            }
            return pipe;
        }

        public EPipeLineSaveLoad() {
        }

        /// <summary>
        /// Intermediate record used only by the version-1 loader to collect one column group before
        /// it becomes the pipe or a flag line.
        /// </summary>
        private class EFFLine {
            public trackedList<EVector3D> m_vPointList_cm;
            public EDigitizedLine.Types m_type;
            public double m_dist;
            public String m_sName;
            public int m_nColor;
            public EPolyline3D m_polyline = new EPolyline3D();

            /// <summary>
            /// Builds a flag line owned by pipe with every point marked clean and this record's
            /// type, colour, name and distance.
            /// </summary>
            public EFlagLine ToFlagLine(EPipeLine pipe) {
                List<bool> vDirty = new List<bool>();
                for (int i = 0; i < m_vPointList_cm.Count; i++) {
                    vDirty.Add(false);
                }
                // The new flag line takes this record's polyline object itself, while its points
                // go into a new trackedList built from the stored one.
                EFlagLine retVal = new EFlagLine(pipe) {
                    m_vPointList_cm = new trackedList<EVector3D>(m_vPointList_cm, "flagline"),
                    m_vDirtyPointList = vDirty,
                    m_type = this.m_type,
                    m_polyline = this.m_polyline,
                    m_nColor = this.m_nColor,
                    EModel = { Name = this.m_sName }
                };
                retVal.SetDistance(m_dist);
                return retVal;
            }
        }
    }
}
