using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Alvetro.MGeodesy;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using System.ComponentModel;
using System.Linq;
using Alvetro.Common.Utils;

namespace Alvetro.Utils
{
    /// <summary>
    /// Good base class for all kinds of import templates.
    /// </summary>
    public partial class EImportTemplate:ESerializable
    {
        public ImportResult result;

        #region Standard variables
        public string m_sSeparators = ";,";
        string m_beginUnion = "\"", m_endUnion = "\"";
        public bool m_bSpace = true;
        public bool m_bTab = true;

        string m_sExtension = "";

        [Category("File")]
        public int HeaderLines
        {
            get { return m_headerLines; }
            set { m_headerLines = value; }
        }
        #endregion
        /// <summary>
        /// Define for which extensions this template should be used as the default importer. All files droped into NaviModel with this extension will use this template
        /// </summary>
        [Category("File")]
        [Description("Define for which extensions this template should be used as the default importer. All files droped into NaviModel with this extension will use this template")]
        public string FileExtension
        { get { return m_sExtension; } set { m_sExtension = value; } }

        [Category("Separators")]
        public string BeginUnion
        {
            get { return m_beginUnion; }
            set { m_beginUnion = value; }
        }

        [Category("Separators")]
        public string EndUnion
        {
            get { return m_endUnion; }
            set { m_endUnion = value; }
        }

        #region Standard stuff

        /// <summary>
        /// Characters that separates columns. All thease characters will be used besides tab is selected and space is selected.
        /// </summary>
        [Category("Separators")]
        public string Characters
        {
            get { return m_sSeparators; }
            set { m_sSeparators = value; }
        }

        /// <summary>
        /// if true the space character " " will also be recognized as a column separator.
        /// </summary>
        [Category("Separators")]
        public bool Space
        {
            get { return m_bSpace; }
            set { m_bSpace = value; }
        }

        /// <summary>
        /// If true the tab character will also be recognized as a column separator.
        /// </summary>
        [Category("Separators")]
        public bool Tab
        {
            get { return m_bTab; }
            set { m_bTab = value; }
        }
        

        protected SourceTransform _sourceTransform = new SourceTransform(1.0, 1.0, 1.0);

        private UnitScheme us;
        private int m_headerLines;

        /// <summary>
        /// Without a unit scheme the global instance is used, so unit conversions in the parse
        /// methods always have a scheme to work with.
        /// </summary>
        public EImportTemplate(UnitScheme us = null)
        {
            if (us != null)
            {
                this.us = us;
            }
            else
            {
                this.us = GlobalUnitScheme.instance;
            }
        }

        /// <summary>
        /// split a string into pieces. Posible column serprators.
        /// </summary>
        /// <param name="sLine"></param>
        /// <returns></returns>
        public string[] SplitLine(string sLine)
        {
            // A null line gives null rather than an empty array. Callers must check for null
            // before indexing.
            if (sLine == null)
                return null;
            // Outer whitespace is trimmed first, so leading or trailing spaces and tabs never
            // create empty edge columns.
            StringBuilder sb = new StringBuilder(sLine.Trim());
            int i = 0;
            List<string> v = new List<string>();
            string vitem = "";
            int iUnion = 0;

            // The list starts with an empty item, so real columns begin at index 1. "a;b" splits
            // into ["", "a", "b"], which lets column commands use 1-based numbers. CommandToIndex
            // depends on this and never returns 0.
            v.Add(vitem);

            // Tab counts as an ordinary separator. Space is handled separately below because runs
            // of spaces must collapse into one break.
            string tabspacecmd = m_sSeparators;
            if (m_bTab)
                tabspacecmd += "\t";

            while (i < sb.Length)
            {
                // thease characters can occur in one whole column element... test
                if (iUnion > 0)
                {
                    if (m_endUnion.IndexOf(sb[i]) > -1)
                        iUnion--;
                    else if (m_beginUnion.IndexOf(sb[i]) > -1)
                        iUnion++;
                    else
                    { }
                }
                else
                {
                    if (m_bSpace && sb[i] == ' ')
                    {
                        //vi har ikke lagt til noe i listen.. bare fotsetter til neste plass...
                        if (vitem.Length == 0)
                        {
                            i++;
                            continue;
                        }

                        //vi har lagt noe inn i listen og de andre er separatorer... da skal vi legge til ny vitem i listen
                        v.Add(vitem);
                        vitem = "";

                        i++; //en separator er lagt inn her..

                        continue;
                    }

                    // Unlike a space, every listed separator character closes a column even when
                    // it is empty. "a;;b" gives ["", "a", "", "b"].
                    if (tabspacecmd.IndexOf(sb[i]) > -1)
                    {
                        v.Add(vitem);
                        vitem = "";
                        i++;
                        continue;
                    }

                    if (m_beginUnion.IndexOf(sb[i]) > -1)
                    {
                        iUnion++;
                    }
                }

                //Noe annet enn separator og begin end union (like characters)
                vitem += sb[i].ToString();
                i++;
                continue;
            }
            // The last column is added after the loop because no separator follows it. An empty
            // line still gives ["", ""].
            v.Add(vitem);

            //trim
            for (int j = 0; j < v.Count; j++)
                v[j] = v[j].Trim();

            return v.ToArray();
        }

