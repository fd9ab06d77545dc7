// Input-device library replacement (InControl, for running the game on .NET): the behaviour that runs the input manager.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// The scene holds one: it sets up InputManager (keyboard device attached) when enabled and
	/// updates all devices each frame. It survives scene loads unless dontDestroyOnLoad is
	/// cleared; a second manager removes itself. Destroying the manager resets InputManager.
	/// </summary>
	public class InControlManager : MonoBehaviour
	{
		private static InControlManager _instance;

		public bool dontDestroyOnLoad = true;

		private void Awake()
		{
			if (_instance != null && _instance != this)
			{
				Destroy(this);
				return;
			}
			if ((object)_instance != null)
			{
				// The last manager was destroyed without OnDestroy: drop its devices.
				InputManager.Reset();
			}
			_instance = this;
			if (dontDestroyOnLoad)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

		private void OnEnable()
		{
			if (_instance == this)
			{
				InputManager.Setup();
			}
		}

		private void Update()
		{
			if (_instance == this)
			{
				InputManager.Update();
			}
		}

		private void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
				InputManager.Reset();
			}
		}
	}
}
