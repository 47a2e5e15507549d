/*
 * Dashboard widget that shows a user-entered text centered in its rectangle. The text lives in s2,
 * is edited through the dynamic grid under key s2 and is saved by Serialize under Text; painting
 * and asString both read it through GetValueAsString.
 */
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;
using EMWCore;

namespace NaviModel.Dashboard {
    class FreeTextDBWidget : Widget {
	string s2;
	public FreeTextDBWidget() {
	    EModel.Name = "Text";
	}
	public override string GetTypeName() {
	    return s_GetTypeName();
	}
	public static string s_GetTypeName() {
	    return "FreeTextDBWidget";
	}

        public override void onPaint(GraphicsWrapper gw, ERectangle r, DrawParameters dp) {
	    base.onPaint(gw, r, dp);
	    string v = GetValueAsString();
	    // A text of exactly "-" fills the rectangle red before the text is drawn over it.
	    if (v == "-") NMDashboardView.FillRect(gw, r, CoreColors.Red);
	    GraphicsWrapper.GraphicsBrush vc = dp.valueColor;
	    NMDashboardView.drawString(gw, dp.valuefont, vc, r.CenterX, r.CenterY, 1, 1, v);
	}
	public override void GetDynamicGrid(dynamicGridContent dgc) {
	    base.GetDynamicGrid(dgc);

	    dgc.addString("Text", "s2", "");
	}
        public override void Serialize(ESerializer ser) {
	    base.Serialize(ser);
	    ser.SerializeString(ref s2, "Text", "Text");
	}
	public string GetValueAsString() {
	    return s2;
	}
        public override string asString() {
	    // With name Text and text hello, this yields "Text hello".
	    return EModel.Name+" "+GetValueAsString();
	}
    }
}
