/*
 * Caches the scene's ambient colour and all child lights on Awake, then lets callers black out or
 * restore the ambient light and switch those lights' GameObjects off or on.
 */
using UnityEngine;

public class LevelLighting : MonoBehaviour 
{
	private Color _cachedAmbientLight;
	private Light[] _levelLights;
	
	void Awake()
	{
		// Captured once, so restoring after any number of blackouts returns this starting colour.
		_cachedAmbientLight = RenderSettings.ambientLight;
		_levelLights = GetComponentsInChildren<Light>();
	}

	public void TurnOnAmbientLighting()
	{
		RenderSettings.ambientLight = _cachedAmbientLight;
	}

	public void TurnOffAmbientLighting()
	{
		RenderSettings.ambientLight = Color.black;
	}

	public void DisableLights()
	{
		for(int iter = 0; iter < _levelLights.Length; iter++)
		{
			_levelLights[iter].gameObject.SetActive(false);
		}
	}
	
	public void EnableLights()
	{
		for(int iter = 0; iter < _levelLights.Length; iter++)
		{
			_levelLights[iter].gameObject.SetActive(true);
		}
	}	
}
