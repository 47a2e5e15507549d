/*
 * Keeps the tree of virtual buoys in step with what the AIS transmitter accepts. Creation and
 * deletion run through VirtualBuoyCreater and VirtualBuoyDeleter: the manager subscribes to their
 * result events and runs the dialog or the create call. On a created buoy it removes any buoy with
 * the same MMSI, then adds, selects and refreshes; on a deletion it removes buoys by id. After a
 * modal dialog returns, its handlers and the helper's reply handler on the transmitter are
 * detached. Buoys placed with the picking tool keep their creater in a field until the result
 * arrives, and Create250Buoys fills the tree with a test series.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.AIS.NavSimCommunicationProtocol;
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NaviModel.AIS.VirtualBuoyInformation
{
    [XmlSerializable]
    public class VirtualBuoyManager : SpecificBuoyManager
    {
        // When virtual buoy is created by using the pointing tool, one more instance is created.
        private VirtualBuoyCreater createrFromPickingTool;

        /// <summary>
        /// Hides the base static name with new; GetTypeName returns the same string for instances.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "VirtualBuoyManager";
        }

        public override string GetTypeName()
        {
            return VirtualBuoyManager.s_GetTypeName();
        }

        public VirtualBuoyManager() : base()
        {
            this.EModel.Name = "Virtual Buoy Manager";
        }



        #region On Button Clicks

        protected override void OnCreateBuoy()
        {
            // ShowDialog is modal, so the handlers are detached as soon as the dialog closes, and
            // a reply arriving after that is not applied to the tree.
            VirtualBuoyCreater creater = new VirtualBuoyCreater(true);
            creater.BuoyCreated += Creater_BuoyCreated;
            creater.BuoyCreateFailed += Creater_BuoyCreateFailed;
            creater.ShowDialog(GlobalSingleton.MF);
            creater.BuoyCreated -= Creater_BuoyCreated;
            creater.BuoyCreateFailed -= Creater_BuoyCreateFailed;
            BuoyManager.Transmitter.ResponseParsed -= creater.Transmitter_ResponseParsed;
        }

        protected override void OnDeleteBuoy()
        {
            VirtualBuoyDeleter deleter = new VirtualBuoyDeleter();
            deleter.BuoyDeleted += Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed += Deleter_BuoyDeleteFailed;
            deleter.ShowDialog(GlobalSingleton.MF);
            deleter.BuoyDeleted -= Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed -= Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= deleter.Transmitter_ResponseParsed;
        }

        /// <summary>
        /// Runs the base behaviour first, then this class's test fill.
        /// </summary>
        protected override void OnCreate250Buoys()
        {
            base.OnCreate250Buoys();

            Create250Buoys();
        }
        #endregion On Button Clicks

        #region From Pointing Tool
        public void CreateBuoyUsingPointPickingTool(EVector3D point)
        {
            // The lambdas set createrFromPickingTool back to this creater before calling the
            // handlers, because a later picking call may have replaced the field in the meantime.
            VirtualBuoyCreater creater = new VirtualBuoyCreater(point);
            createrFromPickingTool = creater;
            creater.BuoyCreated += buoy => { createrFromPickingTool = creater; Creater_BuoyCreatedUsingPointTool(buoy); };
            creater.BuoyCreateFailed += errorMessage => { createrFromPickingTool = creater; Creater_BuoyCreateFailedUsingPointTool(errorMessage); };
            creater.OnCreateClick();
        }
        #endregion From Pointing Tool

        #region Test Methods

        public void Create250Buoys()
        {
            // Each buoy takes the next preconfigured test slot, so the slots are filled first.
            BuoySlotHandler.PopulatePreConfiguratedTestSlots();

            // Buoys step north by 0.005 in latitude from this start, so buoy 250 sits at -58.382 +
            // 249 × 0.005 = -57.137 while the longitude stays fixed. MMSIs run from 999999701 to
            // 999999950, and ids and names from VB1 to VB250.
            double startLat = -58.382;
            double startLon = -1.093;

            // One creater is reused for all 250 sends, and its fields are overwritten each round.
            VirtualBuoyCreater creater = new VirtualBuoyCreater();
            creater.BuoyCreated += VbCreater_BuoyCreated;

            String buoyName = "VB";
            int buoyId = 0;
            int mmsi = 999999700;

            for (int i = 1; i <= 250; i++)
            {
                BuoySlotInformation slotInformation = BuoySlotHandler.GetTestSlot();

                buoyId = i;
                mmsi++;
                creater.latitude = startLat.ToString();
                creater.longitude = startLon.ToString();
                creater.buoyId = buoyId.ToString();
                creater.buoyName = buoyName + buoyId.ToString();
                creater.mmsi = mmsi.ToString();
                creater.startingMinuteChannelA = slotInformation.StartingMinuteChannelA.ToString();
                creater.startingMinuteChannelB = slotInformation.StartingMinuteChannelB.ToString();
                creater.startingSlotChannelA = slotInformation.StartingSlotChannelA.ToString();
                creater.startingSlotChannelB = slotInformation.StartingSlotChannelB.ToString();
                creater.OnCreateClick();

                startLat += 0.005;

                // The 200 ms pause with message processing spaces the sends so replies can be
                // handled in between, and the whole run takes at least 50 seconds.
                Application.DoEvents();
                Thread.Sleep(200);
            }
            // Once the handler is detached, replies that arrive later are not added to the tree.
            creater.BuoyCreated -= VbCreater_BuoyCreated;
        }

        private void VbCreater_BuoyCreated(Buoy buoy)
        {
            VirtualBuoy buoyWithSameMMSIAlreadyExists = this.BuoyWithMMSIExists<VirtualBuoy>(buoy.MMSIInteger);

            if (buoyWithSameMMSIAlreadyExists != null)
            {
                this.RemoveChild(buoyWithSameMMSIAlreadyExists, ESelectable.RemoveEvents.DeleteItem);
            }
            this.AddChild(buoy, true);
            this.Select(buoy);
            this.Refresh();
        }
        #endregion Test Methods

        #region Event Handling
        /// <summary>
        /// A buoy with the same MMSI is replaced rather than duplicated.
        /// </summary>
        private void Creater_BuoyCreated(Buoy buoy)
        {
            VirtualBuoy buoyWithSameMMSIAlreadyExists = this.BuoyWithMMSIExists<VirtualBuoy>(buoy.MMSIInteger);

            if (buoyWithSameMMSIAlreadyExists != null)
            {
                this.RemoveChild(buoyWithSameMMSIAlreadyExists, ESelectable.RemoveEvents.DeleteItem);
            }

            this.AddChild(buoy, true);
            this.Select(buoy);
            this.Refresh();
        }

        private void Creater_BuoyCreateFailed(string errorMessage)
        {
            GlobalSingleton.LogError(errorMessage);
        }

        /// <summary>
        /// Deletion results carry only an id, so removal is by id rather than by buoy object.
        /// </summary>
        private void Deleter_BuoyDeleted(int id)
        {
            this.RemoveChildrenFromTree<VirtualBuoy>(id);
        }

        private void Deleter_BuoyDeleteFailed(string errorMessage)
        {
            GlobalSingleton.LogError(errorMessage);
        }

        #endregion Event Handling

        #region Event Handling Pointing Tool
        private void Creater_BuoyCreatedUsingPointTool(Buoy buoy)
        {
            // This is called when the buoy has been added to AIS and Helmsman.
            VirtualBuoy buoyWithSameMMSIAlreadyExists = this.BuoyWithMMSIExists<VirtualBuoy>(buoy.MMSIInteger);

            if (buoyWithSameMMSIAlreadyExists != null)
            {
                this.RemoveChild(buoyWithSameMMSIAlreadyExists, ESelectable.RemoveEvents.DeleteItem);
            }

            this.AddChild(buoy, true);
            this.Select(buoy);
            this.Refresh();

            // After the tree is updated, the stored creater's result handlers and its reply
            // handler on the transmitter are detached.
            createrFromPickingTool.BuoyCreated -= Creater_BuoyCreatedUsingPointTool;
            createrFromPickingTool.BuoyCreateFailed -= Creater_BuoyCreateFailedUsingPointTool;
            BuoyManager.Transmitter.ResponseParsed -= createrFromPickingTool.Transmitter_ResponseParsed;
        }

        private void Creater_BuoyCreateFailedUsingPointTool(string errorMessage)
        {
            // This is called if there was a problem adding the buoy to the AIS system.
            // We just unregister from the event so that other instances don't create the same buoy in their tree (which would simply move it around the tree).
            createrFromPickingTool.BuoyCreated -= Creater_BuoyCreatedUsingPointTool;
            createrFromPickingTool.BuoyCreateFailed -= Creater_BuoyCreateFailedUsingPointTool;
            BuoyManager.Transmitter.ResponseParsed -= createrFromPickingTool.Transmitter_ResponseParsed;
        }

        #endregion Event Handling Pointing Tool
    }
}
