using UnityEngine;

public class UIMaskedSprite : MonoBehaviour 
{
	[SerializeField]
	private SpriteRenderer _renderer;

	private Material _mat;
	
	[SerializeField]
	private Texture2D _alphaMask;

	private float _progress = 1.0f;

	/// <summary>
	/// Gets/Sets the progress value.
	/// </summary>
	public float Progress
	{
		get { return _progress; }
		set
		{
			if (_progress != value)
			{
                // Values are clamped to the 0 to 1 range before reaching the shader.
                _progress = value > 1f ? 1f : (value < 0f ? 0f : value);
				updateMaterial();
			}
		}
	}

	/// <summary>
	/// Updates the bar material.
	/// </summary>
	private void updateMaterial()
	{
		// Don't bother if no material is assigned.
		if (_mat != null)
		{
			if (_mat.HasProperty("_AlphaCutoff"))
			{
				_mat.SetFloat("_AlphaCutoff", _progress);
			}
			else
			{
				Debug.LogWarning("Material does not posess a '_AlphaCutoff' property", gameObject);
			}
		}
	}

	/// <summary>
	/// MonoBehaviour.Awake()
	/// </summary>
	void Awake()
	{
		// Done in Awake so the mask is in place before any Progress change reaches the material.
		cacheMaterial();
	}

	/// <summary>
	/// Grabs a handle on our material and ensures that we do not modify the original.
	/// </summary>
	private void cacheMaterial()
	{
		if (_renderer == null)
		{
			_renderer = GetComponent<SpriteRenderer>();
		}

		// Get a copy of our material
		_mat = _renderer.material;

		// And assign our mask
		if (_mat.HasProperty("_MaskTex"))
		{
			_mat.SetTexture("_MaskTex", _alphaMask);
		}
		else
		{
			// This warning text names _AlphaCutoff although the property checked is _MaskTex.
			Debug.LogWarning("Material does not posess a '_AlphaCutoff' property", gameObject);
		}
	}
}
