using UnityEngine;

/// <summary>
/// Positions an element in relation to some camera using generalised relative XY
/// screen coordinates. Uses the transform position Z as its zDelta.
/// </summary>
[ExecuteInEditMode]
public class UIRelativePosition : MonoBehaviour
{
	/// <summary>
	/// The properties we can move within.
	/// </summary>
	public enum RelativeTypes
	{
		Horizontal,
		Vertical,
		Both
	}

	/// <summary>
	/// The type of relative movement allowed.
	/// </summary>
    [HideInInspector, SerializeField]
    private RelativeTypes _relativeIn = RelativeTypes.Both;

	/// <summary>
	/// The Camera with respect to which we are positioning ourselves.
	/// </summary>
    [SerializeField]
    private Camera _UICamera;

	/// <summary>
	/// The cached transform.
	/// </summary>
    private Transform _cachedTransform;

	/// <summary>
	/// The horizontal relative position.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _relativeX;

	/// <summary>
	/// The vertical relative position.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _relativeY;

	/// <summary>
	/// The Z delta (i.e. our Z minus that of the camera).
	/// </summary>
    private float _deltaZ = 10;

	/// <summary>
	/// Gets/sets the horizontal relative position.
	/// </summary>
	public float RelativeX
	{
		get { return _relativeX; }
		set
		{
			if (_relativeX != value)
			{
				_relativeX = value;
				Reposition();
			}
		}
	}

	/// <summary>
	/// Gets/sets the vertical relative position.
	/// </summary>
	public float RelativeY
	{
		get { return _relativeY; }
		set
		{
			if (_relativeY != value)
			{
				_relativeY = value;
				Reposition();
			}
		}
	}

	public RelativeTypes RelativeIn
	{
		get { return _relativeIn; }
		set
		{
			if (_relativeIn != value)
			{
				_relativeIn = value;
				Reposition();
			}
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
    void Awake()
    {
        _cachedTransform = transform;

        if (_UICamera == null)
        {
            // Without a camera the component disables itself and Reposition is never called from
            // Awake.
            enabled = false;
            return;
        }

        Reposition();
    }

	/// <summary>
	/// Repositions this instance.
	/// </summary>
	public void Reposition()
	{
		// Without a camera there is nothing to position against, as in Awake.
		if (_UICamera == null)
		{
			return;
		}

		float wantedZ = _cachedTransform.position.z;

        // The distance from the camera along Z is used as the screen depth, so the object keeps
        // its current Z.
        _deltaZ = wantedZ - _UICamera.transform.position.z;
        float pixelWidth = _UICamera.pixelWidth;
        float pixelHeight = _UICamera.pixelHeight;

        // Relative 0 to 1 maps across the camera's pixel rectangle: 0.5, 0.5 on a 1920 by 1080
        // view is pixel 960, 540.
        Vector3 wantedWorldCoords = _UICamera.ScreenToWorldPoint(new Vector3(pixelWidth * RelativeX, pixelHeight * RelativeY, _deltaZ));
        
        switch (_relativeIn)
        {
            case RelativeTypes.Horizontal:
                // Only the chosen axes are moved; the other axis keeps its current world value.
                _cachedTransform.SetX(wantedWorldCoords.x);
                break;
            case RelativeTypes.Vertical:
                _cachedTransform.SetY(wantedWorldCoords.y);
                break;
            case RelativeTypes.Both:
                _cachedTransform.SetX(wantedWorldCoords.x);
                _cachedTransform.SetY(wantedWorldCoords.y);
                break;
        }
	}
	
	/// <summary>
	/// Captures the relative position of this instance.
	/// </summary>
	public void CaptureRelativePosition()
	{
        Vector3 screenPosition = _UICamera.WorldToScreenPoint(_cachedTransform.position);
		
        float pixelWidth = _UICamera.pixelWidth;

        float pixelHeight = _UICamera.pixelHeight;

        // Inverse of Reposition: pixel 480 on a 1920-wide view stores 0.25.
        _relativeX = screenPosition.x / pixelWidth;

        _relativeY = screenPosition.y / pixelHeight;
	}
}
