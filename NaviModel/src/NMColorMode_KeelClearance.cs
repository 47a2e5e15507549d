/*
 * Colours each DTM cell by its height relative to a vessel's keel. A callback displayer calls
 * getColor for each cell, which compares the cell z with the keel z captured at the last redraw
 * and maps the difference onto palette bands one step wide. OnTimer polls the vessel and
 * recaptures keel z and palette colours when settings change, or when the keel has moved enough
 * after a cooldown. It then bumps settingsCode so the displayer redraws.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;

namespace NaviModel
{
    class NMColorMode_KeelClearance : NMColorMode
    {
        public ColorModeKeelClerance EModel
        {
            get { return (ColorModeKeelClerance)base.EModel; }
            set { base.EModel = value; }
        }
        public new static string s_GetTypeName() { return "COLORMODE_KEELCLEARANCE"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        ColMode_CallbackDisplayer displayer;
        NMReference<E3DLink> vessel;
        double drawnz;
        int[] colors;
        int last_update_time;

        public NMColorMode_KeelClearance()
        {
            vessel = new NMReference<E3DLink>();
            // NaN until the first redraw; 1e300 means the vessel had no position and makes every
            // cell grey.
            drawnz = double.NaN;
            colors = new int[1];

            // The vessel Guid comes from the reference's target when it has one, otherwise
            // Guid.Empty.
            Guid star = vessel?.Target?.GUID ?? Guid.Empty;

            EModel = new ColorModeKeelClerance
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Keel clearance",
                keel_offset = 0.00,
                step = 10.00,
                VesselId = star
            };
            displayer = new ColMode_CallbackDisplayer(getColor);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDoubleWithZUnit("Step", EModel, "step", 1);
            dgc.addReference("Vessel", vessel, "");
            dgc.addDoubleWithZUnit("Keel z", EModel, "keel_offset", 1, -1, "Vertical distance from vessel reference point to keel");
            GetDynamicGrid_Colors(dgc);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(vessel, "Vessel");
            ser.SerializeDouble(delegate { return EModel.step; }, delegate (double n) { EModel.step = n; }, "Step", 10);
            ser.SerializeDouble(delegate { return EModel.keel_offset; }, delegate (double n) { EModel.keel_offset = n; }, "KeelZ", 0);
        }

        /// <summary>
        /// Bands start one step below the keel: with step 10 and three palette colours the range is
        /// -10 to 20, scaled by 100 to -1000 to 2000, the same factor getStartZ applies to
        /// keel_offset.
        /// </summary>
        EVector3D getColor(long e, long n, int z, ref double colorvalue)
        {
            if (drawnz == 1e300)
                return new EVector3D(200, 200, 200);

            double r = z - drawnz;
            double from = -EModel.step;
            double to = (-EModel.step) + colors.Length * EModel.step;

            from *= 100;
            to *= 100;
            return ColorMapDisplayer.getPaletteColor(r, colors, from, to, false);
        }

        /// <summary>
        /// Reports the same band range as getColor but before the scaling by 100, with fading off.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = -EModel.step;
            to = (-EModel.step) + colors.Length * EModel.step;
            title = EModel.Name;
            fade = false;
            return true;
        }

        public override bool OnTimer(TimerArguments args)
        {
            double currentz = getStartZ();
            if (shouldRedraw(currentz))
            {
                colors = getPalette().getColors();
                drawnz = currentz;
                displayer.settingsCode++;
            }
            return false;
        }

        bool shouldRedraw(double currentz)
        {
            int now = Environment.TickCount;
            bool cooldown_done = now - last_update_time > 10_000; // the color mode refreshes 10 seconds after the prior one
            bool dirty = DirtyCheck.begin(this, "qthy")
                .add(palette.getHash())
                .add(EModel.step)
                .add(EModel.keel_offset)
                .isDirty();

            // While drawnz is still NaN the difference is NaN and this test is false, so only the
            // dirty check can trigger the first redraw.
            bool offset_changed = Math.Abs(currentz - drawnz) > 10; // that's 10cm!
            // A settings change redraws at once; keel movement alone waits until 10 seconds have
            // passed since the last redraw.
            if (dirty || (cooldown_done && offset_changed))
            {
                last_update_time = now;
                return true;
            }

            return false;
        }

        double getStartZ()
        {
            // Keel z is the target's position z plus keel_offset times 100; with no target the
            // 1e300 marker is returned.
            var target = vessel.Target?.GetPositionEND_cm();
            if (target == null)
            {
                return 1e300;
            }
            return target.z + EModel.keel_offset * 100;
        }

        public override Alvetro.Common.DTM.Maps.ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        protected override string getDefaultPaletteName()
        {
            return "Three";
        }

    }

}
