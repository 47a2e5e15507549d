using System;
using System.Windows.Forms;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviEdit.PxFormats
{
	public class MoveToIJ
	{
		public MoveToIJ()
		{
		}

		public class MoveToIJAuto : Host
		{
			// The table definition.
            NeBinGridDef binGridDefinition;

			// Edit state?
			double binGridI;
			double binGridJ;

			// Construction methods.
            public MoveToIJAuto(NeBinGridDef binGridDefinition)
            {
                this.binGridDefinition = binGridDefinition;
            } // 'Default' constructor

			/// <summary>
			/// Exposes the GUI to the user for interrogation
			/// </summary>
			/// <param name="v">The V.</param>
            public void ExposeGui(Handler v)
            {
				// Parameters - page 1
				v.Double("I", ref binGridI, string.Empty, 1.0);
				// The last argument, 1.0, is passed to the handler for both fields.
				v.Double("J", ref binGridJ, string.Empty, 1.0);
            }

			// Perform what the GUI wants to us to.
			public EVector2D GetPositionFromIJ()
			{
                // Uses the single definition given at construction.
                return IJ2EN(binGridI, binGridJ);
			} // GetPositionFromIJ

			public double I
			{
				get {
						return binGridI;
					}
			}

			public double J
			{
				get {
						return binGridJ;
					}
			}


            /// <summary>
            /// Convoluted IJ functions from the NE Reader.
            /// </summary>
            public EVector2D IJ2EN(double gridI, double gridJ)
            {
                // All offsets are taken from the grid origin easting and northing and then added
                // back.
                EVector2D origin = new EVector2D(binGridDefinition.OriginEasting, binGridDefinition.OriginNorthing);

                double temp = binGridDefinition.NodeIncI * binGridDefinition.WidthI;
                double xi = (gridI - binGridDefinition.OriginI) * temp;

                // HYPACK STUFF
                // Set Easting to negative.
				if (binGridDefinition.Method == 1049)
				{
					xi *= -1.0;
				} // HYPACK

				// Calculate position along j direction.
                temp = binGridDefinition.NodeIncJ * binGridDefinition.WidthJ;
                double yj = (gridJ - binGridDefinition.OriginJ) * temp;

                // Set up vector
                EVector2D gvec = new EVector2D(xi, yj);

                // Rotate about origin
                double angle_deg = binGridDefinition.MapBearingJ * 180.0 / Math.PI;

                // The bearing is converted from radians to degrees and applied clockwise: 90°
                // turns (30, 0) into (0, -30) if rotateDEG is counter-clockwise.
                gvec.rotateDEG((360.0 - angle_deg));

                // Move to origin and return.
                return new EVector2D(origin) + gvec;

            } // IJ2EN

		} // MoveToIJAuto

	} // MoveToIJ

} // Ns
