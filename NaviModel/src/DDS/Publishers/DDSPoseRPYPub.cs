/*
 * Publishes a fixed pose sample on demand from a project tree item. The constructor creates a
 * writer with default writer QoS and hooks two status events that only log. The context menu then
 * drives OnPublish, which sends one, ten or a hundred samples from a background task. s_onDrpypub
 * builds an instance on the shared participant and inserts it into the current project, refreshing
 * and selecting it there.
 */
using IDL.ALVETRO.Geometry;
using EMWCore.Interfaces;
using EMWCore.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelroNor;
using EMW;
using EDDS;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace NaviModel.DDS.Publishers
{
    public class DDSPoseRPYPub : ENMSelectable, IDisposable
    {
        readonly IDDSPublisher<PoseRPY> m_Publisher;
        PoseRPY m_Data;

        public DDSPoseRPYPub() : this(DDSParticipantSingleton.Instance) {}
         public DDSPoseRPYPub( IDDSNode node ) : base("DDS Publisher")
        {
            m_Data = new PoseRPY();
            
            EQosSettings qos = EMW.DDS.DataWriterQosDefault();
            m_Publisher = node.CreatePublisher<PoseRPY>(null, qos);
            m_Publisher.PublicationMatched += OnMatched;
            m_Publisher.OfferedIncompatibleQos += OnIncompatibleQos;
         }

        private void OnIncompatibleQos(IDDSIncompatibleQosStatus status)
        { GlobalSingleton.LogMessage($"[DDS]: Publisher Offered Incompatible Qos {status.TotalCount}"); }

        private void OnMatched(IDDSMatchedStatus status)
        { GlobalSingleton.LogMessage($"[DDS]: Publisher Matched! {status.TotalCount}"); }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Publish");
            items.Add("Publish 10");
            items.Add("Publish 100");
        }
        /// <summary>
        /// The base handles its own entries and returns the index relative to the items added here.
        /// Each test post-decrements, so index 1 fails the first test (becoming 0), runs Publish
        /// 10, and the method returns -2.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) OnPublish();
            if (nIndex-- == 0) OnPublish(10);
            if (nIndex-- == 0) OnPublish(100);
            return nIndex;
        }
        
        void OnPublish(int times = 1)
        {
            // Publishing runs on a pool thread so the menu click returns at once. With 100 repeats
            // and the 100 ms pause, the loop lasts about ten seconds. Every pass writes the same
            // values into the shared m_Data field before Publish.
            Task.Run(()
            =>
            {
                // Culture-sensitive formatting on this pool thread uses invariant rules, whatever
                // the user's locale.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                
                var rpy = new OrientationRPY_t();
                var pos = new Point3D_t();
                for (int i = 0 ; i < times; i++)
                {
                    rpy.pitch(1.0);
                    rpy.roll(2.0);
                    rpy.yaw(3.0);
                    pos.x(1.0);
                    pos.y(2.0);
                    pos.z(3.0);
                    m_Data.orientation(rpy);
                    m_Data.position( pos );
                    m_Publisher.Publish( ref m_Data );
                    Thread.Sleep(100);
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();
            m_Publisher.Dispose();
        }

        public static void s_onDrpypub(logWindowParams parameters)
        {
            DDSPoseRPYPub pub = new DDSPoseRPYPub();

            var project = GlobalSingleton.DataModel.getSelectable<EProject>();
            project.AddChild(pub);
            project.Refresh( pub );
            project.Select( pub );
        }
    }
}
