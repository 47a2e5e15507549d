/*
 * Shows a survey point's deselection type, fixed at construction, as a rectangular status bulb.
 * Deactivated and Deselected both use the given deactivation color, each with its own label; other
 * types clear the label and return an empty color.
 */
using System;
using System.Drawing;
using SelroNor;

namespace NaviModel.MOVE3.Helper
{
    public class StatusBulbActivation : StatusBulb
    {
        readonly NmSurveyPoint.DeselectionType selectionType;
        readonly Color deactivationColor;

        public StatusBulbActivation(NmSurveyPoint.DeselectionType selectionType, Color deactivationColor) : 
            base(SelroNor.StatusBulbs.Type.Rectangle, String.Empty)
        {
            this.selectionType = selectionType;
            this.deactivationColor = deactivationColor;
        }

        /// <summary>
        /// GetColor sets the label text as a side effect, so the label follows the type when a
        /// color is requested.
        /// </summary>
        public override Color GetColor()
        {
            if (selectionType == NmSurveyPoint.DeselectionType.Deactivated)
            {
                this.text = "Deactivated";
                return deactivationColor;
            }
            else if (selectionType == NmSurveyPoint.DeselectionType.Deselected)
            {
                this.text = "Deselected";
                return deactivationColor;
            }
            else
            {
                this.text = String.Empty;
                return Color.Empty;
            }
        }
    }
}
