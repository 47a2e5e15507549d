/*
 * Holds the stick gains and gives the one in force for each axis. Universal and SetGain clamp
 * their input, then raise PropertyChanged with the changed property's name, so bound views
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    /// <summary>
    /// Scale of the stick input: one universal gain for every axis, or one gain per axis
    /// (IsUniversalGain says which applies). Gains stay within GainMinValue..GainMaxValue.
    /// </summary>
    internal class JoystickGain : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public double GainMinValue = 0.05;
        public double GainMaxValue = 1;

        public Dictionary<JoystickAxis, double> Gains { get; } = new Dictionary<JoystickAxis, double>();

        private double universal = 0.5;
        public double Universal
        {
            get { return universal; }
            set { universal = Clamp(value); OnChanged(nameof(Universal)); }
        }

        private bool isUniversalGain = true;
        public bool IsUniversalGain
        {
            get { return isUniversalGain; }
            set { isUniversalGain = value; OnChanged(nameof(IsUniversalGain)); }
        }

        public JoystickGain()
        {
            // Every axis starts at the universal default, 0.5; later changes to Universal leave
            // these per-axis values as they are.
            foreach (JoystickAxis axis in Enum.GetValues(typeof(JoystickAxis)))
                Gains[axis] = universal;
        }

        public void SetGain(JoystickAxis axis, double value)
        {
            Gains[axis] = Clamp(value);
            // One notification named Gains covers a change to any axis.
            OnChanged(nameof(Gains));
        }

        /// <summary>The gain that applies to the axis now.</summary>
        public double Get(JoystickAxis axis)
        {
            // The constructor fills Gains for each declared axis, so this lookup finds every one
            // of them.
            return IsUniversalGain ? Universal : Gains[axis];
        }

        private double Clamp(double value)
        {
            // With the default limits, 1.3 becomes 1 and 0.01 becomes 0.05; changing the limits
            // later does not re-clamp stored gains.
            return Math.Max(GainMinValue, Math.Min(GainMaxValue, value));
        }

        private void OnChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
