// Input-device library replacement (InControl, for running the game on .NET): a device and its controls.
using System;

namespace InControl
{
	/// <summary>
	/// A device with one control per InputControlType. A plain InputDevice is a gamepad whose
	/// controls are set by the host (tests) through SetControl; the keyboard device reads keys.
	/// SortOrder is given by InputManager.AttachDevice and is unique among attached devices.
	/// </summary>
	public class InputDevice
	{
		private readonly InputControl[] _controls;

		public string Name { get; private set; }
		public string Meta { get; private set; }
		public int SortOrder { get; internal set; }

		internal int LastChangeTick;

		public InputDevice(string name, string meta = "Gamepad")
		{
			Name = name;
			Meta = meta;
			_controls = new InputControl[Enum.GetValues(typeof(InputControlType)).Length];
			for (int i = 0; i < _controls.Length; i++)
			{
				_controls[i] = new InputControl();
			}
		}

		public InputControl GetControl(InputControlType controlType)
		{
			return _controls[(int)controlType];
		}

		/// <summary>
		/// Host hook (not InControl API): sets a control's raw value, e.g. 1 for a held button or
		/// -1..1 for a stick axis. It becomes the control's Value at the device's next update
		/// (once per frame, by InControlManager) and stays until set again.
		/// </summary>
		public void SetControl(InputControlType controlType, float value)
		{
			_controls[(int)controlType].SetRaw(value);
		}

		protected virtual void ReadRawValues()
		{
		}

		internal void Update(int tick)
		{
			ReadRawValues();
			foreach (InputControl control in _controls)
			{
				control.Commit();
				if (control.WasPressed)
				{
					LastChangeTick = tick;
				}
			}
		}
	}
}
