/*
 * Lets the user pick a thruster frame layout from the FrameType enum and apply it to a
 * BlueROVFrame. The constructor turns the enum names, leaving out None, into combo options. It
 * then finds the current frame type's position so the combo opens on it. The combo only moves an
 * index. The frame changes only when "Apply frame" parses the chosen name back into a FrameType
 * and calls InitializeFrame.
 */
using System;
using System.Collections.Generic;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;

namespace NaviModel.ROV_Controllers.Settings.BlueROV_Settings
{
    internal class ThrusterFrameSelectionSettings : Host
    {
        private readonly BlueROVFrame ROVFrame;
        private int thrusterFrameIndex;
        private readonly List<string> thrusterFrameOptions = new List<string>();

        public ThrusterFrameSelectionSettings(BlueROVFrame ROVFrame)
        {
            this.ROVFrame = ROVFrame;
            InitializeThrusterFrameOptions();

            var currentFrameType = ROVFrame.GetSpecificActuatorFrame().Type;
            InitializeThrusterFrameIndex(currentFrameType);
        }

        private void InitializeThrusterFrameOptions()
        {
            foreach (var thrusterFrame in Enum.GetValues(typeof(FrameType)))
            {
                // None is left out, so it cannot be selected; as a result, option positions do not
                // line up with enum values.
                if((FrameType)thrusterFrame == FrameType.None) continue;
                    
                thrusterFrameOptions.Add($"{thrusterFrame}");
            }
        }

        /// <summary>
        /// If the current type is not in the list, for example None, no match is found and the
        /// index stays 0, which selects the first option.
        /// </summary>
        private void InitializeThrusterFrameIndex(FrameType currentType)
        {
            foreach(var option in thrusterFrameOptions)
            {
                if (option == currentType.ToString())
                {
                    thrusterFrameIndex = thrusterFrameOptions.IndexOf(option);
                    break;
                }
                
            }
        }

        private void OnApplyThrusterFrame()
        {
            // Converts the option back through its enum name; if parsing fails, the method returns
            // and the frame is left unchanged.
            if (!Enum.TryParse(thrusterFrameOptions[thrusterFrameIndex], out FrameType selectedType))
                return;

            // Rebuilds the frame with the selected layout only on an explicit Apply, not each time
            // the combo changes.
            ROVFrame.InitializeFrame(selectedType);
        }

        public void ExposeGui(Handler handler)
        {
            handler.Combo("Frame", ref thrusterFrameIndex, thrusterFrameOptions);
            handler.Button("Apply frame", OnApplyThrusterFrame);
        }
    }
}
