/*
 * Shows one live-data value inside a touchpad widget, either as a name and value text pair or as a
 * round gauge. A source reads the latest record for a provider and data name from the global
 * live-data handler. A transformer, built by that source for the current visual, turns the record
 * into the string or double that visual needs. On each paint the transformer is re-linked to the
 * source and wrapped, with the widget label, in a PaintAdapter that the current visual draws from.
 * Choosing a new source or a new design rebuilds the transformer, and the source, transformer and
 * visual are saved with the widget.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel.Touchpad
{
    class InfoWidget2 : FixedSizeWidget
    {
        /// <summary>
        /// Read-only view the visuals draw from: getName gives the caption, getDouble feeds the
        /// gauge and getString feeds the text line.
        /// </summary>
        private interface IVisualSource
        {
            double getDouble();
            string getString();
            string getName();
        }

        /// <summary>
        /// Basis source.
        /// </summary>
        private class Source : dynamicGridContent.IPropertyHost, ESerializable
        {
            /// <summary>
            /// Defaults for every source and transformer: no value (NaN or empty text), no grid
            /// properties, nothing serialized, and an EmptySource as the transformer for any visual
            /// type.
            /// </summary>
            public virtual string getPropertyText()
            {
                return "";
            }

            public virtual double getDouble()
            {
                return double.NaN;
            }

            public virtual string getString()
            {
                return "";
            }

            public virtual void GetDynamicGrid(dynamicGridContent dgc)
            {
                //nothing here as this class has no dynamic properties itself and can therefore not show a grid.
            }

            public virtual void Serialize(ESerializer ser)
            {
                //nothing here as this class has no dynamic properties itself and can therefore not show a grid.
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
                //nothing here as this class has no dynamic properties itself and can therefore not show a grid.
            }

            public virtual string GetTypeName()
            {
                return this.GetType().Name;
            }

            /// <summary>
            /// Receives the visual type code from getVisualType (1 for text, 2 for gauge) and
            /// returns the object that converts this source's data; the base class and EmptySource
            /// return EmptySource for every code.
            /// </summary>
            public virtual Source createTransformer(int t)
            {
                return new EmptySource();
            }

            /// <summary>
            /// Transformers override this to take their input source; the base class ignores the
            /// call.
            /// </summary>
            public virtual void setSource(Source source)
            {
            }
        }

        /// <summary>
        /// Placeholder used before any source is picked and for unsupported data types or visuals;
        /// getDouble stays NaN from the base class.
        /// </summary>
        private class EmptySource : Source
        {
            public override string getPropertyText()
            {
                return "<NONE>";
            }

            public override string getString()
            {
                return "<NO SOURCE>";
            }
        }

        /// <summary>
        /// Source that is generic for all LiveDataProviders.
        /// </summary>
        private class LiveDataSource : Source
        {
            /// <summary>
            /// The provider reference and the data name together form the key used to look up
            /// records in the live-data handler.
            /// </summary>
            public NMReference<ENMSelectable> provider = new NMReference<ENMSelectable>();
            public string name;

            public LiveDataSource()
            {

            }

            public LiveDataSource(ENMSelectable provider, string name)
            {
                this.provider.Target = provider;
                this.name = name;
            }

            /// <summary>
            /// Text for the Source button, e.g. a provider labelled "Pump" with the name "pressure"
            /// gives "Pump: pressure"; with no provider it is &lt;NONE&gt;.
            /// </summary>
            public override string getPropertyText()
            {
                ENMSelectable tmp = provider.Target;
                if (tmp == null)
                    return "<NONE>";
                return tmp.GetLabel() + ": " + name;
            }

            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeReference(provider, "target|source");
                ser.SerializeString(ref name, "name", "");
            }
        }

        /// <summary>
        /// Source that handles double live data.
        /// </summary>
        private class LiveDataDoubleSource : LiveDataSource
        {
            public LiveDataDoubleSource()
            {

            }

            public LiveDataDoubleSource(ENMSelectable provider, string name) : base(provider, name)
            {

            }

            /// <summary>
            /// Returns the last recorded double for this provider and name, or NaN when the handler
            /// has no record yet; the gauge receives this value as it is.
            /// </summary>
            public override double getDouble()
            {
                var record = GlobalSingleton.LiveDataHandler.Last<double>((ILiveDataProvider)provider.Target, name);
                if (record == null)
                {
                    return double.NaN;
                }
                return record.Data;
            }

            /// <summary>
            /// Code 1 (key/value visual) formats the number as text with its unit, code 2 (gauge)
            /// passes the number through, and any other code yields EmptySource.
            /// </summary>
            public override Source createTransformer(int t)
            {
                if (t == 1)
                    return new LiveDataDouble2Text(this);
                if (t == 2)
                    return new LiveDataDouble2Double(this);
                return new EmptySource();
            }

            private string getUnit()
            {
                return GlobalSingleton.LiveDataHandler.getUnit((ILiveDataProvider)provider.Target, name);
            }

            private class LiveDataDouble2Text : Source
            {
                private LiveDataDoubleSource source;
                /// <summary>
                /// The formatter's settings appear in the widget grid through GetDynamicGrid and
                /// are saved under "formatter".
                /// </summary>
                private UnitFormatter formatter = new UnitFormatter();

                public LiveDataDouble2Text()
                {

                }

                /// <summary>
                /// The unit is read from the handler once, here; setSource swaps the source later
                /// but leaves the formatter's unit unchanged.
                /// </summary>
                public LiveDataDouble2Text(LiveDataDoubleSource source)
                {
                    this.source = source;
                    this.formatter.unit = source.getUnit();
                }

                /// <summary>
                /// The cast yields null for anything that is not a double source, so only a
                /// LiveDataDoubleSource can feed this transformer.
                /// </summary>
                public override void setSource(Source source)
                {
                    this.source = source as LiveDataDoubleSource;
                }

                /// <summary>
                /// Formats the current double with the unit formatter; when there is no record, the
                /// formatter receives NaN.
                /// </summary>
                public override string getString()
                {
                    var data = source.getDouble();
                    return formatter.asString(data);
                }

                public override void GetDynamicGrid(dynamicGridContent dgc)
                {
                    base.GetDynamicGrid(dgc);
                    dgc.addClass(formatter);
                }

                public override void Serialize(ESerializer ser)
                {
                    base.Serialize(ser);

                    ser.SerializeSerializable(formatter,"formatter");
                }
            }

            private class LiveDataDouble2Double : Source
            {
                public LiveDataDoubleSource source;

                public LiveDataDouble2Double()
                {

                }

                public LiveDataDouble2Double(LiveDataDoubleSource source)
                {
                    this.source = source;
                }

                /// <summary>
                /// Passes the source's number through unchanged for the gauge.
                /// </summary>
                public override double getDouble()
                {
                    return source.getDouble();
                }

                public override void setSource(Source source)
                {
                    this.source = source as LiveDataDoubleSource;
                }
            }
        }

        /// <summary>
        /// Source that handles string live data.
        /// </summary>
        private class LiveDataTextSource : LiveDataSource
        {
            public LiveDataTextSource()
            {

            }

            public LiveDataTextSource(ENMSelectable provider, string name) : base(provider, name)
            {

            }

            /// <summary>
            /// Returns the last recorded string, or an empty string when there is no record.
            /// </summary>
            public override string getString()
            {
                var record = GlobalSingleton.LiveDataHandler.Last<string>((ILiveDataProvider)provider.Target, name);
                if (record == null)
                {
                    return "";
                }
                return record.Data;
            }

            /// <summary>
            /// Code 1 shortens the text at its first brace, code 2 wraps the source in
            /// LiveDataText2Double, and any other code yields EmptySource.
            /// </summary>
            public override Source createTransformer(int t)
            {
                if (t == 1)
                    return new LiveDataText2Text(this);
                if (t == 2)
                    return new LiveDataText2Double(this);
                return new EmptySource();
            }

            private class LiveDataText2Text : Source
            {

                public LiveDataTextSource source;

                public LiveDataText2Text()
                {

                }

                public LiveDataText2Text(LiveDataTextSource source)
                {
                    this.source = source;
                }

                public override void setSource(Source source)
                {
                    this.source = source as LiveDataTextSource;
                }

                /// <summary>
                /// Cuts the text at the first '{', e.g. "12 V{x}" becomes "12 V" and "{x}" becomes
                /// an empty string; text without a brace is returned unchanged.
                /// </summary>
                public override string getString()
                {
                    string str = source.getString();
                    int v = str.IndexOf('{');
                    if (v == -1)
                    {
                        return str;
                    }
                    else
                    {
                        str = str.Substring(0, v);
                    }
                    return str;
                }
            }

            private class LiveDataText2Double : Source
            {

                public LiveDataTextSource source;

                public LiveDataText2Double(LiveDataTextSource source)
                {
                    this.source = source;
                }

                public override double getDouble()
                {
                    return double.NaN;
                }
            }
        }

        /// <summary>
        /// Visual for this info widget. Visuals draw in their own way.
        /// </summary>
        private abstract class Visual : DynamicGridOption
        {
            /// <summary>
            /// Each visual paints the whole widget rectangle from the values its IVisualSource
            /// supplies, and as a DynamicGridOption it carries its own grid properties and saved
            /// settings.
            /// </summary>
            public abstract void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IVisualSource s);
        }

        /// <summary>
        /// Visual that draws with a name line and a value line.
        /// </summary>
        private class KeyValVisual : Visual
        {
            public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IVisualSource s)
            {
                // Both strings are drawn in white, anchored at the left edge and the vertical
                // centre of the rectangle; only the last DrawString argument differs between the
                // name call and the value call.
                var font = pa.font;

                //Draw Info Name Text
                gw.DrawString(s.getName(), font, gw.CreateBrush(Color.White), r.Left, r.CenterY, 0, 2);

                //Draw Info Value Text
                gw.DrawString(s.getString(), font, gw.CreateBrush(Color.White), r.Left, r.CenterY, 0, 0);
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {

            }

            public override void Serialize(ESerializer ser)
            {
                
            }
            public override string getOptionName()
            {
                return "Keyval";
            }
        }

        /// <summary>
        /// Visual that draws with a round gauge and a name line.
        /// </summary>
        private class GaugeVisual : Visual
        {
            /// <summary>
            /// Scale range of the gauge, editable in the grid and saved as min and max with
            /// defaults 0 and 10.
            /// </summary>
            private double min = 0;
            private double max = 10;


            public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IVisualSource s)
            {
                // The value can be NaN when the source has no record or the transformer is an
                // EmptySource; drawGauge receives it as it is.
                var value = s.getDouble();
                var name = s.getName();

                var font = pa.font;
                var brush = gw.CreateBrush(pa.skin.textColor);
                var font2 = pa.font;
                var brush2 = gw.CreateBrush(pa.skin.textColor);

                Color c1 = pa.skin.gaugeColorLeft;
                Color c2 = pa.skin.gaugeColorRight;

                GaugeDrawing.drawGauge(gw, r, font, brush, font2, brush2, min, max, value, name, c1, c2);
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addDouble("Min", "min", "", 1, "");
                dgc.addDouble("Max", "max", "", 1, "");
            }

            public override void Serialize(ESerializer ser)
            {
                ser.SerializeDouble(ref min, "min", 0);
                ser.SerializeDouble(ref max, "max", 10);
            }
            public override string getOptionName()
            {
                return "Gauge";
            }
        }

        /// <summary>
        /// Both start as EmptySource, so painting and the grid work before any source is chosen;
        /// source holds the raw live data, and transformer holds the form the current visual needs.
        /// </summary>
        private Source source = new EmptySource();
        private Source transformer= new EmptySource();
        //The Visual of the InfoWidget, holds the data for drawing it.
        Visual[] visuals = new Visual[] { new KeyValVisual(), new GaugeVisual() };
        /// <summary>
        /// Points at one entry of visuals. Each visual instance lives as long as the widget, so
        /// switching designs keeps each visual's own settings, such as the gauge's min and max.
        /// </summary>
        Visual currentVisual;

        public InfoWidget2()
        {
            // Key/value is the default design.
            currentVisual = visuals[0];
        }

        /// <summary>
        /// Needed by the model system.
        /// </summary>
        /// <returns></returns>
        public static string s_GetTypeName()
        {
            return "InfoWidget|InfoWidget2";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Maps the current visual to the transformer code: 1 for key/value text, 2 for gauge, and
        /// 0 otherwise, for which every createTransformer returns EmptySource.
        /// </summary>
        private int getVisualType()
        {
            if(currentVisual is KeyValVisual)
            {
                return 1;
            }
            if(currentVisual is GaugeVisual)
            {
                return 2;
            }
            return 0;
        }

        private Source createTransformer()
        {
            var v = getVisualType();
            return source.createTransformer(v);
        }

        /// <summary>
        /// Built fresh on each paint. The name is always the widget's label, while the values come
        /// from the transformer, not straight from the source.
        /// </summary>
        private struct PaintAdapter : IVisualSource
        {
            InfoWidget2 w;
            Source transformer;

            public PaintAdapter(InfoWidget2 w, Source transformer)
            {
                this.w = w;
                this.transformer = transformer;
            }

            public string getName()
            {
                return w.GetLabel();
            }
            public double getDouble()
            {
                return transformer.getDouble();
            }
            public string getString()
            {
                return transformer.getString();
            }
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);

            // Re-links the transformer to the current source on every paint; a transformer built
            // by its parameterless constructor has no source until this call, and an EmptySource
            // ignores it.
            transformer.setSource(source);

            
            var s = new PaintAdapter(this, transformer);

            currentVisual.onPaint(gw, r, pa,s);
        }

        public override bool OnTimer(int ticks)
        {
            return false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Data");
            // The button shows the source's property text and starts the live-data selection
            // through onSelectSource.
            dgc.addTextButton("Source", getDisplayString, onSelectSource, "");
            // Exposes the transformer's own properties, e.g. the unit formatter of a
            // double-to-text transformer.
            dgc.addClass(transformer);

            dgc.addCategory("Visual");
            // Changing the design rebuilds the transformer, so its output type matches the new
            // visual.
            dgc.addList("Design", "currentVisual", visuals).onChanged = updateTransformer;
            dgc.addClass(currentVisual);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeOption(ref source, "source");
            ser.SerializeOption(ref transformer, "transformer");
            // The visual is stored as a choice among the existing instances in visuals.
            ser.SerializeOptions("Visual", ref currentVisual, visuals);
        }

        private void onSelectSource()
        {
            // With a null key, nothing changes.
            var key = GlobalSingleton.LiveDataHandler.SelectLiveDataType();
            if (key == null)
                return;
            // The transformer is rebuilt right after the source, because the old one was made by
            // the previous source for its own data type.
            source = createLiveDataSource(key);
            updateTransformer();
        }

        private Source createLiveDataSource(TimeSeriesKey key)
        {
            // Only double and string series are supported, and any other data type gives an
            // EmptySource; a provider that is not an ENMSelectable reaches the source as null.
            if(key.DataType == typeof(double))
            {
                return new LiveDataDoubleSource(key.DataProvider as ENMSelectable, key.DataName);
            }

            if (key.DataType == typeof(string))
            {
                return new LiveDataTextSource(key.DataProvider as ENMSelectable, key.DataName);
            }

            return new EmptySource();
        }

        private void updateTransformer()
        {
            // A new transformer replaces the old one, so settings such as a previous formatter's
            // unit display are not carried over.
            transformer = createTransformer();
            Temp.setBool("ForceRefresh", true);
            Refresh(this);
        }

        private string getDisplayString()
        {
            return source.getPropertyText();
        }
    }
}
