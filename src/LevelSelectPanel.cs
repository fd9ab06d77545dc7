/*
 * Shows one level's name, preview sprite and recommended-player-count sprite, plus two sets of
 * per-player icons: highlight icons for players hovering over the level and selected icons for
 * players who picked it. ConfigurePanel fills the display from a LevelDefinition, and
 * ConfigurePlayerStamps styles both icon sets from the current players. The marker methods then
 * switch icons on and off by player number. Player numbers are 1-based, so each array is indexed
 * at number minus one.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LevelSelectPanel : MonoBehaviour {

#region Variables

	private LevelDefinition _levelDefinition;

	[SerializeField]
	private TextMesh _levelName = null;

	[SerializeField]
	private SpriteRenderer _levelSprite = null;

	[SerializeField]
	private SpriteRenderer _recommendedFor = null;

	[SerializeField]
	private LevelSelectPlayerIcon[] _highlightIcons = null;

	[SerializeField]
	private LevelSelectPlayerIcon[] _selectedIcons = null;
	
	private bool _levelSelected = false;
	private List<int> _currentAvatars = new List<int>();
	
	private Dictionary<Color, SpriteRenderer> _currentSelected = new Dictionary<Color, SpriteRenderer>();

#endregion

#region Properties

	public LevelDefinition LevelDef {
		get { return _levelDefinition; }
	}

	public bool IsLevelSelected {
		get{ return _levelSelected; }
	}

#endregion

#region Public Methods

	public void ConfigurePanel(LevelDefinition levelDef) {
		_levelDefinition = levelDef;
		_levelName.text = levelDef.LevelName;
		_levelSprite.sprite = Instantiate(Resources.Load<Sprite>(levelDef.LevelSpriteHandle)) as Sprite;
		// The resource name is built from the count, so a level recommended for 2 players loads
		// "RecommendedPlayers2Sprite".
		_recommendedFor.sprite = Instantiate(Resources.Load<Sprite>("RecommendedPlayers" + levelDef.RecommendedPlayers.ToString() + "Sprite")) as Sprite;
	}

	public void ConfigurePlayerStamps() {
		Player[] players = PlayerManager.Instance.Players;

		for (int i = 0; i < players.Length; i++) {
			// Player 1 maps to index 0, so both icon arrays need an entry for every player number
			// in use, or this indexing throws.
			_selectedIcons[players[i].Number - 1].ConfigurePlayerStamp(players[i]);
			_highlightIcons[players[i].Number - 1].ConfigurePlayerStamp(players[i]);
		}
	}

	public void AddPlayerMarker(int playerNumber) {
		_highlightIcons[playerNumber-1].gameObject.SetActive(true);
	}

	public void RemovePlayerMarker(int playerNumber) {
		_highlightIcons[playerNumber-1].gameObject.SetActive(false); 
	}

	/// <summary>
	/// LevelSelected swaps the player's highlight icon for the selected icon. _levelSelected is one
	/// flag for the whole panel, so any player's LevelDeselected clears it even if other players
	/// still have it selected.
	/// </summary>
	public void LevelSelected(int playerNumber) {
		RemovePlayerMarker(playerNumber);
		_selectedIcons[playerNumber-1].gameObject.SetActive(true);
		_levelSelected = true;
	}

	public void LevelDeselected(int playerNumber) {
		AddPlayerMarker(playerNumber);
		_selectedIcons[playerNumber-1].gameObject.SetActive(false);
		_levelSelected = false;
	}

	/// <summary>
	/// Hides every highlight and selected icon but leaves _levelSelected and _levelDefinition as
	/// they are.
	/// </summary>
	public void PrepPanelForTween() {
		
		foreach (LevelSelectPlayerIcon playerIcon in _selectedIcons) {
			playerIcon.gameObject.SetActive(false);
		}

		foreach (LevelSelectPlayerIcon playerIcon in _highlightIcons) {
			playerIcon.gameObject.SetActive(false);
		}

	}

#endregion


}
