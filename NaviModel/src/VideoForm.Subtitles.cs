/*
 * Records dashboard widget values into an SSA/ASS-style subtitle file while a video is recorded,
 * and parses such files back for playback. WriteSubtitleFile keeps one appending StreamWriter.
 * Each CompileAndWrite call turns the overlay's recorded widgets into one Dialogue line covering
 * the time since its previous call, and the first such call writes the script, style and event
 * headers before it. Widget fields are escaped so commas and empty values survive the comma split
 * done by ReadSubtitleFile, which returns the decoded widget fields and the start times as two
 * index-aligned lists. Close must be called so buffered lines reach the file and the writer is
 * released.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
 
using SelroNor;
using Alvetro.Utils;
using System.Threading;
using System.Drawing.Imaging;
using System.Drawing;
using MetadataExtractor.Formats.QuickTime;

namespace NaviModel
{
    internal class WriteSubtitleFile
    {
        /// <summary>
        /// Set by the constructor and cleared after the first entry, so the headers are written
        /// once per instance; since the writer appends, a new instance on an existing path appends
        /// a second set of headers.
        /// </summary>
        public bool addSubtitleHeader;
        string path;
        System.IO.StreamWriter streamWriter;
        DateTime recordingStart;
        /// <summary>
        /// End time of the previous entry, which becomes the start of the next one; the default
        /// value is zero, so the first entry starts at 00:00:00.00.
        /// </summary>
        SubtitleTime previousTimer; 

        public WriteSubtitleFile(string path)
        {
            // The clock starts at construction, so entry times are relative to when this object
            // was created, not to the first write.
            recordingStart = DateTime.Now;
            previousTimer = new SubtitleTime();
            addSubtitleHeader = true;
            this.path = path;
            string startDir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(startDir) && !Directory.Exists(startDir))//make sure directory exists
                Directory.CreateDirectory(startDir);
            // Opened in append mode, so lines already at this path are kept and new ones follow
            // them.
            streamWriter = new System.IO.StreamWriter(path, true);
        }

        public void CompileAndWrite(OverlayDashboard od)
        {
            // Elapsed ticks since construction, which the SubtitleTime constructor treats as
            // ticks; e.g. 3.5 s later this is 35,000,000 ticks, printed as 00:00:03.50.
            SubtitleTime st = new SubtitleTime(Math.Abs(DateTime.Now.Ticks-recordingStart.Ticks));
            string _previousTime = previousTimer.getTimeString();
            string _nowTime = st.getTimeString();
            List<string> widgets = new List<string>();
            List<string[]> columnData = new List<string[]>();
            
            //check if this overlay cotains data
            if(od.GetDrawInfo() == null)
                return;


            //Collect data on all widgets children to this widget
            foreach (BaseWidget widget in od.m_Children)
            {
                // Every recorded widget is encoded into the event's widget field; widgets flagged
                // for outside media players also add a name/value pair to the readable text after
                // the last comma.
                if (widget.shouldBeRecorded)
                {
                    if(widget.ForOutsideSourcesMediePlayer())                 
                            columnData.Add(new string[] { widget.EModel.Name, widget.GetValue()});


                    string buf = CompileWidgetData(widget);
                    widgets.Add(buf);
                }     
            }
            // The draw info is kept with the entry because the header's font comes from it.
            DataToBeWrittenToFile data = new DataToBeWrittenToFile(_previousTime, _nowTime, columnData, widgets, od.GetDrawInfo());
            
            if(addSubtitleHeader)
            {
                // The font of the first written entry sets the style for the whole file.
                AddFileHeader(data.di.f1.Name, (float)data.di.f1.Height);
                addSubtitleHeader = false;
            }
            WriteToFile(data);
            // Updated only after a write; an early return for missing draw info keeps the old
            // value, so the next entry's span also covers the skipped call.
            previousTimer = st;
        }

        void AddFileHeader(string Fontname, float Fontsize)
        {
            // Script Info block; its title is the directory that holds the subtitle file.
            string SAS = @"[Script Info]
Title: " + Path.GetDirectoryName(path) + @" 
Original Script: 
Update Details: 
Script Type: v4.00+ 
Collisions: Normal 
PlayResY: 0
PlayDepth: 0 
Timer: 100.0000 
Wrap Style: 0 
";
            streamWriter.WriteLine(SAS + "\n");
             

            Int32 color = 16777215;
            // The style size is the draw font height divided by 1.5, e.g. a height of 18 gives 12.
            double fontSize = Fontsize/1.5;

            
            string v4Header = @"[V4 Styles]
(Format:""Style:Name,Fontname,Fontsize,PrimaryColour,SecondaryColour,OutlineColor,BackColour,Bold,Italic,BorderStyle,Outline,Shadow,Alignment,MarginL,MarginR,MarginV,AlphaLevel,Encoding"")
";
            // The same colour value fills all three colour fields; replacing ',' with '.' keeps a
            // culture that writes 12,5 from adding an extra comma-separated field to the style
            // line.
            v4Header += @"Style:Default,"+Fontname+ "," + fontSize.ToString().Replace(',', '.') + "," + color.ToString()+ "," + color.ToString() + "," + color.ToString() + @",0,0,0,1,1,0,0,20,0,0,0,0";
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))//make sure directory exists
                    Directory.CreateDirectory(dir);

                if (!File.Exists(path))
                {
                    using (var tempFile = File.Create(path)) 
                    {
                        //close the file because idc
                    }
                }

                streamWriter.WriteLine(v4Header + "\n\n");

                // This format line starts with "Dialogue:Layers", not "Dialogue:1", so ReadFile
                // does not take it for an entry.
                string events = @"[Events]
(Format:""Dialogue:Layers,Start,End,Style,FullWidgetInfo,MarginL,MarginR,MarginV,Alignment,Text"")";
                streamWriter.WriteLine(events + "\n");
            }
            catch (Exception err)
            {
                // Header errors are reported through the alert center and not rethrown; the caller
                // still clears addSubtitleHeader and goes on writing entries.
                Alvetro.Common.AlertCenter.AlertAbout.Error("ERR23199", err.ToString());
            }
        }
        /// <summary>
        /// Pads ToBeBuffed with spaces until its pixel width reaches that of Comparison: the loop
        /// measures only the padding and stops once padding plus original width is at least the
        /// target, so it may overshoot by under one space, and nothing is added if the original is
        /// already as wide.
        /// </summary>
        string AddToStingLength(string ToBeBuffed, string Comparison, Font Font)
        {
            int C_SIZE = TextRenderer.MeasureText(ToBeBuffed, Font).Width;
            int G_SIZE = TextRenderer.MeasureText(Comparison, Font).Width;

            string builder = "";
            int buf = 0;
            while (buf + C_SIZE < G_SIZE)
            {
                builder = builder + " ";
                buf = TextRenderer.MeasureText(builder, Font).Width;
            }
            return ToBeBuffed + builder;
        }
        /// <summary>
        /// Encodes a widget as six fields joined by the ASS line break \N: type name, model name,
        /// horizontal and vertical alignment, value and GUID. Commas become "¤¤" because ReadFile
        /// splits each Dialogue line on commas, and an empty value or blank name becomes "£&amp;"
        /// so ReadFile's removal of empty entries cannot drop a field and shift the rest. A null
        /// value gives an empty string.
        /// </summary>
        string CompileWidgetData(BaseWidget widget)
        {
            string wv = widget.GetValue();
            String EModelName;
            if (wv == null)
                return "";

            wv = wv.Replace(",", "¤¤");
            if (wv == "")
                wv = "£&";
            EModelName = widget.EModel.Name;
            EModelName = EModelName.Replace(",", "¤¤");
            if (EModelName.All(x => x == ' '))
                EModelName = "£&";
            return widget.GetType().Name + "\\N" + EModelName + "\\N" + widget.alignH.ToString()+"\\N"+widget.alignV.ToString() + "\\N"+ wv + "\\N"+widget.GUID.ToString();
        }

        /// <summary>
        /// Builds one event line in which field 1 is the start, field 2 the end, field 4 the joined
        /// widgets and field 9 the readable text, with fields 5 to 8 left empty; nothing is written
        /// if the file no longer exists.
        /// </summary>
        void WriteToFile(DataToBeWrittenToFile SubtitleInfo)
        {
            //the file must exist before writing
            if (!File.Exists(path))
                return;

            string vlcInfo = "";

            foreach (string[] str in SubtitleInfo.vlcValue)
            {
                // Arrays compare by reference, so the separator goes before every pair except the
                // list's first element.
                if (!SubtitleInfo.vlcValue[0].Equals(str))
                    vlcInfo = vlcInfo + "  |  ";

                // A pair with an empty name shows only its value: {"", "12"} gives "12", while
                // {"Speed", "12"} gives "Speed: 12".
                vlcInfo = vlcInfo + (str[0] == "" ? str[1] : str[0] + ": " + str[1]);
            }

            string line = "Dialogue:1," + SubtitleInfo.timeStart + "," +
                SubtitleInfo.timeStop + "," + 
                "Default," +
                SubtitleInfo.widgetValues + ",,,,,"+ vlcInfo;
            // The extra newline leaves a blank line between entries, which ReadFile discards as an
            // empty entry.
            streamWriter.WriteLine(line + "\n");
        }

        public void Close()
        {
            streamWriter.Close();
        }
    }

    //Used to display the values in the MediaPlayer
    internal class ReadSubtitleFile
    {
        /// <summary>
        /// False until a subtitle file is found and read; a later call that finds no file sets it
        /// false but leaves the earlier parsed lists in place.
        /// </summary>
        bool isAvailable;
        string subtitleFilePath = "";

        /// <summary>
        /// Entries are kept in file order and are index-aligned with subtitleStartTimes; nothing
        /// reorders them by time.
        /// </summary>
        List<SubtitleLabelsAndValues> sortedSubtitleData = new List<SubtitleLabelsAndValues>();
        List<TimeSpan> subtitleStartTimes = new List<TimeSpan>();

        public ReadSubtitleFile()
        {}

        public void AddSubtitleFile(string path, string fileType)
        {
            // Looks beside the video for a file with the same base name; fileType is appended as
            // given, so it must include the dot, e.g. C:\v\run1.mpg with ".ass" gives
            // C:\v\run1.ass.
            subtitleFilePath = Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path) + fileType;
            if (File.Exists(subtitleFilePath))
            {
                ReadFile(subtitleFilePath);
                isAvailable = true;
            }
            else
                isAvailable = false;
        }

        void ReadFile(string subtitlePath)
        {
            string subtitleRead = File.ReadAllText(subtitlePath);
            subtitleStartTimes = new List<TimeSpan>();
            // Splitting on \n with empty entries removed skips the blank lines WriteToFile puts
            // between events.
            List<string> fileContents = new List<string>(subtitleRead.Split(new [] { "\n" }, StringSplitOptions.RemoveEmptyEntries));

            List<SubtitleLabelsAndValues> widgetOutputs = new List<SubtitleLabelsAndValues>();

            //struct which stores data in a manner easily accesible for the MediaPlayers
            for (int i = 0; i < fileContents.Count; i++)
            {
                //read all relevant final lines into a list
                if (fileContents[i].Contains("Dialogue:1"))
                {//split given lines

                    // Indexes follow WriteToFile's layout: 1 is the start time, 2 the end time and
                    // 4 the two-space-separated widget records.
                    System.Collections.Generic.List<string> tempReadSubtitle = new System.Collections.Generic.List<string>(fileContents[i].Split(','));
                    // tempReadSubtitle [4] stores the informatino about the widgets which was visibile(if any)
                    //fill instance of struct
                    SubtitleLabelsAndValues tempSubData = new SubtitleLabelsAndValues();
                    if (tempReadSubtitle[4] != null || tempReadSubtitle[4] != "")
                    {
                        List<string[]> widgetInfo = new List<string[]>();

                        var widgets = new List<string>(tempReadSubtitle[4].Split(new [] { "  " }, StringSplitOptions.RemoveEmptyEntries));

                        foreach (var widget in widgets)
                        {
                            // Each record splits back into its \N fields, and the escapes are
                            // undone only afterwards, so a restored comma or an emptied value
                            // cannot change the field count.
                            string[] widgetData = widget.Split(new[] { "\\N" }, StringSplitOptions.RemoveEmptyEntries);
                            for (int w = 0; w < widgetData.Length; w++)
                            {
                                widgetData[w] = widgetData[w].Replace("¤¤", ",");
                                widgetData[w] = widgetData[w].Replace("£&", "");
                            }

                            widgetInfo.Add(widgetData);
                        }
                        tempSubData.widgetInfo = widgetInfo;
                    }
                    // TimeSpan.Parse reads the hh:mm:ss.ff strings; a malformed time throws out of
                    // ReadFile and AddSubtitleFile before isAvailable is set.
                    tempSubData.endTime = TimeSpan.Parse(tempReadSubtitle[2]);
                    widgetOutputs.Add(tempSubData);

                    // Stored at the same index as the entry just added to widgetOutputs.
                    subtitleStartTimes.Add(TimeSpan.Parse(tempReadSubtitle[1]));
                }
            }
            sortedSubtitleData = widgetOutputs;
        }
        public bool IsSubtitleAvailable()
        {
            return isAvailable;
        }

        public List<SubtitleLabelsAndValues> GetSortedSubtitleData()
        {
            return sortedSubtitleData;
        }
        public List<TimeSpan> GetSubtitleStartTimes()
        {
            return subtitleStartTimes;
        }
    }
    /// <summary>
    /// Wraps a TimeSpan built from a tick count; the default value stands for zero elapsed time.
    /// </summary>
    struct SubtitleTime
    {
        public TimeSpan ts;
        public SubtitleTime(long ms)
        {
            ts = TimeSpan.FromTicks(ms);
        }

        public string getTimeString()
            {
            // Two-digit hours, minutes, seconds and hundredths, e.g. 65.25 s gives 00:01:05.25;
            // days are not printed, so times past 24 hours wrap.
            return String.Format("{0:hh\\:mm\\:ss\\.ff}", ts).Replace(',',':');
        }
    }
    /// <summary>
    /// One entry's values; widgetValues is each encoded widget followed by two spaces, e.g. "A" and
    /// "B" give "A  B  ", the separator ReadFile splits on.
    /// </summary>
    struct DataToBeWrittenToFile
    {
        public string timeStart;
        public string timeStop;
        public List<string[]> vlcValue;
        public string widgetValues;

        public DrawInfo di;
        public Font font;
        public DataToBeWrittenToFile(string timeStart, string timeStop, List<string[]> vlcValue, List<string> widgetInfo, DrawInfo di)
        {
            this.timeStart = timeStart;
            this.timeStop = timeStop;
            this.vlcValue = vlcValue;
            this.di = di;
            // Built from the draw info's first font, using its height as the em size.
            font = new Font(di.f1.Name, (float)di.f1.Height);
            widgetValues = "";
            if (widgetInfo != null || widgetInfo.Count != 0)
                foreach (string str in widgetInfo)
                {
                    widgetValues = widgetValues + str + "  ";
                }
        }
    }
    /// <summary>
    /// One parsed event: its end time and, per widget, the decoded fields in CompileWidgetData's
    /// order.
    /// </summary>
    class SubtitleLabelsAndValues
    {
        public TimeSpan endTime;
        public List<string[]> widgetInfo = new List<string[]>();

    }
}
