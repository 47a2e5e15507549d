/*
 * Manages the tree of synthetic buoys and opens the create and delete dialogs. Each dialog runs
 * modally, with the manager's result handlers attached only for that dialog's lifetime. After the
 * dialog closes, those handlers and the dialog's transmitter response handler are removed. A
 * successful create replaces any existing buoy with the same MMSI, and a successful delete removes
 * the tree nodes with the reported id.
 */
using SelroNor;
using Alvetro.Common.MGeometry;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;

namespace NaviModel.AIS.SyntheticBuoyInformation
{
    class SyntheticBuoyManager : SpecificBuoyManager
    {
        static public new string s_GetTypeName()
        {
            return "SyntheticBuoyManager";
        }

        public override string GetTypeName()
        {
            return SyntheticBuoyManager.s_GetTypeName();
        }

        public SyntheticBuoyManager() : base()
        {
            this.EModel.Name = "Synthetic Buoy Manager";
        }

        protected override void OnCreateBuoy()
        {
            SyntheticBuoyCreater creater = new SyntheticBuoyCreater(true);
            creater.BuoyCreated += Creater_BuoyCreated;
            creater.BuoyCreateFailed += Creater_BuoyCreateFailed;

            // ShowDialog blocks until the form closes, so every create made from the form reports
            // through these handlers before they are removed.
            creater.ShowDialog(GlobalSingleton.MF);

            creater.BuoyCreated -= Creater_BuoyCreated;
            creater.BuoyCreateFailed -= Creater_BuoyCreateFailed;
            // Removes the creater's response handler from the shared transmitter, so the closed
            // dialog gets no more replies.
            BuoyManager.Transmitter.ResponseParsed -= creater.Transmitter_ResponseParsed;
        }

        protected override void OnDeleteBuoy()
        {
            SyntheticBuoyDeleter deleter = new SyntheticBuoyDeleter();
            deleter.BuoyDeleted += Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed += Deleter_BuoyDeleteFailed;

            deleter.ShowDialog(GlobalSingleton.MF);

            deleter.BuoyDeleted -= Deleter_BuoyDeleted;
            deleter.BuoyDeleteFailed -= Deleter_BuoyDeleteFailed;
            BuoyManager.Transmitter.ResponseParsed -= deleter.Transmitter_ResponseParsed;
        }

        private void Creater_BuoyCreated(Buoy buoy)
        {
            // Replacing an existing buoy with the same MMSI keeps at most one tree node per MMSI
            // when a buoy is created again.
            SyntheticBuoy oldBuoy = BuoyWithMMSIExists<SyntheticBuoy>(buoy.MMSIInteger);
            if (oldBuoy != null)
            {
                RemoveChild(oldBuoy, ESelectable.RemoveEvents.REMOVE);
            }

            AddChild(buoy, true);
            Select(buoy);
            Refresh();
        }

        private void Creater_BuoyCreateFailed(string errorMessage)
        {
            GlobalSingleton.LogError(errorMessage);
        }

        private void Deleter_BuoyDeleted(int id)
        {
            // Removes the synthetic tree nodes whose id matches the deleted buoy.
            RemoveChildrenFromTree<SyntheticBuoy>(id);
        }

        private void Deleter_BuoyDeleteFailed(string errorMessage)
        {
            GlobalSingleton.LogError(errorMessage);
        }
    }
}
