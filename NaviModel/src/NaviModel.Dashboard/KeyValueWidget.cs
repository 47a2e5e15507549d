using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.Dashboard
{
    /// <summary>
    /// A tile showing the latest value of one live data series (double or string) of a provider; the tile is
    /// known by the series name (GetProviderName), so views can match their tiles against a selection.
    /// </summary>
    class KeyValueWidget : ThreeLinesWidget
    {
        NMReference<ENMSelectable> provider = new NMReference<ENMSelectable>();
        string name;
        UnitFormatter formatter = new UnitFormatter();

        public KeyValueWidget()
        {
        }

        public KeyValueWidget(ENMSelectable provider, string name)
        {
            this.provider.Target = provider;
            this.name = name;
            EModel.Name = name;
        }

        public ENMSelectable Provider
        {
            get { return provider.Target; }
            set { provider.Target = value; }
        }

        public string GetProviderName() => name;

        public TimeSeriesKey GetLiveDataKey()
        {
            var h = GlobalSingleton.LiveDataHandler;
            var p = provider.Target;
            return new TimeSeriesKey(p, name, p == null ? null : h.getUnit(p, name), p == null ? null : h.GetTypeOfData(p, name));
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(provider, "provider");
            ser.SerializeString(ref name, "seriesname", "");
        }

        public override double getValueAsDouble()
        {
            var p = provider.Target;
            if (p == null || GlobalSingleton.LiveDataHandler.GetTypeOfData(p, name) != typeof(double))
                return double.NaN;
            var r = GlobalSingleton.LiveDataHandler.Last<double>(p, name);
            return r == null ? double.NaN : r.Data;
        }

        public override string asString()
        {
            getStringAndAttributes(out string val, out string att);
            return val;
        }

        /// <summary>"-" while the series is offline or empty; a string value's text from its first '{' on are its attributes.</summary>
        public override void getStringAndAttributes(out string val, out string att)
        {
            val = "-";
            att = "";
            var p = provider.Target;
            var h = GlobalSingleton.LiveDataHandler;
            if (p == null || !h.isOnline(p, name))
                return;
            if (h.GetTypeOfData(p, name) == typeof(double))
            {
                var r = h.Last<double>(p, name);
                if (r == null)
                    return;
                formatter.unit = h.getUnit(p, name);
                val = formatter.asString(r.Data);
                return;
            }
            var s = h.Last<string>(p, name)?.Data;
            if (s == null)
                return;
            int i = s.IndexOf('{');
            val = i == -1 ? s : s.Substring(0, i);
            att = i == -1 ? "" : s.Substring(i);
        }
    }
}
