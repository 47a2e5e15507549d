/*
 * Lets the user choose which gamepad analog axis drives each JoystickAxis entry. ShowDialog
 * subscribes OnAnalogMoved and shows the host window modally. Each entry's button opens a blocking
 * prompt, and while it is open OnAnalogMoved records an axis pushed far enough and closes it.
 * OnAxisRebindClick then stores that axis for the entry and unbinds the entry that held it before.
 * Save makes ShowDialog return the mapping, while Cancel or closing returns null, and every close
 * unsubscribes from analog events and raises OnFormClosed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroNor;
using static SelroNor.AutoControl;
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;
using NaviModel.ROV_Protocols.Joystick_Information;

namespace NaviModel.ROV_Controllers.Forms
{
	internal class RebindAxesForm : AutoForm.Host
	{
		public delegate void FormClosedHandler();

		/// <summary>
		/// Copied into axisControls when Default is clicked.
		/// </summary>
		private Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> defaultAxisControls = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>();

		/// <summary>
		/// Working mapping, edited in place and returned by ShowDialog after Save.
		/// </summary>
		private Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> axisControls = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>();

		/// <summary>
		/// Used by ShowDialog to attach OnAnalogMoved; the unsubscribe callback detaches it when
		/// the window closes.
		/// </summary>
		private Action<EGamepad.AnalogHandler> subscribeAnalogMoved;

		private Action<EGamepad.AnalogHandler> unsubscribeAnalogMoved;

		/// <summary>
		/// Non-null only while a rebind prompt is open; OnAnalogMoved ignores input at all other
		/// times.
		/// </summary>
		private MoveJoystickToEndOfDesiredDirectionBlockForm dialogBlockForm;

		private AutoForm rebindForm;

		/// <summary>
		/// Preset to the clicked entry's current axis before the prompt opens, then overwritten by
		/// OnAnalogMoved.
		/// </summary>
		private GamepadAnalogStick.AxisType analogAxisMoved;

		/// <summary>
		/// Stays false when the window is closed without Save, so ShowDialog returns null.
		/// </summary>
		private bool saveClicked;

		private bool ignoreYRotation;

		/// <summary>
		/// Fraction of gamepadRange an axis must reach to register: with a range of 1000, a reading
		/// of 700 or more, or -700 or less, counts.
		/// </summary>
		private double REGISTER_THRESHOLD = 0.7;

		private int gamepadRange;

		public event FormClosedHandler OnFormClosed;

		public RebindAxesForm(Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> axisControls, Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> defaultAxisControls, Action<EGamepad.AnalogHandler> subscribeAnalogMoved, Action<EGamepad.AnalogHandler> unsubscribeAnalogMoved, int gamepadRange, bool ignoreYRotation = false)
		{
			this.axisControls = axisControls;
			this.defaultAxisControls = defaultAxisControls;
			this.subscribeAnalogMoved = subscribeAnalogMoved;
			this.unsubscribeAnalogMoved = unsubscribeAnalogMoved;
			this.gamepadRange = gamepadRange;
			this.ignoreYRotation = ignoreYRotation;
			rebindForm = new AutoForm(this, "Rebind Axes", 300, false, null, null, 600);
			// Runs for every way the window closes, including the title-bar close button.
			rebindForm.FormClosed += Form_FormClosed;
		}

		/// <summary>
		/// One read-only row per entry; each button passes its KeyValuePair as the id that
		/// OnAxisRebindClick casts back.
		/// </summary>
		public void ExposeGui(Handler handler)
		{
			foreach (KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType> axisControl in axisControls)
			{
				axisControl.Key.ToString();
				handler.StringButtonsReadOnlyNoTextBox(axisControl.Key.ToString(), axisControl.Value.ToString(), axisControl, OnAxisRebindClick);
			}
			handler.Button("Default", OnDefaultClick);
			handler.Button("Cancel", OnCancelClick);
			handler.Button("Save", OnSaveClick);
		}

		/// <summary>
		/// Example: entries A=X and B=Y, user clicks B and pushes X. analogAxisMoved becomes X, A
		/// is set to Unbound and B becomes X.
		/// </summary>
		private void OnAxisRebindClick(object id)
		{
			KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType> keyValuePair = (KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType>)id;
			dialogBlockForm = new MoveJoystickToEndOfDesiredDirectionBlockForm();
			analogAxisMoved = keyValuePair.Value;
			// Blocks until OnAnalogMoved closes the prompt or the user closes it; in the second
			// case analogAxisMoved keeps the entry's current binding.
			dialogBlockForm.ShowDialog();
			dialogBlockForm = null;
			// Picking the axis the entry already had changes nothing.
			if (!AxisIsTheSame(keyValuePair.Value))
			{
				lock (axisControls)
				{
					KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType> existingAxis = GetExistingAxis();
					// An Unbound value means no entry held the new axis, so nothing is cleared.
					if (existingAxis.Value != GamepadAnalogStick.AxisType.Unbound)
					{
						axisControls[existingAxis.Key] = GamepadAnalogStick.AxisType.Unbound;
					}
					axisControls.Remove(keyValuePair.Key);
					axisControls.Add(keyValuePair.Key, analogAxisMoved);
				}
			}
		}

		private bool AxisIsTheSame(GamepadAnalogStick.AxisType uiButtonClicked)
		{
			if (uiButtonClicked.Equals(analogAxisMoved))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Finds the first entry bound to analogAxisMoved, or returns a pair whose value is Unbound
		/// when there is none.
		/// </summary>
		private KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType> GetExistingAxis()
		{
			foreach (KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType> axisControl in axisControls)
			{
				if (axisControl.Value.Equals(analogAxisMoved))
				{
					return axisControl;
				}
			}
			return new KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType>(JoystickAxis.Yaw, GamepadAnalogStick.AxisType.Unbound);
		}

		private void OnDefaultClick()
		{
			lock (axisControls)
			{
				// Builds a new copy, so later edits leave defaultAxisControls unchanged.
				axisControls = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>(defaultAxisControls);
			}
		}

		private void OnCancelClick()
		{
			saveClicked = false;
			rebindForm.Close();
		}

		private void OnSaveClick()
		{
			saveClicked = true;
			rebindForm.Close();
		}

		/// <summary>
		/// Blocks until the host window closes.
		/// </summary>
		public Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> ShowDialog()
		{
			subscribeAnalogMoved(OnAnalogMoved);
			rebindForm.ShowDialogNoOkCancel(GlobalSingleton.MF);
			if (!saveClicked)
			{
				return null;
			}
			return axisControls;
		}

		private void Form_FormClosed(object sender, FormClosedEventArgs e)
		{
			unsubscribeAnalogMoved(OnAnalogMoved);
			this.OnFormClosed?.Invoke();
		}

		/// <summary>
		/// Checks X, Y, Z, then X, Y and Z rotation against ±gamepadRange*REGISTER_THRESHOLD. A
		/// match records that axis and closes the prompt, and a later match in the same event
		/// overwrites an earlier one. A reading of exactly ±gamepadRange ends the handler without
		/// recording that axis or checking later ones. Example with a range of 1000: X=800 records
		/// X, while X=1000 returns at once.
		/// </summary>
		public void OnAnalogMoved(object sender, AnalogEventArgs args)
		{
			if (dialogBlockForm == null)
			{
				return;
			}
			if (args.AnalogState.AxisState.X >= gamepadRange * REGISTER_THRESHOLD || args.AnalogState.AxisState.X <= -gamepadRange * REGISTER_THRESHOLD)
			{
				if (args.AnalogState.AxisState.X == gamepadRange || args.AnalogState.AxisState.X == -gamepadRange)
				{
					return;
				}
				analogAxisMoved = GamepadAnalogStick.AxisType.X;
				dialogBlockForm.Close();
			}
			if (args.AnalogState.AxisState.Y >= gamepadRange * REGISTER_THRESHOLD || args.AnalogState.AxisState.Y <= -gamepadRange * REGISTER_THRESHOLD)
			{
				if (args.AnalogState.AxisState.Y == gamepadRange || args.AnalogState.AxisState.Y == -gamepadRange)
				{
					return;
				}
				analogAxisMoved = GamepadAnalogStick.AxisType.Y;
				dialogBlockForm.Close();
			}
			if (args.AnalogState.AxisState.Z >= gamepadRange * REGISTER_THRESHOLD || args.AnalogState.AxisState.Z <= -gamepadRange * REGISTER_THRESHOLD)
			{
				if (args.AnalogState.AxisState.Z == gamepadRange || args.AnalogState.AxisState.Z == -gamepadRange)
				{
					return;
				}
				analogAxisMoved = GamepadAnalogStick.AxisType.Z;
				dialogBlockForm.Close();
			}
			if (args.AnalogState.RotationState.XRotation >= gamepadRange * REGISTER_THRESHOLD || args.AnalogState.RotationState.XRotation <= -gamepadRange * REGISTER_THRESHOLD)
			{
				if (args.AnalogState.RotationState.XRotation == gamepadRange || args.AnalogState.RotationState.XRotation == -gamepadRange)
				{
					return;
				}
				analogAxisMoved = GamepadAnalogStick.AxisType.X_ROTATION;
				dialogBlockForm.Close();
			}
			// When ignoreYRotation is set, Y rotation is never recorded.
			if (!ignoreYRotation && (args.AnalogState.RotationState.YRotation >= gamepadRange * REGISTER_THRESHOLD || args.AnalogState.RotationState.YRotation <= -gamepadRange * REGISTER_THRESHOLD))
			{
				if (args.AnalogState.RotationState.YRotation == gamepadRange || args.AnalogState.RotationState.YRotation == -gamepadRange)
				{
					return;
				}
				analogAxisMoved = GamepadAnalogStick.AxisType.Y_ROTATION;
				dialogBlockForm.Close();
			}
			if (args.AnalogState.RotationState.ZRotation >= gamepadRange * REGISTER_THRESHOLD || args.AnalogState.RotationState.ZRotation <= -gamepadRange * REGISTER_THRESHOLD)
			{
				if (args.AnalogState.RotationState.ZRotation == gamepadRange || args.AnalogState.RotationState.ZRotation == -gamepadRange)
				{
					return;
				}
				analogAxisMoved = GamepadAnalogStick.AxisType.Z_ROTATION;
				dialogBlockForm.Close();
			}
		}
	}
}
