/*
 * Shows a simulation reset button and one load button per known level. The clicked button's index
 * is passed back so the matching level can be loaded through LevelHandler.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Simulator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Controllers.Settings
{
    class LevelLoading : Host
    {
        private LevelHandler levelHandler;
        System.Action ResetSimulation;
        List<string> levels = new List<string>();

        public LevelLoading(LevelHandler levelHandler, System.Action ResetSimulation)
        {
            this.levelHandler = levelHandler;
            // The names are read only once here, so levels made known later get no buttons. The
            // cast requires GetAllLevelNames to return a List<string> instance, or it throws.
            levels = (List<string>)levelHandler.GetAllLevelNames();
            this.ResetSimulation = ResetSimulation;
        }

        public void ExposeGui(Handler handler)
        {
            handler.Button("Reset Simulation", ResetSimulation);

            handler.Label("   ");

            for (int i = 0; i < levels.Count(); i++)
                handler.TKSButton(levels[i], $" Load {levels[i]} scenario", OnLoadClick, i);

        }

        /// <summary>
        /// The index comes from the button created for levels[i] in ExposeGui, so it always points
        /// into the same cached list.
        /// </summary>
        private void OnLoadClick(int i)
        {
            levelHandler.LoadLevel(levels[i]);
        }
    }
}
