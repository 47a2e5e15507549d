/*
 * Asks the user for a starting position, either typed in as northing and easting or taken from a
 * chosen waypoint. ExposeGui switches its fields on the radio selection. After the dialog returns,
 * ShowDialog reads those same fields and gives a two-element array of northing then easting, or
 * null.
 */
using System.Collections.Generic;

using static SelroNor.AutoControl;
using SelroNor;


namespace NaviModel.ROV_Controllers.Forms; 

/// <summary>
///     Form for initializing the estimated position of the ROV. Can be both manual position input or with a waypoint.
/// </summary>
internal class InitializeROVPositionForm : AutoForm.Host {
    private Waypoint waypoint;
    private double userNorthing;
    private double userEasting;
    private List<string> positionOptions = new List<string> {"Manual", "Waypoint"};
    private int positionIndex;

    public InitializeROVPositionForm(double northing, double easting) {
        this.userNorthing = northing;
        this.userEasting = easting;
    }
        
    public void ExposeGui(Handler handler) {
        handler.Radio("Position", ref this.positionIndex, this.positionOptions);
        if (positionIndex == 0) {
            handler.JekDoubleXY("Northing", ref this.userNorthing, null);
            handler.JekDoubleXY("Easting", ref this.userEasting, null);
            return;
        }
        // The waypoint is passed by ref so the selector callbacks can store the choice straight
        // into the field that ShowDialog later reads.
        handler.StringButtonsReadOnly("Waypoint", new [] {"..."}, () => ObjectSelector.getLabel(this.waypoint), _ => ObjectSelector.select(ref this.waypoint), () => ObjectSelector.getSaveKey(this.waypoint), s => ObjectSelector.set(s, ref this.waypoint));
    }
        
    public double[] ShowDialog() {
        AutoForm form = new AutoForm(this, "Initialize Position", 300);

        if (!form.ShowDialog(GlobalSingleton.MF)) return null;
        double[] position = new double[2];
        if (positionIndex == 0) {
            position[0] = userNorthing;
            position[1] = userEasting;
            return position;
        }

        // Null is returned both when the dialog is not confirmed and when waypoint mode has no
        // waypoint chosen.
        if (waypoint == null) return null;

        position[0] = waypoint.Northing;
        position[1] = waypoint.Easting;
        return position;
    }
}
