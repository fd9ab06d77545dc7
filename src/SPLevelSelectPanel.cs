/*
 * Shows one level's tile on the select grid: its name, sprite, earned medal and whether it can be
 * chosen. ConfigurePanel sets all of this from a campaign level definition and the profile; until
 * it runs, IsUnlocked is false and LevelDef is null. After that, the grid code switches the
 * highlight and selected icons to show the cursor and the confirmed choice.
 */
using System;
using UnityEngine;

[Serializable]
public class SPLevelSelectPanel : MonoBehaviour
{
    #region Inspector
    [SerializeField]
    private TextMesh _levelName;
    [SerializeField]
    private SpriteRenderer _levelSprite;
	[SerializeField]
	private LevelSelectPlayerIcon _highlightIcon;
	[SerializeField]
	private LevelSelectPlayerIcon _selectedIcon;
    [SerializeField] private GameObject _bronzeIcon;
    [SerializeField] private GameObject _silverIcon;
    [SerializeField] private GameObject _goldIcon;
    [SerializeField] private GameObject _takenPartIcon;

    #endregion
    
    private CampaignLevelDefinition _levelDefinition;
    private bool _isUnlocked;

    /// <summary>
    /// This is typed as LevelDefinition, though the stored value is the campaign definition passed
    /// to ConfigurePanel.
    /// </summary>
    public LevelDefinition LevelDef
    {
        get
        {
            return _levelDefinition;
        }
    }

    public bool IsUnlocked { get { return _isUnlocked; } }

    /// <summary>
    /// At most one icon ends up active: the taken-part icon for MedalType.None, the matching medal
    /// for Bronze, Silver or Gold, and none for null.
    /// </summary>
    public void SetMedal(CampaignLevelResult.MedalType? Medal)
    {
        
        _takenPartIcon.SetActive(Medal.HasValue == true && Medal.Value == CampaignLevelResult.MedalType.None ? true : false);
        _bronzeIcon.SetActive(Medal.HasValue == true && Medal.Value == CampaignLevelResult.MedalType.Bronze ? true : false);
        _silverIcon.SetActive(Medal.HasValue == true && Medal.Value == CampaignLevelResult.MedalType.Silver ? true : false);
        _goldIcon.SetActive(Medal.HasValue == true && Medal.Value == CampaignLevelResult.MedalType.Gold ? true : false);
	
	}

    public void ConfigurePanel(CampaignLevelDefinition levelDefinition, bool unlocked)
    {
        // Levels never played pass null, so every medal icon is hidden.
        if (ProfileManager.Instance.HasPlayedLevel(levelDefinition.Handle) == true)
        {
            CampaignLevelResult campaignResult = ProfileManager.Instance.GetLevelResult(levelDefinition.Handle);
            SetMedal(campaignResult.Medal);
        }
        else
        {
            SetMedal(null);
        }

        _isUnlocked = unlocked;
        // Locked levels show their sprite tinted black.
        if (!_isUnlocked)
        {
            _levelSprite.color = Color.black;
        }

        _levelDefinition = levelDefinition;
        _levelName.text = levelDefinition.LevelName;
        // Sprite is loaded from Resources by the level's handle and shared, not copied.
        _levelSprite.sprite = Resources.Load<Sprite>(levelDefinition.LevelSpriteHandle);
        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, levelDefinition.Rotation));
		
		// Configure player ices so they use the player's color
		Player player = PlayerManager.Instance.Players[0];
		_selectedIcon.ConfigurePlayerStamp(player);
		_highlightIcon.ConfigurePlayerStamp(player);
	}
	
	public void LevelSelected()
	{
		// Confirming swaps the highlight for the selected icon; LevelDeselected reverses this.
		_highlightIcon.gameObject.SetActive(false);
		_selectedIcon.gameObject.SetActive(true);
	}
	
	public void AddPlayerMarker()
	{
        _highlightIcon.gameObject.SetActive(true);
	}
	
	public void RemovePlayerMarker()
	{
		_highlightIcon.gameObject.SetActive(false);
	}
	
	public void LevelDeselected()
	{
		_highlightIcon.gameObject.SetActive(true);
		_selectedIcon.gameObject.SetActive(false);
	}
	
	public void PrepPanelForTween()
	{
		// Hides both icons, so the panel shows neither the cursor nor a selection.
		_highlightIcon.gameObject.SetActive(false);
		_selectedIcon.gameObject.SetActive(false);
	}
}
