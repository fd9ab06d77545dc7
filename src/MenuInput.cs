/*
 * Turns one player's controller input into calls on the MenuItemSelectBase singleton. Each frame,
 * Update counts down a repeat timer. Unless input is disabled, a dialog is pausing or input is
 * blocked, it reads this player's device and hands the values to ProcessInputs. ProcessInputs
 * rate-limits stick movement, acts on OK and Cancel only on a new press, and tracks whether the
 * player has locked in an item.
 */
using UnityEngine;

public class MenuInput : MonoBehaviour {

	public Player Player;
	/// <summary>
	/// Starts true, so an OK already held when this object appears is ignored until released and
	/// pressed again.
	/// </summary>
	private bool _selectionButtonDown = true;
	private bool _deselectionButtonDown = false;
	private float _lastInputTime = 0.0f;
	private float _inputDelay = 0.3f;
	private bool _itemSelected = false;
	private bool _canLockInItem = true;

	#region Properties
	public bool ItemSelected
	{
		// When locking is disabled this is always false, so navigation is never frozen.
		get{return _itemSelected && _canLockInItem;}
	}
	#endregion

	public void Configure (Player player, bool canLockInItem = true)
	{
		// The first stick move is accepted only after 0.3s.
		_lastInputTime = _inputDelay;
		_canLockInItem = canLockInItem;
		this.Player = player;
	}
	
	// Update is called once per frame
	void Update () {
		_lastInputTime -= Time.deltaTime;
		UpdateMenuInput();
	}

	protected virtual void UpdateMenuInput()
	{
		if(!MenuItemSelectBase.Instance.AllowInput)
		{
			return;
		}

		//don't update the menu input if there is a dialog, in case two dialogs are active at once
		if(DialogManager.Instance.PauseWhileActiveDialog)
		{
			return;
		}

		if (Ralritor.InputManager.Instance.BlockInput)
		{
			return;
		}
		float HInput = Ralritor.InputManager.Instance.GetAxis("Horizontal", Player.DeviceNumber);
		float VInput = Ralritor.InputManager.Instance.GetAxis("Vertical", Player.DeviceNumber);

		bool Select = Ralritor.InputManager.Instance.GetButtonDown("OK", Player.DeviceNumber);
		bool Deselect = Ralritor.InputManager.Instance.GetButtonDown("Cancel", Player.DeviceNumber);
		bool contextX = Ralritor.InputManager.Instance.GetButtonDown("ContextX", Player.DeviceNumber);
		bool contextY = Ralritor.InputManager.Instance.GetButtonDown("ContextY", Player.DeviceNumber);

		ProcessInputs(HInput, VInput, Select, Deselect, contextX, contextY);

		if (Ralritor.InputManager.Instance.GetButtonDown("ContextRB", Player.DeviceNumber))
			MenuItemSelectBase.Instance.SelectContextRBbutton(Player);
		if (Ralritor.InputManager.Instance.GetButtonDown("ContextLB", Player.DeviceNumber))
			MenuItemSelectBase.Instance.SelectContextLBbutton(Player);
	}

	protected void ProcessInputs(float HInput, float VInput, bool Select, bool Deselect, bool contextX, bool contextY)
	{
		// Horizontal and vertical moves can both fire in the same frame. Either one resets the
		// 0.3s timer.
		if (_lastInputTime <= 0 && !ItemSelected)
		{
			if (HInput > 0.25f || HInput < -0.25f)
			{
				_lastInputTime = _inputDelay;
				
				MenuItemSelectBase.Instance.MoveHorizontal(Player, HInput > 0.25f);
			}

			if (VInput > 0.25f || VInput < -0.25f)
			{
				_lastInputTime = _inputDelay;
				
				MenuItemSelectBase.Instance.MoveVertical(Player, VInput > 0.25f);
			}
		}

		if (!_selectionButtonDown && Select)
		{
			_selectionButtonDown = true;

			// The first OK press locks in the item. A further press, or any press when locking is
			// disabled, reports PlayerReady instead.
			if(!_itemSelected && _canLockInItem)
			{
				_itemSelected = true;
				MenuItemSelectBase.Instance.SelectMenuItem(Player);
			}
			else
			{
				MenuItemSelectBase.Instance.PlayerReady();
			}
		}
		else if (_selectionButtonDown && !Select)
		{
			_selectionButtonDown = false;
		}

		if (!_deselectionButtonDown && Deselect)
		{
			_deselectionButtonDown = true;

			// Cancel unlocks a locked-in item. Otherwise it removes this player from the menu.
			if(_itemSelected && _canLockInItem)
			{
				_itemSelected = false;
				MenuItemSelectBase.Instance.DeselectMenuItem(Player);
			}
			else
			{
				MenuItemSelectBase.Instance.RemovePlayer(this);
			}
		}
		else if (_deselectionButtonDown && !Deselect)
		{
			_deselectionButtonDown = false;
		}

		// Context X and Y are forwarded whenever the reading is true, without the release tracking
		// used for OK and Cancel.
		if (contextX)
		{
			MenuItemSelectBase.Instance.SelectContextXbutton(Player);
		}
		if (contextY)
		{
			MenuItemSelectBase.Instance.SelectContextYbutton(Player);
		}
	}
}
