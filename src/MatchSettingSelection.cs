/*
 * Lets players browse, edit and save match settings, and keeps networked clients in step with the
 * host. Preset and user setting names form one list, presets first, which SelectedIndex walks; the
 * chosen settings live in Config rather than in this component. Each change passes through
 * getSettings or an RPC into PostNewMatchSettings, which raises NewMatchSettings and, on a server,
 * rebroadcasts to clients. SetAsCustom marks edits dirty, and closing while dirty opens a save
 * dialog whose handlers store the settings and reselect them by name.
 */
using UnityEngine;
using System.Collections;
using System;

public class MatchSettingSelection : MonoBehaviour {
	
	[SerializeField]
	private TextMesh _settingsNameLabel;
	/// <summary>
	/// Tells getSettings whether SelectedIndex falls in the user part of the list, and chooses the
	/// yellow or green label colour.
	/// </summary>
	[SerializeField]
	private bool IsUserSetting = false;

	[SerializeField]
	GameObject _settingsPanel;
	
	[SerializeField]
	UIBasicTabGroup _tabGroup;

	[SerializeField]
	GameObject _settingsNamePanel;
	[SerializeField]
	TextMesh _editCloseSettingsText;
	
	private bool _isOpen = false;
	public bool IsOpen { get { return _isOpen; } set { _isOpen = value; } }

	/// <summary>
	/// Set by SetAsCustom after an edit and cleared whenever settings are reloaded; while it is
	/// set, Close opens the save dialog instead of closing.
	/// </summary>
	private bool isDirty = false;

	public Action<MatchSettings> NewMatchSettings;
	
	public MatchSettings SelectedSettings
	{
		get
		{
			return ManualSingleton<Config>.Instance.CurrentMatchSettings;
		}
		set
		{
			ManualSingleton<Config>.Instance.CurrentMatchSettings = value;
		}
	}
	
	public bool CanEditSettings
	{
		get
		{
			// Only a server or an offline game may edit; clients receive their settings through
			// the RPCs below.
			return ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.CS_SERVER || ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.OFFLINE;
		}
	}
	
	void Start()
	{
		// Clients ask the server for its current settings once they have joined its lobby.
		ManualSingleton<Lobby>.Instance.OnJoinedRemoteLobby += OnJoinedRemoteLobby;

		// The name lists must be loaded before getSettings, which indexes into them.
		PresetSettings = ManualSingleton<Config>.Instance.GetPresetMatchNames ();
		UserSettings = ManualSingleton<Config>.Instance.GetUserMatchNames ();

		Close();
		getSettings ();
	}

	void TweenMatchSettingsNamePanelOn()
	{
		Vector3 tweenOnPos = _settingsNamePanel.transform.localPosition;
		tweenOnPos.y = 2.8f;
		LeanTween.moveLocal (_settingsNamePanel.gameObject, tweenOnPos, 0.1f);
	}

	void TweenMatchSettingsNamePanelOff()
	{
		Vector3 tweenOnPos = _settingsNamePanel.transform.localPosition;
		tweenOnPos.y = 0f;
		LeanTween.moveLocal (_settingsNamePanel.gameObject, tweenOnPos, 0.1f);
	}
	
	void OnJoinedRemoteLobby()
	{
		Debug.Log("Requesting MatchSettings from server");
		networkView.RPC("RPCSendCurrentMatchSettings", RPCMode.Server);
	}
	
