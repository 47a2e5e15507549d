/*
 * Part of EPipeLine: a pass-through window-width property, a lookup from seabed digitized-line
 * types to creation-info lists, and a routine that fills one export column with video-related
 * values. VideoExportStuff matches DataType against "Video" + cd.sSep + vType[n] and then walks
 * track record indices from iBeg to iEnd, appending one string per visited index to cd. Per sample
 * it finds the videos covering the record's time through the project's VideoManager and derives a
 * count, file name, size, duration, time offset, start time or KP value from them. KP columns
 * share the fields lastVideoUsed, lastVideoKpStart and lastVideoKpEnd as a per-column cache and
 * are clamped with the minKP and maxKP fields.
 */
using Alvetro;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;
using Alvetro.MGeodesy;
using Models3D;
using NaviModel.ProjectTree;
using PhotogrammetryUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        /// <summary>
        /// Reads and writes _windowWidth directly, with no range check or side effect.
        /// </summary>
        private int windowWidth
        {
            get { return _windowWidth; }
            set { _windowWidth = value; }
        }

        /// <summary>
        /// Only the four seabed outer/inner types have a list; any other type returns null, so
        /// callers must check for null.
        /// </summary>
        public List<string> getCreationInfo(EDigitizedLine.Types t)
        {
            if (t == EDigitizedLine.Types.LeftSeabedOuter)
                return CreationInfoLO;
            if (t == EDigitizedLine.Types.LeftSeabedInner)
                return CreationInfoLI;
            if (t == EDigitizedLine.Types.RightSeabedInner)
                return CreationInfoRI;
            if (t == EDigitizedLine.Types.RightSeabedOuter)
                return CreationInfoRO;

            return null;
        }

        /**
           @brief Adds video-related export data to a column.

           For every track record from iBeg to iEnd (step ss) one value is added to the column, depending
           on the selected data type.

           @param cd The column receiving the data.
           @param ss Step between track record indices.
           @param iEnd Last track record index.
           @param iBeg First track record index.
           @param DataType This specifies the coditions for what data should be exported
           @param vType Names of the available data types.
           @param ci Culture used for number formatting.
        */
        private void VideoExportStuff(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType, string[] vType, System.Globalization.CultureInfo ci)
        {
            // The Production type adds an editable export property bound to m_sPipeLineSystem in
            // the export settings, then writes that setting's current text for every sample.
            if (DataType == "Video" + cd.sSep + vType[88] /*Production*/)
            {
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("PipeLine System", GetDataModel().projectSettings.exportSettings, "m_sPipeLineSystem", "", "PipeLine System"));

                // The bound is inclusive and ss must be positive or the index never advances; for
                // example iBeg=0, iEnd=10, ss=4 visits 0, 4 and 8, giving three rows.
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    cd.AddData(GetDataModel().projectSettings.exportSettings.m_sPipeLineSystem);
                }
            }
            else if (DataType == "Video" + cd.sSep + vType[101] /*CamIdx*/)
            {
                // The CamIdx type writes the number of camera names; when the number of videos at
                // the sample time differs, "<remove>" is appended, so 3 cameras and 2 videos give
                // "3<remove>".
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    string sData = string.Empty;
                    TrackRecord tr = GetTrackRecord(i);
                    // A missing track record leaves an empty string, but a row is still added so
                    // the column keeps one entry per index.
                    if (tr != null)
                    {
                        List<Video> videos = ProjectTree.VideoManager.GetVideosForTime(tr.time);

                        var names = ProjectTree.VideoManager.GetCameraNames();

                        sData = names.Count().ToString();

                        if (videos.Count != names.Count())
                            sData += "<remove>";
                    }
                    cd.AddData(sData);
                }
            }
            else if ((DataType == "Video" + cd.sSep + vType[53] || //BoatVideoFileName
                DataType == "Video" + cd.sSep + vType[54] || //ExportTime
                DataType == "Video" + cd.sSep + vType[57] || // Pipeline System
                DataType == "Video" + cd.sSep + vType[89] || //VideoDurationMs
                DataType == "Video" + cd.sSep + vType[90] || //VideoFileSize
                DataType == "Video" + cd.sSep + vType[91] || //VideoKpStart
                DataType == "Video" + cd.sSep + vType[92] || //VideoKpEnd
                DataType == "Video" + cd.sSep + vType[93] || //VideoStartSyncTime
                DataType == "Video" + cd.sSep + vType[94] || //VideoCount
                DataType == "Video" + cd.sSep + vType[99] || //Data Export: VideoStartKp
                DataType == "Video" + cd.sSep + vType[100] || //Data Export: VideoStopKp
                DataType == "Video" + cd.sSep + vType[113] || //VideoCumulativeCount
                DataType == "Video" + cd.sSep + vType[114])) //Data Export: VideoStartSyncTime 
            {
                // Pipeline System gets the same editable property as Production, but its row
                // values come from the video file names further down.
                if (DataType == "Video" + cd.sSep + vType[57]) //Pipeline System,
                {
                    cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("PipeLine System", GetDataModel().projectSettings.exportSettings, "m_sPipeLineSystem", "", "PipeLine System"));
                }

                // Cleared before the loop so KP strings cached for an earlier column, with other
                // decimals or types, are never reused here.
                lastVideoUsed = null;
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Stays empty when the record is missing or a type's branch finds no video,
                    // for example a KP type with no video at that time.
                    string sData = "";
                    TrackRecord j0 = GetTrackRecord(i);

                    if (j0 != null)
                    {
                        DateTime time = j0.time;

                        List<Video> videos = ProjectTree.VideoManager.GetVideosForTime(time);

                        if (DataType == "Video" + cd.sSep + vType[94])//Number of videos
                        {
                            sData = videos.Count.ToString();
                        }

                        //Cumulative count of all videos added to project
                        if (DataType == "Video" + cd.sSep + vType[113])
                        {
                            // This counts every child of the data model's VideoManager, so the
                            // value is the same for every sample.
                            sData = GetDataModel().getSelectable<VideoManager>().m_Children.Count.ToString();
                        }

                        if (DataType == "Video" + cd.sSep + vType[89] ||
                            DataType == "Video" + cd.sSep + vType[90] ||
                            DataType == "Video" + cd.sSep + vType[91] ||
                            DataType == "Video" + cd.sSep + vType[92] ||
                            DataType == "Video" + cd.sSep + vType[93] ||
                            DataType == "Video" + cd.sSep + vType[99] ||
                            DataType == "Video" + cd.sSep + vType[100])
                        {
                            // The port-preferred video supplies duration, size, KP and start time;
                            // with no videos these types keep the empty string.
                            if (videos.Count > 0)
                            {
                                // Trying to get the port video always.  If not then just setting to first
                                Video firstVideo = videos.Where(x => x.GetTypeName().ToLower().Contains("port")).FirstOrDefault() ?? videos.First();
                                if (DataType == "Video" + cd.sSep + vType[89]) //Db: VideoDurationMs
                                {
                                    sData = firstVideo.Duration.TotalMilliseconds.ToString();
                                }

                                // Filesize
                                if (DataType == "Video" + cd.sSep + vType[90]) //Db: VideoFileSize
                                {
                                    FileInfo fi = EFile.GetFileInfo(firstVideo.m_sFile);
                                    // "0" is written when no FileInfo is returned or the file does
                                    // not exist on disk.
                                    sData = "0";
                                    if (fi != null && fi.Exists)
                                    {
                                        sData = fi.Length.ToString();
                                    }
                                }

                                //Start and stop kp
                                if (DataType == "Video" + cd.sSep + vType[91] || // VideoKpStart
                                    DataType == "Video" + cd.sSep + vType[92] || // VideoKpEnd
                                    DataType == "Video" + cd.sSep + vType[99] || // Data Export: VideoStartKp
                                    DataType == "Video" + cd.sSep + vType[100]) // Data Export: VideoStopKp
                                {
                                    // Consecutive samples usually fall in the same video, so the
                                    // KP strings are computed once per video and reused. The cache
                                    // compares by reference and is cleared before each column, so
                                    // its strings follow this column's decimal count and clamp
                                    // rules.
                                    if (firstVideo == lastVideoUsed)
                                    {
                                        sData = (DataType == "Video" + cd.sSep + vType[91] || DataType == "Video" + cd.sSep + vType[99])
                                            ? lastVideoKpStart
                                            : lastVideoKpEnd;
                                    }
                                    else
                                    {
                                        // The video's start and end KPs come from the track
                                        // positions at its start and end times, converted to KP by
                                        // the data model.
                                        TrackRecord video_t1 = GetDataModel().GetAnyTrackPositionForTime(firstVideo.StartTime, true);
                                        double kp_s1 = GetDataModel().GetKp(video_t1.x, video_t1.y);

                                        TrackRecord video_t2 = GetDataModel().GetAnyTrackPositionForTime(firstVideo.EndTime, true);
                                        double kp_s2 = GetDataModel().GetKp(video_t2.x, video_t2.y);

                                        if (DataType == "Video" + cd.sSep + vType[99] || // Data Export: VideoStartKp
                                            DataType == "Video" + cd.sSep + vType[100]) // Data Export: VideoStopKp
                                        {
                                            // Only the Data Export start/stop types are clamped to
                                            // [minKP, maxKP], and each check sees values already
                                            // changed by earlier ones. With minKP=10, maxKP=20:
                                            // 8..15 becomes 10..15; reversed 25..15 becomes
                                            // 20..15; 8..25 sets start to int.MinValue, then end
                                            // too.
                                            if (kp_s1 < minKP) // Out of bounds for min kp
                                                kp_s1 = (kp_s2 < maxKP) ? minKP : int.MinValue;

                                            if (kp_s2 > maxKP) // Out of bounds for max kp
                                                kp_s2 = (kp_s1 > minKP) ? maxKP : int.MinValue;

                                            if (kp_s1 > kp_s2 && kp_s1 > maxKP) // Video is reversed and out of bounds for max KP
                                                kp_s1 = (kp_s2 < maxKP) ? maxKP : int.MinValue;

                                            if (kp_s1 > kp_s2 && kp_s2 < minKP) // Video is reversed and out of bounds for min KP
                                                kp_s2 = (kp_s1 > minKP) ? minKP : int.MinValue;
                                        }

                                        // Both ends are formatted once with the column's decimal
                                        // count and culture, for example DecimalCount 3 gives
                                        // "F3"; a value set to int.MinValue prints as that number.
                                        lastVideoKpStart = kp_s1.ToString("F" + cd.DecimalCount, ci);
                                        lastVideoKpEnd = kp_s2.ToString("F" + cd.DecimalCount, ci);

                                        sData = (DataType == "Video" + cd.sSep + vType[91] || DataType == "Video" + cd.sSep + vType[99])
                                            ? lastVideoKpStart
                                            : lastVideoKpEnd;

                                        // Marks the cache as valid for this video so following
                                        // samples in the same video reuse both strings.
                                        lastVideoUsed = firstVideo;
                                    }
                                }

                                //Start time Utc
                                if (DataType == "Video" + cd.sSep + vType[93]) //Db: VideoStartSyncTime
                                {
                                    // A fixed day.month.year.hour.minute.second.millisecond
                                    // pattern, independent of the culture argument.
                                    sData = firstVideo.StartTime.ToString("dd.MM.yyyy.HH.mm.ss.fff");
                                }
                            }
                        }

                        // Seconds from each video's start to the sample time, in the same order as
                        // videos; negative if the sample precedes a start.
                        double[] videoTimeOffset = new double[videos.Count];

                        for (int iV = 0; iV < videos.Count; iV++)
                        {
                            videoTimeOffset[iV] = (time - videos[iV].StartTime).TotalSeconds;
                        }

                        // Uses the first video in the list, not the port-preferred one; with no
                        // videos a single space is written.
                        if (DataType == "Video" + cd.sSep + vType[53] || //BoatVideoFileName
                            DataType == "Video" + cd.sSep + vType[57]) //Pipeline System
                        {
                            if (videos.Count > 0)
                                sData = Path.GetFileName(videos[0].m_sFile);
                            else
                                sData = " ";
                        }

                        // For Pipeline System with videos present, the file name is replaced by
                        // the name GetSpecialViiName builds from all videos at that time.
                        if (DataType == "Video" + cd.sSep + vType[57]
                            && !string.IsNullOrEmpty(sData)
                            && videos.Count > 0)
                        {
                            sData = GetSpecialViiName(videos, GetDataModel());
                        }

                        if (DataType == "Video" + cd.sSep + vType[54]) //Db: ExportTime
                        {
                            if (videoTimeOffset != null && videoTimeOffset.Length > 0)
                            {
                                // Offset of the first video in whole milliseconds, for example
                                // 12.3456 s gives "12346".
                                sData = (videoTimeOffset[0] * 1000).ToString("F0", ci);
                            }
                            else
                            {
                                sData = " ";
                            }
                        }

                        if (DataType == "Video" + cd.sSep + vType[114])
                        {
                            if (videoTimeOffset != null && videoTimeOffset.Length > 0)
                            {
                                // Formatted as hours:minutes:seconds.milliseconds, for example
                                // 3725.5 s gives "01:02:05.500"; whole days are not part of the
                                // text, so offsets of a day or more lose them.
                                TimeSpan ts = TimeSpan.FromSeconds(videoTimeOffset[0]);
                                sData = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}.{ts.Milliseconds:000}";
                            }
                            else
                            {
                                sData = " ";
                            }
                        }
                    }
                    // Exactly one entry per visited index, keeping this column aligned with the
                    // others built over the same range.
                    cd.AddData(sData);
                }
            }
        }
    }
}
