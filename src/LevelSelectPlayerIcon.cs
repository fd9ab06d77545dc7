/*
 * Styles one player icon from the player's character: the avatar sprite is looked up by the
 * character handle plus "_Avatar", and the border and player-number text are tinted in the
 * character colour.
 */
using UnityEngine;

public class LevelSelectPlayerIcon : MonoBehaviour {

	[SerializeField]
	private SpriteRenderer _characterIconAvatar = null;

	[SerializeField]
	private SpriteRenderer _characterIconBorder = null;

	[SerializeField]
	private GameObject _characterPlayerNumber = null;
	
	public void ConfigurePlayerStamp(Player player) {
		_characterIconAvatar.sprite = SpriteManager.Instance.GetSprite(player.CharacterDefinition.Handle + "_Avatar");
		_characterIconBorder.color = player.CharacterDefinition.Colour;
		// The number object must carry a TextMesh component, otherwise GetComponent returns null
		// and this line throws.
		_characterPlayerNumber.GetComponent<TextMesh>().color = player.CharacterDefinition.Colour;
	}
		
}
