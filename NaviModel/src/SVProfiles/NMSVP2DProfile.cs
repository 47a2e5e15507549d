/*
 * Profile view whose path is the digitized line currently held by the S.V. profile manager.
 * getProfilePath asks the manager for that line on every call and renames the model after it. It
 * returns the line's point list, or an empty list when there is no manager, no line or no points.
 * Selecting a handle forwards the selection to the callback as an NMSVProfile. Deleting removes
 * this profile from the manager before the base delete runs.
 */
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel.SVProfiles
{
    /// <summary>
    /// Profile following the line selected for processing the S.V. profiles.
    /// </summary>
    public class NMSVP2DProfile : EProfile
    {
        // This callback is invoked when this object is (de)selected by the user in the model.
        private readonly Action<NMSVProfile> _selectedSvProfileOnSelectCallback;

        private string profileLineName = string.Empty;

        public NMReference<NMSVProfileManager> _svpMangerReference = new NMReference<NMSVProfileManager>();

        public NMSVP2DProfile(NMSVProfileManager svpManager, Action<NMSVProfile> selectedSvProfileOnSelectCallback)
        {
            _selectedSvProfileOnSelectCallback = selectedSvProfileOnSelectCallback;
            _svpMangerReference.Target = svpManager;

            if (_svpMangerReference.Target.TryGetProfileLine(out var lineSelectedForProcessing))
            {
                UpdateModelName(lineSelectedForProcessing);
            }
        }

        public override List<Alvetro.Common.MGeometry.EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            // Without a manager there is no line to follow, so an empty path is returned rather
            // than dereferencing null.
            if (_svpMangerReference.Target == null)
            {
                return new List<Alvetro.Common.MGeometry.EVector3D>();
            }

            if (_svpMangerReference.Target.TryGetProfileLine(out var lineSelectedForProcessing))
            {
                UpdateModelName(lineSelectedForProcessing);
            }

            // If TryGetProfileLine fails, the out value may be null, so the null-conditional
            // access and the fallback below ensure callers never receive a null path.
            var path = lineSelectedForProcessing?.m_vPointList_cm;
            if(path == null)
            {
                path = new List<Alvetro.Common.MGeometry.EVector3D>();
            }

            return path;
        }
        private void UpdateModelName(EDigitizedLine line)
        {
            string lineName = line != null ? $"profile {line?.GetName()}" : "profile undefined";
            // For a manager labelled L and a line named A, the name becomes "L (profile A)"; with
            // no line it becomes "L (profile undefined)".
            var name = $"{_svpMangerReference.Target.GetLabel()} ({lineName})";
            EModel.Name = name;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Map View");
            dgc.addBool("Plane", "m_bDrawProfilePlane", "Draw a transparent plane in the 3D view where the profile is taken out of the terrain.");
            dgc.addBool("Cut Line", "m_bDrawCutLine", "Draw a line on the terrain in the 3D view.");
            dgc.addBool("Label", "m_bDrawProfileNameOn3DProfile", "Draw profile name on the profile shown in the 3D scene. The label is placed at the first segment (Default=false).");
        }

        protected override void OnHandleSelected(ESelectable sel)
        {   
            // The as cast yields null when the selected object is not an NMSVProfile, so the
            // callback can receive null.
            _selectedSvProfileOnSelectCallback((sel as NMSVProfile));
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
        }

        public override void OnDelete(object sender, EventArgs e)
        {
            // The manager drops its entry before the base delete runs.
            _svpMangerReference.Target.RemoveProfile(this);
            base.OnDelete(sender, e);
        }
    }
}
