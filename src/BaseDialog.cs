using System;
using UnityEngine;

/// <summary>
/// Base of every dialog. DialogManager.CreateDialog makes it, wires CloseAction and CloseAllAction
/// and calls OnInitialised; while it is the top dialog the manager hands it the input through the
/// virtual input methods.
/// </summary>
public abstract class BaseDialog : MonoBehaviour
{
	public delegate void InputEvent();

	private const float PopTime = 0.3f;

	/// <summary>
	/// Handlers the caller adds; the subclasses raise them from their input methods.
	/// </summary>
	public InputEvent ConfirmInputEvent;
	public InputEvent CancelInputEvent;

	/// <summary>
	/// Close this dialog / every dialog; both may be called more than once.
	/// </summary>
	public Action CloseAction;
	public Action CloseAllAction;

	/// <summary>
	/// Frame the manager opened the dialog on; it gets no input on that frame.
	/// </summary>
	internal int OpenedFrame;

	/// <summary>
	/// Called once by DialogManager right after the dialog is created and stacked.
	/// </summary>
	protected virtual void OnInitialised()
	{
	}

	internal void Initialise()
	{
		OnInitialised();
	}

	public virtual void ConfirmationInput()
	{
	}

	public virtual void CancelInput()
	{
		if (CancelInputEvent != null)
		{
			CancelInputEvent();
		}
	}

	public virtual void NextItem()
	{
	}

	public virtual void PreviousItem()
	{
	}

	/// <summary>
	/// Runs each frame the dialog has the input, before the manager's own checks; true means the
	/// input was consumed and the manager checks nothing else this frame.
	/// </summary>
	public virtual bool UpdateInput()
	{
		return false;
	}

	/// <summary>
	/// Pops the dialog in: it shrinks to nothing and scales back up after popDelay seconds. Runs on
	/// real time, since dialogs open while the game is paused.
	/// </summary>
	protected void Pop(float popDelay)
	{
		Vector3 scale = transform.localScale;
		transform.localScale = Vector3.zero;
		LeanTween.scale(gameObject, scale, PopTime).setDelay(popDelay).setEase(LeanTweenType.easeOutBack).setUseEstimatedTime(true);
	}

	/// <summary>
	/// Closes this dialog through the manager's CloseAction.
	/// </summary>
	public void CloseDialog()
	{
		if (CloseAction != null)
		{
			CloseAction();
		}
	}
}
