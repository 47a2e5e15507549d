/*
 * Stencil variant that marks points in green and calls onok(true) when confirmed. It is the
 * accepting counterpart of StencilDTMReject.
 */
using System.Drawing;
using SelroNor;
using static SelroNor.AutoForm;

namespace NaviModel
{
    internal class StencilDTMAccept : StenciledDTMDevider
    {
        public StencilDTMAccept():base()
        {
            actionColor = Color.Green;
        }

        protected override string messageRed
        {
            get { return "Points to be accepted (green)"; }
        }

        protected override string messageBlue
        {
            get { return "Outlaying points (blue)"; }
        }

        protected override string task
        {
            get { return "Stencil Accept"; }
        }

        protected override void onOK(Host h)
        {
            // The Reject variant passes false here.
            onok(true);
        }
    }
}
