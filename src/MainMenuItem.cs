/*
 * Highlights a main menu entry: selecting turns its text yellow and scales it to 1.05 over 0.2s,
 * and deselecting restores white and unit scale.
 */
using UnityEngine;

public class MainMenuItem : UIMenuItem
{
	#region Variables

	[SerializeField]
	private TextMesh _itemTextMesh;

	#endregion

	public override void Select()
	{
		base.Select ();
		_itemTextMesh.color = Color.yellow;
		LeanTween.scale (_itemTextMesh.gameObject, new Vector3(1.05f,1.05f,1f), 0.2f);
	}

	public override void Deselect()
	{
		base.Deselect ();
		_itemTextMesh.color = Color.white;
		LeanTween.scale (_itemTextMesh.gameObject, Vector3.one, 0.2f);
	}
}
