// Input-device library replacement (InControl, for running the game on .NET): the "Keyboard Arrows" device.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// Reads UnityEngine.Input keys each update:
	/// arrow keys = LeftStickX/LeftStickY (-1..1, up and right positive) and the DPad;
	/// Space or Return = Action1; Escape or Backspace = Action2; Z = Action3; X = Action4;
	/// Q = LeftBumper; E = RightBumper; Left Shift = LeftTrigger; Right Shift = RightTrigger;
	/// P = Start; Tab = Select. The right stick reads 0.
	/// </summary>
	internal sealed class KeyboardArrowsDevice : InputDevice
	{
		public KeyboardArrowsDevice()
			: base("Keyboard Arrows", "Keyboard: arrow keys, Space/Return, Escape/Backspace, Z, X, Q, E, Shift, P, Tab")
		{
		}

		protected override void ReadRawValues()
		{
			bool up = Input.GetKey(KeyCode.UpArrow);
			bool down = Input.GetKey(KeyCode.DownArrow);
			bool left = Input.GetKey(KeyCode.LeftArrow);
			bool right = Input.GetKey(KeyCode.RightArrow);

			SetControl(InputControlType.LeftStickX, (right ? 1f : 0f) - (left ? 1f : 0f));
			SetControl(InputControlType.LeftStickY, (up ? 1f : 0f) - (down ? 1f : 0f));
			Set(InputControlType.DPadUp, up);
			Set(InputControlType.DPadDown, down);
			Set(InputControlType.DPadLeft, left);
			Set(InputControlType.DPadRight, right);
			Set(InputControlType.Action1, Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return));
			Set(InputControlType.Action2, Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Backspace));
			Set(InputControlType.Action3, Input.GetKey(KeyCode.Z));
			Set(InputControlType.Action4, Input.GetKey(KeyCode.X));
			Set(InputControlType.LeftBumper, Input.GetKey(KeyCode.Q));
			Set(InputControlType.RightBumper, Input.GetKey(KeyCode.E));
			Set(InputControlType.LeftTrigger, Input.GetKey(KeyCode.LeftShift));
			Set(InputControlType.RightTrigger, Input.GetKey(KeyCode.RightShift));
			Set(InputControlType.Start, Input.GetKey(KeyCode.P));
			Set(InputControlType.Select, Input.GetKey(KeyCode.Tab));
		}

		private void Set(InputControlType controlType, bool down)
		{
			SetControl(controlType, down ? 1f : 0f);
		}
	}
}
