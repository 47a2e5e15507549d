/*
 * Acts as a tree node for an excavator linkage. It holds VectorHierarchy children, lets the user
 * add named ones from the context menu, and provides link geometry through ICalibrationSetup.
 * UpdateReadings must run before the Get methods are read, because it clears three lists and
 * refills them by walking the CoordinateSystemVector subtree of the first child depth first.
 * GetCoordinateSystem reads the handedness from that same first child. The node can never be
 * deleted, and on load every child receives the class-wide ShowCoordinateSystemType value.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Dredging.Calibration;
using Alvetro.Utils;
using NaviModel.Dredging.ExcavatorModules;

namespace NaviModel.Dredging.ExcavatorSetup
{
    public class ExcavatorVectorHierarchy : ENMSelectable, ICalibrationSetup
    {
        /// <summary>
        /// Shared by all instances. It is passed to each new VectorHierarchy and reapplied to every
        /// child on load.
        /// </summary>
        private static bool ShowCoordinateSystemType = false;

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("New Vector Hierarchy...");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // Index 0, after the base class has consumed its own items, is "New Vector
            // Hierarchy...". The leftover index is returned.
            if (nIndex-- == 0)
            {
                AddNewVectorHierarchy();
            }
            return nIndex;
        }

        public override bool canBeDeleted()
        {
            return false;
        }

        public override string GetLabel()
        {
            return base.GetLabel();
        }

        public void AddNewVectorHierarchy()
        {
            // Null or empty input adds nothing.
            string strName = EUtil.GetUserString("Vector Name:", "Name", string.Empty, null);
            if (!string.IsNullOrEmpty(strName))
            {
                AddChild(CreateVectorHierarchy(strName), true);
            }
        }

        private VectorHierarchy CreateVectorHierarchy(string name)
        {
            VectorHierarchy vHierarchy = new VectorHierarchy(ShowCoordinateSystemType)
            {
                EModel = { Name = name }
            };            
            return vHierarchy;
        }

        public static new string s_GetTypeName()
        {
            return "ExcavatorVectorHierarchy";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            if (ser.IsLoading())
            {
                // The foreach casts every child to VectorHierarchy.
                foreach (VectorHierarchy vH in m_Children)
                {
                    if (vH != null)
                    {
                        vH.ShowCoordinateSystemTypeProperty = ExcavatorVectorHierarchy.ShowCoordinateSystemType;
                    }
                }
            }
        }

        // will update all the readings
        private List<EVector3D> linkPositions = new List<EVector3D>();
        private List<EVector3D> linkAngles = new List<EVector3D>();
        private List<double> armLengths = new List<double>();
        public void UpdateReadings()
        {
            // The lists are cleared in place, so any caller still holding a list from a Get method
            // sees the new contents.
            this.linkAngles.Clear();
            this.linkPositions.Clear();
            this.armLengths.Clear();
            UpdateGeometry(linkAngles, linkPositions, armLengths);
        }

        private void UpdateGeometry(List<EVector3D> linkAngles, List<EVector3D> linkPositions, List<double> armLengths)
        {
            // Position the root.            
            if(m_Children.Count>0)
            {
                // Only the first child is read. If it is not a VectorHierarchy, the lists stay
                // empty.
                var rootElement = m_Children[0] as VectorHierarchy;
                
                if(rootElement != null)
                {
                    // The root position is converted from centimetres to metres by multiplying by
                    // 0.01. The root adds a position but no angle or length, so linkPositions
                    // always ends up one entry longer than the other two lists.
                    linkPositions.Add(rootElement.waypoint.GetPositionEND_cm() * 0.01);

                    foreach (CoordinateSystemVector child in rootElement.m_Children)
                    {
                        PopulateSetup(child, ref linkAngles, ref linkPositions, ref armLengths, init: true);
                    }
                }
            }            
            
        }

        /// <summary>
        /// With init set, the vector adds its own angle, length and position. Each child then adds
        /// one entry per list, with the angle read from vector, the parent, and the length and
        /// position read from the child. For example, A with child B, where B has child C, gives
        /// the entries A, then (A angle, B length, B position), then (B angle, C length, C
        /// position).
        /// </summary>
        private void PopulateSetup(CoordinateSystemVector vector, ref List<EVector3D> linkAngles, ref List<EVector3D> linkPositions, ref List<double> armLengths, bool init = false)
        {

            EVector3D vectorWrt = null;
            EVector3D angleWrt = null;
            EVector3D armWrt = null;
            

            if(init)
            {
                angleWrt = new EVector3D(vector.anglex.val, vector.angley.val, vector.anglez.val);
                linkAngles.Add(angleWrt);
                
                vectorWrt = new EVector3D(vector.dx.val, vector.dy.val, vector.dz.val);
                // The arm length is the length of (dx,dy,dz), so (3,4,0) gives 5.
                armLengths.Add(vectorWrt.Length);

                armWrt = new EVector3D(vector.e_m, vector.n_m, vector.z_m);
                linkPositions.Add(armWrt);
            }


            foreach (CoordinateSystemVector child in vector.m_Children)
            {
                angleWrt = new EVector3D(vector.anglex.val, vector.angley.val, vector.anglez.val);
                linkAngles.Add(angleWrt);

                vectorWrt = new EVector3D(child.dx.val, child.dy.val, child.dz.val);
                armLengths.Add(vectorWrt.Length);

                armWrt = new EVector3D(child.e_m, child.n_m, child.z_m);
                linkPositions.Add(armWrt);
                
                // A leaf child is already fully recorded above. Recursing without init keeps the
                // child from adding its own entry a second time.
                if(child.m_Children.Count>0)
                {
                    PopulateSetup(child, ref linkAngles, ref linkPositions, ref armLengths);
                }
            }
        }

        #region CalibrationSetup
        /// <summary>
        /// These return the live lists, not copies.
        /// </summary>
        public List<EVector3D> GetLinkAngles () => linkAngles;
        public List<EVector3D> GetLinkPositions() => linkPositions;
        public List<double> GetArmLengths() => armLengths;

        public CoordinateSystem GetCoordinateSystem()
        {
            // Only LeftHanded on the first child gives LeftHanded. Any other value, and the case
            // of no children, gives RightHanded.
            if (this.m_Children.Count > 0)
            {
                switch (((VectorHierarchy)this.m_Children[0]).GetCoordinateSystemType())
                {
                    case VectorHierarchy.CoordinateSystemType.LeftHanded:
                        return CoordinateSystem.LeftHanded;

                    case VectorHierarchy.CoordinateSystemType.RightHanded:
                        break;
                    default:
                        break;
                }
            }
            else
            {
                return CoordinateSystem.RightHanded;
            }
            return CoordinateSystem.RightHanded;
        }

        #endregion CalibrationSetup
    }
}
