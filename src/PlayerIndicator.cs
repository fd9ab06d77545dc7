/*
 * Sets a player indicator's label and tint; the colour goes to the text mesh only when one is
 * assigned, but always to the sprite.
 */
using UnityEngine;

public class PlayerIndicator : MonoBehaviour
{
    [SerializeField]
    private TextMesh _textMesh;

    [SerializeField]
    private SpriteRenderer _spriteRenderer;

    public void SetText(string text)
    {
        this._textMesh.text = text;
    }

    public void SetColour(Color colour)
    {
        if (this._textMesh)
        {
            this._textMesh.color = colour;
        }

        this._spriteRenderer.color = colour;
    }
}
