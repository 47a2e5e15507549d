/*
 * Makes image pixels transparent on one side of a user-chosen boundary polygon. run opens a
 * settings form, and its OK callback checks the boundary, stores the mode flag and polygon in
 * fields, then calls execute. fire walks every pixel, maps it to map coordinates and writes a
 * zero-alpha copy of the source pixel into the destination wherever the mode and the polygon test
 * select it.
 */
using System.Drawing;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel {
    class ClipToBoundaryTool : ManipTool {

        public ClipToBoundaryTool(NMGeoTif gt) : base(gt) {

        }

        /// <summary>
        /// The form is shown with a callback rather than as a modal dialog, so clipping only
        /// happens when onClipToBoundary_OK runs. A fresh settings object is created each time, so
        /// no earlier choice is kept.
        /// </summary>
        public override void run() {
            rws = new ClipToBoundarySettings();
            new AutoForm(rws, "Clip to Boundary", 300).Show(GlobalSingleton.MF, onClipToBoundary_OK);
        }

        void onClipToBoundary_OK(AutoForm.Host h) {
            if (rws == null || rws.boundary == null) {
                EMessageBox.Show("No boundary selected", "Clip to Boundary");
                return;
            }
            // Crop keeps the inside and clears the outside, while the default Cut clears the
            // inside.
            crop = rws.mode == ClipToBoundarySettings.mm.Crop;
            // The polygon and the crop flag are kept in fields because fire reads them from there
            // rather than taking them as arguments.
            polygon = rws.boundary.getPolylineCollectionBoundary(1);
            execute();
        }


        /// <summary>
        /// Clear outside the boundaryFence
        /// </summary>
        /// <param name="bms"></param>
        /// <param name="bmd"></param>
        protected override void fire(Bitmap bms, Bitmap bmd) {
            // Pixels are read from bms and only the cleared ones are written to bmd; every other
            // pixel of bmd is left as it was.
            int numCols = bms.Width;
            int numRows = bms.Height;
            // de is the map step for one column and dn for one row. dn is negated so that
            // increasing rows move toward lower northing, and both are then rotated by gt.rotation
            // degrees.
            var de = new EVector2D(gt._pixelSizeX_m, 0);
            var dn = new EVector2D(0, -gt._pixelSizeY_m);
            de.rotateDEG(gt.rotation);
            dn.rotateDEG(gt.rotation);
            // pn holds the position of the first pixel of the current row, and point advances by
            // de along that row, so pixel (col,row) lies at start + col·de + row·dn. Example: 0.5
            // m pixels, no rotation, start (1000, 2000) puts pixel (2,3) at (1001, 1998.5).
            var pn = new EVector2D(gt.e0_m, gt.n0_m);
            for (int row = 0; row < numRows; row++) {
                var point = new EVector2D(pn);
                for (int col = 0; col < numCols; col++) {
                    // XOR selects the side: with crop true only pixels outside the polygon pass,
                    // and with crop false (Cut) only pixels inside pass.
                    if (crop ^ polygon.Contains(point)) {
                        var col1 = bms.GetPixel(col, row);
                        col1 = Color.FromArgb(0, col1.R, col1.G, col1.B); // make transparent
                        bmd.SetPixel(col, row, col1);
                    }
                    point.add(de);
                }
                pn.add(dn);
            }
        }


        /// <summary>
        /// These fields are filled by run and the OK callback and read by fire.
        /// </summary>
        ClipToBoundarySettings rws;
        bool crop;
        EPolygon2D polygon;

        /// <summary>
        /// Edited through AutoForm: ExposeGui binds the boundary to a selector button showing its
        /// label and binds the mode to radio buttons.
        /// </summary>
        class ClipToBoundarySettings : AutoForm.Host {
            public enum mm { Cut, Crop }
            public mm mode = mm.Cut;

            public ENMSelectable boundary;
            public void ExposeGui(AutoControl.Handler v) {
                v.StringButtonsReadOnly("Boundary", new string[] { "..." }, () => ObjectSelector.getLabel(boundary), i => ObjectSelector.selectBoundary(ref boundary));

                v.RadioEnum("Mode", ref mode);
            }
        }
    }
}
