using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer _renderer;

	private Material _mat;

	[SerializeField]
	private bool _horizontal = true;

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
				// Clamped to 0 to 1; SetProgress below skips this clamp.
				_progress = value > 1f ? 1f : (value < 0f ? 0f : value);
				updateMaterial();
			}
		}
	}

	public Color Colour
	{
		get { return _renderer.color; }
		set { _renderer.color = value; }
	}

	/// <summary>
	/// Sets the progress value (no validation).
	/// </summary>
	/// <param name="progress">Progress ratio.</param>
	public void SetProgress(float progress)
	{
		_progress = progress;
		updateMaterial();
	}

	/// <summary>
	/// Updates the bar material.
	/// </summary>
	private void updateMaterial()
	{
		// Don't bother if no material is assigned.
		if (_mat != null)
		{
			// Horizontal bars drive _Width, vertical ones drive _Length; the shader needs the
			// matching property.
			if (_horizontal)
			{
				if (_mat.HasProperty("_Width"))
				{
					_mat.SetFloat("_Width", _progress);
				}
				else
				{
					Debug.LogWarning("Material does not posess a '_Width' property", gameObject);
				}
			}
			else
			{
				if (_mat.HasProperty("_Length"))
				{
					_mat.SetFloat("_Length", _progress);
				}
				else
				{
					Debug.LogWarning("Material does not posess a '_Length' property", gameObject);
				}
			}
		}
	}

	/// <summary>
	/// MonoBehaviour.Awake()
	/// </summary>
	void Awake()
	{
		cacheMaterial();
	}

	/// <summary>
	/// The material copy belongs to this bar, so it goes with it.
	/// </summary>
	void OnDestroy()
	{
		Destroy(_mat);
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
	}
}
