/*
 * Represents a synthetic buoy, a buoy that exists only through commands sent to the AIS
 * transmitter, as a node in the buoy tree. CreateBuoyFromSentence rebuilds a buoy from a NavSim
 * creation sentence plus the real coordinates. Deleting, editing and activating all go through the
 * transmitter in BuoyManager and are refused when no transmitter is set. Deletion is asynchronous:
 * a SyntheticBuoyDeleter is kept in a field so that its result handlers can detach themselves and
 * then update the manager's tree.
 */
using System;

using Alvetro.MGeodesy;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;

namespace NaviModel.AIS.SyntheticBuoyInformation
{
    class SyntheticBuoy : Buoy
    {
        /// <summary>
        /// Kept as a field, not a local, because the completion handlers need it to unsubscribe
        /// once the transmitter answers.
        /// </summary>
        SyntheticBuoyDeleter deleter;

        /// <summary>
        /// Hides the base static with `new`, so type-name lookups through this class return the
        /// synthetic type name.
        /// </summary>
        static public new string s_GetTypeName()
        {
            return "SyntheticBuoy";
        }

        public override string GetTypeName()
        {
            return SyntheticBuoy.s_GetTypeName();
        }

        public SyntheticBuoy() : base()
        {
            this.EModel.Name = "Synthetic Buoy";
        }

        protected override Buoy CreateBuoyFromSentence(string sentence, string actualLongitude, string actualLatitude, BuoySlotInformation slotInformation)
        {
            SyntheticBuoy buoy = new SyntheticBuoy();

            // Splits on ',' and '*', then drops the leading tag and the trailing checksum, so
            // parts[0] is the first data field.
            String[] parts = sentence.Split(',', '*');
            parts = Utility.SubArray(parts, 1, parts.Length - 2);

            buoy.SetBuoyId(parts[0]);
            buoy.MMSI = parts[1];
            buoy.MMSIInteger = Utility.String2Int(parts[1]);
            buoy.SetConvertedLongitude(parts[2]);
            buoy.SetConvertedLatitude(parts[3]);

            // The position comes from the separate actual longitude and latitude arguments, not
            // from the converted values in parts[2] and parts[3].
            double lon = Utility.String2Double(actualLongitude);
            double lat = Utility.String2Double(actualLatitude);
            buoy.Longitude = lon;
            buoy.Latitude = lat;
            SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
            // Tries the current WGS84-to-east/north conversion first, falls back to the older
            // degree-based one, and uses a zero vector if both return null. The same vector is
            // passed to both SetNorthing and SetEasting.
            EVector3D evect = geodesy.WGS84LonLat2EN_m(new EVector3D(lon, lat, 0.0));
            if(evect == null)
            {
                evect = geodesy.WGS84LonLat_deg2EN_mOld(new EVector3D(lon, lat, 0.0));
                if(evect == null)
                {
                    buoy.SetNorthing(new EVector3D(0, 0, 0));
                    buoy.SetEasting(new EVector3D(0, 0, 0));
                }
                else
                {
                    buoy.SetNorthing(evect);
                    buoy.SetEasting(evect);
                }
            }
            else
            {
                buoy.SetNorthing(evect);
                buoy.SetEasting(evect);
            }
            

            buoy.SetType(parts[4]);
            buoy.SetDimensionA(parts[5]);
            buoy.SetDimensionB(parts[6]);
            buoy.SetDimensionC(parts[7]);
            buoy.SetDimensionD(parts[8]);
            buoy.SetPower(parts[9]);

            buoy.SetPositionAccuracyIndex(parts[10]);
            buoy.StartingHourChannelA = parts[11];
            buoy.StartingMinuteChannelA = parts[12];
            buoy.SetStartingSlotChannelA(parts[13]);
            // The same field, parts[14], sets both the slot interval and the broadcasting interval
            // for channel A. Channel B does the same with parts[18].
            buoy.SetSlotIntervalChannelA(parts[14]);
            buoy.SetBroadcastingIntervalChannelA(parts[14]);
            buoy.StartingHourChannelB = parts[15];
            buoy.StartingMinuteChannelB = parts[16];
            buoy.SetStartingSlotChannelB(parts[17]);
            buoy.SetSlotIntervalChannelB(parts[18]);
            buoy.SetBroadcastingIntervalChannelB(parts[18]);
            buoy.SetBuoyName(parts[19]);
            // The virtual AtoN flag field is read only when the global flag is on. In that case
            // the sentence must carry 21 data fields instead of 20.
            if (BuoyManager.INCLUDE_ATON_FLAG)
            {
                buoy.SetVirtualAtoNFlag(parts[20]);
            }

            buoy.SlotInformation = slotInformation;

            return buoy;
        }

        protected override void DeleteNow()
        {
            // Deleting needs the transmitter connection. Without it, the error is logged and
            // nothing changes.
            if (BuoyManager.Transmitter == null)
            {
                GlobalSingleton.LogError("ERROR: No TCP connection found. Please open a connection to the transmitter before attempting to delete synthetic buoys.");
                return;
            }

            deleter = new SyntheticBuoyDeleter();
            // Only the deleter's outcome changes the tree. DeleteNow itself removes nothing
            // locally.
            deleter.BuoyDeleted += Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed += Deleter_BuoyDeleteFailed;
            deleter.DeleteBuoy(this.BuoyId);
        }

        protected override void Edit()
        {
            if(BuoyManager.Transmitter == null)
            {
                GlobalSingleton.LogError("ERROR: No TCP connection found. Please open a connection to the transmitter before attempting to edit synthetic buoys.");
                return;
            }
            
            SyntheticBuoyEditor editor = new SyntheticBuoyEditor(this);
            editor.ShowDialog(GlobalSingleton.MF);
        }

        override public void Activate()
        {
            // Activation sends the buoy through a SyntheticBuoyCreater, so an already active buoy
            // is not sent twice.
            if (!this.IsActive)
            {
                base.ActivateBuoy<SyntheticBuoyCreater>();
            }
            else
            {
                GlobalSingleton.LogError("Synthetic buoy is already active.");
            }
        }

        override public void Deactivate()
        {
            if (this.IsActive)
            {
                // If the transmitter-side deactivation fails, the local state is left as it was.
                if (!base.DeactivateBuoy<SyntheticBuoyDeleter>())
                {
                    return;
                }

                this.IsAlwaysOn = false;
                // Restores the display name to the buoy's own name after deactivation.
                this.EModel.Name = this.BuoyName;
                GlobalSingleton.updateAllViews();
            }
            else
            {
                GlobalSingleton.LogError("Synthetic buoy is already inactive.");
            }
        }

        private void Deleter_BuoyDeleted(int id)
        {
            // Detaches the deleter's events and its transmitter response handler, so later
            // responses do not reach this finished deletion.
            deleter.BuoyDeleted -= Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed -= Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= deleter.Transmitter_ResponseParsed;
            // Passes false when fetching the manager. If that returns null, the buoy tree is left
            // as it is.
            SyntheticBuoyManager manager = GlobalSingleton.DataModel.GetManager<SyntheticBuoyManager>(false);
            if (manager == null)
            {
                return;
            }

            manager.RemoveChildrenFromTree<SyntheticBuoy>(id);
        }

        private void Deleter_BuoyDeleteFailed(string errorMessage)
        {
            deleter.BuoyDeleted -= Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed -= Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= deleter.Transmitter_ResponseParsed;
            GlobalSingleton.LogError(errorMessage);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }
    }
}
