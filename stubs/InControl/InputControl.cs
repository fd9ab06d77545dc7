// Input-device library replacement (InControl, for running the game on .NET): one control of a device.
namespace InControl
{
	/// <summary>
	/// A control holds the value committed at its device's last update and the one before it.
	/// It is pressed while its value is not zero; WasPressed and WasReleased compare this frame's
	/// state with the last frame's.
	/// </summary>
	public class InputControl
	{
		private float _raw;
		private float _lastValue;

		public float Value { get; private set; }

		public bool IsPressed
		{
			get { return Value != 0f; }
		}

		public bool WasPressed
		{
			get { return Value != 0f && _lastValue == 0f; }
		}

		public bool WasReleased
		{
			get { return Value == 0f && _lastValue != 0f; }
		}

		internal void SetRaw(float value)
		{
			_raw = value;
		}

		internal void Commit()
		{
			_lastValue = Value;
			Value = _raw;
		}
	}
}
