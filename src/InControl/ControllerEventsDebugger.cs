/*
 * Shows the most recent device attach or detach event from InputManager in a box near the bottom
 * of the screen for timeToDisplay seconds. Handlers set the text and restart a countdown, Update
 * counts it down each frame, and OnGUI draws the box while it runs.
 */
using UnityEngine;


namespace InControl
{
	public class ControllerEventsDebugger : MonoBehaviour
	{
		private float currentDisplayTime = 0f;
		private bool showEvent = false;

		public float timeToDisplay = 3f;

		private string eventDetails = string.Empty;


		private void Start()
		{
			InputManager.OnDeviceAttached += InputManager_OnDeviceAttached;
			InputManager.OnDeviceDetached += InputManager_OnDeviceDetached;
		}


		/// <summary>
		/// Unsubscribing here stops the static events from calling handlers on a destroyed
		/// component.
		/// </summary>
		private void OnDestroy()
		{
			InputManager.OnDeviceAttached -= InputManager_OnDeviceAttached;
			InputManager.OnDeviceDetached -= InputManager_OnDeviceDetached;
		}


		void InputManager_OnDeviceDetached (InputDevice device)
		{
			// A new event restarts the countdown and replaces any message still shown.
			currentDisplayTime = timeToDisplay;
			eventDetails = string.Format("[Detached] Name:{0}, SortOrder:{1}, Meta:{2}", device.Name,device.SortOrder, device.Meta);
			showEvent = true;
		}


		void InputManager_OnDeviceAttached (InputDevice device)
		{
			currentDisplayTime = timeToDisplay;
			eventDetails = string.Format("[Attached] Name:{0}, SortOrder:{1}, Meta:{2}", device.Name,device.SortOrder, device.Meta);
			showEvent = true;
		}


		private void Update()
		{
			// If timeToDisplay is zero or less, the message is hidden on the next Update.
			if (currentDisplayTime <= 0)
			{
				showEvent = false;
			}
			else
			{
				currentDisplayTime -= Time.deltaTime;
			}
		}


		private void OnGUI()
		{
			if (showEvent)
			{
				GUILayout.BeginArea( new Rect( 0.0f, Screen.height - 50, Screen.width, 30), GUI.skin.box );
				var color = GUI.color;
				GUI.color = Color.white;

				GUILayout.Label(eventDetails);
				GUI.color = color;
				GUILayout.EndArea();
			}
		}
	}
}
