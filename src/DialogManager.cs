using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens dialogs from their prefabs, keeps them stacked and gives the top one the input each frame.
/// Works on real time and frame counts, so dialogs run while the game is paused.
/// </summary>
public class DialogManager : ManualSingleton<DialogManager>
{
	private const float AxisThreshold = 0.5f;
	private const float AxisRepeatDelay = 0.2f;

	private readonly List<BaseDialog> _dialogs = new List<BaseDialog>();
	private int _lastClosedFrame = -1;
	private float _nextAxisTime;

	/// <summary>
	/// True while any dialog is open, and through the rest of the frame in which the last one
	/// closed, so the press that closed it does not reach the screen below.
	/// </summary>
	public bool PauseWhileActiveDialog
	{
		get
		{
			RemoveDestroyed();
			return _dialogs.Count > 0 || _lastClosedFrame == Time.frameCount;
		}
	}

	/// <summary>
	/// Instantiates the prefab named after T (a prefab without the component gets one added), stacks
	/// the dialog, wires its close actions and calls OnInitialised. Gives null while a dialog of
	/// type T is already open.
	/// </summary>
	public T CreateDialog<T>() where T : BaseDialog
	{
		RemoveDestroyed();
		foreach (BaseDialog open in _dialogs)
		{
			if (open.GetType() == typeof(T))
			{
				return null;
			}
		}

		GameObject prefab = Resources.Load<GameObject>(typeof(T).Name);
		GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject(typeof(T).Name);
		T dialog = go.GetComponent<T>();
		if (dialog == null)
		{
			dialog = go.AddComponent<T>();
		}

		dialog.OpenedFrame = Time.frameCount;
		_dialogs.Add(dialog);
		dialog.CloseAction = () => CloseDialog(dialog);
		dialog.CloseAllAction = CloseAllDialogs;
		dialog.Initialise();
		return dialog;
	}

	/// <summary>
	/// Closes every open dialog, top first.
	/// </summary>
	public void CloseAllDialogs()
	{
		while (_dialogs.Count > 0)
		{
			CloseDialog(_dialogs[_dialogs.Count - 1]);
		}
	}

	private void CloseDialog(BaseDialog dialog)
	{
		if (_dialogs.Remove(dialog))
		{
			if (_dialogs.Count == 0)
			{
				_lastClosedFrame = Time.frameCount;
			}
			if (dialog != null)
			{
				Destroy(dialog.gameObject);
			}
		}
	}

	/// <summary>
	/// Drops dialogs destroyed without closing, e.g. by a scene load.
	/// </summary>
	private void RemoveDestroyed()
	{
		_dialogs.RemoveAll(d => d == null);
	}

	/// <summary>
	/// Only the top dialog gets input, and not on the frame it was opened: UpdateInput first, then
	/// Vertical (repeating while held) for the next/previous item, OK to confirm, Cancel to cancel.
	/// Runs after every Update, so the screens below still see the dialog open on the frame of the
	/// press that closes it.
	/// </summary>
	void LateUpdate()
	{
		RemoveDestroyed();
		if (_dialogs.Count == 0)
		{
			return;
		}
		BaseDialog top = _dialogs[_dialogs.Count - 1];
		if (top.OpenedFrame == Time.frameCount || top.UpdateInput())
		{
			return;
		}

		Ralritor.InputManager input = Ralritor.InputManager.Instance;
		float vertical = input.GetAxis("Vertical");
		if (Mathf.Abs(vertical) <= AxisThreshold)
		{
			_nextAxisTime = 0f;
		}
		else if (Time.realtimeSinceStartup >= _nextAxisTime)
		{
			_nextAxisTime = Time.realtimeSinceStartup + AxisRepeatDelay;
			if (vertical < 0f)
			{
				top.NextItem();
			}
			else
			{
				top.PreviousItem();
			}
		}

		if (!_dialogs.Contains(top))
		{
			return;
		}
		if (input.GetButtonDown("OK"))
		{
			top.ConfirmationInput();
		}
		else if (input.GetButtonDown("Cancel"))
		{
			top.CancelInput();
		}
	}
}
