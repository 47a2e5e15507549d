/*
 * Backs a virtual joystick window for one vessel by holding speed, heading and actual heading as
 * properties that raise change notifications on every set. The form is built on first request and
 * sends events back here: releasing the slider in bounce mode resets speed to zero, and closing
 * the form sends the vessel an automatic emergency stop. Only the bounce setting is serialized and
 * shown in the property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Alvetro.Common.ESerializer;
using SelroNor;
using CaltaTec;
using NaviModel.Vehicles;

namespace NaviModel.Joystick
{
    public class NaviscanVesselJoystickViewNode : ENMSelectable, INotifyPropertyChanged
    {
        /// <summary>
        /// The vessel is held through an NMReference; the Vessel property and SetVessel both read
        /// and write its Target.
        /// </summary>
        private NMReference<NaviScanVehicle> vesselRef = new NMReference<NaviScanVehicle>();
        protected JoystickForm JoystickForm;
        
        public NaviModel.Vehicles.NaviScanVehicle Vessel { get { return vesselRef.Target; } set { vesselRef.Target = value; } }

        private int _speed;
        public int ActualHeading
        {
            get => _actualHeading;
            set
            {
                _actualHeading = value;
                OnPropertyChanged();
            }
        }
        

        public int Heading
        {
            get => _heading;
            set
            {
                _heading = value;
                OnPropertyChanged();
            }
        }

        public int Speed
        {
            get => _speed;
            set
            {
                _speed = value;
                OnPropertyChanged();
            }
        }
        
        private bool _bounceToZero;
        private int _heading;
        private int _actualHeading;

        public bool BounceToZero
        {
            get => _bounceToZero;
            set
            {
                _bounceToZero = value;
                // Toggling the mode either way zeroes speed, so Speed's change event fires before
                // BounceToZero's.
                Speed = 0;
                OnPropertyChanged();
            }
        }

        public NaviscanVesselJoystickViewNode()
        {
            EModel.Name = "Virtual Joystick";
        }

        public override EDockForm getForm()
        {
            // The form and its two handlers are created only once, so later calls return the same
            // instance without subscribing twice.
            if (JoystickForm == null)
            {
                JoystickForm = new JoystickForm(this);
                JoystickForm.FormClosed += JoystickFormOnFormClosed;
                JoystickForm.OnSliderMouseUp += JoystickFormOnOnSliderMouseUp;
            }

            return JoystickForm;
        }

        private void JoystickFormOnOnSliderMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Speed drops to zero on slider release only in bounce mode; otherwise the last slider
            // value stays.
            if (_bounceToZero)
            {
                Speed = 0;
            }
        }

        
        public static void s_onStartJoystickMode()
        {
            var newVehicleJoystick = new NaviscanVesselJoystickViewNode();
            new JoystickForm(newVehicleJoystick);
            GlobalSingleton.DataModel.GetViews().AddChild(newVehicleJoystick);
        }

        private void JoystickFormOnFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // With no vessel assigned, closing the form sends nothing.
            Vessel?.SendAutoEmergencyStop();
        }

        public void SetVessel(NaviModel.Vehicles.NaviScanVehicle v)
        {
            vesselRef.Target = v;   
        }

        public void SetSpeed(int speed)
        {
            Speed = speed;
        }

        public void SetHeading(int heading)
        {
            Heading = heading;
        }
        

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises no event when the new value equals the old one under the type's
        /// default equality, for example setting 5 over 5.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        
        #region Serialization
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The stored key "JoystickMode" is what links saved data to this field, so renaming it
            // changes which value is read back.
            ser.SerializeBool(ref _bounceToZero, "JoystickMode");
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The field is referred to by its name as a string, so this entry depends on the field
            // keeping that name.
            dgc.addBool("Use Joystick Mode", "_bounceToZero", "Speed will bounce back to 0 in Joystick mode");
        }
        #endregion
    }
}
