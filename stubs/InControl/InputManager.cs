// Input-device library replacement (InControl, for running the game on .NET): the device list and the active device.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	/// <summary>
	/// Setup attaches the keyboard device once; Update (run each frame by InControlManager)
	/// updates every device. ActiveDevice is the device on which a control was last pressed, else
	/// the first attached device.
	/// </summary>
	public static class InputManager
	{
		private static readonly List<InputDevice> _devices = new List<InputDevice>();
		private static readonly InputDevice _noDevice = new InputDevice("None", "No device");
		private static bool _isSetup;
		private static int _tick;
		private static int _nextSortOrder;

		public static event Action<InputDevice> OnDeviceAttached;
		public static event Action<InputDevice> OnDeviceDetached;

		public static ReadOnlyCollection<InputDevice> Devices { get; } = _devices.AsReadOnly();

		public static InputDevice ActiveDevice
		{
			get
			{
				InputDevice active = _devices.Count > 0 ? _devices[0] : _noDevice;
				foreach (InputDevice device in _devices)
				{
					if (device.LastChangeTick > active.LastChangeTick)
					{
						active = device;
					}
				}
				return active;
			}
		}

		public static void Setup()
		{
			if (_isSetup)
			{
				return;
			}
			_isSetup = true;
			AttachDevice(new KeyboardArrowsDevice());
		}

		/// <summary>
		/// Drops every device and event handler without raising events (the manager is gone).
		/// </summary>
		public static void Reset()
		{
			_devices.Clear();
			_isSetup = false;
			_tick = 0;
			_nextSortOrder = 0;
			OnDeviceAttached = null;
			OnDeviceDetached = null;
		}

		public static void Update()
		{
			_tick++;
			foreach (InputDevice device in _devices.ToArray())
			{
				device.Update(_tick);
			}
		}

		public static void AttachDevice(InputDevice device)
		{
			if (_devices.Contains(device))
			{
				return;
			}
			device.SortOrder = _nextSortOrder++;
			device.LastChangeTick = 0;
			_devices.Add(device);
			if (OnDeviceAttached != null)
			{
				OnDeviceAttached(device);
			}
		}

		public static void DetachDevice(InputDevice device)
		{
			if (!_devices.Remove(device))
			{
				return;
			}
			if (OnDeviceDetached != null)
			{
				OnDeviceDetached(device);
			}
		}
	}
}
