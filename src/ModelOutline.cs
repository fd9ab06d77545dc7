/*
 * Writes an outline colour and width into this object's own copy of a renderer's material. Awake
 * finds the renderer, or takes the one on this object if none is assigned, caches its material and
 * writes both stored values. After that, each property writes to the material only when the new
 * value differs, and logs a warning if the shader lacks the property.
 */
using UnityEngine;

public class ModelOutline : MonoBehaviour {

	[SerializeField]
	Renderer _renderer;
	[SerializeField]
	Material _mat;

	Color _outlineColour = Color.black;
	float _outlineWidth = 0.005f;

	public Color OutlineColour
	{
		get { return _outlineColour; }
		set {
			if (value != _outlineColour) {
				_outlineColour = value;
				updateOutlineColour();
			}
		}
	}

	public float OutlineWidth
	{
		get { return _outlineWidth; }
		set {
			if (value != _outlineWidth) {
				_outlineWidth = value;
				updateOutlineWidth();
			}
		}
	}

	void Awake ()
	{
		cacheMaterial();

		updateOutlineColour();
		updateOutlineWidth();
	}

	private void cacheMaterial()
	{
		if (_renderer == null) {
			_renderer = GetComponent<Renderer>();
		}
		
		// Getting the material instantiates a copy of it
		// and gaurantees no colour changes affect multiple
		// GamePieces - .sharedMaterial does not instantiate.
		_mat = _renderer.material;
	}


	private void updateOutlineColour()
	{
		// With no cached material this does nothing. The value stays stored, and the calls in
		// Awake write it once the material is cached.
		if (_mat != null) {
			if (_mat.HasProperty("_OutlineColor")) {
				_mat.SetColor("_OutlineColor", _outlineColour);
			} else {
				Debug.LogWarning("Material does not posess a '_OutlineColor' property", gameObject);
			}
		}
	}
	
	private void updateOutlineWidth()
	{
		if (_mat != null) {
			if (_mat.HasProperty("_Outline")) {
				_mat.SetFloat("_Outline", _outlineWidth);
			} else {
				Debug.LogWarning("Material does not posess a '_Outline' property", gameObject);
			}
		}
	}
}
