/*
 * Three-line widget for one live double series. The main line shows the latest sample formatted
 * with its unit, the optional third line shows the update rate, and the background can show a
 * graph of recent history. Samples reach a GraphData through a listener registered with
 * LiveDataHandler on the first timer tick and removed in OnRemoved. Each tick then merges the new
 * samples and trims the history to graph_length_s seconds. Serialize saves the provider, series
 * name, formatter and view settings.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Dashboard
{
    class DoubleTypeWidget : ThreeLinesWidget
    {
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName() { return "DoubleTypeWidget|LiveItem"; }

        string name;
        GraphData gd = new GraphData();
        bgpainter bg = new bgpainter();
        /// <summary>
        /// The provider is held through an NMReference so it can be serialized and restored by
        /// reference.
        /// </summary>
        NMReference<ENMSelectable> provider = new NMReference<ENMSelectable>();
        int graph_length_s = 30;
        bool shouldDrawBackground;
        UnitFormatter formatter = new UnitFormatter();
        public DoubleTypeWidget()
        {
        }
        bool _initialized = false;
        public DoubleTypeWidget(ENMSelectable provider, string name)
        {
            
            this.provider.Target = provider;
            this.name = name;
            // For some reason the EventPanelEntries had names that contained the unit, which ended up here in the EModel name.
            // Cleaning up here.. but this could be even better by allowing multiple entries of the same unit.

            EModel.Name = name.Replace("[m]", "").Trim();

              // The unit is looked up from the live-data handler for this provider and series.
              formatter.unit=GlobalSingleton.LiveDataHandler.getUnit(provider, name);
        }

        bool drawFrequency;
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeReference(provider, "provider");
            ser.SerializeString(ref name, "seriesname", "");
            ser.SerializeBool(ref drawFrequency, "frequency",true);
            ser.SerializeInt(ref graph_length_s, "History", 30);
            ser.SerializeSerializable(formatter, "Formatter");
            ser.SerializeBool(ref shouldDrawBackground, "shouldDrawBackground", true);

        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Series");
            dgc.addStringReadOnly("Provider", provider.Target?.GetLabel());
            dgc.addStringReadOnly("Name", name);
            dgc.addCategory("View");
            dgc.addBool("Draw background", "shouldDrawBackground", "Indicates whether background of the widget should be drawn");
            dgc.addBool("Frequency","drawFrequency","");
            dgc.addClass(formatter);
            dgc.addInt("History", "graph_length_s", "s", 1);
        }

        private void init()
        {
            // Subscribes only once. Deferring this to the first tick means a widget built by the
            // parameterless constructor and then filled by Serialize listens with its loaded
            // provider and name.
            if (_initialized == false)
            {
                _initialized = true;
                GlobalSingleton.LiveDataHandler.StartListening<double>(provider.Target, name, gd.kkk);
            }
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            
            base.OnRemoved(mode);
            // Unsubscribes the same handler, gd.kkk, for the same provider and name used in init.
            GlobalSingleton.LiveDataHandler.StopListening<double>(provider.Target, name, gd.kkk);
        }

        public override bool OnTimer(int ticks)
        {
            init();
            gd.ontimer(graph_length_s);
            // Always true, so the widget is repainted on every tick.
            return true;
        }
        protected override void drawBackground(GraphicsWrapper gw, ERectangle r, DrawParameters dp)
        {
            // Without the background only the text lines are drawn.
            if (shouldDrawBackground == false)
                return;

            bg.drawGraph(gw, dp,graph_length_s,gd,r);
        }

        public override void getStringAndAttributes(out string val, out string att)
        {
            val = asString();
            att = "";
        }

        public override string asString()
        {
            // Returns "-" when the source is offline or no sample is left within the history
            // window.
            if (GlobalSingleton.LiveDataHandler.isOnline(provider.Target,name) == false)
                return "-";
            var last = gd.v.LastOrDefault();
            if (last == null)
                return "-";
            var v=last.y;
            
            return formatter.asString(v);
        }

        public override double getValueAsDouble()
        {
            // NaN when the history is empty; otherwise the newest sample, since ontimer keeps v
            // sorted by time.
            if (gd.v.Count == 0)
                return Double.NaN;
            
            return gd.v.Last().y;
        }

        public override string getLine3(DrawParameters dp)
        {
            if (drawFrequency == false)
                return "";
            // Frequency comes from the samples in the window, shown with two significant digits
            // and " Hz".
            return Geometry.formatSignificantDigits(gd.calculateFrequency(dp.now), 2) + " Hz";
        }
    }
}