	public void ProcessInput(bool canEditSettings)
	{
		if(ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Start"))
		{
			// On a dirty, editable selection, Start stores it as the unsaved custom setting and
			// closes; otherwise Close runs. The return skips the tab group for this frame.
			if(canEditSettings && isDirty)
			{
				StoreCustom ();
			}
			else
			{
				Close();
			}
			return;
		}

		if(ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("ContextX") && canEditSettings && isDirty)
		{
			OpenSaveDialog();
		}

		_tabGroup.ProcessInput();
	}
	
	public void NextSetting()
	{
		SelectedIndex++;
		// With 3 presets and 2 user settings, indices 0–2 are presets and 3–4 are user settings,
		// and 4 wraps to 0.
		if(SelectedIndex >= PresetSettings.Length + UserSettings.Length)
			SelectedIndex = 0;
		
		IsUserSetting = SelectedIndex >= PresetSettings.Length;
		
		getSettings();
	}
	
	public void PreviousSetting()
	{
		SelectedIndex--;
		if(SelectedIndex < 0)
			SelectedIndex = PresetSettings.Length + UserSettings.Length - 1;
		
		IsUserSetting = SelectedIndex >= PresetSettings.Length;
		
		getSettings();
	}

	private int SelectedIndex = 0;
	private string[] PresetSettings;
	private string[] UserSettings;

	void getSettings()
	{
		int index = SelectedIndex;
		string label;
		if(IsUserSetting)
		{
			// Shifts into UserSettings: with 3 presets, index 3 reads UserSettings[0].
			index -= PresetSettings.Length;
			label = UserSettings[index];
		}
		else
		{
			label = PresetSettings[index];
		}
		
		_settingsNameLabel.text = label;
		_settingsNameLabel.color = IsUserSetting ? Color.yellow : Color.green;
		ManualSingleton<Config>.Instance.MatchSettingName = label;
		// Stores the result of Copy() on Config's named settings, then clears the dirty flag
		// before listeners and clients are told.
		SelectedSettings = ManualSingleton<Config>.Instance.GetMatchSettings(label).Copy();
		
		isDirty = false;
		PostNewMatchSettings();
	}

	void PostNewMatchSettings()
	{
		if(NewMatchSettings != null)
			NewMatchSettings(SelectedSettings);
		SendCurrentMatchSettings();
	}

	void SendCurrentMatchSettings()
	{
		if(ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.CS_SERVER)
		{
			// A preset is sent by name and looked up in the receiver's Config; a user setting is
			// sent whole as JSON, and nothing is sent if serialization fails.
			if(IsUserSetting)
			{
				string json;
				if(LocalLoadSave.Serialize(SelectedSettings, out json))
				{
					networkView.RPC("RPCSetUserSettings", RPCMode.Others, new object[]{json});
				}
			}
			else
			{
				networkView.RPC("RPCSetPresetSettings", RPCMode.Others, new object[]{SelectedSettings.Name});
			}
		}
	}

	[RPC]
	private void RPCSendCurrentMatchSettings(NetworkMessageInfo info)
	{
		// Answers one client's request with the same payload that SendCurrentMatchSettings
		// broadcasts, addressed only to info.sender.
		if(ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.CS_SERVER)
		{
			if(IsUserSetting)
			{
				string json;
				if(LocalLoadSave.Serialize(SelectedSettings, out json))
				{
					networkView.RPC("RPCSetUserSettings", info.sender, new object[]{json});
				}
			}
			else
			{
				networkView.RPC("RPCSetPresetSettings", info.sender, new object[]{SelectedSettings.Name});
			}
		}
	}

	[RPC]
	private void RPCSetPresetSettings(string settingsHandle)
	{
		Debug.Log("Recieved preset settings handle");
		IsUserSetting = false;
		ManualSingleton<Config>.Instance.MatchSettingName = settingsHandle;
		// Unlike getSettings, this assigns Config's settings object without calling Copy().
		SelectedSettings = ManualSingleton<Config>.Instance.GetMatchSettings(settingsHandle);
		_settingsNameLabel.text = settingsHandle;
		_settingsNameLabel.color = IsUserSetting ? Color.yellow : Color.green;
		
		PostNewMatchSettings();
	}

	[RPC]
	private void RPCSetUserSettings(string json)
	{
		MatchSettings ms = null;
		if(LocalLoadSave.DeserializeJson(json, out ms))
		{
			SelectedSettings = ms;
			
			// Server-sent user settings show a SERVER: prefix in blue; if parsing fails, the
			// current settings stay and only an error is logged.
			_settingsNameLabel.text = "SERVER: " + ms.Name;
			_settingsNameLabel.color = Color.blue;
			
			PostNewMatchSettings();
		}
		else Debug.LogError("Failed to deserialize recieved JSON MatchSettings");
	}
	
	public void Open()
	{
		StartCoroutine(OpenPanel ());
	}

	public void Close()
	{
		// Closing while dirty opens the save dialog and leaves the panel open.
		if(isDirty)
			OpenSaveDialog ();
		else
			StartCoroutine (ClosePanel ());
	}
	
	void OpenSaveDialog()
	{
		// Passes the current name, a CUSTOM- prefix, the overwrite flag and the count of user
		// settings, together with the three result handlers.
		SaveMatchSettingsDialog dialog = SaveMatchSettingsDialog.ShowDialog(SelectedSettings.Name, "CUSTOM-", _isOverwrite, UserSettings.Length);
    dialog.SetResultHandlers(ConfirmNameSave, ConfirmOverwriteSave, CancelSave);
		
	}
	
	/// <summary>
	/// Set by SetAsCustom: true when the edit began on a user setting, false when it began on a
	/// preset.
	/// </summary>
	bool _isOverwrite= false;

	IEnumerator OpenPanel()
	{
		_isOpen = true;
		_settingsPanel.SetActive(true);
		TweenMatchSettingsNamePanelOn ();
		_editCloseSettingsText.text = "CLOSE SETTINGS";
		yield return null;
		// Menu input changes only from the frame after the panel is toggled.
		ManualSingleton<MenuItemSelectBase>.Instance.AllowInput = false;
	}
	
	IEnumerator ClosePanel()
	{		
		_settingsPanel.SetActive(false);
		TweenMatchSettingsNamePanelOff ();
		_editCloseSettingsText.text = "EDIT SETTINGS";
		yield return null;
		ManualSingleton<MenuItemSelectBase>.Instance.AllowInput = true;
		_isOpen = false;
	}
	
	
	void ConfirmOverwriteSave()
	{
		ManualSingleton<Config>.Instance.OverwriteUserMatchSettings(SelectedSettings);
		ManualSingleton<Config>.Instance.SaveUserMatchSettings();
		// getSettings reloads the overwritten entry at the unchanged SelectedIndex.
		getSettings();
		isDirty = false;
	}
	
	void CancelSave()
	{
		
	}
	
	void ConfirmNameSave(string settingsName)
	{
		SelectedSettings.Name = settingsName;
		ManualSingleton<Config>.Instance.AddUserMatchSettings(SelectedSettings);
		ManualSingleton<Config>.Instance.SaveUserMatchSettings();
		
		UserSettings = ManualSingleton<Config>.Instance.GetUserMatchNames ();
		// Reselects the new entry by name, offset past the presets; if no name matches, the old
		// index and flag stay.
		for(int i=0; i<UserSettings.Length; i++)
		{
			if(UserSettings[i] == settingsName)
			{
				SelectedIndex = PresetSettings.Length+i;
				IsUserSetting = true;
				break;
			}
		}
		
		getSettings ();
		isDirty = false;
	}
	
	void StoreCustom()
	{
		ManualSingleton<Config>.Instance.StoreNonPersistentSettings(SelectedSettings);
		
		UserSettings = ManualSingleton<Config>.Instance.GetUserMatchNames ();
		for(int i=0; i<UserSettings.Length; i++)
		{
			if(UserSettings[i] == ManualSingleton<Config>.Instance.NonPersistentSettingName)
			{
				SelectedIndex = PresetSettings.Length+i;
				IsUserSetting = true;
				break;
			}
		}
		
		getSettings ();
		isDirty = false;
		
		// Closes the panel directly rather than through Close.
		StartCoroutine (ClosePanel ());
	}
	
	public void SetAsCustom()
	{
		// Only the first edit changes the label and state; later edits just rebroadcast.
		if(isDirty == false)
		{
			isDirty = true;
			if(IsUserSetting == true)
			{
				_isOverwrite = true;
			}
			else
			{
				// An edited preset becomes the non-persistent user setting; an index of -1 lies
				// outside both lists until StoreCustom or ConfirmNameSave finds its new position.
				IsUserSetting = true;
				SelectedSettings.Name = ManualSingleton<Config>.Instance.NonPersistentSettingName;
				SelectedIndex = -1;
				_isOverwrite = false;
			}
			// An overwritten user setting named Fast shows as Fast*, unless it is the
			// non-persistent entry.
			_settingsNameLabel.text = _isOverwrite && SelectedSettings.Name != ManualSingleton<Config>.Instance.NonPersistentSettingName ? SelectedSettings.Name + "*" : SelectedSettings.Name;
			_settingsNameLabel.color = IsUserSetting ? Color.yellow : Color.green;
		}
		// Runs on every edit, so a server pushes each change to its clients.
		SendCurrentMatchSettings();
	}
	
}
