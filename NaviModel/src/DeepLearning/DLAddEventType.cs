/*
 * Holds the user-editable options for adding a deep-learning event: four trigger flags, a
 * confidence threshold, a spatial frame interval, a smoothing window size and the chosen class
 * with its id. The constructor fills a four-slot flag array from a set of triggers, or falls back
 * to a default. ExposeGui passes each field by reference to a handler, then clamps each numeric
 * value right after its handler call. The slot order is 0 positive middle, 1 negative middle, 2
 * start, 3 stop, and SetTriggerOptions and ExposeGui both depend on it.
 */
using System.Collections.Generic;
using System.Linq;
using static SelroNor.AutoForm;

namespace NaviModel.DeepLearning {
    internal class DLAddEventType {
        /// <summary>
        /// Assigned only by the constructor.
        /// </summary>
        public Settings settings;

        public DLAddEventType(Settings s) {
            this.settings = s;
        }
        public class Settings : Host {
            /// <summary>
            /// Must keep length four, because ExposeGui reads indexes 0 to 3 directly.
            /// </summary>
            public bool[] TriggerOptions { get; set; }

            private readonly Dictionary<string, string> _mDlClassDict;
            public string ChosenDlClass;
            public string ChosenDlClassId;
            /// <summary>
            /// True only when the constructor gets DlContext.EditEvent, and handed on to
            /// DLAddEvent.
            /// </summary>
            public bool IsEditContext { get; }
            public double ConfidenceThreshold;
            public double SpatialFrameInterval;
            public int SmoothingWindowSize;
            public Settings(Dictionary<string, string> classesDict, HashSet<DlTrigger> triggerOptions = null ,
                string chosenClass=null, string chosenClassId=null,
                DlContext dlc=DlContext.AddEvent, double confidenceThreshold = 0.5,
                double spatialFrameInterval = 0.2, int smoothingWindowSize = 7) {
                // A null or empty set turns on only the first slot, positive middle.
                if (triggerOptions == null || triggerOptions.Count < 1) {
                    this.TriggerOptions = new []{true,false,false,false};
                }
                else {
                    this.TriggerOptions = SetTriggerOptions(triggerOptions);
                }

                this.ConfidenceThreshold = confidenceThreshold;
                this.SpatialFrameInterval = spatialFrameInterval;
                this.SmoothingWindowSize = smoothingWindowSize;
                this.ChosenDlClass = chosenClass;
                this.ChosenDlClassId = chosenClassId;
                this._mDlClassDict = classesDict;
                this.IsEditContext = dlc == DlContext.EditEvent;
            }

            public void ExposeGui(SelroNor.AutoControl.Handler v) {
                // Each element is passed by ref, so whatever the handler writes lands straight in
                // the shared flag array.
                v.Check("Event Middle Positive", ref TriggerOptions[0]);
                v.Check("Event Middle Negative", ref TriggerOptions[1]);
                v.Check("Event Start", ref TriggerOptions[2]);
                v.Check("Event Stop", ref TriggerOptions[3]);
                ExposeConfidenceThreshold(v);
                ExposeSpatialFrameInterval(v);
                ExposeSmoothingWindowSize(v);
                // The chosen class and its id are passed by ref, so a selection made through the
                // handler updates both fields.
                v.DLAddEvent(new List<string>() { "Class" }, this._mDlClassDict, false,0,
                    ref this.ChosenDlClass, ref this.ChosenDlClassId, IsEditContext);
            }
            private void ExposeConfidenceThreshold(SelroNor.AutoControl.Handler handler) {
                handler.Double("Confidence Threshold", ref this.ConfidenceThreshold, "", 1.0);
                // The value is clamped after the handler has run, so 1.5 becomes 1.0 and 0 becomes
                // 0.0001.
                if (ConfidenceThreshold > 1.0) {
                    ConfidenceThreshold = 1.0;
                }
                if (ConfidenceThreshold < 0.0001) {
                    ConfidenceThreshold = 0.0001;
                }
            }
            private void ExposeSpatialFrameInterval(SelroNor.AutoControl.Handler handler) {
                handler.DoubleWithXYUnit("Spatial Frame Interval", ref this.SpatialFrameInterval);
                // A negative entry such as -0.3 is reset to 0.
                if (SpatialFrameInterval < 0) {
                    SpatialFrameInterval = 0;
                }
            }
            private void ExposeSmoothingWindowSize(SelroNor.AutoControl.Handler handler) {
                handler.Int("Smoothing Window Size", ref this.SmoothingWindowSize, " frames");
                // The window is kept at two frames or more, so an entry of 1 or 0 becomes 2.
                if (SmoothingWindowSize < 2) {
                    SmoothingWindowSize = 2;
                }
            }

            /// <summary>
            /// A trigger whose edge matches no case leaves every slot false. Repeated edges just
            /// set the same slot again.
            /// </summary>
            private static bool[] SetTriggerOptions(HashSet<DlTrigger> dLTriggers) {
                bool[] triggers = new bool[4];
                foreach (DlTrigger dLTrigger in dLTriggers) {
                    switch (dLTrigger.Edge) {
                        case DlEdge.PosMid:
                            triggers[0] = true;
                            break;
                        case DlEdge.NegMid:
                            triggers[1] = true;
                            break;
                        case DlEdge.Start:
                            triggers[2] = true;
                            break;
                        case DlEdge.Stop:
                            triggers[3] = true;
                            break;
                    }
                }
                return triggers;
            }
        }

    }
}
