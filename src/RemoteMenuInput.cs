/*
 * Network version of MenuInput in which only the instance whose _owner is the local network player
 * reads the controller. A client sends its readings to the server by RPC, but only when they
 * differ from the last ones sent. The server runs ProcessInputs, directly for its own items and on
 * receipt of the RPC for client-owned ones.
 */
using UnityEngine;

public class RemoteMenuInput : MenuInput {

	public NetworkPlayer _owner;
	
	private float serverHInput = 0;
	private float serverVInput = 0;
	/// <summary>
	/// These hold the last values read or received. They are compared each frame so the RPC is sent
	/// only on a change.
	/// </summary>
	private bool serverSelect = true;
	private bool serverDeselect = false;
	private bool serverContextX = false;
	private bool serverContextY = false;
	
	protected override void UpdateMenuInput()
	{
		//don't read the menu input if there is a dialog, in case two dialogs are active at once
		if (MenuItemSelectBase.Instance.AllowInput && Network.player == _owner && !DialogManager.Instance.PauseWhileActiveDialog && !Ralritor.InputManager.Instance.BlockInput)
		{
			float HInput = Ralritor.InputManager.Instance.GetAxis("Horizontal", Player.DeviceNumber);
			float VInput = Ralritor.InputManager.Instance.GetAxis("Vertical", Player.DeviceNumber);
			
			bool Select = Ralritor.InputManager.Instance.GetButtonDown("OK", Player.DeviceNumber);
			bool Deselect = Ralritor.InputManager.Instance.GetButtonDown("Cancel", Player.DeviceNumber);
			bool contextX = Ralritor.InputManager.Instance.GetButtonDown("ContextX", Player.DeviceNumber);
			bool contextY = Ralritor.InputManager.Instance.GetButtonDown("ContextY", Player.DeviceNumber);
		
			// Button values come from GetButtonDown, true only on the press frame. A press
			// therefore produces one change and the following frame another back to false.
			if (serverHInput != HInput || serverVInput != VInput || serverSelect != Select || serverDeselect != Deselect || serverContextX != contextX || serverContextY != contextY)
			{
				serverHInput = HInput;  
				serverVInput = VInput;
				serverSelect = Select;
				serverDeselect = Deselect;
				serverContextX = contextX;
				serverContextY = contextY;

				if(Network.isClient) {
					networkView.RPC("RPCUpdateSeverInputs", RPCMode.Server, serverHInput, serverVInput, serverSelect, serverDeselect, serverContextX, serverContextY);
				}
			}

			// Only inputs read this frame are processed, so none held from before a block acts during it.
			if (Network.isServer)
				ProcessInputs(serverHInput, serverVInput, serverSelect, serverDeselect, serverContextX, serverContextY);
		}
	}
	
	[RPC]
	void RPCSetOwner(NetworkPlayer owner, string playerName)
	{
		_owner = owner;
		Player = PlayerManager.Instance.GetRemotePlayer(_owner, playerName);
	}
	
	//Server only RPC
	[RPC]
	void RPCUpdateSeverInputs(float HInput, float VInput, bool Select, bool DeSelect, bool contextX, bool contextY)
	{
		// Ignored on clients. For a client-owned item, the server runs ProcessInputs only here,
		// once per received change, so an unchanged held stick triggers no repeated moves.
		if (Network.isServer)
		{
			serverHInput = HInput;
			serverVInput = VInput;
			serverSelect = Select; 
			serverDeselect = DeSelect; 
			serverContextX = contextX;
			serverContextY = contextY;
			
			ProcessInputs(serverHInput, serverVInput, serverSelect, serverDeselect, serverContextX, serverContextY);
		}
	}
}
