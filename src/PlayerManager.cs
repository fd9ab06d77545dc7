/*
 * Keeps the roster of local and networked players and four slot flags that give each player its
 * number. Adding claims the lowest free slot; removing frees slot Number - 1; both fire
 * OnPlayerListUpdate with a copy of the roster and the free slot count. The flags start false, so
 * adds fail until clearPlayers or a removal frees a slot. The convert methods rebuild the roster
 * as RemotePlayer or Player objects when a session goes online or back offline, keeping numbers
 * and characters but not scores.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager : ManualSingleton<PlayerManager>
{
    /// <summary>
    /// Receives a fresh array copy of the roster and the current free slot count.
    /// </summary>
    public delegate void OnPlayerListUpdateHandler(Player[] players, int availableSlotCount);
    public event OnPlayerListUpdateHandler OnPlayerListUpdate;

    private LevelDefinition _selectedLevelDefinition;
    public LevelDefinition SelectedLevel
    {
		get	{ return _selectedLevelDefinition; }
		set { _selectedLevelDefinition = value; }
	}

    [SerializeField]
    private List<Player> players;

    /// <summary>
    /// Builds a new array on each access; changing the array leaves the roster unchanged, but its
    /// elements are the same objects.
    /// </summary>
    public Player[] Players
    {
        get { return players.ToArray(); }
    }

	/// <summary>
	/// Flag i true means player number i + 1 is free.
	/// </summary>
	private bool[] _availablePlayerSlots = new bool[4];
	public string LevelTag = string.Empty;

	private int playerUserNameMaxLength = 15;

    public int GetAvailablePlayerSlotCount()
    {
       int availablePlayerSlots=0;
       for (int i = 0; i < _availablePlayerSlots.Length; i++)
       {
			if (_availablePlayerSlots[i] == true)
				availablePlayerSlots++;
       }
	   return availablePlayerSlots;
    }

    public Player PlayerFromInputDeviceNumber(int inputDeviceNumber)
    {
        return players.Find((p => p.DeviceNumber == inputDeviceNumber));
    }

    public Player PlayerFromNumber(int number)
    {
        return players.Find((p => p.Number == number));
    }

    /// <summary>
    /// Returns null when the same name and input type is already present or no slot is free.
    /// </summary>
    public Player AddPlayer(string name, Ralritor.InputType inputType)
    {
        Debug.Log("Adding player...");
        if (!players.Exists((p => p.InputType == inputType && p.Name == name)) && GetAvailablePlayerSlotCount() > 0)
        {
            Player player = new Player(name, inputType, nextAvailablePlayerNumber());
            players.Add(player);
			playerListUpdated ();
            return player;
        }
        return null;
    }

    public Player AddPlayer(int inputDeviceNumber)
    {
        // The name is generated before the check, so a name already taken blocks the add.
        var nextName = GetNewPlayerName();
		// Refuses a new player if the device or the generated name is already taken, or no slot is free.
		if (!players.Exists((p => p.DeviceNumber == inputDeviceNumber || p.Name == nextName)) && GetAvailablePlayerSlotCount() > 0)
		{
			Player player = new Player(nextName, inputDeviceNumber, nextAvailablePlayerNumber());
            players.Add(player);
			playerListUpdated ();
            return player;
        }
        return null;
    }


	//REMOTE//
	public RemotePlayer AddRemotePlayer(NetworkPlayer netPlayer, string name, Ralritor.InputType inputType)
	{

		// A duplicate here is the same owner with the same name.
		if ( GetRemotePlayer (netPlayer, name) == null && GetAvailablePlayerSlotCount() > 0)
		{
			RemotePlayer player = new RemotePlayer(netPlayer, name, inputType, nextAvailablePlayerNumber());
			player.DeviceNumber = -99;
			players.Add(player);
			playerListUpdated ();
			return player;
		}
		return null;
	}

	public RemotePlayer AddRemotePlayer(int inputDeviceNumber)
	{
		var nextName = GetNewPlayerName();
		// A player that is not a RemotePlayer is on this machine.
		if (!players.Exists((p => (p.DeviceNumber == inputDeviceNumber || p.Name == nextName) && (!(p is RemotePlayer) || Network.player == ((RemotePlayer)p).networkPlayer))) && GetAvailablePlayerSlotCount() > 0)
		{
			Debug.Log("ADD REMOTE PLAYER");
			// Owned by this machine's Network.player, so GetRemotePlayersFromOwner finds it as a
			// local player.
			RemotePlayer player = new RemotePlayer(Network.player, nextName, inputDeviceNumber, nextAvailablePlayerNumber());
			players.Add(player);
			playerListUpdated ();
			return player;
		}
		return null;
	}

	//GET PLAYERS//
	public Player GetPlayer (string name, Ralritor.InputType inputType)
    {
        return players.Find((p => p.Name == name && p.InputType == inputType));
    }

    public Player GetPlayer (string name, int deviceNumber)
    {
        return players.Find((p => p.Name == name && p.DeviceNumber == deviceNumber));
    }

    public Player GetPlayerByName(string playerName)
    {
        return players.Find((p => p.Name == playerName));
    }

	public RemotePlayer GetRemotePlayer(NetworkPlayer owner, string playerName)
	{
		foreach (Player p in players)
		{
			if (p is RemotePlayer && ((RemotePlayer)p).networkPlayer == owner && p.Name == playerName)
				return (RemotePlayer)p;
		}
		return null;
	}

	/// <summary>
	/// Returns a new list, empty when the owner has no players, so callers can iterate it directly.
	/// </summary>
	public List<RemotePlayer> GetRemotePlayersFromOwner(NetworkPlayer np)
	{
		List<RemotePlayer> remotePlayers = new List<RemotePlayer>();
		for (int i = 0; i < players.Count; i++)
		{
			if (players[i] is RemotePlayer && ((RemotePlayer)players[i]).networkPlayer == np)
			{
				remotePlayers.Add((RemotePlayer)players[i]);
			}
		}
		return remotePlayers;
	}

    
	/// <summary>
	/// Frees the slot before removing, and returns false without changes if no match is found.
	/// </summary>
	public bool RemoveRemotePlayer(NetworkPlayer owner, string playerName)
	{
		RemotePlayer p = GetRemotePlayer(owner, playerName);
		if (p != null)
		{
			//reset the slot number
			_availablePlayerSlots [p.Number - 1] = true;

			//destroy the player
			players.Remove (p);
			playerListUpdated ();
			return true;
		}
		return false;
	}

    /// <summary>
    /// Frees the slot and fires the update even when the player is not in the roster.
    /// </summary>
    public bool RemovePlayer(Player player)
    {
		//reset the slot number
		_availablePlayerSlots [player.Number-1] = true;
        bool success = players.Remove(player);
		playerListUpdated ();
        return success;
    }

    public bool RemovePlayer(string name, int deviceNumber)
    {
		Player player = GetPlayer (name, deviceNumber);
		if (player == null)
			return false;
		_availablePlayerSlots [player.Number-1] = true;
        // Frees the slot of the first match, then removes every match; true when at least one was
        // removed.
        bool success = players.RemoveAll((p => p.Name == name && p.DeviceNumber == deviceNumber)) >= 1;
		playerListUpdated ();
        return success;
    }

    public bool RemovePlayer(string name, Ralritor.InputType inputType)
    {
		Player player = GetPlayer (name, inputType);
		if (player == null)
			return false;
		//reset the slot number
		_availablePlayerSlots [player.Number - 1] = true;
        bool success = players.RemoveAll((p => p.Name == name && p.InputType == inputType)) >= 1;
		playerListUpdated ();
        return success;
    }

    /// <summary>
    /// Marks all four slots free without firing OnPlayerListUpdate.
    /// </summary>
    public void clearPlayers()
    {
        players.Clear();

		players = new List<Player> ();
		for (int i = 0 ; i < _availablePlayerSlots.Length ; i++)
		{
			_availablePlayerSlots[i] = true;
		}
    }

    public void ClearScores()
    {
        for (int i = 0; i < players.Count; i++)
        {
            players[i].Score = 0;
        }
    }

    /// <summary>
    /// Claims the lowest free slot: with flags [false, true, true, false] it returns 2 and sets
    /// flag 1 false; a full roster returns -99.
    /// </summary>
    private int nextAvailablePlayerNumber()
    {
		for (int i = 0 ; i < _availablePlayerSlots.Length ; i++)
		{
			if (_availablePlayerSlots[i] == true)
			{
				_availablePlayerSlots[i] = false;
				return i + 1;
			}
		}
		return -99;
    }	

	/// <summary>
	/// Same search without claiming the slot, so the result only previews the next number.
	/// </summary>
	private int queryNextAvailablePlayerNumber()
	{
		for (int i = 0 ; i < _availablePlayerSlots.Length ; i++)
		{
			if (_availablePlayerSlots[i] == true)
			{
				return i + 1;
			}
		}
		return -99;
	}

	
	/// <summary>
	/// Wraps every player as owned by this machine; numbers are kept, slot flags are untouched and
	/// no update event fires.
	/// </summary>
	public void ConvertLocalToRemote ()
	{
		List<Player> temp = new List<Player> ();
		
		for (int i = 0; i < players.Count; i++)
		{
			RemotePlayer remotePlayer = new RemotePlayer(Network.player, players[i]);
			temp.Add (remotePlayer);
		}
		
		players.Clear ();
		players = temp;
	}
	
	/// <summary>
	/// Input types are copied as they are, so players typed Remote stay Remote after conversion.
	/// </summary>
	public void ConvertRemoteToLocal ()
	{
		List<Player> temp = new List<Player> ();
		
		for (int i = 0; i < players.Count; i++)
		{
			Player localPlayer = new Player(players[i]);
			localPlayer.CharacterDefinition = players[i].CharacterDefinition;
			temp.Add (localPlayer);
		}
		
		players.Clear ();
		players = temp;
	}

	public int NumberOfLocalPlayers()
	{
		int res = 0;
		foreach (Player p in Players)
		{
			if (p.InputType != Ralritor.InputType.Remote)
				res++;
		}
		return res;
	}
	
	/// <summary>
	/// Counts distinct owners, this machine included: two local players and one player on another
	/// peer give 2.
	/// </summary>
	public int NumberRemoteConnections ()
	{
		List<NetworkPlayer> uniqueConnections = new List<NetworkPlayer> ();
		foreach (Player p in Players)
		{
			// A player that is not a RemotePlayer (yet) is on this machine.
			NetworkPlayer owner = p is RemotePlayer ? ((RemotePlayer)p).networkPlayer : Network.player;
			if (!uniqueConnections.Contains (owner))
				uniqueConnections.Add (owner);
		}
		return uniqueConnections.Count;
	}



   	/// <summary>
   	/// Remote players return Remote; otherwise a device named "Keyboard Arrows" means Keyboard, any
   	/// other device means Controller, and no device falls back to Keyboard.
   	/// </summary>
   	public Ralritor.InputType GetPlayerInputType(Player player)
    {
		if (player.InputType == Ralritor.InputType.Remote) {
			return player.InputType;
		}

		InControl.InputDevice inputDevice = ManualSingleton<Ralritor.InputManager>.Instance.GetInputDevice (player.DeviceNumber);
        if (inputDevice != null)
		{
            return (inputDevice.Name == "Keyboard Arrows" ? Ralritor.InputType.Keyboard : Ralritor.InputType.Controller);
        }
        return Ralritor.InputType.Keyboard;
    }
    public bool AreBothInputTypesInUse()
    {
        if (AnyPlayersUsingInputType(Ralritor.InputType.Keyboard) && AnyPlayersUsingInputType(Ralritor.InputType.Controller))
        {
            return true;
        }
        return false;
    }

    public bool AnyPlayersUsingInputType(Ralritor.InputType inputType)
    {
        foreach (Player current in ManualSingleton<PlayerManager>.Instance.Players)
        {
            if (GetPlayerInputType(current) == inputType)
            {
                return true;
            }
        }
        return false;
    }


	private void playerListUpdated ()
	{
		if (OnPlayerListUpdate != null)
			OnPlayerListUpdate(Players, GetAvailablePlayerSlotCount());
	}

	
	/// <summary>
	/// Repoints only the first player with the handle.
	/// </summary>
	public void MigrateRemotePlayers (string characterHandle, NetworkPlayer newPlayer)
	{
		foreach (RemotePlayer p in players)
		{
			if (p.CharacterDefinition.Handle == characterHandle)
			{
				Debug.Log ("SET NEW PLAYER NETWORK " + p.CharacterDefinition.Handle);
				p.networkPlayer = newPlayer;
				break;
			}
		}
	}

	public bool DeviceInuse (int deviceSortOrder)
	{
		foreach (Player p in ManualSingleton<PlayerManager>.Instance.Players)
		{
			if (p.DeviceNumber == deviceSortOrder)
				return true;
		}
		return false;
	}

	/// <summary>
	/// A found username is cut to 15 characters; if taken, "(1)" to "(3)" are tried, and when all
	/// are taken the name comes back unchanged and AddPlayer rejects it. Without a username, the
	/// localised default gets the next free number without claiming it.
	/// </summary>
	public string GetNewPlayerName ()
	{
		string newName;
		bool usernameFound = false;

		newName = Environment.GetPlayerName(out usernameFound);

		if (usernameFound)
		{
			if (newName.Length > playerUserNameMaxLength)
			{
				newName = newName.Substring(0, playerUserNameMaxLength);
			}

			if (GetPlayerByName(newName) != null)
			{
				for (int i = 1; i < 4; i++)
				{
					if (GetPlayerByName(newName + "(" + i +")" ) == null )
					{
						newName = newName + "(" + i + ")";
						break;
					}
				}
			}
		}
		else
		{
			newName=string.Format("{0} {1}", Ralritor.Localisation.LocalisedText("default_playername"), queryNextAvailablePlayerNumber());
		}
		return newName;
	}
}
