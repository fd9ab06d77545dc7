// Tween library replacement (LeanTween, for running the game on .NET): the hidden behaviour that runs tweens each frame.
using UnityEngine;

/// <summary>
/// Lives on LeanTween's own DontDestroyOnLoad GameObject; tweens that use estimated time advance
/// by the unscaled frame time.
/// </summary>
internal class LeanTweenRunner : MonoBehaviour
{
	private void Update()
	{
		LeanTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
	}

	private void OnDestroy()
	{
		LeanTween.RunnerDestroyed(this);
	}
}
