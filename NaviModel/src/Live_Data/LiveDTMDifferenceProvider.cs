/*
 * Publishes as live data the difference in height between two surfaces at the horizontal position
 * of a chosen object. GetLiveDataNode fills the three references from a dialog. On each tick,
 * OnTimer checks the object's x and y. When they change, CalculateDifference samples both surfaces
 * and sends the difference in metres. valid records whether the last sample found both surfaces,
 * and IsValidData combines it with Validate.
 */
using System;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;

namespace NaviModel.Live_Data
{
    /// <summary>
    /// The DTM difference monitor: the height of one surface minus the height of another under a chosen
    /// object, published as live data ("DTM Difference", group "Difference", metres) whenever the object
    /// moves, so the change between two surveys can be followed where the vessel or ROV is.
    /// </summary>
    public class LiveDTMDifferenceProvider : ENMSelectable
    {
        private NMReference<E3DLink> _from = new NMReference<E3DLink>();
        private NMReference<BaseSurvey> _dtm1 = new NMReference<BaseSurvey>();
        private NMReference<BaseSurvey> _dtm2 = new NMReference<BaseSurvey>();
        /// <summary>
        /// False until the first calculation, and false again after any position where either
        /// surface has no height.
        /// </summary>
        private bool valid;

        private class SelectDTMs : AutoForm.Host
        {
            public NMReference<E3DLink> From = new NMReference<E3DLink>();
            public NMReference<BaseSurvey> dtm1 = new NMReference<BaseSurvey>();
            public NMReference<BaseSurvey> dtm2 = new NMReference<BaseSurvey>();
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Selectable<E3DLink>("Position of", From, "The object the difference is taken under");
                v.Selectable<BaseSurvey>("DTM", dtm1, "The surface");
                v.Selectable<BaseSurvey>("Minus DTM", dtm2, "The surface subtracted");
            }
        }

        /// <summary>Asks for the object and the two surfaces; Validate tells whether all were chosen.</summary>
        public static LiveDTMDifferenceProvider GetLiveDataNode()
        {
            var p = new LiveDTMDifferenceProvider();
            var s = new SelectDTMs();
            if (new AutoForm(s, "Select DTMs", 300, false, null, null, 600).ShowDialog(GlobalSingleton.MF))
            {
                p._from = s.From;
                p._dtm1 = s.dtm1;
                p._dtm2 = s.dtm2;
                p.SetName();
            }
            // The provider is returned even when the dialog is cancelled, with empty references
            // and no name. Callers rely on Validate to tell the two cases apart.
            return p;
        }

        public bool Validate()
        {
            return _from.Target != null && _dtm1.Target != null && _dtm2.Target != null;
        }

        public static string s_GetTypeName() { return "LiveDTMDifferenceProvider"; }

        public override string GetTypeName() { return s_GetTypeName(); }

        private void SetName()
        {
            // This gives, for example, "Survey A minus Survey B under ROV". An unset target leaves
            // its part of the name empty.
            EModel.Name = $"{_dtm1.Target?.EModel.Name} minus {_dtm2.Target?.EModel.Name} under {_from.Target?.EModel.Name}";
        }

        public override bool OnTimer(int ticks)
        {
            if (Validate())
            {
                EVector3D p = _from.Target.GetCenterPositionENZ_cm();
                // Only x and y go into the dirty check, so a change in z alone does not trigger a
                // new calculation. A null position is skipped.
                if (p != null && DirtyCheck.begin(this, nameof(LiveDTMDifferenceProvider)).add(p.x).add(p.y).isDirty())
                    CalculateDifference(p);
            }
            return base.OnTimer(ticks);
        }

        private void CalculateDifference(EVector3D p_cm)
        {
            // Heights are in centimetres; int.MinValue means no surface under the position.
            double z1 = _dtm1.Target.GetFastZ(p_cm.x, p_cm.y);
            double z2 = _dtm2.Target.GetFastZ(p_cm.x, p_cm.y);
            valid = z1 != int.MinValue && z2 != int.MinValue;
            // For example, z1 = -2350 and z2 = -2410 give 60 cm, sent as 0.6 m. The value is
            // positive where the first surface is higher. It is stamped with local time.
            if (valid)
                GlobalSingleton.LiveDataHandler.AddData(this, (z1 - z2) * 0.01, "DTM Difference", "Difference", "m", DateTime.Now);
        }

        public override bool IsValidData()
        {
            return Validate() && valid;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Information");
            dgc.addReference("Position of", _from, "The object the difference is taken under");
            dgc.addReference("DTM", _dtm1, "The surface");
            dgc.addReference("Minus DTM", _dtm2, "The surface subtracted");
            base.GetDynamicGrid(dgc);
        }

        public override void Serialize(ESerializer ser)
        {
            // The references are written under the keys "From", "DTM1" and "DTM2", before the base
            // data.
            ser.SerializeReference(_from, "From");
            ser.SerializeReference(_dtm1, "DTM1");
            ser.SerializeReference(_dtm2, "DTM2");
            base.Serialize(ser);
        }
    }
}
