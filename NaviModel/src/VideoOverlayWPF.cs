/*
 * Lays a WPF overlay window over a docked video control and keeps it aligned with the control's
 * size and position. It also replays widget values recorded in a subtitle file, or records live
 * widget values into one. InitOverlayForm binds the controller once and optionally loads a
 * subtitle file. Each UpdateOverlay call first writes the current widgets when recording, then
 * refreshes the base overlay. After that it looks up the subtitle entry for the current video
 * position and creates or updates playback widgets from it. StartRecording and StopRecordint open
 * and close the writer that RecordOverlayWidgets uses.
 */
using System.Windows;
using WeifenLuo.WinFormsUI.Docking;
using System.IO;
using Alvetro.Common.Utils;
using System.Collections.Generic;
using Alvetro.Utils;
using SelroNor;
using Newtonsoft.Json.Linq;
using System.Linq;
using Alvetro.Common.MGeometry;
using System;
namespace NaviModel
{
    /// <summary>
    /// Eine WPF Form, um ein Overlayfenster mit Widgets über Medien zu legen
    /// ... am konkreten Beispiel ein documentmanager, der bei vlc Video Playbacks überlagert
    /// </summary>
    public class VideoOverlayWPF : OverlayDashboardWPF
    {
        /// <summary>
        /// Set only by the first InitOverlayForm call. Resizing, dock-state queries and subtitle
        /// playback all go through it, and Kill sets it back to null.
        /// </summary>
        private NaviModel.VideoDisplay.IStreamingAndVideoControl iController;
        private ReadSubtitleFile reader = new ReadSubtitleFile();
        /// <summary>
        /// slvList and stStartTimes are filled together from the same reader, so start time i
        /// belongs to entry i. UpdateSubtitleWidgets indexes slvList with the position it finds in
        /// stStartTimes.
        /// </summary>
        private List<SubtitleLabelsAndValues> slvList = new List<SubtitleLabelsAndValues>();
        private bool isRecording;
        private List<TimeSpan> stStartTimes = new List<TimeSpan>();
        private WriteSubtitleFile writer;
        /// <summary>
        /// Widget count of the last applied subtitle entry. When the next entry has a different
        /// count, all playback widgets are removed and rebuilt.
        /// </summary>
        private int prevWidgetLabelCount;
        public string subtitleTextFileType = ".ass";
        /// <summary>
        /// Starts at -1 so that the first subtitle entry found is always applied.
        /// </summary>
        private int prevI = -1;


        public VideoOverlayWPF(System.Windows.Point pos, System.Windows.Size size, NaviModel.VideoDisplay.InterfacesAbstractsStructs.IOverlayPainter paintowner) : base(pos, size, paintowner) { }

        /// <summary>
        /// Later calls return at once, so a second video file's subtitles are not loaded while a
        /// controller is bound.
        /// </summary>
        public void InitOverlayForm(NaviModel.VideoDisplay.IStreamingAndVideoControl controller, string filePath = null)
        {
            if (iController != null)
                return;

            iController = controller;
            if (filePath != null)
            {
                reader.AddSubtitleFile(filePath, subtitleTextFileType);
                slvList = reader.GetSortedSubtitleData();
                stStartTimes = reader.GetSubtitleStartTimes();
            }

            base.InitOverlayForm(controller.GetController());
        }

        public override void UpdateOverlay()
        {
            // Recording runs before the base refresh, so the written snapshot holds the widget
            // state from before this update.
            RecordOverlayWidgets();

            base.UpdateOverlay();
            // Subtitle widgets are only updated while the overlay is shown and a subtitle file was
            // loaded.
            if (reader.IsSubtitleAvailable() && this.IsVisible)
                UpdateSubtitleWidgets(iController.GetPosition());
        }

        internal override void ResizeForm()
        {
            // Size comes from the host control and location from its accessibility bounds, so the
            // overlay covers the control's whole area.
            System.Windows.Size sz = new System.Windows.Size(iController.GetController().Size.Width, iController.GetController().Size.Height);
            System.Windows.Point loc = new System.Windows.Point(iController.GetController().AccessibilityObject.Bounds.Location.X, iController.GetController().AccessibilityObject.Bounds.Location.Y);




            //WF Dockpanel Slider?
            var ivprev = iController;
            // When docked with a visible slider, the slider strip stays uncovered. For example, a
            // 600 px high control with a 40 px slider gives a 560 px overlay, and the height never
            // drops below 1.
            if (ivprev != null && ivprev.IsSliderVisible() && !isWindowFloating)
            {
                int sliderHeight = Math.Max(ivprev.GetSliderHeight(), 0);
                sz.Height = Math.Max(1.0, sz.Height - sliderHeight);
            }

            // Returning when nothing changed avoids rebuilding the overlay bitmap on every call.
            if (loc == new System.Windows.Point(this.Left, this.Top) && sz == new System.Windows.Size(this.Width, this.Height))
                return;

            this.Left = loc.X;
            this.Top = loc.Y;
            this.Height = sz.Height;
            this.Width = sz.Width;
            this.UpdateOverlayBitmap();
        }