        /// <summary>
        /// tries to parse the value that is refered by an index (for example {3}).
        /// if not succefull, the defVal is returned
        /// </summary>
        public bool ParseInt(string[] aColumns, string index, out int n, int defVal)
        {
            n = defVal;

            // The index command may also carry bracket operations, for example "{3}[*10]". They
            // are applied after parsing.
            int i = CommandToIndex(aColumns, index);
            if (i < 0)
                return false;

            if (i >= aColumns.Length)
                return false;

            bool bRessult = int.TryParse(aColumns[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n);

            bool bSucces;
            // Operations run even if the integer parse failed. An overwrite command such as "[5]"
            // still yields 5 and counts as success. The double result is truncated toward zero by
            // the cast.
            n = (int)ValueAndCommandToNumber(n, index, out bSucces);

            // This is true if either the text parsed or any bracket operation applied.
            return bRessult | bSucces;


        }
        /// <summary>
        /// tries to parse the value that is refered by an index (for example {3}).
        /// if not succefull, the defVal is returned
        /// </summary>
        public bool ParseString(string[] aColumns, string index, out string s, string defVal)
        {
            s = defVal;

            int i = CommandToIndex(aColumns, index);
            if (i < 0)
                return false;

            if (i >= aColumns.Length)
                return false;

            s = aColumns[i];

            return true;

        }


        /// <summary>
        /// Parses a datetime 
        /// </summary>
        /// <param name="aColumns"></param>
        /// <param name="index"></param>
        /// <param name="d"></param>
        /// <param name="sDateTimeFormat"></param>
        /// <returns></returns>
        public bool ParseDate(string[] aColumns, string index, out DateTime d, DateTime defVal, string sDateTimeFormat=null)
        {
            d = defVal;
            int i = CommandToIndex(aColumns, index);
            if (i < 0)
                return false;

            if (i >= aColumns.Length)
                return false;

            // A format can be embedded in the index command after "[datetime". An explicit
            // sDateTimeFormat argument takes priority over it.
            string sDateStyle = CommandToDateStyle(index);
            if(!String.IsNullOrEmpty(sDateTimeFormat))
                sDateStyle = sDateTimeFormat;

            try
            {
                // With no format, the current culture's date rules apply, not the invariant
                // culture used elsewhere.
                if (sDateStyle != "")
                {

                    d = DateTime.ParseExact(aColumns[i], sDateStyle, CultureInfo.InvariantCulture);

                }
                else
                {
                    d = DateTime.Parse(aColumns[i]);
                }
            }
            catch
            {
                return false;
            }
            return true;

        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="aColumns"></param>
        /// <param name="timeColumn"></param>
        /// <param name="timeFormat"></param>
        /// <param name="dateColumn"></param>
        /// <param name="dateFormat"></param>
        /// <param name="dt">The datetime that is output monoton incremental if not possible to parse a time (example 2017 May 10 00:00:00)</param>
        /// <returns>True if datetime is found and valid</returns>
        public bool parseDateTime(string[] aColumns, string timeColumn, string timeFormat, string dateColumn, string dateFormat, ref DateTime dt)
        {
            try
            {
                // Null formats are treated as empty, so the checks below compare against "" only.
                timeFormat=timeFormat?.Trim()??"";
                dateFormat=dateFormat?.Trim()??"";
                bool a=timeColumn!="";
                bool b=dateColumn!="";
                // When both columns are given with no formats, only the digits of the date and the
                // time are joined and parsed leniently. "2017-05-10" and "12:30:00" become
                // "20170510123000". A result of DateTime.MinValue from the parser means failure.
                if(a&&b&&timeFormat==""&&dateFormat=="")
                {
                    int timeIndex=CommandToIndex(aColumns, timeColumn);
                    int dateIndex=CommandToIndex(aColumns, dateColumn);
                    if(aColumns.fitsIndex(timeIndex)&&aColumns.fitsIndex(dateIndex))
                    {
                        string timestring=Geometry.getDigits(aColumns[dateIndex])+Geometry.getDigits(aColumns[timeIndex]);
                        DateTime DateAndTime=EUtil.parseTimeForgiving(timestring);
                        if(DateAndTime==DateTime.MinValue) return false;
                        dt=DateAndTime;
                        return true;
                    }
                    else
                        return false;
                }
                int year=-1;
                int month=-1;
                int day=-1;
                int hour=-1;
                int minute=-1;
                int second=-1;
                // -1 marks a field that was not found, so timeisok rejects incomplete values.
                // fraction starts at 0, so a missing sub-second part is allowed.
                int fraction=0;

                int timeIndex0=CommandToIndex(aColumns, timeColumn);
                if(0<=timeIndex0&&timeIndex0<aColumns.Length)
                    ParsingTool.extractTime(aColumns[timeIndex0], timeFormat,ref year ,ref month ,ref day ,ref hour ,ref minute ,ref second ,ref fraction );
                int dateIndex0=CommandToIndex(aColumns, dateColumn);
                if(0<=dateIndex0&&dateIndex0<aColumns.Length)
                {
                    // The date column is authoritative for year, month and day. Any date parts
                    // picked up from the time column are discarded, while hour, minute, second and
                    // fraction from the time column are kept.
                    year=-1;
                    month=-1;
                    day=-1;
                    ParsingTool.extractTime(aColumns[dateIndex0], dateFormat,ref year ,ref month ,ref day ,ref hour ,ref minute ,ref second ,ref fraction );
                }
                else
                {
                    // If dateColumn does not point at a column, its own digits are read as a
                    // literal date in year-month-day order. "2017-05-10" gives 20170510, which
                    // splits into day 10, month 5 and year 2017. Any other digit count leaves the
                    // date fields at -1.
                    StringBuilder sb=new StringBuilder();
                    for(int i=0;i<dateColumn.Length;i++)
                    {
                        char c=dateColumn[i];
                        if('0'<=c&&c<='9')
                            sb.Append(c);
                    }
                    int datevalue;
                    if(sb.Length==8&&int.TryParse(sb.ToString(),out datevalue))
                    {
                        day=datevalue%100;
                        datevalue/=100;

                        month=datevalue%100;
                        datevalue/=100;

                        year=datevalue;
                    }
                }

                // timeisok only checks ranges per field, so a day such as 31 in a 30-day month
                // passes. The constructor then throws, and the catch below turns that into a false
                // result.
                if(timeisok(year, month, day, hour, minute, second, fraction))
                {
                    // fraction is passed as the millisecond argument.
                    dt=new DateTime(year,month,day,hour,minute,second,fraction);
                    return true;
                }
            }
            catch(Exception)
            {
            }
            // Every failure path resets dt to MinValue, even though it is a ref parameter, so the
            // caller's previous value is lost.
            dt=DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Parses a coordinate pair (E/N) from a column list. If geodesy==null then decimal longitude and latitude is expected. Output value is in meter UTM33N.
        /// </summary>
        /// <param name="aColumns"></param>
        /// <param name="indexE"></param>
        /// <param name="indexN"></param>
        /// <param name="geo"></param>
        /// <returns></returns>
        public bool ParseEN(string[] aColumns, string indexE, string indexN, out double easting_m, out double northing_m, SimpleGeodesy geo = null)
        {
            easting_m=0;
            northing_m=0;
            //om geo==null så kommer geo=LonLat med dobble værdier
            //men da skal det ikke gjøress mere
            if(geo==null)
            {
                if(!ParseDoubleWithXYUnit(aColumns, indexE, out easting_m, double.NaN))
                    return false;
                if(!ParseDoubleWithXYUnit(aColumns, indexN, out northing_m, double.NaN))
                    return false;

                return true;
            }

            //get index,if fail return false
            int i=CommandToIndex(aColumns, indexE);
            int ii=CommandToIndex(aColumns, indexN);
            if(i<0||i>=aColumns.Length)
                return false;
            if(ii<0||ii>=aColumns.Length)
                return false;

            //parsing the geodnice command, fail to false if parsing fails
            string slon=aColumns[i];
            string slat=aColumns[ii];
            // Degree-minute-second text is converted to decimal degrees here. NaN means the text
            // could not be read.
            double lon=LocalGeometry.parseDegreesMinutesSeconds_deg(slon);
            if(double.IsNaN(lon))
                return false;

            double lat=LocalGeometry.parseDegreesMinutesSeconds_deg(slat);
            if(double.IsNaN(lat))
                return false;

            //parse the command typed in the setup.
            bool succes1,succes2;
            double zone33_gridlon, zone33_gridlat;//resulting value calculated by slon/lon and [/1000]-commans
            // Bracket operations in the index commands act on the value in degrees, before
            // projection. For example "[+0.5]" shifts longitude by half a degree.
            zone33_gridlon=ValueAndCommandToNumber(lon, indexE, out succes1);
            zone33_gridlat=ValueAndCommandToNumber(lat, indexN, out succes2);

            //hvis tallverdien endres pga kommandoer der hakparantes [..] så bruk den..
            if(succes1)
                lon=zone33_gridlon;
            if(succes2)
                lat=zone33_gridlat;

            //mkae the conversion lon->easting, lat->northing
            EVector2D UTM33NgridPos=geo.LonLat2EN_m(new EVector2D(lon, lat));
            easting_m=UTM33NgridPos.x;
            northing_m=UTM33NgridPos.y;
            return true;
        }

        /// <summary>
        /// same as ParseDble except that the input unit is XY unit.
        /// Output will be in meter.
        /// </summary>
        public bool ParseDoubleWithXYUnit(string[] aColumns, string index, out double d_m, double defVal_m)
        {
            d_m = defVal_m;
            double d_in_XYunit;
            // The default is returned as given, without unit conversion, when parsing fails.
            if(ParseDouble(aColumns,index,out d_in_XYunit,defVal_m))
            {
                d_m=us.GetXYValueInMeter(d_in_XYunit);
                return true;
            }
            return false;
        }

        /// <summary>
        /// same as ParseDble except that the input unit is Z unit.
        /// Output will be in meter.
        /// </summary>
        public bool ParseDoubleWithZUnit(string[] aColumns, string index, out double d_m, double defVal_m)
        {
            d_m=defVal_m;
            double d_in_Zunit;
            if(ParseDouble(aColumns, index, out d_in_Zunit, defVal_m))
            {
                d_m=us.GetZValueInMeter(d_in_Zunit);
                return true;
            }
            return false;
        }

        /// <summary>
        /// same as ParseDble except that the input unit is KP unit.
        /// Output will be in KP.
        /// </summary>
        public bool ParseDoubleWithKPUnit(string[] aColumns, string index, out double d_km, double defVal_km)
        {
            d_km = defVal_km;
            double dValue;
            if (ParseDouble(aColumns, index, out dValue, defVal_km))
            {
                // The value is converted through the unit scheme's KP rule.
                d_km = us.GetKPValueInKP(dValue);
                return true;
            }
            return false;
        }
        /// <summary>
        /// tries to parse the value that is refered by an index (for example {3}).
        /// if not succefull, the defVal is returned
        /// </summary>
        public bool ParseDouble(string[] aColumns, string index, out double d, double defVal)
        {
            // An index starting with "[" supplies a literal value instead of a column, and the
            // rest of the command is kept in index for the operations. "[12.5][*2]" gives 12.5 * 2
            // = 25.
            string scolumn=getCellString(ref index, aColumns); 
            if(scolumn==null)
            {
                d=defVal;
                return false;
            }
            // Commas are treated as decimal points, so "1,5" reads as 1.5. A value that uses a
            // comma as a thousands separator will not parse as intended.
            scolumn=scolumn.Replace(',','.');

            bool bResult = double.TryParse(scolumn, NumberStyles.Float, CultureInfo.InvariantCulture, out d);

            if (bResult)
            {
                bool bSucces;//de blir ikke sjekket noe sted
                // Unlike the other overload, operations run only after a successful parse, and
                // their success flag does not affect the result.
                d = ValueAndCommandToNumber(d, index, out bSucces);

                return true;
            }
            else
            {
                d = defVal;
                return false;
            }

        }

        /// <summary>
        /// tries to parse the value that is refered by an index (for example {3}).
        /// if not succefull, the defVal is returned
        /// </summary>
        public bool ParseDouble(string[] aColumns, string index, out double d,out int decimals, double defVal)
        {
            decimals = -1;
            d = defVal;

            //replace all "," with "." before attempting to parse any numbers
            aColumns = aColumns.Select(x => x.Replace(',','.')).ToArray();

            int i=CommandToIndex(aColumns,index);

            if(0>i) return false;
            if(i>=aColumns.Length) return false;

            // decimals counts the digits after the first point: "12.345" gives 3. With no point,
            // or a leading point as in ".5", it stays -1.
            int ii=aColumns[i].IndexOf('.');
            if(ii>0)
                decimals=aColumns[i].Length-ii-1;

            // The parse result is not checked before operations run. An overwrite command can
            // therefore supply the value even when the column is not numeric.
            bool bResult=double.TryParse(aColumns[i],NumberStyles.Float,CultureInfo.InvariantCulture,out d);

            bool bSucces;
            d=ValueAndCommandToNumber(d, index, out bSucces);

            return bResult|bSucces;


        }
        #endregion

        #region Static convertion functions.

        /// <summary>
        /// Converting columnlist index command into an index in the splitetted string[]. For example, ReportColumn=3 will be converted into index 2
        /// Usefull commands are {last column} and number,number,number... such as 0,0,{auto} which will give the first found index that returns parseable input. {last number} will return the last number in the list.
        /// </summary>
        /// <param name="sCommand"></param>
        /// <returns></returns>
        public static int CommandToIndex(string[] aColumns, string sCommand)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;

            bool bReturn = false;
            // iret accumulates a numeric prefix, a column number and search results. The final
            // value must lie between 1 and the column count minus 1.
            int iret = 0; //begin on index 1..

            if (sCommand == null) return -1;
            if (sCommand == "") return -1;

            // A plain integer command is the column number itself. "3" refers to the third real
            // column, which is array index 3 because of the leading empty item.
            if (!bReturn)
                bReturn = int.TryParse(sCommand, NumberStyles.Integer, ci, out iret);

            if (!bReturn) //its an direct index to aColumns[iret] (such as {3})
            {

                int iBigCmd;
                int iSmallCmd;

                iBigCmd = sCommand.IndexOf("{");
                iSmallCmd = sCommand.IndexOf("[");

                if (iBigCmd == -1) iBigCmd = int.MaxValue;
                if (iSmallCmd == -1) iSmallCmd = int.MaxValue;

                int iMin = Math.Min(iBigCmd, iSmallCmd);


                // Digits before the first "{" or "[" are an offset added to whatever the braces
                // resolve to. "2{first number}" gives the first numeric column plus 2.
                if (iMin != int.MaxValue)
                {
                    string scmd = sCommand.Substring(0, iMin);
                    int iOffset = 0;
                    bool b = int.TryParse(scmd, NumberStyles.Integer, ci, out iOffset);
                    if (b)
                        iret += iOffset;
                }

            }


            if (!bReturn)
            {
                // Each pass resolves and removes brace commands until none are left. The 20-pass
                // limit stops the loop when a brace remains that no branch removes.
                for (int iLoop = 0; sCommand.Contains("{") && iLoop < 20; iLoop++)
                {
                    if (sCommand.ToLower().Contains("{last column}"))
                    {
                        // This points to the final column, whatever its content.
                        iret += aColumns.Length - 1;
                        sCommand = sCommand.Replace("{last column}", "");
                        bReturn = true;
                    }

                    if (sCommand.ToLower().Contains("{first string after column") && sCommand.ToLower().Contains("}"))
                    {
                        int i = sCommand.IndexOf("{first string after column") + "{first string after column".Length + 1;
                        int ii = sCommand.IndexOf("}", i);
                        string scmd = sCommand.Substring(i, ii - i);

                        int sm = 0;
                        bReturn = int.TryParse(scmd, out sm);
                        if (bReturn)
                        {
                            // A column counts as a string when it parses neither as an invariant
                            // number nor as a current-culture date. If no column qualifies,
                            // nothing is added.
                            for (int k = sm; k < aColumns.Length; k++)
                            {
                                bReturn = double.TryParse(aColumns[k], NumberStyles.Float, ci, out double dval);
                                bReturn |= DateTime.TryParse(aColumns[k], out DateTime tval);
                                if (!bReturn)
                                {
                                    iret += k;
                                    break;
                                }
                            }

                        }
                        int l = "{first string after column".Length + 1;
                        sCommand = sCommand.Remove(i - l, ii + 1 - (i - l));
                    }

                    if (sCommand.ToLower().Contains("{first string}"))
                    {
                        //try to parse a number for each columns, and at last column.. return it.
                        for (int j = 1; j < aColumns.Length; j++)
                        {
                            bReturn = double.TryParse(aColumns[j], NumberStyles.Float, ci, out double dval);
                            bReturn |= DateTime.TryParse(aColumns[j], out DateTime tval);
                            if (!bReturn)
                            {
                                iret += j;                           
                                break;
                            }
                        }
                        sCommand = sCommand.Replace("{first string}", "");

                    }
                    if (sCommand.ToLower().Contains("{last string}"))
                    {
                        //try to parse a number for each columns, and at last column.. return it.
                        for (int jj = aColumns.Length - 1; jj >= 0; jj--)
                        {
                            bReturn = double.TryParse(aColumns[jj], NumberStyles.Float, ci, out double dval);
                            bReturn |= DateTime.TryParse(aColumns[jj], out DateTime tval);
                            if (!bReturn)
                            {
                                iret += jj;                               
                                break;
                            }
                        }
                        sCommand = sCommand.Replace("{last string}", "");
                    }



                    if (sCommand.ToLower().Contains("{first number after column") && sCommand.ToLower().Contains("}"))
                    {
                        int ii1 = sCommand.IndexOf("{first number after column") + "{first number after column".Length + 1;
                        int ii2 = sCommand.IndexOf("}", ii1);
                        string scmd = sCommand.Substring(ii1, ii2 - ii1);

                        int sm = 0;
                        bReturn = int.TryParse(scmd, out sm);
                        if (bReturn)
                        {
                            // This finds the first column at or after the given index that parses
                            // as an invariant number.
                            for (int j = sm; j < aColumns.Length; j++)
                            {
                                bReturn = double.TryParse(aColumns[j], NumberStyles.Float, ci, out double dval);
                                if (bReturn)
                                {
                                    iret += j;                                    
                                    break;
                                }
                            }

                        }
                        int l = "{first number after column".Length + 1;
                        sCommand = sCommand.Remove(ii1 - l, ii2 + 1 - (ii1 - l)); //remove number signs "{}"
                        
                    }

                    if (sCommand.ToLower().Contains("{first number}"))
                    {
                        //try to parse a number for each columns, and at last column.. return it.
                        for (int j = 0; j < aColumns.Length; j++)
                        {
                            bReturn = double.TryParse(aColumns[j], NumberStyles.Float, ci, out double dval);
                            if (bReturn)
                            {
                                iret += j;                              
                                break;
                            }
                        }
                        sCommand = sCommand.Replace("{first number}", "");
                    }

                    if (sCommand.ToLower().Contains("{last number}"))
                    {
                        //try to parse a number for each columns, and at last column.. return it.
                        for (int jj = aColumns.Length - 1; jj >= 0; jj--)
                        {
                            bReturn = double.TryParse(aColumns[jj], NumberStyles.Float, ci, out double dval);
                            if (bReturn)
                            {
                                iret += jj;                               
                                break;
                            }
                        }
                        sCommand = sCommand.Replace("{last number}", "");
                    }



                    // Any other braces must hold a plain integer, as in "{3}". This branch runs
                    // last, so the named commands above are consumed before their braces could be
                    // mistaken for a number.
                    if (sCommand.ToLower().Contains("{") && sCommand.ToLower().Contains("}"))
                    {
                        int i = sCommand.IndexOf("{") + 1;
                        int ii = sCommand.IndexOf("}");
                        int iValue;
                        bReturn = int.TryParse(sCommand.Substring(i, ii - i), NumberStyles.Float, ci, out iValue);

                        if (bReturn)
                            iret += iValue;

                        sCommand = sCommand.Remove(i - 1, ii - i + 2);
                    }

                }
            }
            // Index 0 is the empty leading item from SplitLine and is never returned. Every
            // failure gives -1.
            if (1 <= iret && iret < aColumns.Length)
                return iret;
            return -1;
        }

        #endregion
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>
        /// Kan være lurt å overskrive i sak det skal opp til bruker å velge type aten
        /// </summary>
        /// <returns></returns>
        public string GetTypeName()
        {
            return null;
        }

        public virtual void Serialize(ESerializer ser)
        {
            // The defaults here match the field initializers, so a template saved with defaults
            // loads with the same behaviour.
            ser.SerializeString(ref m_sSeparators, "Separators", ";,");
            ser.SerializeBool(ref m_bSpace  , "Space", true);
            ser.SerializeBool(ref m_bTab    , "Tab"  , true); 
            ser.SerializeInt(ref m_headerLines, "HeaderLines", 0);
            ser.SerializeString(ref m_sExtension,"Extension","");
        }

        public virtual void GetColumnNames(ColumnList cl)
        {
            // Only properties in the "Columns" category are listed. A DisplayName attribute
            // replaces the property name as the label. The property value must be non-null because
            // ToString is called on it.
            System.Reflection.PropertyInfo[] props=GetType().GetProperties();
            for(int i=0;i<props.Length;i++)
            {
                string s=props[i].Name;
                string scat="";
                object[] aa=props[i].GetCustomAttributes(true);
                for(int j=0;j<aa.Length;j++)
                {
                    var t=aa[j].GetType();
                    if(t==typeof(DisplayNameAttribute))
                        s=((DisplayNameAttribute)aa[j]).DisplayName;
                    if(t==typeof(CategoryAttribute))
                        scat=((CategoryAttribute)aa[j]).Category;
                }

                if(scat=="Columns")
                {
                    string sindex=props[i].GetValue(this).ToString();
                    cl.Add(sindex,s);
                }
            }
        }

        /// <summary>
        /// Each field is checked against its range on its own. Month lengths and leap years are not
        /// checked here.
        /// </summary>
        bool timeisok(int year,int month,int day,int hour,int min,int sec,int ms)
        {
            bool valid=true;
            valid&=0<=year;
            valid&=1<=month&&month<=12;
            valid&=1<=day&&day<=31;
            valid&=0<=hour&&hour<=23;
            valid&=0<=min&&min<=59;
            valid&=0<=sec&&sec<=59;
            valid&=0<=ms&&sec<=999;
            return valid;
        }
        public enum Mani { overwrite, multiply, divide, add, subtract };

        string CommandToDateStyle(string sCommand)
        {
            // The match ignores case, but Replace is case-sensitive, so only the exact lowercase
            // tag is removed from the returned format.
            if (sCommand.ToLower().Contains("[datetime"))
            {
                return sCommand.Replace("[datetime","").Replace("]","");
            }
            else
                return "";
        }

        /// <summary>
        /// benytter kommandoer som  [*1000] for å multilpisere med tallverdier...
        /// </summary>
        /// <param name="sCommand"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        public double ValueAndCommandToNumber(double nValue, string sCommand, out bool bSucces)
        {
            // Operations apply from left to right, so order matters: "[+1][*2]" on 3 gives 8,
            // while "[*2][+1]" gives 7. The 20-step limit stops the loop when a "[" has no closing
            // "]".
            int its = 0;
            bSucces = false;
            while (sCommand.Contains("[") && its < 20)
            {
                //a new structure for such tags. ex [*1000]   [/0.5]  [+15] [~17] [22.5]
                if (sCommand.Contains("[") && sCommand.Contains("]"))
                {
                    Mani m = Mani.overwrite;
                    int istart = sCommand.IndexOf("[") + 1;
                    int iend = sCommand.IndexOf("]");

                    int iTallStart = istart;

                    // A leading operator character selects the operation. Any other first
                    // character means the whole bracket text is a literal value that overwrites
                    // the input, as in "[22.5]", which gives 22.5.
                    char c = sCommand[istart];
                    switch (c)
                    {
                        case '*': m = Mani.multiply; break;
                        case '/': m = Mani.divide; break;
                        case '+': m = Mani.add; break;
                        case '-': m = Mani.subtract; break;
                        default: m = Mani.overwrite; iTallStart--; break;
                    }

                    iTallStart++;

                    double tall;
                    // Text that does not parse as an invariant number leaves the value unchanged.
                    // "[datetime ...]" is one such case, and it is still removed below.
                    bool b = double.TryParse(sCommand.Substring(iTallStart, iend - iTallStart), NumberStyles.Float, CultureInfo.InvariantCulture, out tall);

                    if (b)
                    {
                        switch (m)
                        {
                            case Mani.add: nValue += tall; bSucces = true; break;
                            case Mani.subtract: nValue -= tall; bSucces = true; break;
                            case Mani.multiply: nValue *= tall; bSucces = true; break;
                            // Dividing by zero follows double rules and gives Infinity or NaN, not
                            // an exception.
                            case Mani.divide: nValue /= tall; bSucces = true; break;
                            case Mani.overwrite: nValue = tall; bSucces = true; break;
                        }
                    }
                    // The processed bracket is removed so the next pass sees the following one.
                    sCommand = sCommand.Remove(istart - 1, iend - istart + 2);

                }

                its++;
            }

            return nValue;

        }


        /// <summary>
        /// looks at structure  "[str]" and returns str; example [abc] will return "abc" 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string getCellString(ref string s, string[] aColumns)
        {
            if (s == null)
            {
                return null;
            }


            //check if ther is a bracket [] structure in the input. if there is.. iahihi return the string ithin.
            if (s.StartsWith("[")) //retuner det som står innenfor [], dvs det som er hardkodet
            {
                int i = s.IndexOf("]");
                // A literal with no closing bracket counts as a missing cell.
                if (i == -1)
                    return null;

                string ret = s.Substring(1, i - 1);
                s = s.Substring(i + 1);
                return ret;
            }
            else //finn verdi i én av kolonnene.
            {
                int ii = CommandToIndex(aColumns, s);
                if (0 <= ii && ii < aColumns.Length)
                {
                    return aColumns[ii];
                }
                else
                    return null;
            }
        }

        public virtual void SetTransform(SourceTransform sourceTransform)
        {
            _sourceTransform = sourceTransform;
        }

        public bool HasTransformToApply 
        { 
            get { return ApplyTransform(); }
        }

        /// <summary>
        /// Returns true if any of the scale factors are different from 1.0.
        /// </summary>
        protected bool ApplyTransform()
        {
            // A tolerance is used so that scale factors differing from 1.0 only by rounding still
            // count as no transform.
            var eps = 1e-12;
            // Only the scale factors are checked. Any other part of the transform does not make
            // this true.
            return (Math.Abs(_sourceTransform.xscale-1.0) > eps
                    || Math.Abs(_sourceTransform.yscale-1.0) > eps
                    || Math.Abs(_sourceTransform.zscale-1.0) > eps);
        }
    }
}
