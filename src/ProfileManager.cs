using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using Ralritor.Infrastructure;

/// <summary>
/// The player's single-player progress: the campaigns shipped in the campaign data, the campaign
/// and level being played, and the best result on each level, saved in the profile file.
/// </summary>
public class ProfileManager : ManualSingleton<ProfileManager>
{
	/// <summary>
	/// One character's campaign. A campaign naming another character in UnlockedAfter is locked
	/// until that character's campaign is completed (a medal on its last level).
	/// </summary>
	[Serializable]
	public class Campaign
	{
		public string UnlockedAfter = string.Empty;
		public CampaignLevelDefinition[] Levels = new CampaignLevelDefinition[0];
		public CampaignTransition[] LevelTransitions = new CampaignTransition[0];
	}

	/// <summary>
	/// A path on the campaign map; winning a medal on FromHandle unlocks ToHandle. The positions
	/// are the two levels' map positions, filled in when the campaigns are loaded.
	/// </summary>
	[Serializable]
	public class CampaignTransition
	{
		public string FromHandle;
		public string ToHandle;
		[JsonIgnore]
		public Vector3 FromPosition;
		[JsonIgnore]
		public Vector3 ToPosition;
	}

	/// <summary>
	/// What the profile file holds.
	/// </summary>
	[Serializable]
	public class Profile
	{
		public List<CampaignLevelResult> LevelResults = new List<CampaignLevelResult>();
	}

	[SerializeField]
	private string CampaignResourcePath = "Campaign";
	[SerializeField]
	private string ProfilePath = "profile.dat";

	private Dictionary<string, Campaign> _campaigns;
	private Profile _profile = new Profile();
	private string _currentCharacterHandle;

	public string CurrentCampaignLevelHandle { get; set; }

	public Campaign CurrentCampaign
	{
		get { return getCampaign(_currentCharacterHandle); }
	}

	public CampaignLevelDefinition CurrentCampaignLevel
	{
		get { return findLevel(CurrentCampaign, CurrentCampaignLevelHandle); }
	}

	/// <summary>
	/// Reads the campaigns and the saved profile; with no profile file yet the profile starts empty.
	/// </summary>
	public void LoadProfile()
	{
		loadCampaigns();

		Profile profile = null;
		if (Environment.LoadSave == null)
		{
			Debug.LogWarning("No LoadSave interface for current platform");
		}
		else if (Environment.LoadSave.Load<Profile>(out profile, ProfilePath) != LoadResult.Successful)
		{
			Debug.Log("No saved profile, starting a new one");
		}
		_profile = (profile != null && profile.LevelResults != null) ? profile : new Profile();
	}

	public void SaveProfile()
	{
		if (Environment.LoadSave == null)
		{
			Debug.LogWarning("No LoadSave interface for current platform");
			return;
		}

		if (Environment.LoadSave.Save(_profile, ProfilePath) == SaveResult.Successful)
			Debug.Log(string.Format("Saved the profile to {0}", ProfilePath));
		else
			Debug.LogWarning(string.Format("Failed to save the profile to {0}", ProfilePath));
	}

	public bool CampaignExistsFor(string characterHandle)
	{
		return getCampaign(characterHandle) != null;
	}

	public bool IsCampaignUnlockedFor(string characterHandle)
	{
		Campaign campaign = getCampaign(characterHandle);
		if (campaign == null)
		{
			return false;
		}
		return string.IsNullOrEmpty(campaign.UnlockedAfter) || isCampaignCompleted(campaign.UnlockedAfter);
	}

	/// <summary>
	/// Makes the character's campaign the current one; no level of it is chosen yet.
	/// </summary>
	public void SetCharacterCampaign(string characterHandle)
	{
		_currentCharacterHandle = characterHandle;
		CurrentCampaignLevelHandle = null;
	}

