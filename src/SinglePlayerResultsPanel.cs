using UnityEngine;

/// <summary>
/// Player's own podium: coloured shelf, progress bar, score text and spawned avatar that plays a
/// win or lose animation.
/// </summary>
public class SinglePlayerResultsPanel : MonoBehaviour
{
	/// <summary>
	/// The top of the display stand, meant to resemble a trophy shelf.
	/// </summary>
	[SerializeField]
	private GameObject _shelfTop;
	
	/// <summary>
	/// The bottom part of the display stand.
	/// </summary>
	[SerializeField]
	private GameObject _shelfBase;
	
	/// <summary>
	/// The score readout
	/// </summary>
	[SerializeField]
	private TextMesh _scoreDisplay;
	
	/// <summary>
	/// The points the player is acquiring
	/// </summary>
	[SerializeField]
	private UIProgressBar _pointsBar;
	
	/// <summary>
	/// The Place where we want to store the player avatar character.
	/// </summary>
	[SerializeField]
	private GameObject _avatarPosition;
	
	/// <summary>
	/// The text that corresponds to the current player
	/// </summary>
	[SerializeField]
	private TextMesh _playerNumber;
	
	/// <summary>
	/// The player name
	/// </summary>
	[SerializeField]
	private TextMesh _playerName;
	
	/// <summary>
	/// The player represented here
	/// </summary>
	private Player _player;
	
	/// <summary>
	/// The Animator that controls the player's responses to their success / failure.
	/// </summary>
	private Animator _avatarAnimator;




	/// <summary>
	/// Spawn and colour in the player
	/// </summary>
	public void ConfigurePanel(Player player)
	{
		_player = player;
		_scoreDisplay.text = " " + 0;
		
		_playerNumber.text = "P" + player.Number;
		
		_playerNumber.color = player.CharacterDefinition.Colour;
		_playerName.text = player.Name.ToUpper();
		
		// Color the current faction
		_shelfBase.GetComponent<SpriteRenderer>().color = player.CharacterDefinition.Colour;
		_pointsBar.GetComponent<SpriteRenderer>().color = player.CharacterDefinition.Colour;
		_shelfTop.GetComponent<SpriteRenderer>().color = player.CharacterDefinition.Colour;

		
		// Move in the player's avatar asynchronously
		
		PrefabFactory.Instance.SpawnLocal(player.CharacterDefinition.Handle + "Avatar", 
			Vector3.zero, Quaternion.identity, 
				(GameObject go) => 
				{
					// Local transform is reset after parenting so the avatar sits exactly at the
					// anchor regardless of the prefab's own transform.
					go.transform.parent = _avatarPosition.transform;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;

					// Assign the animator
					_avatarAnimator = go.GetComponent<Animator>();

					// Assign the Layers
					foreach(Transform tf in go.GetComponentsInChildren<Transform>(true))
					{
						tf.gameObject.layer = _avatarPosition.layer;
					}
				});
	}
	
	/// <summary>
	/// Updates the height of the shelf position, the progress bar and the score
	/// </summary>
	public void UpdatePodium(float shelfPos, float progressBar, int score)
	{
		_shelfTop.transform.SetLocalY(shelfPos);
		_pointsBar.SetProgress(progressBar);
		// Cleared then appended so the int is turned into text without a format call.
		_scoreDisplay.text = "";
        _scoreDisplay.text += score;
	}
	
	public void PlayWinAnim()
	{
		_avatarAnimator.SetTrigger("Win");
	}
	
	public void PlayLoseAnim()
	{
		_avatarAnimator.SetTrigger("Lose");
	}
}
