using UnityEngine;

/// <summary>
/// A font asset for UILabel: the font its TextMesh uses and the material it renders with.
/// </summary>
public class UIFont : MonoBehaviour
{
	[SerializeField]
	private Font _font;
	[SerializeField]
	private Material _material;

	public Font UnderlyingFont
	{
		get { return _font; }
	}

	public Material RenderMaterial
	{
		get { return _material; }
	}
}
