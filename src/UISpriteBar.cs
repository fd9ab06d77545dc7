/*
 * Stretches a sprite bar along its local X scale by a clamped progress value and keeps one end
 * pinned to an anchor point; the Progress setter rescales first so Reposition measures the new
 * width.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISpriteBar : MonoBehaviour
{
	private enum Anchor
	{
		None,
		Left,
		Right
	}

	[SerializeField]
	private Anchor _anchor = Anchor.None;

	[SerializeField]
	private SpriteRenderer _renderer;

	[SerializeField]
	private Transform _anchorPoint;

	private float _progress = 1.0f;

	[SerializeField]
	private float _minScale;

	[SerializeField]
	private float _maxScale = 10.0f;

	public float Progress
	{
		set
		{
			_progress = Mathf.Clamp(value, 0, 1);
			UpdateScale();
			Reposition();
		}
	}

	void Awake()
	{
		if (!_renderer)
		{
			_renderer = GetComponent<SpriteRenderer>();
		}

		if (!_anchorPoint)
		{
			_anchorPoint = _renderer ? _renderer.transform.parent : null;
		}

		// Starts the bar full, at _maxScale.
		Progress = 1;

		Reposition();
	}

	private void UpdateScale()
	{
		if (!_renderer)
		{
			return;
		}

        // Lerp maps progress to scale: with the defaults 0 and 10, a progress of 0.25 gives an X
        // scale of 2.5; Y and Z are kept.
        _renderer.transform.localScale = new Vector3(Mathf.Lerp(_minScale, _maxScale, _progress), _renderer.transform.localScale.y, _renderer.transform.localScale.z);
	}

	public void Reposition()
	{
		if (!_renderer || !_anchorPoint)
		{
			return;
		}

		switch (_anchor)
		{
			case Anchor.Left:
				_renderer.transform.position = _anchorPoint.transform.position + new Vector3(_renderer.bounds.extents.x, 0, 0);
				break;
			case Anchor.Right:
				_renderer.transform.position = _anchorPoint.transform.position - new Vector3(_renderer.bounds.extents.x, 0, 0);
				break;
		}
	}
}