        internal override SelroNor.EDockForm GetManagerForm()
        {
            return iController.GetManagerForm();
        }


        internal override bool IsWindowFloating() { return iController.GetDockState() == DockState.Float; }


        /// <summary>
        /// Only widgets flagged as subtitle playback widgets are removed, so the user's own widgets
        /// stay on the dashboard.
        /// </summary>
        private void RemoveAllSubtitleWidgets(OverlayDashboard od)
        {
            foreach (var w in od.getChildsOfType(typeof(BaseWidget)))
            {
                if (((BaseWidget)w).IsSubtitlePlaybackWidget())
                    od.RemoveChild(w);
            }
        }

        /// <summary>
        /// Scans entries from the end down to index 1 and returns the latest entry holding the
        /// given widget GUID. Column 5 of a widget row holds the GUID. If no entry matches, 0 is
        /// returned.
        /// </summary>
        private int FindLastWidgetIndex(Guid id, List<SubtitleLabelsAndValues> subtitleList)
        {
            for (int index = subtitleList.Count - 1; index > 0; index--)
            {
                if (subtitleList[index].widgetInfo.Count > 0)
                {
                    for (int i = 0; i < subtitleList[index].widgetInfo.Count; i++)
                    {
                        if (subtitleList[index].widgetInfo[i][5].Equals(id.ToString()))
                            return index;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps a recorded widget type name to its playback counterpart. Text, numeric and date
        /// widgets all share the text playback widget. Unknown names give null, and the caller then
        /// skips that row. Every widget starts with Center/Top anchors, which the caller overwrites
        /// from the recorded row.
        /// </summary>
        private BaseWidget determinPlaybackWidget(string type)
        {
            if (type.Equals(typeof(TextWidget).Name) || type.Equals(typeof(NumericWidget).Name) || type.Equals(typeof(DateWidget).Name))
            {
                return new PlaybackSubtitleTextWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }
            if (type.Equals(typeof(ImageWidget).Name))
            {
                return new PlaybackSubtitleImageWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }
            if (type.Equals(typeof(ScaleWidget).Name))
            {
                return new PlaybackSubtitleScaleWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }
            if (type.Equals(typeof(AudioWidget).Name))
            {
                return new PlaybackSubtitleAudioWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }
            if (type.Equals(typeof(CompassOverlayWidget).Name))
            {
                return new PlaybackSubtitleCompassOverlayWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }
            if (type.Equals(typeof(HorizonWidget).Name))
            {
                return new PlaybackSubtitleHorizonWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }
            if (type.Equals(typeof(TurnsWidget).Name))
            {
                return new PlaybackSubtitleTurnsWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }
            if (type.Equals(typeof(SliderWidget).Name))
            {
                return new PlaybackSubtitleSliderWidget(DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top);
            }

            return null;
        }

        private void UpdateSubtitleWidgets(System.TimeSpan videoPosition)
        {
            if (stStartTimes == null)
                return;

            // BinarySearch gives the complement of the next larger start time when there is no
            // exact match; the entry before it is used.
            int i = stStartTimes.BinarySearch(videoPosition);
            // Example: with start times 0 s, 5 s and 10 s and a position of 7 s, the search
            // returns ~2. ~(~2) - 1 gives 1, so the 5 s entry is used. A position before the first
            // start time yields -1 and nothing is shown.
            if (i < 0)
                i = ~i - 1;
            if (i < 0)
                return;

            // Widgets are only touched when the position moves into a different entry, not on
            // every update within the same entry.
            if (i == prevI)
                return;

            prevI = i;

            OverlayDashboard od = GetDashboard();
            if (od != null)
            {
                // Once the position is past the entry's end time, the entry is over and every
                // playback widget is removed.
                if (this.slvList[i].endTime.Ticks < videoPosition.Ticks)
                {
                    RemoveAllSubtitleWidgets(od);
                }
                else
                {
                    // Row layout: 0 type name, 1 widget name, 2 and 3 horizontal and vertical
                    // anchors, 4 value, 5 GUID. A change in row count forces a full rebuild.
                    if (this.slvList[i].widgetInfo.Count == 0 || this.slvList[i].widgetInfo.Count != prevWidgetLabelCount)
                        RemoveAllSubtitleWidgets(od);

                    for (int j = 0; j < this.slvList[i].widgetInfo.Count; j++)
                    {
                        try
                        {
                            // A widget already on the dashboard with the recorded GUID only gets
                            // its new value. Otherwise a new playback widget is created for it.
                            var wid = od.getChildsOfType(typeof(BaseWidget)).Find(x => x.GUID.ToString() == this.slvList[i].widgetInfo[j][5]) as BaseWidget;

                            if (wid != null)
                            {
                                wid.SetValue(this.slvList[i].widgetInfo[j][4]);
                            }
                            else
                            {
                                string type = this.slvList[i].widgetInfo[j][0];
                                BaseWidget playbackWidget = determinPlaybackWidget(type);
                                System.Guid guid = new System.Guid(this.slvList[i].widgetInfo[j][5]);
                                // Looking up the widget's latest entry lets the name and anchors
                                // follow its final recorded state rather than this entry's.
                                int lastIndex = FindLastWidgetIndex(guid, this.slvList);

                                if (playbackWidget != null)
                                {
                                    // Name and anchors come from the widget's latest entry.
                                    var lastInfo = this.slvList[lastIndex].widgetInfo.FirstOrDefault(x => x[5].Equals(guid.ToString())) ?? this.slvList[i].widgetInfo[j];
                                    playbackWidget.EModel.Name = lastInfo[1];
                                    if (Enum.TryParse(lastInfo[2], out DrawInfo.WidgetHOptions anchorH))
                                        playbackWidget.alignH = anchorH;
                                    if (Enum.TryParse(lastInfo[3], out DrawInfo.WidgetVOptions anchorV))
                                        playbackWidget.alignV = anchorV;
                                    // The recorded GUID is reused so that later entries find this
                                    // widget in the lookup above instead of creating a duplicate.
                                    playbackWidget.SetValue(this.slvList[i].widgetInfo[j][4]);
                                    playbackWidget.SetGUID(guid);
                                    od.AddChild(playbackWidget);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Alvetro.Utils.ECrashLog.sOnCrash(e);
                            ECrashLog.sLogMessage("[Video Overlay 01] Couldn't add widget from recorded file");
                        }
                        // Updated after each row, so the count compared next time is that of this
                        // entry.
                        this.prevWidgetLabelCount = this.slvList[i].widgetInfo.Count;
                    }
                }
            }
        }

        #region Pined Manager Form
        /// <summary>
        /// Returns null when no controller is bound, without querying the manager form.
        /// </summary>
        internal override IDockContent GetPinedManagerForm()
        {
            return iController?.GetManagerForm().DockPanel.ActiveAutoHideContent;
        }

        internal override bool ShouldPinedFormBeCheckedForOverlapping()
        {
            // The pinned form is checked for overlap only while both the overlay's host and the
            // manager form are docked.
            return iController.GetDockState() != DockState.Float && (iController.GetManagerForm() as DockContent).DockState != DockState.Float;
        }
        #endregion

        #region Video Export

        /// <summary>
        /// Each call appends the dashboard's current widgets to the open subtitle writer.
        /// </summary>
        private void RecordOverlayWidgets()
        {
            if (!isRecording)
                return;

            OverlayDashboard od = GetDashboard();
            if (od != null)
                writer.CompileAndWrite(od);
        }

        public void StartRecording(string sourcePos)
        {
            isRecording = true;
            // The subtitle file sits next to the source with the subtitle extension. For example,
            // dir\clip.mp4 becomes dir\clip.ass.
            string filePath = Path.GetDirectoryName(sourcePos) + "\\"
                              + Path.GetFileNameWithoutExtension(sourcePos) + subtitleTextFileType;

            writer = new WriteSubtitleFile(filePath);
        }

        /// <summary>
        /// Can be called when no recording is running, because a null writer is skipped.
        /// </summary>
        public void StopRecordint()
        {
            isRecording = false;
            if (writer != null)
                writer.Close();
            writer = null;
        }
        #endregion

        /// <summary>
        /// Recording is stopped first so the subtitle file is closed before the window is torn
        /// down. Any exception during shutdown is swallowed.
        /// </summary>
        public override void Kill()
        {
            try
            {
                StopRecordint();
                base.Kill();
                this.iController = null;
            }
            catch
            {
            }
        }
    }
}
