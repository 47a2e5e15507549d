/*
 * Groups four VSLAM readouts, pitch/roll, altitude, heading and depth, into one widget that shows,
 * hides and deletes them together. A new instance builds the widgets on its live-data provider.
 * After loading, SetOverlays replaces them with widgets of matching names already in the global
 * data model, and AddChildren attaches the current set to a parent. Only the shown flag is
 * serialized, so the widgets themselves must be recovered by name.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils.LiveData;
using static NaviModel.DrawInfo;
using NaviModel.Photogrammetry.Interface;

namespace NaviModel.Photogrammetry.Overlay
{
    class PilotOverlay : IWidget, ILiveDataProvider, ESerializable
    {
        private const string PitchRollSeriesName = "VSLAM";
        private const string PitchRollWidgetName = "PitchRoll";
        private const string AltitudeSeriesName = "VSLAM Altitude";
        private const string HeadingSeriesName = "VSLAM Heading";
        private const string DepthSeriesName = "VSLAM Depth";

        private readonly ILiveDataProvider provider;

        private IWidget pitchRollWidget;
        private IWidget altitudeWidget;
        private IWidget headingWidget;
        private IWidget depthWidget;

        /// <summary>
        /// Set by Show and Hide, saved by Serialize and reported by IsShown and IsAlive.
        /// </summary>
        private bool isShown;

        public PilotOverlay(ILiveDataProvider provider)
        {
            this.provider = provider;
            InitializeWidgets();
        }

        /// <summary>
        /// Alternate entry to SetOverlays for the load path.
        /// </summary>
        public void IsLoadFlow() => SetOverlays();

        public bool IsShown() => this.isShown;

        public void SetOverlays()
        {
            // Matches by WidgetName; a widget with no match keeps its current instance, and when
            // two share a name the later one in the list wins. The pitch/roll widget is matched on
            // "PitchRoll", not on its series name "VSLAM".
            var widgets = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().OfType<IWidget>().ToList();
            foreach (IWidget widget in widgets)
            {
                if (widget.WidgetName == AltitudeSeriesName)
                {
                    altitudeWidget = widget;
                }
                else if (widget.WidgetName == HeadingSeriesName)
                {
                    headingWidget = widget;
                }
                else if (widget.WidgetName == DepthSeriesName)
                {
                    depthWidget = widget;
                }
                else if (widget.WidgetName == PitchRollWidgetName)
                {
                    pitchRollWidget = widget;
                }
            }
        }

        public void AddChildren(ENMSelectable parent)
        {
            // A widget that is not an ENMSelectable is passed as null.
            parent.AddChild(pitchRollWidget as ENMSelectable);
            parent.AddChild(altitudeWidget as ENMSelectable);
            parent.AddChild(headingWidget as ENMSelectable);
            parent.AddChild(depthWidget as ENMSelectable);
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeBool(ref isShown, "IsShown", false);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }


        private void InitializeWidgets()
        {
            // Each widget is placed centred at the top and reads the named series from the
            // provider.
            pitchRollWidget = new PitchRollWidget(provider, PitchRollSeriesName, WidgetHOptions.Center,
                WidgetVOptions.Top);
            altitudeWidget = new NumericWidget(provider, AltitudeSeriesName, WidgetHOptions.Center, WidgetVOptions.Top);
            headingWidget = new NumericWidget(provider, HeadingSeriesName, WidgetHOptions.Center, WidgetVOptions.Top);
            depthWidget = new NumericWidget(provider, DepthSeriesName, WidgetHOptions.Center, WidgetVOptions.Top);
        }

        public string WidgetName => "Pilot Overlay";
        public void Delete()
        {
            pitchRollWidget?.Delete();
            altitudeWidget?.Delete();
            headingWidget?.Delete();
            depthWidget?.Delete();
        }

        public void Hide()
        {
            pitchRollWidget?.Hide();
            altitudeWidget?.Hide();
            headingWidget?.Hide();
            depthWidget?.Hide();
            isShown = false;
        }

        public void Show()
        {
            pitchRollWidget?.Show();
            altitudeWidget?.Show();
            headingWidget?.Show();
            depthWidget?.Show();
            isShown = true;
        }

        public string GetTypeName()
        {
            return "PilotOverlay";
        }

        public string GetLabel()
        {
            return "PilotOverlay";
        }

        public bool IsAlive()
        {
            // Reports alive only while the overlay is shown.
            return isShown;
        }

        public bool IsValidData()
        {
            return true;
        }
    }
}
