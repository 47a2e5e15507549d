/*
 * Models the rig-move intended barge position as a 3D link that is kept in step with NaviPac in
 * both directions. Incoming HK2_RIGMOVE_DATA messages set its name, position and heading through
 * UpdatePositionAndGyro, scaled by the parent connection node's units. On each timer tick under a
 * RigMove parent, a hash of the name and centimetre position is dirty-checked. When that hash
 * changes, the position is sent back as a CMD_RM_UPDATE_BARGE packet in NaviPac units. In
 * educational mode the tick also follows the rig move's proposed colour and the flat shape file of
 * NaviPac object 0.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Linq;
using NaviModel.NaviPac;
using NaviSuiteCommunication;

namespace NaviModel
{
    public class IntendedBargePosition : E3DLink
    {
        #region Class Members & Properties

        /// <summary>
        /// Resolved from the global data model on every access, so it can be null; callers guard it
        /// with the null-conditional operator.
        /// </summary>
        private NaviPacConnectionNode naviPacConnectionNode => GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>();

        #endregion

        #region Constructors

        public IntendedBargePosition()
        {
               // Only the gyro link is set here; colour, shape and the fixed GUID come from the
               // other constructor or from Serialize.
               SetGyroLink((ENMSelectable) this, "Gyro");
        }

        /// <summary>
        /// Sets colour and shape, assigns the fixed GUID, then copies name, position and heading
        /// from the message.
        /// </summary>
        public IntendedBargePosition(TypedMessageEventArgs<HK2_RIGMOVE_DATA> e)
        {
            SetGyroLink((ENMSelectable) this, "Gyro");
            Initialize();
            SetIntendedPositionGuid();
            UpdatePositionAndGyro(e);
        }

        #endregion

        #region Method Implimentation

        private void SetIntendedPositionGuid()
        {
            //This creates a GUID of 32 characters: a 3 followed by 31 zeros.
            string id = 0.ToString("D31");
            id = 3 + id;
            // Format "N" takes exactly 32 hex digits without hyphens, and "D31" plus the leading 3
            // gives that count, so every instance gets the same GUID.
            Guid guid = Guid.ParseExact(id, "N");
            SetGUID(guid);
        }

        public void UpdatePositionAndGyro(TypedMessageEventArgs<HK2_RIGMOVE_DATA> e)
        {
            Name = e.value.anchorName;
            // Without a NaviPacConnectionNode parent, the fallback is 1 metre per unit on both
            // axes, so positions pass through unscaled.
            NaviPacUnits units = base.getParent<NaviPacConnectionNode>()?.npUnits ?? new NaviPacUnits { m_per_u_xy = 1, m_per_u_z = 1};
            (EVector3D mNavipacTranslation, EVector3D adjustedAnchorPosition) = Anchor.ScaleRigMovePositions(e.value,units);
            // The cast to object forces a reference null test. When it is null, the name set above
            // stays but position and heading are left unchanged.
            if((object)adjustedAnchorPosition == null)
            {
                return;
            }
            SetPosition(adjustedAnchorPosition);
            Gyro = e.value.heading;
        }

        /// <summary>
        /// Writes into the existing position_m vector instead of replacing it, so anything holding
        /// that vector object sees the new values.
        /// </summary>
        public override void SetPosition(EVector3D newPosition_m)
        {
            position_m.X = newPosition_m.X;
            position_m.Y = newPosition_m.Y;
            position_m.Z = newPosition_m.Z;
        }

        protected override void onEnterPosition()
        {
            // While NaviPac is online, manual position entry is skipped. With no connection node,
            // the base handling still runs.
            if(naviPacConnectionNode?.CurrentNaviPacNaviPacMode == HK_NAVIPAC_MODE.NAVIPAC_MODE_ONLINE)
            {
                return;
            }
            base.onEnterPosition();
        }

        /// <summary>
        /// Empty override, so the base edit behaviour is not run for this object.
        /// </summary>
        public override void onEdit()
        {

        }
        private void Initialize()
        {
            WPColor = AlvetroThemeColors.RigMoveProposedColor;
            if (naviPacConnectionNode?.CurrentNaviPacNaviPacMode == HK_NAVIPAC_MODE.NAVIPAC_MODE_EDUCATIONAL)
            {
                // Only NaviPac object number 0 supplies the flat shape.
                NaviPacConnectionObject naviPacObj = naviPacConnectionNode?.getSelectables<NaviPacConnectionObject>().FirstOrDefault(o => o.ObjectNo == 0);
                if (naviPacObj != null)
                {
                    setShapeFlat(naviPacObj.ShapeFileFlat);
                }
                    
            }
        }
        public override bool OnTimer(int ticks)
        {
            // Outside a RigMove parent, nothing is sent or restyled.
            if (!(m_Parent is RigMove rigMove))
            {
                return base.OnTimer(ticks);
            }

            EVector3D position_cm = GetCenterPositionENZ_cm();

            // Coordinates are truncated to whole centimetres and Z is left out, so 12345.6 cm and
            // 12345.9 cm hash alike and cause no resend.
            Hash hash = new Hash();
            hash.add(Name);
            hash.add((int) position_cm.x);
            hash.add((int) position_cm.y);
            long currentValue = hash.val;
            // Compares against the value last stored for this object under this key, so the packet
            // goes out only when name or position changes.
            if (DirtyCheck.begin(this, "IntendedPositionChange").add(currentValue).isDirty())
            {
                EVector3D position_m = position_cm * 0.01;
                NaviPacUnits units = getParent<NaviPacConnectionNode>().npUnits;

                // For example, 1000 m easting with m_per_u_xy 0.3048 gives about 3280.84 units.
                double eastingInNaviPacUnits = position_m.x / units.m_per_u_xy;
                double northingInNaviPacUnits = position_m.y / units.m_per_u_xy;

                // Only the name and anchor position carry data; the IDs, the proposed position and
                // the state are all zero.
                HK2_RIGMOVE_DATA data = new HK2_RIGMOVE_DATA
                {
                    anchorId = 0, 
                    anchorName = Name,
                    anchor = new HK2_POSITION
                    {
                        easting = eastingInNaviPacUnits,
                        northing = northingInNaviPacUnits
                    },
                    proposed = new HK2_POSITION
                    {
                        easting = 0,
                        northing = 0
                    },
                    objectNo = 0,
                    state = 0
                };

                GlobalSingleton.LogMessage($"{GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.CurrentNaviPacNaviPacMode}: Sending {HK_CMD.CMD_RM_UPDATE_BARGE.FriendlyName()} For Intended Position {Name}");


                HK2_PACKET intendedPacket = default(HK2_PACKET);
                intendedPacket.data.rm = data;
                GlobalSingleton.DataModel.SendMessage(ref intendedPacket, HK_CMD.CMD_RM_UPDATE_BARGE, data.GetType(), true);
            }


            // Colour and shape syncing runs only in educational mode.
            if (naviPacConnectionNode?.CurrentNaviPacNaviPacMode != HK_NAVIPAC_MODE.NAVIPAC_MODE_EDUCATIONAL)
            {
                return base.OnTimer(ticks);
            }
            NaviPacConnectionObject naviPacObj = naviPacConnectionNode?.getSelectables<NaviPacConnectionObject>().FirstOrDefault(o => o.ObjectNo == 0);
            if (DirtyCheck.begin(this, "cv").add(rigMove.ProposedSettings.Color).isDirty())
            {
                WPColor = rigMove.ProposedSettings.Color;
            }
            // The raw file names are compared first, then the resolved path is dirty-checked so
            // the shape reloads only when the path changes. If object 0 is absent, null is passed.
            if(naviPacObj?.ShapeFileFlat != ShapeFileFlat)
            {
                string absolutePath = null;
                if(naviPacObj != null)
                {
                    absolutePath = PathTool.getAbsolutePath(GlobalSingleton.DataModel.getProjectFolder(), naviPacObj?.ShapeFileFlat); 
                }
                if (DirtyCheck.begin(this,"cv2").add(absolutePath).isDirty())
                {
                    setShapeFlat(absolutePath);
                }
            }
            return base.OnTimer(ticks);
        }

        #endregion

        #region Serializable, DynamicGrid, & ESelectable

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Re-applies the fixed GUID after base serialization, so any GUID the base wrote or
            // read is overwritten by it.
            SetIntendedPositionGuid();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The name comes from incoming messages, so here it is only displayed read-only.
            dgc.addString("Name", "Name", "Name of this object").setCategory("General").setReadOnly(true);
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasName = false;
        }

        #endregion
    }
}