	/// <summary>
	/// The current campaign's playable levels in campaign order: the first level, and every level
	/// a transition leads to from a level won with a medal.
	/// </summary>
	public List<string> GetUnlockedLevelsInCampaign()
	{
		List<string> unlocked = new List<string>();
		Campaign campaign = CurrentCampaign;
		if (campaign == null)
		{
			return unlocked;
		}

		for (int i = 0; i < campaign.Levels.Length; i++)
		{
			string handle = campaign.Levels[i].Handle;
			bool isUnlocked = i == 0;
			foreach (CampaignTransition transition in campaign.LevelTransitions)
			{
				if (transition.ToHandle == handle && hasMedal(transition.FromHandle))
				{
					isUnlocked = true;
				}
			}
			if (isUnlocked)
			{
				unlocked.Add(handle);
			}
		}
		return unlocked;
	}

	public bool HasPlayedLevel(string levelHandle)
	{
		return GetLevelResult(levelHandle) != null;
	}

	/// <summary>
	/// The best result kept for the level, or null when it was never played.
	/// </summary>
	public CampaignLevelResult GetLevelResult(string levelHandle)
	{
		return _profile.LevelResults.Find(r => r.Handle == levelHandle);
	}

	/// <summary>
	/// Keeps the better of the new and the kept result: the higher medal, then the higher score.
	/// </summary>
	public void RegisterLevelResult(CampaignLevelResult result)
	{
		CampaignLevelResult kept = GetLevelResult(result.Handle);
		if (kept == null)
		{
			_profile.LevelResults.Add(result);
		}
		else if (result.Medal > kept.Medal || (result.Medal == kept.Medal && result.Score > kept.Score))
		{
			_profile.LevelResults[_profile.LevelResults.IndexOf(kept)] = result;
		}
	}

	public bool IsCurrentLevelLastInCampaign()
	{
		Campaign campaign = CurrentCampaign;
		return campaign != null && campaign.Levels.Length > 0
			&& campaign.Levels[campaign.Levels.Length - 1].Handle == CurrentCampaignLevelHandle;
	}

	private bool hasMedal(string levelHandle)
	{
		CampaignLevelResult result = GetLevelResult(levelHandle);
		return result != null && result.Medal > CampaignLevelResult.MedalType.None;
	}

	private bool isCampaignCompleted(string characterHandle)
	{
		Campaign campaign = getCampaign(characterHandle);
		return campaign != null && campaign.Levels.Length > 0 && hasMedal(campaign.Levels[campaign.Levels.Length - 1].Handle);
	}

	private Campaign getCampaign(string characterHandle)
	{
		if (_campaigns == null)
		{
			loadCampaigns();
		}
		Campaign campaign;
		return (characterHandle != null && _campaigns.TryGetValue(characterHandle, out campaign)) ? campaign : null;
	}

	private CampaignLevelDefinition findLevel(Campaign campaign, string levelHandle)
	{
		if (campaign == null)
		{
			return null;
		}
		return Array.Find(campaign.Levels, l => l.Handle == levelHandle);
	}

	/// <summary>
	/// The campaign data maps each character handle to its campaign. A transition naming a level
	/// its campaign does not have is dropped.
	/// </summary>
	private void loadCampaigns()
	{
		_campaigns = new Dictionary<string, Campaign>();

		TextAsset asset = Resources.Load<TextAsset>(CampaignResourcePath);
		Dictionary<string, Campaign> campaigns;
		if (asset == null || !LocalLoadSave.DeserializeJson<Dictionary<string, Campaign>>(asset.text, out campaigns))
		{
			Debug.LogError(string.Format("Failed to load campaign data at resource path '{0}'", CampaignResourcePath));
			return;
		}

		foreach (KeyValuePair<string, Campaign> entry in campaigns)
		{
			Campaign campaign = entry.Value;
			List<CampaignTransition> transitions = new List<CampaignTransition>();
			foreach (CampaignTransition transition in campaign.LevelTransitions)
			{
				CampaignLevelDefinition from = findLevel(campaign, transition.FromHandle);
				CampaignLevelDefinition to = findLevel(campaign, transition.ToHandle);
				if (from == null || to == null)
				{
					Debug.LogError(string.Format("Campaign '{0}' has a transition between unknown levels '{1}' and '{2}'", entry.Key, transition.FromHandle, transition.ToHandle));
					continue;
				}
				transition.FromPosition = from.Position;
				transition.ToPosition = to.Position;
				transitions.Add(transition);
			}
			campaign.LevelTransitions = transitions.ToArray();
			_campaigns.Add(entry.Key, campaign);
		}
	}
}
