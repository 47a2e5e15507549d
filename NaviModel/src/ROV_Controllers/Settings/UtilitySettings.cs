/*
 * Offers utility controls for the vehicle: radios for arming the thrusters and switching the
 * lights, plus buttons for depth-sensor initialisation, turn-counter reset, position
 * initialisation and an optional tare. All actions are delegates passed in by the owner, and this
 * class only decides when to call them. Each pass, the radios are resynced from controlState, and
 * a callback runs only when the user's pick differs from the reported state. The radios therefore
 * show what controlState reports, not the last click. The Tare button exists only when the
 * seven-argument constructor received a non-null action.
 */
using System;
using System.Collections.Generic;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols;

namespace NaviModel.ROV_Controllers.Settings
{
    internal class UtilitySettings : Host
    {
        private System.Action<bool> ArmDisarmMotors;
        private Action<bool> EnableDisableLights;
        private Action InitializeDepthSensor;
        private Action Tare;
        private Action InitializePosition;
        private ROVControlState controlState;
        private readonly TurnCounterComputator turnCounter;
        private int thrusterStateOptionIndex;
        private int lightStateOptionIndex;
        private readonly List<string> thrusterStateOptions = new List<string> { "OFF", "ON" };
        private readonly List<string> lightStateOptions = new List<string> { "OFF", "ON" };

        /// <summary>
        /// This constructor leaves Tare null, so no Tare button is drawn.
        /// </summary>
        public UtilitySettings(ROVControlState controlState, 
            System.Action<bool> ArmDisarmMotors, 
            Action<bool> EnableDisableLights, 
            Action InitializeDepthSensor, 
            TurnCounterComputator turnCounter, 
            Action InitializePosition)
        {
            this.controlState = controlState;
            this.ArmDisarmMotors = ArmDisarmMotors;
            this.EnableDisableLights = EnableDisableLights;
            this.InitializeDepthSensor = InitializeDepthSensor;
            this.turnCounter = turnCounter;
            this.InitializePosition = InitializePosition;
        }

        public UtilitySettings(ROVControlState controlState,
            System.Action<bool> ArmDisarmMotors,
            Action<bool> EnableDisableLights,
            Action InitializeDepthSensor,
            TurnCounterComputator turnCounter,
            Action InitializePosition,
            Action Tare)
        {
            this.controlState = controlState;
            this.ArmDisarmMotors = ArmDisarmMotors;
            this.EnableDisableLights = EnableDisableLights;
            this.InitializeDepthSensor = InitializeDepthSensor;
            this.turnCounter = turnCounter;
            this.InitializePosition = InitializePosition;
            this.Tare = Tare;
        }

        public void ExposeGui(Handler handler)
        {
            SetupThrusterOptions(handler);
            SetupLightOptions(handler);


            handler.Button("Initialize depth sensor", InitializeDepthSensor);
            // The turn counter's Reset method is bound directly as the button's action.
            handler.Button("Reset turn counter", turnCounter.Reset);
            handler.Button("Initialize Position", InitializePosition);
            if(Tare != null)
                handler.Button("Tare", Tare);
        }

        private void SetupThrusterOptions(Handler handler)
        {
            // Resynced from the reported motor state on every pass, so if arming has not yet been
            // reported, the radio shows OFF again on the next pass.
            thrusterStateOptionIndex = controlState.MotorState.Armed ? 1 : 0;

            handler.Radio("Thrusters", ref thrusterStateOptionIndex, thrusterStateOptions);

            switch (thrusterStateOptionIndex)
            {
                // Calls the owner's action only on a real change: false disarms and true arms, so
                // redrawing without a click sends nothing.
                case 0 when controlState.MotorState.Armed:
                    ArmDisarmMotors(false);
                    break;

                case 1 when !controlState.MotorState.Armed:
                    ArmDisarmMotors(true);
                    break;
            }
        }

        private void SetupLightOptions(Handler handler)
        {
            // Same resync rule as the thrusters: the reported light state, not the last click,
            // sets the radio.
            lightStateOptionIndex = controlState.LightState.Enabled ? 1 : 0;

            handler.Radio("Lights", ref lightStateOptionIndex, lightStateOptions);

            switch (lightStateOptionIndex)
            {
                // Calls the owner's action only when the user's pick differs from the reported
                // light state.
                case 0 when controlState.LightState.Enabled:
                    EnableDisableLights(false);
                    break;

                case 1 when !controlState.LightState.Enabled:
                    EnableDisableLights(true);
                    break;
            }
        }
    }
}
