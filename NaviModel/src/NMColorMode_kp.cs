/*
 * Colours cells by their KP along the runline from the data model, using alternating stripes
 * rather than a palette; a callback displayer asks getColor for each cell.
 */
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using System;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;

namespace NaviModel
{
    class NMColorMode_kp : NMColorMode
    {
        public ColorModeKp EModel
        {
            get { return (ColorModeKp)base.EModel; }
            set { base.EModel = value; }
        }

        public new static string s_GetTypeName() { return "COLORMODE_KP"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        ColMode_CallbackDisplayer displayer;

        public NMColorMode_kp()
        {
            EModel = new ColorModeKp
                {
                    Id = base.EModel.Id,
                    RevisionNumber = base.EModel.RevisionNumber,
                    Name = "Runline"
                };
            displayer = new ColMode_CallbackDisplayer(getColor);
        }


        /// <summary>
        /// Cells without a KP, given as 1e300, are grey. The offset keeps ikp positive for KP above
        /// -10000, so the bands stay even across zero. Brightness flips with each unit of kp*1000,
        /// and hue switches between blue and red every ten units. E.g. KP 0.0123 gives ikp
        /// 10000012, which is even, so c is 150; 10000012 / 10 is 1000001, which is odd, so the
        /// colour is (150, 50, 50).
        /// </summary>
        EVector3D getColor(long e, long n, int z, ref double colorvalue)
        {
            double kp = GetDataModel().GetKp(e, n);
            if (kp == 1e300)
                return new EVector3D(200, 200, 200);
            int ikp = (int)Math.Round(kp * 1000) + 10000000;
            int c = 100;
            if ((ikp & 1) == 0)
                c = c * 150 / 100;
            if (((ikp / 10) & 1) == 0)
                return new EVector3D(50, 50, c);
            return new EVector3D(c, 50, 50);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override Alvetro.Common.DTM.Maps.ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        protected override string getDefaultPaletteName()
        {
            return "Shire";
        }
    }
}
