// Tween library replacement (LeanTween, for running the game on .NET): starting tweens and running them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens run in the Update of a hidden runner behaviour on a DontDestroyOnLoad GameObject made
/// on first use. Each frame a tween advances by Time.deltaTime (scaled), or with
/// useEstimatedTime by Time.unscaledDeltaTime. It waits out its delay, takes its
/// start value, and eases to the end value over its time; at the end it sets the end value
/// exactly, is removed, destroys its GameObject if asked and then calls onComplete. A tween
/// whose GameObject has been destroyed is dropped without onComplete.
/// </summary>
public static class LeanTween
{
	private static readonly List<LTDescr> _tweens = new List<LTDescr>();
	private static LeanTweenRunner _runner;

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Move, to, time);
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocal, to, time);
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0f, 0f), time);
	}

	public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(0f, to, 0f), time);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Scale, to, time);
	}

	/// <summary>
	/// Tweens the local Euler angles to the given ones, without wrapping (-2160 turns six times).
	/// </summary>
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.RotateLocal, to, time);
	}

	/// <summary>
	/// Tweens the world Euler angle about y to the given degrees, without wrapping.
	/// </summary>
	public static LTDescr rotateY(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.RotateY, new Vector3(0f, to, 0f), time);
	}

	/// <summary>
	/// Turns by add degrees about the world axis through the object's position.
	/// </summary>
	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		LTDescr tween = Add(gameObject, LTDescr.Kind.RotateAround, axis, time);
		tween.angle = add;
		return tween;
	}

	/// <summary>
	/// Fades the material colour alpha of every renderer on the object and its children.
	/// </summary>
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0f, 0f), time);
	}

	private static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
	{
		if (_runner == null)
		{
			_tweens.Clear();
			GameObject go = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			_runner = go.AddComponent<LeanTweenRunner>();
		}
		LTDescr tween = new LTDescr(gameObject, kind, to, time);
		_tweens.Add(tween);
		return tween;
	}

	internal static void Remove(LTDescr tween)
	{
		_tweens.Remove(tween);
	}

	internal static void RunnerDestroyed(LeanTweenRunner runner)
	{
		if (_runner == runner)
		{
			_runner = null;
			_tweens.Clear();
		}
	}

	internal static void Update(float deltaTime, float realDeltaTime)
	{
		foreach (LTDescr tween in _tweens.ToArray())
		{
			if (!_tweens.Contains(tween))
			{
				continue;
			}
			if (tween.gameObject == null)
			{
				_tweens.Remove(tween);
				continue;
			}
			tween.passed += tween.useEstimatedTime ? realDeltaTime : deltaTime;
			if (tween.passed < tween.delay)
			{
				continue;
			}
			if (!tween.started)
			{
				tween.Begin();
			}
			float elapsed = tween.passed - tween.delay;
			float ratio = tween.time > 0f ? elapsed / tween.time : 1f;
			if (tween.pingPong)
			{
				float phase = tween.time > 0f ? ratio % 2f : 0f;
				tween.Apply(Ease(tween.tweenType, phase <= 1f ? phase : 2f - phase));
				continue;
			}
			if (ratio < 1f)
			{
				tween.Apply(Ease(tween.tweenType, ratio));
				continue;
			}
			tween.Apply(1f);
			_tweens.Remove(tween);
			if (tween.destroyOnComplete)
			{
				UnityEngine.Object.Destroy(tween.gameObject);
			}
			if (tween.onComplete != null)
			{
				tween.onComplete();
			}
		}
	}

	/// <summary>
	/// The standard ease curves: fraction of the way at time fraction t.
	/// </summary>
	private static float Ease(LeanTweenType type, float t)
	{
		double x = t;
		const double c1 = 1.70158;
		const double c2 = c1 * 1.525;
		const double c3 = c1 + 1.0;
		const double c4 = 2.0 * Math.PI / 3.0;
		const double c5 = 2.0 * Math.PI / 4.5;
		if (t <= 0f)
		{
			return 0f;
		}
		if (t >= 1f)
		{
			return 1f;
		}
		switch (type)
		{
			case LeanTweenType.easeInQuad: return (float)(x * x);
			case LeanTweenType.easeOutQuad: return (float)(1.0 - (1.0 - x) * (1.0 - x));
			case LeanTweenType.easeInOutQuad: return (float)(x < 0.5 ? 2.0 * x * x : 1.0 - Math.Pow(-2.0 * x + 2.0, 2.0) / 2.0);
			case LeanTweenType.easeInCubic: return (float)(x * x * x);
			case LeanTweenType.easeOutCubic: return (float)(1.0 - Math.Pow(1.0 - x, 3.0));
			case LeanTweenType.easeInOutCubic: return (float)(x < 0.5 ? 4.0 * x * x * x : 1.0 - Math.Pow(-2.0 * x + 2.0, 3.0) / 2.0);
			case LeanTweenType.easeInSine: return (float)(1.0 - Math.Cos(x * Math.PI / 2.0));
			case LeanTweenType.easeOutSine: return (float)Math.Sin(x * Math.PI / 2.0);
			case LeanTweenType.easeInOutSine: return (float)(-(Math.Cos(Math.PI * x) - 1.0) / 2.0);
			case LeanTweenType.easeInBack: return (float)(c3 * x * x * x - c1 * x * x);
			case LeanTweenType.easeOutBack: return (float)(1.0 + c3 * Math.Pow(x - 1.0, 3.0) + c1 * Math.Pow(x - 1.0, 2.0));
			case LeanTweenType.easeInOutBack:
				return (float)(x < 0.5
					? Math.Pow(2.0 * x, 2.0) * ((c2 + 1.0) * 2.0 * x - c2) / 2.0
					: (Math.Pow(2.0 * x - 2.0, 2.0) * ((c2 + 1.0) * (x * 2.0 - 2.0) + c2) + 2.0) / 2.0);
			case LeanTweenType.easeInBounce: return (float)(1.0 - BounceOut(1.0 - x));
			case LeanTweenType.easeOutBounce: return (float)BounceOut(x);
			case LeanTweenType.easeInOutBounce:
				return (float)(x < 0.5 ? (1.0 - BounceOut(1.0 - 2.0 * x)) / 2.0 : (1.0 + BounceOut(2.0 * x - 1.0)) / 2.0);
			case LeanTweenType.easeInElastic: return (float)(-Math.Pow(2.0, 10.0 * x - 10.0) * Math.Sin((x * 10.0 - 10.75) * c4));
			case LeanTweenType.easeOutElastic: return (float)(Math.Pow(2.0, -10.0 * x) * Math.Sin((x * 10.0 - 0.75) * c4) + 1.0);
			case LeanTweenType.easeInOutElastic:
				return (float)(x < 0.5
					? -(Math.Pow(2.0, 20.0 * x - 10.0) * Math.Sin((20.0 * x - 11.125) * c5)) / 2.0
					: Math.Pow(2.0, -20.0 * x + 10.0) * Math.Sin((20.0 * x - 11.125) * c5) / 2.0 + 1.0);
			default: return t;
		}
	}

	private static double BounceOut(double x)
	{
		const double n1 = 7.5625;
		const double d1 = 2.75;
		if (x < 1.0 / d1)
		{
			return n1 * x * x;
		}
		if (x < 2.0 / d1)
		{
			x -= 1.5 / d1;
			return n1 * x * x + 0.75;
		}
		if (x < 2.5 / d1)
		{
			x -= 2.25 / d1;
			return n1 * x * x + 0.9375;
		}
		x -= 2.625 / d1;
		return n1 * x * x + 0.984375;
	}
}
