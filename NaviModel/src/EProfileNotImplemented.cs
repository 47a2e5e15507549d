/*
 * Gives the profile fixed synchronization answers, a constant name and DateTime.MinValue, while
 * setting a sync time aims the 3D camera at the track record found for that time.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Windows.Forms;
using static Alvetro.Utils.GlobalUnitScheme;

namespace NaviModel
{
    partial class EProfile
    {
        #region synchronization - not implemented for cross profile

        public override string getSyncName()
        {
            return "GetType";
        }

        public override DateTime GetMySyncDateTime()
        {
            return DateTime.MinValue;
        }

        public override void SetMySyncDateTime( DateTime dt )
        {
            var rec = (TrackRecord)GlobalSingleton.DataModel.GetAnyTrackPositionForTime( dt, false );
            GlobalSingleton.glp.Camera.SetTarget( rec );
        }

        #endregion
    }
}
