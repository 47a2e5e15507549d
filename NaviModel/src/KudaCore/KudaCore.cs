/*
 * Ties the gamepad to the on-board hub and to the live data display. The constructor creates the
 * gamepad handler and binds two shoulder buttons to actions, creates the hub handler on a local
 * endpoint and gives it GetAxisValues as its joystick source, and starts a thread. Every 100 ms
 * the thread publishes the six axis values as integers. The tree node and the context menu show
 * the connection state and let the user reconnect the gamepad.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils.LiveData;
using NaviModel.LanviraCore;

namespace NaviModel.KudaCore
{
    internal class KudaCore : ENMSelectable
    {
        private const int KudaCoreLoopSleep_ms = 100;

        private KudaCoreGamepadHandler gamepadHandler;
        private Thread kudaCoreThread;
        private OnBoardHubHandler obhHandler;
        /// <summary>
        /// Local record of the last toggle, starting off. It is not read back from the hub.
        /// </summary>
        private bool thrusterState = false;
        private bool shouldRun;

        /// <summary>
        /// Runs in this order because the buttons need the gamepad handler and the hub needs
        /// GetAxisValues. The loop starts last, once both handlers exist.
        /// </summary>
        public KudaCore()
        {
            InitializeGamepadHandler();
            InitializeOnBoardHubHandler();
            
            StartKudaCoreLoop();
        }
        private void InitializeGamepadHandler()
        {
            gamepadHandler = new KudaCoreGamepadHandler();
            InitializeGamepadButtons();
        }

        private void InitializeOnBoardHubHandler()
        {
            obhHandler = new OnBoardHubHandler(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 4242), this);
            // The hub pulls values through this delegate, so it gets the same truncated integers
            // that the loop publishes.
            obhHandler.LinkJoysticInputData(GetAxisValues);
        }
        
        private void InitializeGamepadButtons()
        {
            if(gamepadHandler == null)
                return;
            
            // A hold binding: pressing the button asks for manual control, and releasing it gives
            // control back.
            gamepadHandler.RegisterButtonClick(
                CreateGamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.SHOULDER, 0), 
                TakeManualControl,
                ReleaseManualControl, 
                "ManualControl",
                "Take manual control (hold)",
                "Takes manual control of the vehicle while button is held"
            );
            
            // Only the press has an action here, so releasing the button does nothing.
            gamepadHandler.RegisterButtonClick(
                CreateGamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.SHOULDER, 1), 
                ToggleThrusters,  
                "ToggleThrusters",
                "Toggle thrusters",
                "Toggles the thrusters on and off"
            );
        }
        

        private void StartKudaCoreLoop()
        {
            shouldRun = true;
            kudaCoreThread = new Thread(KudaCoreLoop);
            kudaCoreThread.Start();
        }

        private void TakeManualControl()
        {
            if (obhHandler.TakeManualControl())
                GlobalSingleton.LogMessage("Manual control granted");
            else
                GlobalSingleton.LogError("Manual control rejected");
        }
        
        private void ReleaseManualControl()
        {
            obhHandler.ReleaseManualControl();
            GlobalSingleton.LogError("Manual control released");
        }

        private void ToggleThrusters()
        {
            // The first press turns the thrusters on, and each later press inverts the flag before
            // the matching hub call is made.
            thrusterState = !thrusterState;
            if (thrusterState)
                obhHandler.EnableThrusters();
            else
                obhHandler.DisableThrusters();
            
            GlobalSingleton.LogError($"Toggled thrusters {(thrusterState ? "on" : "off")}");
        }
        
        private EJoystick.Gamepad.GamepadButton CreateGamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE type, int index)
        {
            return new EJoystick.Gamepad.GamepadButton(type, index);
        }
        
        /// <summary>
        /// The cast truncates toward zero, so 0.9 becomes 0 and -1.7 becomes -1. The element order
        /// follows DegreeOfFreedom, from Roll at 0 to Heave at 5.
        /// </summary>
        private int[] GetAxisValues()
        {
            var axisValues = gamepadHandler.AxisValues;
            var intValues = new int[axisValues.Length];
            for (int i = 0; i < axisValues.Length; i++)
            {
                intValues[i] = (int)(axisValues[i]);
            }
            return intValues;
        }

        /// <summary>
        /// Rebuilds the gamepad device through Initialize, replacing any existing instance.
        /// </summary>
        private void OnConnectGamepad()
        {
            gamepadHandler.Connect();
        }

        /// <summary>
        /// Runs on its own thread for as long as shouldRun is true.
        /// </summary>
        private void KudaCoreLoop()
        {
            while (shouldRun)
            {
                DateTime start = DateTime.Now;
                
                var axisValues = GetAxisValues();
                
                GlobalSingleton.LiveDataHandler.AddData(this, axisValues[0], "Roll", "Gamepad data");
                GlobalSingleton.LiveDataHandler.AddData(this, axisValues[1], "Pitch", "Gamepad data");
                GlobalSingleton.LiveDataHandler.AddData(this, axisValues[2], "Yaw", "Gamepad data");
                GlobalSingleton.LiveDataHandler.AddData(this, axisValues[3], "Surge", "Gamepad data");
                GlobalSingleton.LiveDataHandler.AddData(this, axisValues[4], "Sway", "Gamepad data");
                GlobalSingleton.LiveDataHandler.AddData(this, axisValues[5], "Heave", "Gamepad data");
                
                // Subtracts the time the work took, so each pass lasts about 100 ms. For example,
                // 30 ms of work gives a sleep of 70 ms, and 120 ms of work gives a negative value,
                // which is clamped to 0.
                int elapsed = (int) (DateTime.Now - start).TotalMilliseconds;
                int sleepTime = KudaCoreLoopSleep_ms - elapsed;

                if (sleepTime < 0)
                    sleepTime = 0;
                
                Thread.Sleep(sleepTime);
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            
            ContextWrap wrap = new ContextWrap(this, items);
            wrap.add("Connect gamepad", OnConnectGamepad);
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni); 
            
            if (gamepadHandler.Connected)
                tni.status_bulps.Add(StatusBulbs.Type.green, "Gamepad connected");
            else
                tni.status_bulps.Add(StatusBulbs.Type.red, "Gamepad disconnected");
        }
        
        /// <summary>
        /// Does nothing when a KudaCore selectable already exists. Otherwise it asks the data model
        /// for the manager of this type.
        /// </summary>
        public static void s_OnKudaKuda(logWindowParams parameters)
        {
            if (GlobalSingleton.DataModel.getSelectable<KudaCore>() != null)
                return;

            GlobalSingleton.DataModel.GetManager<KudaCore>();
        }
    }
}
