/*
 * Overlay widgets that show live values: an attitude horizon, pitch and roll, a labelled number, a
 * labelled text, a picture and a linear scale. Each widget follows the same cycle. prepare reads
 * the current values and sets the width w_px, paint draws into the rectangle at x, y, and OnTimer
 * reports whether a redraw is needed. GetDynamicGrid exposes the settings that Serialize stores.
 * The copy constructors carry these settings over from another widget of the same kind, and
 * GetValue gives the text form of what is shown.
 */
using SelroNor;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{

    /// <summary>
    /// Attitude display fed by six linked values in degrees, three measured and three targets;
    /// HorizonDrawing does the drawing itself.
    /// </summary>
    class HorizonWidget : BaseWidget
    {
        public LinkedDouble roll = new LinkedDouble();
        public LinkedDouble pitch = new LinkedDouble();
        public LinkedDouble heading = new LinkedDouble();
        public LinkedDouble rolltarget = new LinkedDouble();
        public LinkedDouble pitchtarget = new LinkedDouble();
        public LinkedDouble headingtarget = new LinkedDouble();


        /// <summary>
        /// The two null arguments resolve to the constructor with nullable alignments.
        /// </summary>
        public HorizonWidget() : this( null, null ) {
        }

        HorizonDrawing horizon = new HorizonDrawing();

        public HorizonWidget( DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV ) : base( alignH, alignV, new GlobalSingletonWrapper() ) {
            WidgetName = "Horizon";
        }

        /// <summary>
        /// Takes the six links from the other widget and hands the rest to the base constructor.
        /// </summary>
        public HorizonWidget( HorizonWidget hw ) : base( hw, new GlobalSingletonWrapper() ) {
            this.roll = hw.roll;
            this.pitch = hw.pitch;
            this.heading = hw.heading;
            this.rolltarget = hw.rolltarget;
            this.pitchtarget = hw.pitchtarget;
            this.headingtarget = hw.headingtarget;
        }

        public override void GetDynamicGrid( dynamicGridContent dgc ) {
            base.GetDynamicGrid( dgc );
            dgc.addDoubleLiveDataLinked( "Roll", roll, "deg", "" );
            dgc.addDoubleLiveDataLinked( "Roll target", rolltarget, "deg", "" );
            dgc.addDoubleLiveDataLinked( "Pitch", pitch, "deg", "" );
            dgc.addDoubleLiveDataLinked( "Pitch target", pitchtarget, "deg", "" );
            dgc.addDoubleLiveDataLinked( "Heading", heading, "deg", "" );
            dgc.addDoubleLiveDataLinked( "Heading target", headingtarget, "deg", "" );
        }
        public override void Serialize( ESerializer ser ) {
            base.Serialize( ser );
            ser.LinkedDouble( roll, "Roll" );
            ser.LinkedDouble( rolltarget, "RollTarget" );
            ser.LinkedDouble( pitch, "Pitch" );
            ser.LinkedDouble( pitchtarget, "PitchTarget" );
            ser.LinkedDouble( heading, "Heading" );
            ser.LinkedDouble( headingtarget, "HeadingTarget" );
        }

        public override void prepare( GraphicsWrapper g, DrawInfo di ) {
            base.prepare( g, di );
            // The width is that of eleven W characters in the label font, so it scales with the
            // font. With the DXF surface's estimate at height 20, this is 11 × 20 × 0.6 = 132.
            w_px = g.MeasureString( "WWWWWWWWWWW", di.f1 ).x;
        }

        public override void paint( GraphicsWrapper g, double x, double y, DrawInfo di ) {
            base.paint( g, x, y, di );

            // Values are copied into the drawing object on every paint, so it always shows this
            // frame's linked values.
            horizon.roll = roll.val;
            horizon.pitch = pitch.val;
            horizon.heading = heading.val;
            horizon.rollTarget = rolltarget.val;
            horizon.pitchTarget = pitchtarget.val;
            horizon.headingTarget = headingtarget.val;

            ERectangle R = new ERectangle( x, y, w_px, h_px );

            // The rectangle shrinks by the margin on each side before drawing.
            horizon.DrawHorizon( g, R.inflate( -di.margin_px ), di.f1 );
        }

        /// <summary>
        /// Drives the drawing from the Roll, Pitch and Heading sliders plus an 8 degree sine
        /// wobble. Targets get the plain slider values, so the gap between value and target is the
        /// wobble. paint assigns these fields again from the linked values.
        /// </summary>
        public void simulate() {
            double xRoll = GlobalSingleton.DataModel.getSliderValue( "Roll", -90, 90, 0, false );
            double xPitch = GlobalSingleton.DataModel.getSliderValue( "Pitch", -90, 90, 0, false );
            double xHeading = GlobalSingleton.DataModel.getSliderValue( "Heading", -180, 180, 0, false );

            // TickCount is in milliseconds, so this wobble repeats about every 2π × 200 ≈ 1257 ms.
            // Pitch and heading use 300 and 250, which give different periods.
            horizon.roll = 8 * Math.Sin( System.Environment.TickCount / 200.0 ) + xRoll;
            horizon.pitch = 8 * Math.Sin( System.Environment.TickCount / 300.0 ) + xPitch;
            horizon.heading = 8 * Math.Sin( System.Environment.TickCount / 250.0 ) + xHeading;

            horizon.rollTarget = xRoll;
            horizon.pitchTarget = xPitch;
            horizon.headingTarget = xHeading;
        }

        public override string GetValue() {
            string s = "";
            // Invariant culture keeps a dot as the decimal separator on any system locale; the
            // values are joined with " & ".
            s += "roll:" + roll.val.ToString( "F1", CultureInfo.InvariantCulture ) + " & ";
            s += "pitch:" + pitch.val.ToString( "F1", CultureInfo.InvariantCulture ) + " & ";
            s += "heading:" + heading.val.ToString( "F1", CultureInfo.InvariantCulture ) + " & ";

            s += "rollT:" + rolltarget.val.ToString( "F1", CultureInfo.InvariantCulture ) + " & ";
            s += "pitchT:" + pitchtarget.val.ToString( "F1", CultureInfo.InvariantCulture ) + " & ";
            s += "headingT:" + headingtarget.val.ToString( "F1", CultureInfo.InvariantCulture );

            return s;
        }

        public override bool ForOutsideSourcesMediePlayer() {
            return true;
        }

    }

    class PitchRollWidget : BaseWidget
    {
        public LinkedDouble Roll = new LinkedDouble();
        public LinkedDouble Pitch = new LinkedDouble();

        PitchRollDrawing renderer = new PitchRollDrawing();

        /// <summary>
        /// Links the two values to series named seriesName plus " Roll" and " Pitch", so seriesName
        /// "Hull" links "Hull Roll" and "Hull Pitch". A provider that is not an ENMSelectable is
        /// passed as null.
        /// </summary>
        public PitchRollWidget( ILiveDataProvider provider, string seriesName, DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV ) : base( alignH, alignV, new GlobalSingletonWrapper() ) {
            Roll.setLink( provider as ENMSelectable, seriesName + " Roll" );
            Pitch.setLink( provider as ENMSelectable, seriesName + " Pitch" );
            WidgetName = "PitchRoll";
        }

        public PitchRollWidget() : this( null, null ) {
        }

        public PitchRollWidget( DrawInfo.WidgetHOptions? alignHorizontal, DrawInfo.WidgetVOptions? alignVertical ) : base( alignHorizontal, alignVertical, new GlobalSingletonWrapper() ) {
            WidgetName = "PitchRoll";
        }
        public PitchRollWidget( PitchRollWidget pitchRollWidget ) : base( pitchRollWidget, new GlobalSingletonWrapper() ) {
            this.Roll = pitchRollWidget.Roll;
            this.Pitch = pitchRollWidget.Pitch;
        }

        public void simulate() {
            double xRoll = GlobalSingleton.DataModel.getSliderValue( "Roll", -90, 90, 0, false );
            double xPitch = GlobalSingleton.DataModel.getSliderValue( "Pitch", -90, 90, 0, false );
            double xHeading = GlobalSingleton.DataModel.getSliderValue( "Heading", -180, 180, 0, false );


            renderer.Roll = 8 * Math.Sin( System.Environment.TickCount / 200.0 ) + xRoll;
            renderer.Pitch = 8 * Math.Sin( System.Environment.TickCount / 300.0 ) + xPitch;
        }
        public override void GetDynamicGrid( dynamicGridContent dgc ) {
            base.GetDynamicGrid( dgc );
            dgc.addDoubleLiveDataLinked( "Roll", Roll, "deg", "" );
            dgc.addDoubleLiveDataLinked( "Pitch", Pitch, "deg", "" );
        }
        public override void Serialize( ESerializer ser ) {
            base.Serialize( ser );
            ser.LinkedDouble( Roll, "Roll" );
            ser.LinkedDouble( Pitch, "Pitch" );
        }

        public override void prepare( GraphicsWrapper graphicsWrapper, DrawInfo drawInfo ) {
            base.prepare( graphicsWrapper, drawInfo );
            // Seven W characters wide, narrower than the horizon widget's eleven.
            w_px = graphicsWrapper.MeasureString( "WWWWWWW", drawInfo.f1 ).x;
        }

        public override void paint( GraphicsWrapper graphicsWrapper, double x, double y, DrawInfo drawInfo ) {
            base.paint( graphicsWrapper, x, y, drawInfo );
            // As in the horizon widget, the linked values overwrite the renderer's values on every
            // paint.
            renderer.Roll = Roll.val;
            renderer.Pitch = Pitch.val;

            ERectangle R = new ERectangle( x, y, w_px, h_px );

            renderer.DrawHorizon( graphicsWrapper, R.inflate( -drawInfo.margin_px ), drawInfo.f1 );
        }

        public override string GetValue() {
            string s = "";
            s += "roll:" + Roll.val.ToString( "F1", CultureInfo.InvariantCulture ) + " & ";
            s += "pitch:" + Pitch.val.ToString( "F1", CultureInfo.InvariantCulture ) + " & ";
            return s;
        }
        public override bool ForOutsideSourcesMediePlayer() {
            return true;
        }
    }

    /// <summary>
    /// Shows its name above one linked number, formatted with the number's unit.
    /// </summary>
    class NumericWidget : BaseWidget
    {
        public LinkedDouble liveItem = new LinkedDouble();
        /// <summary>
        /// formatter.unit is fetched again from the live data handler only when formathash changes.
        /// </summary>
        UnitFormatter formatter = new UnitFormatter();

        string s1, s2;
        int formathash = 0;

        public NumericWidget( ILiveDataProvider provider, string seriesName, DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV ) : base( alignH, alignV, new GlobalSingletonWrapper() ) {
            liveItem.setLink( provider as ENMSelectable, seriesName );
            WidgetName = seriesName;
        }
        public NumericWidget() : this( null, null ) {
        }
        public NumericWidget( DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV ) : base( alignH, alignV, new GlobalSingletonWrapper() ) {
            WidgetName = "Numeric";
        }
        public NumericWidget( NumericWidget nw) : base( nw, new GlobalSingletonWrapper() ) {
            this.liveItem = nw.liveItem;
            this.s1 = nw.s1;
            this.s2 = nw.s2;
        }
        public override bool IsValidData() {
            return base.IsValidData();
        }

        public override void prepare( GraphicsWrapper g, DrawInfo di ) {
            // A hash of the link, the unit and whether a value exists. A change in any of them
            // fetches the unit again; otherwise the handler is not asked on every frame.
            Hash h = new Hash();
            h.add( liveItem.getLinkString() );
            h.add( liveItem.unit );
            h.add( liveItem.HasValue );
            if (h.val != formathash) {
                formathash = h.val;
                formatter.unit = GlobalSingleton.LiveDataHandler.getUnit( liveItem.Provider, liveItem.Dataname );
            }

            s1 = WidgetName;
            // Invalid data shows "-" instead of a number.
            s2 = liveItem.valid ? formatter.asString( liveItem.val ) : "-";

            EVector2D s1s = g.MeasureString( s1, di.f1 );
            EVector2D s2s = g.MeasureString( s2, di.f2 );
            // w_px only grows: a long value widens the widget, and it stays that wide for later,
            // shorter values.
            w_px = Math.Max( w_px, s1s.x );
            w_px = Math.Max( w_px, s2s.x );
        }

        public override void paint( GraphicsWrapper g, double x, double y, DrawInfo di) {
            base.paint( g, x, y, di);

            ERectangle R0 = new ERectangle( x, y, w_px, h_px );

            ERectangle R1;
            ERectangle R2;

            // The top part gets the label font's height and the bottom part the value font's
            // height.
            R0.SplitInTwoVertical( di.f1h, di.f2h, 0, out R1, out R2 );

            GraphicsWrapper.GraphicsBrush b = g.CreateBrush( Color.FromArgb( 255, 255, 255 ) );
            g.DrawStringLeftClipped( s1, di.f1, b, R1 );
            g.DrawStringLeftClipped( s2, di.f2, b, R2 );
        }

        protected override bool isvalid() {
            return liveItem.valid;
        }

        public override void GetDynamicGrid( dynamicGridContent dgc ) {
            base.GetDynamicGrid( dgc );
            dgc.addDoubleLiveDataLinked( "Value", liveItem, "", "" );
            dgc.addClass( formatter );
        }

        public override void Serialize( ESerializer ser ) {
            base.Serialize( ser );
            ser.LinkedDouble( liveItem, "LiveItem" );
            ser.SerializeSerializable( formatter, "Formatter" );
        }

        public override string GetValue() {
            return formatter.asString( liveItem.val );
        }

        public override bool ForOutsideSourcesMediePlayer() {
            return true;
        }
    }

    /// <summary>
    /// Shows a name above a linked string whose colour comes from state attributes.
    /// </summary>
    class TextWidget : BaseWidget
    {

        public LinkedString liveString = new LinkedString();

        public TextWidget( ILiveDataProvider provider, string seriesName, DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV ) : base( alignH, alignV, new GlobalSingletonWrapper()  ) {
            liveString.setLink( provider as ENMSelectable, seriesName );
            WidgetName = seriesName;
        }
        public TextWidget() : this( null, null ) {
        }
        public TextWidget( DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV ) : base( alignH, alignV, new GlobalSingletonWrapper() ) {
            WidgetName = "Text";
        }
        public TextWidget( TextWidget tw ) : base( tw, new GlobalSingletonWrapper() ) {
            this.liveString = tw.liveString;
            this.s1 = tw.s1;
            this.s2 = tw.s2;
        }

        protected string s1, s2;

        public override void prepare( GraphicsWrapper g, DrawInfo di ) {
            s1 = WidgetName;
            // The text that paint draws is fixed here; paint reads the colour later.
            s2 = liveString.str;

            EVector2D s1s = g.MeasureString( s1, di.f1 );
            EVector2D s2s = g.MeasureString( s2, di.f2 );
            // As in the numeric widget, the width only grows; GetDynamicGrid resets it when the
            // link changes.
            w_px = Math.Max( w_px, s1s.x );
            w_px = Math.Max( w_px, s2s.x );
        }

        public override void paint( GraphicsWrapper g, double x, double y, DrawInfo di ) {
            base.paint( g, x, y, di );

            Color cBrush = Color.FromArgb( 255, 255, 255 );
            // Only the attributes decide the colour; the drawn text is s2 from prepare.
            liveString.getStringAndAttributes( out var v, out var attrs );
            if (!string.IsNullOrEmpty( attrs )) {
                // Matching ignores case and works by substring, and the checks run in order. When
                // several states appear, "state=bad" wins over warning and warning wins over good.
                // With no state the text stays white.
                attrs = attrs.ToLower();
                if (attrs.Contains( "state=good" )) {
                    cBrush = CoreColors.Green;
                }
                if (attrs.Contains( "state=warning" )) {
                    cBrush = CoreColors.Yellow;
                }
                if (attrs.Contains( "state=bad" )) {
                    cBrush = CoreColors.Red;
                }
            }

            // The label is drawn in white at y, and the value one label-font height below it.
            g.DrawString( s1, di.f1, g.CreateBrush( Color.White ), x, y );
            g.DrawString( s2, di.f2, g.CreateBrush( cBrush ), x, y + di.f1h );
        }

        protected override bool isvalid() {
            return liveString.valid;
        }

        public override void GetDynamicGrid( dynamicGridContent dgc ) {
            base.GetDynamicGrid( dgc );
            var le = dgc.AddStringLiveDataLinked( "Text", liveString, "" );
            // Setting w_px to 0 lets the next prepare measure the new text from scratch instead of
            // keeping the old, wider size.
            le.onChanged += () => {
                w_px = 0;
                return;
            };
        }

        public override void Serialize( ESerializer ser ) {
            base.Serialize( ser );
            ser.LinkedString( liveString, "liveString", "" );
        }

        public override string GetValue() {
            return liveString.str;
        }

        public override bool ForOutsideSourcesMediePlayer() {
            return true;
        }

        public override void GetContextMenuItems( ToolStripItemCollection items ) {
            base.GetContextMenuItems( items );

            ActionEater cm = new ContextWrap( this, items );

            // Offers Hide while visible and Show while hidden, so only the opposite state is ever
            // listed.
            if (m_bVisible)
                cm.add( "Hide", Hide );
            else
                cm.add( "Show", Show );
        }
    }

    /// <summary>
    /// Shows a PNG picture scaled to the widget height.
    /// </summary>
    class ImageWidget : BaseWidget
    {
        protected string picturepath;

        Bitmap bm;

        public ImageWidget() : this( null, null ) {
        }
        public ImageWidget( DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV ) : base( alignH, alignV, new GlobalSingletonWrapper() ) {
            WidgetName = "Image";
        }
        public ImageWidget( ImageWidget iw ) : base( iw, new GlobalSingletonWrapper() ) {
            this.picturepath = iw.picturepath;
            this.bm = iw.bm;
        }
        public override void prepare( GraphicsWrapper g, DrawInfo di ) {
            if (bm != null) {
                var hh = di.widgeth_px;
                // Keeps the picture's aspect ratio: a 200 by 100 bitmap at widget height 40 gets
                // width 80. Without a picture the widget is square.
                w_px = hh * bm.Width / bm.Height;
            } else {
                w_px = di.widgeth_px;
            }
        }

        public override void paint( GraphicsWrapper g, double x, double y, DrawInfo di ) {
            if (bm == null) {
                base.paint( g, x, y, di );
                return;
            }
            // Only a FormGraphicsWrapper draws the picture. On other surfaces a loaded picture
            // draws nothing, not even the base widget.
            if (g is FormGraphicsWrapper fgw) {
                fgw.g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                fgw.g.DrawImage( bm, (float)x, (float)y, (float)w_px, (float)di.widgeth_px );
            }
        }
        public override void GetDynamicGrid( dynamicGridContent dgc ) {
            base.GetDynamicGrid( dgc );
            dgc.addFile( "Image", "picturepath", ".png", "Image (*.png)|*.png", "" );
        }
        public override void Serialize( ESerializer ser ) {
            base.Serialize( ser );
            // Stores the file path and copies the file into the project as shared.
            ser.SerializeFileAndCopyToProject( ref picturepath, "ImageFile", NMExtensions.FileUse.Shared );
        }
        public override bool OnTimer( int ticks ) {
            bool tr = base.OnTimer( ticks );
            // Reloads the bitmap whenever picturepath differs from the value seen on the previous
            // tick, under its own "ww" key.
            if (DirtyCheck.begin( this, "ww" ).add( picturepath ).isDirty()) {
                try {
                    // If loading throws, bm keeps its earlier picture, and the widget still asks
                    // for a redraw.
                    bm = EUtil.ImageFromFile( picturepath );
                } catch (Exception ) {

                }
                tr = true;
            }
            return tr;
        }
        public override string GetValue() {
            return picturepath;
        }
    }

    /// <summary>
    /// A horizontal scale from min to max with minor and major ticks, labels under the major ticks
    /// and a triangle marker at the linked value.
    /// </summary>
    class ScaleWidget : BaseWidget
    {
        public ScaleWidget() : this( null, null ) {
        }
        LinkedDouble liveItem = new LinkedDouble();
        /// <summary>
        /// These defaults match the defaults passed to Serialize.
        /// </summary>
        double min = -10, max = 10;
        protected double val;
        double penw_minor = 2;
        double penw_major = 3;
        double barpos_frac = 0.4;
        double barh_frac = 0.15;
        double tickmargin_frac = 0.05;
        double barmargin_frac = 0.1;

        // variable caching
        double oldval = double.NaN;

        public ScaleWidget( DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV ) : base( alignH, alignV, new GlobalSingletonWrapper() ) {
        }
        public ScaleWidget( ScaleWidget sw) : base( sw, new GlobalSingletonWrapper() ) {
            this.liveItem = sw.liveItem;
            this.min = sw.min;
            this.max = sw.max;
            this.val = sw.val;
            this.penw_minor = sw.penw_minor;
            this.penw_major = sw.penw_major;
            this.barpos_frac = sw.barpos_frac;
            this.barh_frac = sw.barh_frac;
            this.tickmargin_frac = sw.tickmargin_frac;
            this.barmargin_frac = sw.barmargin_frac;
        }

        /// <summary>
        /// Tick layout for one paint. Values are held as longs in units of 1e-12, so stepping and
        /// the modulo test for major ticks stay exact.
        /// </summary>
        class ticks
        {
            public long tick0, tick1, qmajor, qminor;
            public double barxbeg, barxend, barw;
            public int numDecimals;

            public ticks( double min, double max, double x, double w, double barmargin_frac ) {
                // Example: min −10 and max 10 give tickmin −1e13 and tickmax 1e13.
                long tickmin = (long)Math.Round( min * 1e12 );
                long tickmax = (long)Math.Round( max * 1e12 );
                int decimals = 5;
                // Splits the range into five; the integer division is done on longs before the
                // result becomes a double.
                double dist = (tickmax - tickmin) / decimals;
                // FindNiceStep turns this into the major step and gives the number of decimals for
                // the labels. The minor step is a nice step near a fifth of the major step.
                qmajor = (long)Geometry.FindNiceStep( dist, out numDecimals, 1 );
                qminor = (long)Geometry.FindNiceStep( qmajor / 5, 1 );
                // Starts from the range midpoint placed on the minor grid. Integer division
                // truncates toward zero, so for −10 to 10 this is 0.
                long q = (tickmin + tickmax) / 2 / qminor * qminor;
                // Walks down past tickmin in minor steps, then takes one step back, giving the
                // lowest grid tick not below min; the next line likewise finds the highest tick
                // not above max. Both walks run on the grid through q, so all ticks share one
                // spacing.
                tick0 = q; while (tick0 >= tickmin) tick0 -= qminor; tick0 += qminor;
                tick1 = q; while (tick1 <= tickmax) tick1 += qminor; tick1 -= qminor;
                // With w 250 and a fraction of 0.1 the margin is 25, so the bar runs from x + 25
                // to x + 225 and barw is 200.
                double margin = w * barmargin_frac;
                barxbeg = x + margin; barxend = x + w - margin;
                barw = barxend - barxbeg;
            }

            internal double toPixels( long qcur ) {
                // Linear map with tick0 at barxbeg and tick1 at barxend. With ticks at −10 and 10
                // and barw 200, value 5 lands at barxbeg + 200 × 15 / 20 = barxbeg + 150. Values
                // outside the range fall outside the bar.
                return barxbeg + barw * (qcur - tick0) / (tick1 - tick0);
            }
        }

        public override void prepare( GraphicsWrapper g, DrawInfo di ) {
            // The width is fixed. val is sampled here, so paint and GetValue use the same value
            // for the frame.
            w_px = 250;
            val = liveItem.val;
        }
        public override void GetDynamicGrid( dynamicGridContent dgc ) {
            base.GetDynamicGrid( dgc );
            dgc.addDoubleLiveDataLinked( "Value", liveItem, "", "" );
            // The grid refers to these fields by their names, such as "min" and "penw_minor".
            dgc.addDouble( "Min", "min", "", 1, "" );
            dgc.addDouble( "Max", "max", "", 1, "" );

            dgc.addCategory( Label + " Widget Layout" );

            dgc.addSlider( "Pen width minor", "penw_minor", "px", 1, 0, 5, "", false );
            dgc.addSlider( "Pen width major", "penw_major", "px", 1, 0, 5, "", false );
            dgc.addSlider( "Bar pos", "barpos_frac", "%", 100, 0, 1, "", false );
            dgc.addSlider( "Bar height", "barh_frac", "%", 100, 0, 1, "", false );
            dgc.addSlider( "Tick standoff", "tickmargin_frac", "%", 100, 0, 0.5, "", false );
            dgc.addSlider( "Bar margin", "barmargin_frac", "%", 100, 0, 0.5, "", false );
        }
        public override void Serialize( ESerializer ser ) {
            base.Serialize( ser );
            ser.LinkedDouble( liveItem, "LiveItem" );
            ser.SerializeDouble( ref min, "Min", -10 );
            ser.SerializeDouble( ref max, "Max", 10 );
            ser.SerializeDouble( ref penw_minor, "PenWidthMinor", 2 );
            ser.SerializeDouble( ref penw_major, "PenWidthMajor", 3 );
            ser.SerializeDouble( ref barpos_frac, "BarPos", 0.4 );
            ser.SerializeDouble( ref barh_frac, "BarHeight", 0.15 );
            ser.SerializeDouble( ref tickmargin_frac, "TickStandoff", 0.05 );
            ser.SerializeDouble( ref barmargin_frac, "BarMargin", 0.1 );
        }

        public override void paint(GraphicsWrapper g, double x, double y, DrawInfo di ) {

            base.paint( g, x, y, di );

            double hh = di.widgeth_px;
            // With a widget height of 100 and the default fractions, the bar starts 40 px down and
            // is 15 px high.
            double barh = hh * barh_frac;
            double bary = y + hh * barpos_frac;

            GraphicsWrapper.GraphicsPen pen_minor = g.CreatePen( Color.White );
            pen_minor.Width = penw_minor;

            GraphicsWrapper.GraphicsPen pen_major = g.CreatePen( Color.FromArgb( 255, 32, 207, 255 ) );
            pen_major.Width = penw_major;

            GraphicsWrapper.GraphicsBrush brush = g.CreateBrush( Color.White );

            var font = g.CreateFont( di.f1.Name, di.f1.Height * 0.45);

            StringFormat centeralign = new StringFormat();
            centeralign.Alignment = StringAlignment.Center;

            // Uses the same 1e-12 fixed point as the ticks, so the marker lines up with them.
            long qval = (long)Math.Round( val * 1e12 );

            ticks t = new ticks( min, max, x, w_px, barmargin_frac );

            // A translucent dark strip behind the ticks.
            g.FillRectangle( g.CreateBrush( Color.FromArgb( 70, 0, 0, 0 ) ), t.barxbeg, bary, t.barw, barh );
            for (long qcur = t.tick0; qcur <= t.tick1; qcur += t.qminor) {
                double dcur = qcur / 1e12;
                double xx = t.toPixels( qcur );
                // Major ticks are multiples of qmajor counted from zero, not from tick0, so labels
                // fall on round values.
                bool ismajor = qcur % t.qmajor == 0;
                var pencur = ismajor ? pen_major : pen_minor;
                g.DrawLine( pencur, xx, bary, xx, bary + barh );
                if (ismajor) {
                    string s = dcur.ToString( "F" + t.numDecimals );
                    g.DrawString( s, font, brush, xx, bary + barh + hh * tickmargin_frac, centeralign );
                }
            }
            double xcur = t.toPixels( qval );
            List<EVector2D> trigon = new List<EVector2D>();
            // A triangle with its tip on the bar's top edge at the value, and a 10 px wide base 8
            // px above the tip.
            trigon.Add( new EVector2D( 0, 0 ) );
            trigon.Add( new EVector2D( -5, -8 ) );
            trigon.Add( new EVector2D( +5, -8 ) );
            foreach (var trip in trigon) {
                trip.x += xcur;
                trip.y += bary;
            }
            g.FillPolygon( brush, trigon );
            
        }

        public override string GetValue() {
            return val.ToString();
        }

        public override bool OnTimer( int ticks ) {
            var bb = base.OnTimer( ticks );
            var newval = liveItem.val;
            // The negated equality makes the NaN start count as a change on the first tick. A NaN
            // value keeps reporting a change on every tick.
            bb |= !(oldval == newval);
            oldval = newval;
            return bb;
        }
    }
}
