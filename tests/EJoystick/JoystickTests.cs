/*
 * Tests the joystick poller and the gamepad reader against devices attached in the test. EJoystick
 * is driven by explicit Poll calls, which turn buffered button and axis changes into events.
 * EGamepad reads on its own thread once Initialize is called, so its test handlers lock their
 * lists and the assertions poll with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;
using SharpDX.DirectInput;
using Xunit;

namespace Tests.EJoystickGamepad
{
    // The stand-in's attached devices are shared, so these run one after another in one class.
    public class JoystickTests
    {
        /// <summary>
        /// Each device gets a new instance GUID, so devices from separate tests never match.
        /// </summary>
        private static AttachedDevice Plug(DeviceType type) =>
            DirectInput.Attach(new DeviceInstance { InstanceGuid = Guid.NewGuid(), ProductName = "Test pad", Type = type });

        private static bool WaitFor(Func<bool> condition)
        {
            // Waits at most about 5 s, 200 checks 25 ms apart.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(25);
            return condition();
        }

        [Fact]
        public void EJoystick_PollTurnsButtonAndAxisChangesIntoEvents()
        {
            var device = Plug(DeviceType.Joystick);
            try
            {
                var joystick = new EJoystick.EJoystick();
                var down = new List<int>();
                var up = new List<int>();
                EJoystick.EJoystick.AxisState? state = null;
                joystick.OnButtonDown += (s, a) => down.Add(a.ButtonNumber);
                joystick.OnButtonUp += (s, a) => up.Add(a.ButtonNumber);
                joystick.OnAxisUpdated += (s, a) => state = a.State;

                // The press and release both happen before a single Poll, and each still raises an
                // event, so Poll reports buffered changes rather than only the final state.
                device.Set(JoystickOffset.Buttons3, 128);
                device.Set(JoystickOffset.Buttons3, 0);
                // Taking 32768 as the centre, (49152 − 32768) / 32768 gives an axis value of 0.5.
                device.Set(JoystickOffset.X, 49152);
                joystick.Poll();

                Assert.Equal(1, joystick.getCount());
                Assert.Equal(new[] { 3 }, down);
                Assert.Equal(new[] { 3 }, up);
                Assert.Equal(0.5, state.Value.X, 6);
                Assert.Equal(0, state.Value.Y);

                // Movement inside the 5 % dead zone reads as centred; untouched axes keep their value.
                device.Set(JoystickOffset.Y, 32768 + 400);
                joystick.Poll();
                Assert.Equal(0.5, state.Value.X, 6);
                Assert.Equal(0, state.Value.Y);

                // Full deflection to the low end (raw 0) is a value like any other.
                device.Set(JoystickOffset.X, 0);
                joystick.Poll();
                Assert.Equal(-1, state.Value.X, 6);
            }
            finally { DirectInput.Detach(device); }
        }

        [Fact]
        public void EJoystick_WithoutDevicesFindsNoneAndPollsQuietly()
        {
            var joystick = new EJoystick.EJoystick();
            bool raised = false;
            joystick.OnAxisUpdated += (s, a) => raised = true;
            joystick.Poll();
            // Initialization counts as done even when no device is found.
            Assert.True(joystick.Initialized);
            Assert.Equal(0, joystick.getCount());
            Assert.False(raised);
        }

        [Fact]
        public void EGamepad_ReportsConnectionAnalogDPadAndLoss()
        {
            var device = Plug(DeviceType.Gamepad);
            // Axes are scaled to ±1000, so full deflection at 65535 reads as 1000.
            var gamepad = new EGamepad(range: 1000, deadZone: 2000);
            var pressed = new List<GamepadButton>();
            var released = new List<GamepadButton>();
            var connections = new List<bool>();
            Exception error = null;
            gamepad.OnButtonPressed += (s, a) => { lock (pressed) pressed.Add(a.Button); };
            gamepad.OnButtonReleased += (s, a) => { lock (released) released.Add(a.Button); };
            gamepad.OnConnectionChanged += (s, a) => { lock (connections) connections.Add(a.Connected); };
            gamepad.OnGamepadError += e => error = e;
            try
            {
                gamepad.Initialize();
                Assert.True(WaitFor(() => gamepad.Connected));
                Assert.Equal("Test pad", gamepad.Name);

                device.Set(JoystickOffset.X, 65535);
                device.Set(JoystickOffset.Y, 32768 + 3000); // inside the 20 % dead zone
                Assert.True(WaitFor(() => gamepad.CurrentAnalogState.AxisState.X == 1000));
                Assert.Equal(0, gamepad.CurrentAnalogState.AxisState.Y);

                // A point-of-view angle followed by -1 (centred) gives one DPAD press and one
                // release. The test expects the angle to map to DPAD 5.
                device.Set(JoystickOffset.PointOfViewControllers0, 13500);
                device.Set(JoystickOffset.PointOfViewControllers0, -1);
                device.Set(JoystickOffset.Buttons2, 128);
                // Button 2 adds the second press, after the DPAD press.
                Assert.True(WaitFor(() => { lock (pressed) return pressed.Count == 2; }));
                Assert.True(WaitFor(() => { lock (released) return released.Count == 1; }));
                Assert.Equal(new GamepadButton(GamepadButton.BUTTON_TYPE.DPAD, 5), pressed[0]);
                Assert.Equal(new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 2), pressed[1]);
                Assert.Equal("DPAD_5", released[0].ButtonName);

                DirectInput.Detach(device);
                // Detaching the device ends the connection. The handlers then record connected and
                // lost in order, and the read failure arrives as a SharpDXException.
                Assert.True(WaitFor(() => !gamepad.Connected));
                Assert.Equal(new[] { true, false }, connections);
                Assert.IsType<SharpDX.SharpDXException>(error);
            }
            finally
            {
                DirectInput.Detach(device);
                gamepad.Dispose();
            }
        }
    }
}
