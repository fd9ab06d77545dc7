/*
 * Keeps a sprite's left or right edge on an anchor point, which Awake defaults to the renderer's
 * parent before calling Reposition.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISprite : MonoBehaviour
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

		Reposition();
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
				// Extents are half the world width, so a 2-unit-wide sprite is centred 1 unit
				// right, its left edge on the anchor.
				_renderer.transform.position = _anchorPoint.transform.position + new Vector3(_renderer.bounds.extents.x, 0, 0);
				break;
			case Anchor.Right:
				_renderer.transform.position = _anchorPoint.transform.position - new Vector3(_renderer.bounds.extents.x, 0, 0);
				break;
		}
	}
}
