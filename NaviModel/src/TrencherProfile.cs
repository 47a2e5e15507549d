/*
 * A profile view tied to one TrenchingRoute. It adds the route reference and three drawing toggles
 * (shape, image and text) to the base EProfile's property grid and to its serialized data. The
 * constructor that takes a route docks the form on the right and turns off the base profile plane
 * and cut line drawing. The parameterless constructor leaves host with no target.
 */
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.ESerializer;
using SelroNor;

namespace NaviModel
{
    class TrencherProfile : EProfile
    {
       /* parameters: model wise */
        protected NMReference<TrenchingRoute> host = new NMReference<TrenchingRoute>();
        public bool _drawShape = true, _drawImage = true, _drawText = true;

        public TrencherProfile() { }

        public TrencherProfile(TrenchingRoute r)
        {
            host.Target = r;
            ((DockContent)frm).ShowHint = DockState.DockRight;
            m_bDrawProfilePlane_ = false;
            m_bDrawCutLine_ = false;
        }

        /* parameters */

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference<TrenchingRoute>("Route", host, "");

            dgc.addCategory("Profile View");
            dgc.addBool("Shape", "_drawShape", "");
            dgc.addBool("Image", "_drawImage", "");
            dgc.addBool("Text", "_drawText", "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(host, "Route");
            // The default passed here, true, matches the field initializers of all three toggles.
            ser.SerializeBool(ref _drawShape, "DrawShape", true);
            ser.SerializeBool(ref _drawImage, "DrawImage", true);
            ser.SerializeBool(ref _drawText, "DrawText", true);
        }
    }
}
