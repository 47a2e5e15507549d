/*
 * Stencil variant that marks points in red and calls onok(false) when confirmed. It differs from
 * StencilDTMAccept only in its colour, texts and this flag.
 */
using System.Drawing;
using SelroNor;
using static SelroNor.AutoForm;

namespace NaviModel
{
    internal class StencilDTMReject : StenciledDTMDevider
    {
        public StencilDTMReject():base()
        {
            // Set after base() has run, so the instance starts with this colour.
            actionColor = Color.Red;
        }

        protected override string messageRed
        {
            get { return "Preview points to be rejected (red)"; }
        }

        protected override string messageBlue
        {
            get { return "Preview close outlaying points (blue)"; }
        }

        protected override string task
        {
            get { return "Stencil Reject"; }
        }

        protected override void onOK(Host h)
        {
            onok(false);
        }
    }
}
