/*
 * Singleton base for per-player selection menus. It holds the AllowInput switch that MenuInput
 * checks and declares the navigation, selection, context-button, ready and removal hooks that
 * MenuInput and Lobby call. Every hook is empty here, so any hook a subclass does not override
 * does nothing.
 */
using UnityEngine;

public class MenuItemSelectBase : ManualSingleton<MenuItemSelectBase>
{
	private bool _allowInput = true;

	public bool AllowInput
	{
		get {return _allowInput;} 
		set {_allowInput = value;}
	}

	public virtual void MoveHorizontal (Player player, bool right)
	{
		
	}

	public virtual void MoveVertical (Player player, bool up)
	{
		
	}
	
	public virtual void SelectMenuItem(Player player)
	{
		
	}

	public virtual void SelectContextXbutton(Player player)
	{
		
	}

	public virtual void SelectContextYbutton(Player player)
	{
		
	}

	public virtual void SelectContextRBbutton(Player player)
	{
		
	}

	public virtual void SelectContextLBbutton(Player player)
	{
		
	}

	public virtual void DeselectMenuItem(Player player)
	{
		
	}
	
	public virtual void PlayerReady()
	{
		
	}
	
	public virtual void RemovePlayer(MenuInput playerMI)
	{
		
	}

	public virtual void DestroyAllMenuInputItems()
	{

	}
}
