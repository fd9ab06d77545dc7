/*
 * Selected items are drawn in opaque white; deselected items use the same white at 0.3 alpha.
 */
using UnityEngine;
using Ralritor;

public class PauseMenuItem : UIMenuItem
{
    [SerializeField]
    private SpriteRenderer _mainRenderer;

    public override void Select()
    {
        base.Select();
        _mainRenderer.color = Color.white;
    }

    public override void Deselect()
    {
        base.Deselect();
        Color colour = Color.white;
        colour.a = 0.3f;
        _mainRenderer.color = colour;
    }
}
