/*
 * Lays out nine SpriteRenderers as a nine-slice frame around a centre sprite. Reposition stretches
 * each edge to match the centre along their shared side and butts it against that side. It sizes
 * each corner from its neighbouring edges and places it diagonally off the centre. SetTint colours
 * whichever pieces are assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISpriteSliced : MonoBehaviour
{
    /// <summary>
    /// Slots follow reading order on a 3x3 grid: _5 centre, _2 and _8 top and bottom, _4 and _6
    /// left and right, _1, _3, _7 and _9 the corners.
    /// </summary>
    [SerializeField] private SpriteRenderer _1;
    [SerializeField] private SpriteRenderer _2;
    [SerializeField] private SpriteRenderer _3;
    [SerializeField] private SpriteRenderer _4;
    [SerializeField] private SpriteRenderer _5;
    [SerializeField] private SpriteRenderer _6;
    [SerializeField] private SpriteRenderer _7;
    [SerializeField] private SpriteRenderer _8;
    [SerializeField] private SpriteRenderer _9;

    public void Reposition()
    {
        // Every piece is positioned relative to the centre, so without it nothing is moved.
        if (_5 == null)
            return;

        // right
        if (_6 != null)
        {
            // Unscaled half height; dividing the centre's half height by it gives the needed
            // scale, e.g. 0.5 unscaled and centre 2 gives scale 4.
            var oldSize = (_6.bounds.extents.y / _6.transform.localScale.y);
            var newSize = (_5.bounds.extents.y / oldSize);

            _6.transform.localScale = new Vector3(_6.transform.localScale.x, newSize, _6.transform.localScale.z);
            // Centre x plus both half widths puts the left edge of this piece flush with the
            // centre's right edge.
            _6.transform.SetX(_5.transform.position.x + _5.bounds.extents.x + _6.bounds.extents.x);
            _6.transform.SetY(_5.transform.position.y);
        }

        // left
        if (_4 != null)
        {
            var oldSize = (_4.bounds.extents.y / _4.transform.localScale.y);
            var newSize = (_5.bounds.extents.y / oldSize);

            _4.transform.localScale = new Vector3(_4.transform.localScale.x, newSize, _4.transform.localScale.z);
            _4.transform.SetX(_5.transform.position.x - _5.bounds.extents.x - _4.bounds.extents.x);
            _4.transform.SetY(_5.transform.position.y);
        }

        // up
        if (_2 != null)
        {
            // Top and bottom pieces stretch along x to match the centre's width instead of its
            // height.
            var oldSize = (_2.bounds.extents.x / _2.transform.localScale.x);
            var newSize = (_5.bounds.extents.x / oldSize);

            _2.transform.localScale = new Vector3(newSize, _2.transform.localScale.y, _2.transform.localScale.z);
            _2.transform.SetX(_5.transform.position.x);
            _2.transform.SetY(_5.transform.position.y + _5.bounds.extents.y + _2.bounds.extents.y);
        }

        // down
        if (_8 != null)
        {
            var oldSize = (_8.bounds.extents.x / _8.transform.localScale.x);
            var newSize = (_5.bounds.extents.x / oldSize);

            _8.transform.localScale = new Vector3(newSize, _8.transform.localScale.y, _8.transform.localScale.z);
            _8.transform.SetX(_5.transform.position.x);
            _8.transform.SetY(_5.transform.position.y - _5.bounds.extents.y - _8.bounds.extents.y);
        }

        // up-left
        if (_1 != null)
        {
            // A corner takes its width from the left or right edge piece and its height from the
            // top or bottom piece, so it fills the gap where the two meet.
            var oldSizeX = (_1.bounds.extents.x / _1.transform.localScale.x);
            var oldSizeY = (_1.bounds.extents.y / _1.transform.localScale.y);

            var newSizeX = (_4.bounds.extents.x / oldSizeX);
            var newSizeY = (_2.bounds.extents.y / oldSizeY);

            _1.transform.localScale = new Vector3(newSizeX, newSizeY, _1.transform.localScale.z);
            // Offset by the centre's half size plus its own, placing the corner diagonally outside
            // the centre's matching corner.
            _1.transform.SetX(_5.transform.position.x - _5.bounds.extents.x - _1.bounds.extents.x);
            _1.transform.SetY(_5.transform.position.y + _5.bounds.extents.y + _1.bounds.extents.y);
        }

        // up-right
        if (_3 != null)
        {
            var oldSizeX = (_3.bounds.extents.x / _3.transform.localScale.x);
            var oldSizeY = (_3.bounds.extents.y / _3.transform.localScale.y);

            var newSizeX = (_6.bounds.extents.x / oldSizeX);
            var newSizeY = (_2.bounds.extents.y / oldSizeY);

            _3.transform.localScale = new Vector3(newSizeX, newSizeY, _3.transform.localScale.z);
            _3.transform.SetX(_5.transform.position.x + _5.bounds.extents.x + _3.bounds.extents.x);
            _3.transform.SetY(_5.transform.position.y + _5.bounds.extents.y + _3.bounds.extents.y);
        }

        // down-left
        if (_7 != null)
        {
            var oldSizeX = (_7.bounds.extents.x / _7.transform.localScale.x);
            var oldSizeY = (_7.bounds.extents.y / _7.transform.localScale.y);

            var newSizeX = (_4.bounds.extents.x / oldSizeX);
            var newSizeY = (_8.bounds.extents.y / oldSizeY);

            _7.transform.localScale = new Vector3(newSizeX, newSizeY, _7.transform.localScale.z);
            _7.transform.SetX(_5.transform.position.x - _5.bounds.extents.x - _7.bounds.extents.x);
            _7.transform.SetY(_5.transform.position.y - _5.bounds.extents.y - _7.bounds.extents.y);
        }

        // down-right
        if (_9 != null)
        {
            var oldSizeX = (_9.bounds.extents.x / _9.transform.localScale.x);
            var oldSizeY = (_9.bounds.extents.y / _9.transform.localScale.y);

            var newSizeX = (_6.bounds.extents.x / oldSizeX);
            var newSizeY = (_8.bounds.extents.y / oldSizeY);

            _9.transform.localScale = new Vector3(newSizeX, newSizeY, _9.transform.localScale.z);
            _9.transform.SetX(_5.transform.position.x + _5.bounds.extents.x + _9.bounds.extents.x);
            _9.transform.SetY(_5.transform.position.y - _5.bounds.extents.y - _9.bounds.extents.y);
        }
    }

    /// <summary>
    /// Unity's object truth test skips unassigned or destroyed pieces.
    /// </summary>
    public void SetTint(Color colour)
    {
        if (_1)
        {
            _1.color = colour;
        }
        if (_2)
        {
            _2.color = colour;
        }
        if (_3)
        {
            _3.color = colour;
        }
        if (_4)
        {
            _4.color = colour;
        }
        if (_5)
        {
            _5.color = colour;
        }
        if (_6)
        {
            _6.color = colour;
        }
        if (_7)
        {
            _7.color = colour;
        }
        if (_8)
        {
            _8.color = colour;
        }
        if (_9)
        {
            _9.color = colour;
        }
    }
}
