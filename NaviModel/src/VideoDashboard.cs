/*
 * Widgets for subtitle playback that are filled from text values instead of live data. Each one
 * overrides SetValue to turn its string into the state its base widget draws, and each reports
 * true from IsSubtitlePlaybackWidget. Most numeric parsers use the invariant culture and fall back
 * to 0 on a bad value. The audio and slider widgets parse with the current culture.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;


using NaviModel.VideoDisplay;
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;

using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace NaviModel {
  internal class PlaybackSubtitleTextWidget : TextWidget {
    #region ctors
    public PlaybackSubtitleTextWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    /// <summary>
    /// The width becomes the larger of the label width and the value width, and never goes below 0.
    /// For example, a 40 px name and a 65 px value give w_px = 65.
    /// </summary>
    public override void prepare(GraphicsWrapper g, DrawInfo di) {
      s1 = WidgetName;
      EVector2D v2Size1 = g.MeasureString(s1, di.f1);
      EVector2D v2Size2 = g.MeasureString(s2, di.f2);

      w_px = System.Math.Max(0, v2Size1.x);
      w_px = System.Math.Max(w_px, v2Size2.x);
    }
    public override void SetValue(string value) {
      s2 = value;
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }

  internal class PlaybackSubtitleImageWidget : ImageWidget {
    #region ctors
    public PlaybackSubtitleImageWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    public override void SetValue(string path) {
      picturepath = path;
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }

  internal class PlaybackSubtitleScaleWidget : ScaleWidget {
    #region ctors
    public PlaybackSubtitleScaleWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    /// <summary>
    /// Holds the last parsed value until prepare copies it into val.
    /// </summary>
    double newVal;

    public override void prepare(GraphicsWrapper g, DrawInfo di) {
      // val is assigned after base.prepare, so the base runs with the previous value, and the new
      // value takes effect for drawing.
      base.prepare(g, di);
      val = newVal;
    }
    public override void SetValue(string value) {
      try {
        // Invariant culture means "12.5" always parses as twelve and a half. Anything unparsable,
        // including null, sets the value to 0.
        newVal = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
      } catch {
        newVal = 0;
      }
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }

  internal class PlaybackSubtitleAudioWidget : AudioWidget {
    #region ctors
    public PlaybackSubtitleAudioWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    public override void prepare(GraphicsWrapper g, DrawInfo di) {
      // The width starts at widgetWidth and grows only if the name is wider.
      w_px = widgetWidth;
      s1 = WidgetName;
      EVector2D v2Size1 = g.MeasureString(s1, di.f1);

      w_px = System.Math.Max(w_px, v2Size1.x);
    }
    public override void SetValue(string audioPeaks) {
      this.audioPeaks = new List<float>();
      // Peaks are separated by ';', and empty entries are skipped, so "0.2;0.7;" yields two peaks
      // and pens = 2. There is no catch here, so a non-numeric entry throws out of SetValue.
      string[] audiopeaksAsString = audioPeaks.Split(';');
      List<float> floatAudioPeaks = new List<float>();
      foreach (string peak in audiopeaksAsString) {
        if (peak != "" && peak != null) {
          floatAudioPeaks.Add(float.Parse(peak));
        }
      }
      this.audioPeaks.AddRange(floatAudioPeaks);
      pens = this.audioPeaks.Count;
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }

  internal class PlaybackSubtitleCompassOverlayWidget : CompassOverlayWidget {
    #region ctors
    public PlaybackSubtitleCompassOverlayWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    public override void SetValue(string value) {
      try {
        var _heading = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        // An unparsable heading resets to 0, not to the previous heading.
        heading.val = _heading;
      } catch {
        heading.val = 0;
      }
    }
    public override void prepare(GraphicsWrapper g, DrawInfo di) {
      base.prepare(g, di);
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }
  
  internal class PlaybackSubtitleHorizonWidget : HorizonWidget {
    #region ctors
    public PlaybackSubtitleHorizonWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    public override void SetValue(string value) {
      // The value is '&'-separated "key:number" pairs, for example "roll:5 & pitch:-2.5", which
      // sets roll 5 and pitch -2.5. Keys are case-sensitive, and unknown keys are ignored. A
      // malformed pair, such as one without ':', is swallowed, so that field keeps its earlier
      // value.
      var items = value.Split('&');
      foreach (var item in items) {
        try {
          var parts = item.Trim().Split(':');
          var type = parts[0];
          if (type == "roll") {
            roll.val = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
          } else if (type == "pitch") {
            pitch.val = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
          } else if (type == "heading") {
            heading.val = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
          } else if (type == "rollT") {
            rolltarget.val = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
          } else if (type == "pitchT") {
            pitchtarget.val = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
          } else if (type == "headingT") {
            headingtarget.val = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
          }
        } catch { }
      }
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }

  internal class PlaybackSubtitleTurnsWidget : TurnsWidget {
    #region ctors
    public PlaybackSubtitleTurnsWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    public override void SetValue(string value) {
      try {
        var _angleTravelled = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        angleTravelled.val = _angleTravelled;
      } catch {
        angleTravelled.val = 0;
      }
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }

  internal class PlaybackSubtitleSliderWidget : SliderWidget {
    #region ctors
    public PlaybackSubtitleSliderWidget(DrawInfo.WidgetHOptions alignH, DrawInfo.WidgetVOptions alignV) : base(alignH, alignV) {
    }
    #endregion ctors

    #region Overriden Methods
    public override void prepare(GraphicsWrapper g, DrawInfo di) {
      // The width is fixed at 250 px. The medium threshold is clamped so it never exceeds the high
      // threshold: medium 80 with high 60 becomes 60.
      w_px = 250;
      if (mediumWarningThres > highWarningThres) {
        mediumWarningThres = highWarningThres;
      }
    }
    public override void SetValue(string value) {
      // TryParse uses the current culture and sets val to 0 when parsing fails.
      double.TryParse(value, out this.val);
    }
    public override bool IsSubtitlePlaybackWidget() {
      return true;
    }
    #endregion Overriden Methods
  }
}
