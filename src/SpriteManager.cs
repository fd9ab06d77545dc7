using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hands out sprites by name (rule icons, game-type icons, character avatars), loading each from
/// Resources once and keeping it.
/// </summary>
public class SpriteManager : ManualSingleton<SpriteManager>
{
	private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

	/// <summary>
	/// Null for an empty name or a sprite that cannot be loaded.
	/// </summary>
	public Sprite GetSprite( string spriteName )
	{
		if( string.IsNullOrEmpty( spriteName ) )
		{
			return null;
		}

		Sprite sprite;
		if( !_sprites.TryGetValue( spriteName, out sprite ) || sprite == null )
		{
			sprite = Resources.Load<Sprite>( spriteName );
			if( sprite == null )
			{
				Debug.LogWarning( string.Format( "Sprite '{0}' not found", spriteName ) );
				return null;
			}
			_sprites[spriteName] = sprite;
		}
		return sprite;
	}
}
