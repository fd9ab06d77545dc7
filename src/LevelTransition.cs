/*
 * Draws a textured line from this object to an end marker, moves the marker to the line's end when
 * the line is rebuilt, and re-tiles the texture each frame.
 */
using UnityEngine;

public class LevelTransition : TexturedLine
{
   
    [SerializeField] private Transform _endPoint;
    [SerializeField] private Transform _startPoint;

    public LevelTransition()
    {
    }

    public override void updateLine()
    {
        base.updateLine();
        _endPoint.position = _end;
    }

    public void Update()
    {
        _lineRenderer.SetPosition(0, transform.position);
        _lineRenderer.SetPosition(1, _endPoint.position);

        // Tiling grows with length, e.g. 4 units at xTilePerUnit 2 gives a scale of 8.
        float uOffset = (transform.position - _end).magnitude;
        _material.mainTextureScale = new Vector2(xTilePerUnit * uOffset, 1f); 
    }
}
