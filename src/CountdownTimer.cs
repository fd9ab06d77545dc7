using System;
using UnityEngine;

/// <summary>
/// Counts down in scaled time once begun, so it stands still while Time.timeScale is 0, and
/// raises OnFinished once on reaching zero.
/// </summary>
public class CountdownTimer : MonoBehaviour
{
	public float initialTime;
	public float timeRemaining;
	/// <summary>
	/// Cleared just before OnFinished fires; a handler that calls ResetTo starts the next round.
	/// </summary>
	public bool isStarted;

	public event Action OnFinished;

	/// <summary>
	/// Adds a timer of the given length that waits for Begin; onFinished may be null.
	/// </summary>
	public static CountdownTimer AddTo(GameObject gameObject, float seconds, Action onFinished)
	{
		CountdownTimer timer = gameObject.AddComponent<CountdownTimer>();
		timer.initialTime = timer.timeRemaining = seconds;
		timer.OnFinished += onFinished;
		return timer;
	}

	public void AddListener(Action listener)
	{
		OnFinished += listener;
	}

	public void Begin()
	{
		isStarted = true;
	}

	/// <summary>
	/// Sets a new length and keeps the timer running, also when called from an OnFinished handler.
	/// </summary>
	public void ResetTo(float seconds)
	{
		initialTime = timeRemaining = seconds;
		isStarted = true;
	}

	/// <summary>
	/// Whole seconds left, rounded up, as "m:ss", e.g. 299.5 gives "5:00".
	/// </summary>
	public string NiceTime()
	{
		int seconds = Mathf.CeilToInt(timeRemaining);
		return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
	}

	void Update()
	{
		if (!isStarted)
		{
			return;
		}
		timeRemaining -= Time.deltaTime;
		if (timeRemaining > 0f)
		{
			return;
		}
		timeRemaining = 0f;
		isStarted = false;
		if (OnFinished != null)
		{
			OnFinished();
		}
	}
}
