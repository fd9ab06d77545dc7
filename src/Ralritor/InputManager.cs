/*
 * Maps named input handles to InControl control types and reads those controls from devices.
 * OnSingletonCreate copies the inspector bindings into a dictionary keyed by handle, and every
 * query looks its handle up there. Overloads that take an index pick the device whose SortOrder
 * equals it and return false or zero when no device matches. Overloads without an index read
 * InControl's active device instead. The BlockInput flag is only stored here; none of these query
 * methods check it.
 */
using UnityEngine;
using System.Collections.Generic;
using InControl;

namespace Ralritor
{
    /// <summary>
    /// One named binding, in which Handle is the lookup key and GenericInput is the InControl
    /// control read for it.
    /// </summary>
    [System.Serializable]
    public class InputBinding
    {
        public string Handle;
        public string PrettyName;

        public InputControlType GenericInput;
    }

    public class InputManager : ManualSingleton<InputManager>
    {
        [SerializeField]
        private InputBinding[] inputBindings;

        public bool BlockInput
        {
            get
            {
                return _inputBlocked;
            }
            set
            {
                _inputBlocked = value;
            }
        }

        private bool _inputBlocked = false;

        /// <summary>
        /// True when any device other than the one named "Keyboard Arrows" is present, and false
        /// when there are no devices at all.
        /// </summary>
        public bool IsControllerAttached
        {
            get
            {
                foreach (InputDevice device in InControl.InputManager.Devices)
                {
                    if (device.Name != "Keyboard Arrows")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Filled once in OnSingletonCreate. A duplicate Handle in inputBindings makes Add throw,
        /// and an unknown handle in any query throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, InputBinding> internalBindings = new Dictionary<string, InputBinding>();

        public override void OnSingletonCreate()
        {
            base.OnSingletonCreate();

            foreach (InputBinding bind in inputBindings)
            {
                internalBindings.Add(bind.Handle, bind);
            }
        }

        void OnApplicationFocus(bool focusStatus)
        {
        }

        /// <summary>
        /// Scans the device list and uses the first device whose SortOrder matches. When no device
        /// matches it returns null, which the public wrappers turn into false or 0.
        /// </summary>
        InputControl GetInputControl(string handle, int deviceSortingIndex)
        {
            for (int i = 0; (i < InControl.InputManager.Devices.Count); i++)
            {
                if (InControl.InputManager.Devices[i].SortOrder == deviceSortingIndex)
                {
                    InputDevice inputDevice = InControl.InputManager.Devices[i];
                    return inputDevice.GetControl(internalBindings[handle].GenericInput);
                }
            }
            return null;
        }

        public InputDevice GetInputDevice(int deviceSortOrder)
        {
            for (int i = 0; (i < InControl.InputManager.Devices.Count); i++)
            {
                if (InControl.InputManager.Devices[i].SortOrder == deviceSortOrder)
                {
                    return InControl.InputManager.Devices[i];
                }
            }
            return null;
        }

        public bool GetButton(string handle, int deviceSortingIndex)
        {
            InputControl ic = GetInputControl(handle, deviceSortingIndex);
            if (ic == null)
                return false;
            return ic.IsPressed;
        }

        /// <summary>
        /// Unlike the indexed overloads, this has no null fallback and reads whichever device
        /// InControl currently treats as active.
        /// </summary>
        public bool GetButtonDown(string handle)
        {
            InputDevice inputDevice = InControl.InputManager.ActiveDevice;
            return inputDevice.GetControl(internalBindings[handle].GenericInput).WasPressed;
        }

        public bool GetButtonDown(string handle, int deviceSortingIndex)
        {
            InputControl ic = GetInputControl(handle, deviceSortingIndex);
            if (ic == null)
                return false;
            return ic.WasPressed;
        }

        public bool GetButtonUp(string handle, int deviceSortingIndex)
        {
            InputControl ic = GetInputControl(handle, deviceSortingIndex);
            if (ic == null)
                return false;
            return ic.WasReleased;
        }

        public float GetAxis(string handle, int deviceSortingIndex)
        {
            InputControl ic = GetInputControl(handle, deviceSortingIndex);
            if (ic == null)
                return 0f;
            return ic.Value;
        }

        public float GetAxis(string handle)
        {
            InputDevice inputDevice = InControl.InputManager.ActiveDevice;
            return inputDevice.GetControl(internalBindings[handle].GenericInput).Value;
        }
    }
}
