/*
 * Lets a property grid choose which track an object works on: either what the data model returns
 * as the active track, or one specific track the user picked. Two option objects live in a fixed
 * array, and currentOption points at one of them. Target, the grid button text and serialization
 * all go through that pointer. Serialize stores which option is current together with that
 * option's own data.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.dynamicGridContent;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;

namespace NaviModel
{
    class TrackBridge : ESerializable, IPropertyHost
    {
        abstract class TrackOption : DynamicGridOption
        {
            internal abstract ETrack getTrack();
            internal abstract String getText();
        }
        class ActiveTrackOption : TrackOption
        {
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            public override void Serialize(ESerializer ser)
            {
            }
            internal override string getText()
            {
                return "<Active Track>";
            }
            internal override ETrack getTrack()
            {
                return GlobalSingleton.DataModel.getTrack(null);
            }
        }
        class SpecificTrackOption : TrackOption
        {
            public NMReference<ETrack> track = new NMReference<ETrack>();
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addReference("Instance", track, "");
            }

            public override void Serialize(ESerializer ser)
            {
                ser.SerializeReference(track, "Track");
            }
            internal override string getText()
            {
                // Without a referenced track the button reads "<NONE>".
                return track.Target?.GetLabel() ?? "<NONE>";
            }
            internal override ETrack getTrack()
            {
                return track.Target;
            }
        }
        /// <summary>
        /// Both option instances live as long as the bridge, so a track picked into choices[1]
        /// stays stored after switching to the active-track option.
        /// </summary>
        TrackOption[] choices = new TrackOption[] { new ActiveTrackOption(), new SpecificTrackOption() };
        TrackOption currentOption;
        /// <summary>
        /// Resolved through the current option on every read, not cached.
        /// </summary>
        public ETrack Target { get => currentOption.getTrack(); }

        public TrackBridge()
        {
            // New bridges start on the active-track option.
            currentOption = choices[0];
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "TrackBridge";
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addTextButton("Track", getText, onClick);
        }
        /// <summary>
        /// Shows a two-entry menu at the mouse position; each handler below switches currentOption.
        /// </summary>
        void onClick()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("<Active Track>", null, onActiveTrack);
            menu.Items.Add("Select Track...", null, onSelectTrack);
            menu.Show(Cursor.Position);
        }

        private void onActiveTrack(object sender, EventArgs e)
        {
            currentOption = choices[0];
            Alvetro.Common.Utils.Temp.setBool("ForceRefresh", true);
            GlobalSingleton.DataModel.Refresh(GlobalSingleton.DataModel.GetSelectedItem());
        }

        private void onSelectTrack(object sender, EventArgs e)
        {
            // A cancelled pick returns null and leaves both the current option and the stored
            // track unchanged.
            ETrack t = GlobalSingleton.DataModel.getSelectableFromUser<ETrack>("Select Track", GlobalSingleton.MF);
            if (t == null)
            {
                return;
            }
            SpecificTrackOption option = choices[1] as SpecificTrackOption;
            option.track.Target = t;
            currentOption = option;
        }

        private string getText()
        {
            return currentOption.getText();
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeOptions("Options", ref currentOption, choices);
        }
    }
}
