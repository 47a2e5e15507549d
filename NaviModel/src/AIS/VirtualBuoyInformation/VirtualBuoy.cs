/*
 * Represents a buoy held virtually on the transmitter. It builds a new buoy from a comma-separated
 * command sentence, opens an editor dialog, and deletes, activates or deactivates itself through
 * helper objects that talk to the transmitter. Deletion is asynchronous: DeleteNow hooks the
 * deleter's success and failure events. Whichever event fires unhooks both handlers and the
 * deleter's response handler. Success then removes every buoy with that ID from the
 * VirtualBuoyManager tree, and failure logs the error. Deleting and editing first check that
 * BuoyManager.Transmitter exists.
 */
using Alvetro.Utils;
using System;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.AIS.VirtualBuoyInformation
{
    class VirtualBuoy : Buoy
    {
        private VirtualBuoyDeleter deleter;

        public static new string s_getTypeName() { return "VirtualBuoy"; }
        public override string GetTypeName() { return s_getTypeName(); }

        public VirtualBuoy()
        {
            EModel.Name = "Virtaul Buoy";
        }

        protected override Buoy CreateBuoyFromSentence(string sentence, string actualLongitude, string actualLatitude, BuoySlotInformation slotInformation)
        {
            VirtualBuoy newBuoy = new VirtualBuoy();

            // Splitting on both ',' and '*' puts the header first and the checksum last. A header,
            // 21 fields and a checksum give 23 parts, and SubArray keeps the 21 parts between them
            // at indexes 0 to 20, so buffer[0] is the buoy ID.
            string[] buffer = sentence.Split(',', '*');
            buffer = Utility.SubArray(buffer, 1, buffer.Length - 2);

            newBuoy.SetBuoyId(buffer[0]);
            newBuoy.MMSI = buffer[1];
            newBuoy.MMSIInteger = Utility.String2Int(buffer[1]);
            newBuoy.SetConvertedLongitude(buffer[2]);
            newBuoy.SetConvertedLatitude(buffer[3]);

            // The stored position comes from the separate actual longitude and latitude arguments,
            // parsed as doubles. String2Double returns -1 for text it cannot parse.
            double actualLongitudeFromDouble = Utility.String2Double(actualLongitude);
            double actualLatitudeFromDouble = Utility.String2Double(actualLatitude);

            newBuoy.Longitude = actualLongitudeFromDouble;
            newBuoy.Latitude = actualLatitudeFromDouble;

            Alvetro.MGeodesy.SimpleGeodesy
                geodesy = GlobalSingleton.DataModel.GetGeodesy();

            // The grid position is first computed with the current WGS84 conversion, then with the
            // older one. It becomes the zero vector if both return null.
            Alvetro.Common.MGeometry.EVector3D gridPosition =
                geodesy.WGS84LonLat2EN_m(
                    new Alvetro.Common.MGeometry.EVector3D(actualLongitudeFromDouble, actualLatitudeFromDouble, 0));

            if (null == gridPosition)
            {
                gridPosition = geodesy.WGS84LonLat_deg2EN_mOld(new Alvetro.Common.MGeometry.EVector3D(actualLongitudeFromDouble, actualLatitudeFromDouble, 0));

                if(null == gridPosition)
                {
                    newBuoy.SetNorthing(new Alvetro.Common.MGeometry.EVector3D(0, 0, 0));
                    newBuoy.SetEasting(new Alvetro.Common.MGeometry.EVector3D(0, 0, 0));
                }
                else
                {
                    newBuoy.SetNorthing(gridPosition);
                    newBuoy.SetEasting(gridPosition);
                }
            }
            else
            {
                newBuoy.SetNorthing(gridPosition);
                newBuoy.SetEasting(gridPosition);
            }

            newBuoy.SetType(buffer[4]);
            newBuoy.SetDimensionA(buffer[5]);
            newBuoy.SetDimensionB(buffer[6]);
            newBuoy.SetDimensionC(buffer[7]);
            newBuoy.SetDimensionD(buffer[8]);
            newBuoy.SetPower(buffer[9]);
            newBuoy.SetPositionAccuracyIndex(buffer[10]);
            newBuoy.StartingHourChannelA = buffer[11];
            newBuoy.StartingMinuteChannelA = buffer[12];
            newBuoy.SetStartingSlotChannelA(buffer[13]);
            // Field 14 sets both the channel A slot interval and its broadcasting interval, and
            // field 18 does the same for channel B.
            newBuoy.SetSlotIntervalChannelA(buffer[14]);
            newBuoy.SetBroadcastingIntervalChannelA(buffer[14]);
            newBuoy.StartingHourChannelB = buffer[15];
            newBuoy.StartingMinuteChannelB = buffer[16];
            newBuoy.SetStartingSlotChannelB(buffer[17]);
            newBuoy.SetSlotIntervalChannelB(buffer[18]);
            newBuoy.SetBroadcastingIntervalChannelB(buffer[18]);
            newBuoy.SetBuoyName(buffer[19]);
            // buffer[20], the 21st field, is read only when INCLUDE_ATON_FLAG is set. Without the
            // flag, the sentence can end at the name.
            if (BuoyManager.INCLUDE_ATON_FLAG)
            {
                newBuoy.SetVirtualAtoNFlag(buffer[20]);
            }
            // The slot comes from the caller, not from the sentence.
            newBuoy.SlotInformation = slotInformation;

            return newBuoy;
        }

        protected override void DeleteNow()
        {
            // Without a transmitter, the delete is only logged and the buoy stays in the tree.
            if (BuoyManager.Transmitter == null)
            {
                GlobalSingleton.LogError("ERROR: No TCP connection found. " +
                    "Please open a connection to the transmitter before attempting " +
                    "to delete virtual buoys.");
            }
            else
            {
                // The handlers are hooked before DeleteBuoy sends anything, so a fast reply is not
                // missed. The deleter is kept in a field so the handlers can unhook from it later.
                this.deleter = new VirtualBuoyDeleter();
                this.deleter.BuoyDeleted += this.Deleter_BuoyDeleted;
                this.deleter.BuoyDeleteFailed += this.Deleter_BuoyDeleteFailed;
                this.deleter.DeleteBuoy(this.BuoyId);
            }
        }

        protected override void Edit()
        {
            if (BuoyManager.Transmitter == null)
            {
                GlobalSingleton.LogError("ERROR: No TCP connection found. " +
                    "Please open a connection to the transmitter before attempting " +
                    "to edit virtual boys.");
            }
            else
            {
                VirtualBuoyEditor virtualBuoyEditor = new VirtualBuoyEditor(this);
                // Opens a modal dialog owned by the main form.
                virtualBuoyEditor.ShowDialog(GlobalSingleton.MF);
            }
        }

        public override void Activate()
        {
            if (!IsActive)
            {
                // A VirtualBuoyCreater performs the activation through the base class.
                this.ActivateBuoy<VirtualBuoyCreater>();
            }
            else
            {
                GlobalSingleton.LogError("Virtual buoy is already active.");
            }
        }

        public override void Deactivate()
        {
            if (IsActive)
            {
                // The always-on flag and the displayed name are reset only when deactivation
                // reports success.
                if (this.DeactivateBuoy<VirtualBuoyDeleter>())
                {
                    this.IsAlwaysOn = false;
                    this.EModel.Name = BuoyName;
                    GlobalSingleton.updateAllViews();
                }
            }
            else
            {
                GlobalSingleton.LogError("Virtual buoy is already inactive.");
            }
        }

        private void Deleter_BuoyDeleted(int id)
        {
            // Unhooking comes first, so later replies reach neither this buoy nor the deleter.
            this.deleter.BuoyDeleted -= this.Deleter_BuoyDeleted;
            this.deleter.BuoyDeleteFailed -= this.Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= this.deleter.Transmitter_ResponseParsed;
            VirtualBuoyManager manager = GlobalSingleton.DataModel.GetManager<VirtualBuoyManager>(false);

            if (null == manager)
                return;

            // Removes every VirtualBuoy with this ID, frees its slot and drops its MMSI from the
            // shared dictionary. Nothing happens if the manager is not found.
            manager.RemoveChildrenFromTree<VirtualBuoy>(id);
        }

        private void Deleter_BuoyDeleteFailed(string errorMessage)
        {
            this.deleter.BuoyDeleted -= this.Deleter_BuoyDeleted;
            this.deleter.BuoyDeleteFailed -= this.Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= this.deleter.Transmitter_ResponseParsed;
            GlobalSingleton.LogError(errorMessage);
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
        }
    }
}
