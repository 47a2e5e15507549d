using SelroNor;
using SelroNor.OptionsDialog;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3.Config
{
    /*---------------------------------------------------------------------------*\
                            C L A S S   Move3ConfigDoc
    -------------------------------------------------------------------------------

        Purpose:    Document for the MOVE3 Config Spec Dialog.
        Namespace:  NaviModel.MOVE3.Config
        Class:      Move3ConfigDoc

    -------------------------------------------------------------------------------
    
        Description:

            This document pretends to be the MOVE3 Configuration data model.
            Created when a new Spec file is opened or a default configuration is populated from
            the Move3 default configuration file 'MOVE3.ini'.
            Serialization/Deserialization can be done calling EOptions related methods.
            EOptions is a ESerializable and can be streamed in MOVE3 binary alpha file format.

    \*---------------------------------------------------------------------------*/

    public class Move3ConfigDoc : EOptions
    {
        private Move3Config _m3Config;
        private Move3ConfigDisplay _m3ConfigDisplay;

        /// <summary>
        /// The geodesy in the config is overwritten with the current data model settings before the
        /// tree is built, so the overview shows the model's projection and ellipsoid, not the
        /// values loaded with the config.
        /// </summary>
        public Move3ConfigDoc(Move3Config config, Move3ConfigDisplay configDisplay)
            : base("Configuration")
        {
             _m3Config = config;
            //- Create the config tree geodesy node with the current Model geodesy settings
            Move3Helper.UpdateMove3GeodesyFromNaviModelGeodesy(_m3Config, GlobalSingleton.DataModel);
            _m3ConfigDisplay = configDisplay;
            // Runs after both fields are set because the child nodes keep references to these
            // objects.
            PopulateConfigurationTree(_m3Config, _m3ConfigDisplay);
        }

        void PopulateConfigurationTree(Move3Config m3Config, Move3ConfigDisplay m3ConfigDisplay)
        {
            // These four nodes represent different Move3 configuration sections dinamically populated and managed by
            // IESelectable and EOptions classes hierarchy using GetDynamicGrid serializable methods
            AddChild(new Move3ConfigNodeGeneral(m3Config), true);
            AddChild(new Move3ConfigNodeLogging(m3Config), true);
            AddChild(new Move3ConfigNodeAdjustment(m3Config), true);
            AddChild(new Move3ConfigNodeDisplay(m3ConfigDisplay), true);
        }

        public override ESimplePanel GetControl()
        {
            // Created lazily once and reused by later calls.
            return m_Control ?? (m_Control = new EOptionsDynPropGridControl());
        }

        public override string GetHelpURL()
        {
            // Empty string means this node has no help page.
            return string.Empty;
        }

        public override bool HasContextMenu()
        {
            return false;
        }

        //-------------------- GetDynamicGrid -------------------------------------

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // All overview rows are read-only; values are changed in the child sections.
            dgc.addCategory("Configuration Overview");
            dgc.addIntReadOnly("Dimensions", GetDimensions(), "D", 1.0, "Network dimension selected [1D..3D].").setReadOnly(true);
            // The second argument names the AdjustmentMode property below, which the grid reads by
            // that name, so renaming that property breaks this row.
            dgc.addEnum("Adjustment Mode", "AdjustmentMode", "Adjustment mode selected. Design or Adjustment calculation.").setReadOnly(true);
            dgc.addEnum("Adjustment Phase", "AdjustmentPhase", "Adjustment phase selected.").setReadOnly(true);

            // Add geodesy information as read-only
            dgc.addCategory("Geodesy Overview");
            // The second argument must match the Projection and Ellipsoid property names below.
            dgc.addString("Projection", "Projection", "Projection selected.").setReadOnly(true);
            dgc.addString("Ellipsoid", "Ellipsoid", "Ellipsoid selected").setReadOnly(true);
        }

        Move3ConfigNodeGeneral.AdjustmentDesignModeTypes AdjustmentMode
        {
            get
            {
                // Converts the engine value into the enum shown in the grid.
                return Move3ConfigNodeGeneral.Move3AdjDesignToAdjustmentModeType(_m3Config.AdjustmentMode);
            }
        }

        Move3ConfigNodeGeneral.AdjustmentPhaseTypes AdjustmentPhase
        {
            get
            {
                return Move3ConfigNodeGeneral.Move3AdjustmentPhaseToAdjustmentPhaseType(_m3Config.AdjustmentPhase);
            }
        }

        int GetDimensions()
        {
            return _m3Config.Dimension;
        }

        string Projection
        {
            get { return _m3Config.UserProjectionName; }
        }

        string Ellipsoid
        {
            get { return _m3Config.EllipsoidName; }
        }

        //------------- IEsSerializable interface implementation ------------------

        public override Alvetro.Common.ESerializer.ESerializable CreateSerializable(string sTypeName, string guid)
        {
            // Each section is rebuilt around the shared config held here, so deserialized sections
            // edit the same config object, not a copy.
            if (sTypeName == Move3ConfigNodeGeneral.s_GetTypeName())
            {
                return new Move3ConfigNodeGeneral(_m3Config);
            }
            else if (sTypeName == Move3ConfigNodeLogging.s_GetTypeName())
            {
                return new Move3ConfigNodeLogging(_m3Config);
            }
            else if (sTypeName == Move3ConfigNodeAdjustment.s_GetTypeName())
            {
                return new Move3ConfigNodeAdjustment(_m3Config);
            }
            else if (sTypeName == Move3ConfigNodeDisplay.s_GetTypeName())
            {
                // The display section is the only one bound to the display settings instead of the
                // engine config.
                return new Move3ConfigNodeDisplay(_m3ConfigDisplay);
            }

            // If not found, return null, that way intenal serialization process won't break, maybe ignoring an incoming section
            return null;
        }

        public Move3Config GetConfig()
        {
            return _m3Config;
        }

        public Move3ConfigDisplay GetConfigDisplay()
        {
            return _m3ConfigDisplay;
        }
    }
}
