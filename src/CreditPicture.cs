/*
 * Loads a Sprite resource by path into the renderer to show a credits picture.
 */
using UnityEngine;
using JsonFx.Json;
using Ralritor;

public class CreditPicture : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _sprite;

    public void SetSprite(string spriteHandle)
    {
        _sprite.sprite = Resources.Load<Sprite>(spriteHandle);
    }
}
