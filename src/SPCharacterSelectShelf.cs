/*
 * Holds one row of character panels and forwards index-based calls to them: setup for a player,
 * highlighting, and queries for a panel's definition and playability. An index outside the panel
 * list throws from the list indexer.
 */
using UnityEngine;
using System.Collections.Generic;

public class SPCharacterSelectShelf : MonoBehaviour
{
    [SerializeField] List<SPCharacterSelectPanel> _panels;

	public void ConfigureShelf(Player player)
	{
		for (int i = 0; i < _panels.Count; i++) 
		{
			_panels[i].ConfigureBox(player);
			_panels[i].UnhighLightBox();
		}
	}

	public void HighlightBox(int boxIndex) 
	{
		_panels[boxIndex].HighLightBox();
	}

	public void UnhighlightBox(int boxIndex) 
	{
		_panels[boxIndex].UnhighLightBox();
	}

	public CharacterDefinition BoxCharacterDefinition(int boxIndex) 
	{
		return _panels[boxIndex].CharacterDefinition;
	}

    [System.Obsolete("Use IsPlayable instead")]
	public bool BoxUnLocked(int boxIndex)
	{
        return _panels[boxIndex].BoxedUnlocked;
    }

    public SPCharacterSelectPanel GetPanel(int boxIndex)
    {
        return _panels[boxIndex];
    }

	/// <summary>
	/// Playable means both unlocked and having a campaign; each call logs all three values.
	/// </summary>
	public bool IsPlayable(int boxIndex)
	{
        Debug.Log("Unlocked: " + _panels[boxIndex].BoxedUnlocked + " | HasCampaign: " + _panels[boxIndex].HasCampaign + " | Both: " + (_panels[boxIndex].BoxedUnlocked && _panels[boxIndex].HasCampaign));
		return (_panels[boxIndex].BoxedUnlocked && _panels[boxIndex].HasCampaign);
	}
}
