using UnityEngine;

public class TexturedLine : MonoBehaviour
{
    [SerializeField]
    protected LineRenderer _lineRenderer;

    [SerializeField]
    private float length;

    [SerializeField]
    protected float xTilePerUnit = 1f;

    protected Material _material;
	
	protected bool _hasInitialised = false;

    protected Vector3 _end = Vector3.one;
	
	/// <summary>
	/// Init runs first because a spawn callback can call this before Start. Without a LineRenderer
	/// yet, the end point is kept for Init to use once it finds one.
	/// </summary>
	public virtual void SetPoints(Vector3 start, Vector3 end)
    {
    	Init();
    	transform.position = start;
		_end = end;
        
		if (_hasInitialised)
		{
			updateLine();
		}
    }

    /// <summary>
    /// The texture repeats xTilePerUnit times per world unit, e.g. a length of 3 with 1 tile per
    /// unit gives a scale of 3 so the pattern is not stretched.
    /// </summary>
    public virtual void updateLine()
    {
        _lineRenderer.SetPosition(0, transform.position);
        _lineRenderer.SetPosition(1, _end);
        length = (transform.position - _end).magnitude;
        _material.mainTextureScale = new Vector2(xTilePerUnit * length, 1f);
    }

    void Start()
    {
    	Init();
    }

    /// <summary>
    /// The material copy belongs to this line, so it goes with it.
    /// </summary>
    void OnDestroy()
    {
    	Destroy(_material);
    }
    
    /// <summary>
    /// Marks itself initialised only once a LineRenderer is found, so a later call retries if none
    /// was present yet.
    /// </summary>
    protected virtual void Init()
    {
    	if(!_hasInitialised)
    	{
    		if(_lineRenderer == null)
    		{
    			_lineRenderer = GetComponentInChildren<LineRenderer>();
    		}
    		
    		if(_lineRenderer != null)
    		{
    			_lineRenderer.SetVertexCount(2);
		        _lineRenderer.SetPosition(0, Vector3.zero);
		        _lineRenderer.SetPosition(1, _end);
        		// The renderer's material is taken so the tiling change applies to this line
        		// alone.
        		_material = _lineRenderer.material;
				
				_hasInitialised = true;
    		}
    	}
    }
}
