// Tween library replacement (LeanTween, for running the game on .NET): one running tween and its settings.
using System;
using UnityEngine;

/// <summary>
/// Made by the LeanTween calls. The start value is taken when the delay has run out, so a
/// tween queued behind another starts from where that one ended.
/// </summary>
public class LTDescr
{
	internal enum Kind
	{
		Move,
		MoveLocal,
		MoveLocalX,
		MoveLocalY,
		Scale,
		RotateLocal,
		RotateY,
		RotateAround,
		Alpha
	}

	public float delay;
	public bool useEstimatedTime;
	public LeanTweenType tweenType = LeanTweenType.linear;
	public Action onComplete;
	// Held only: with no physics simulation a physics move is a plain transform move.
	public bool hasPhysics;

	internal GameObject gameObject;
	internal Kind kind;
	internal float time;
	internal Vector3 to;
	internal Vector3 from;
	internal Quaternion fromRotation;
	internal float angle;
	internal Renderer[] renderers;
	internal float passed;
	internal bool started;
	internal bool pingPong;
	internal bool destroyOnComplete;

	internal LTDescr(GameObject gameObject, Kind kind, Vector3 to, float time)
	{
		this.gameObject = gameObject;
		this.kind = kind;
		this.to = to;
		this.time = time;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		tweenType = easeType;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	/// <summary>
	/// Runs to the end value and back for ever; onComplete never fires.
	/// </summary>
	public LTDescr setLoopPingPong()
	{
		pingPong = true;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	/// <summary>
	/// Runs on real time, so the tween goes on while Time.timeScale is 0.
	/// </summary>
	public LTDescr setUseEstimatedTime(bool useEstimatedTime)
	{
		this.useEstimatedTime = useEstimatedTime;
		return this;
	}

	public LTDescr setDestroyOnComplete(bool destroyOnComplete)
	{
		this.destroyOnComplete = destroyOnComplete;
		return this;
	}

	/// <summary>
	/// Stops the tween where it is; onComplete does not fire.
	/// </summary>
	public void cancel()
	{
		LeanTween.Remove(this);
	}

	internal void Begin()
	{
		started = true;
		Transform t = gameObject.transform;
		switch (kind)
		{
			case Kind.Move:
				from = t.position;
				break;
			case Kind.MoveLocal:
			case Kind.MoveLocalX:
			case Kind.MoveLocalY:
				from = t.localPosition;
				break;
			case Kind.Scale:
				from = t.localScale;
				break;
			case Kind.RotateLocal:
				from = t.localEulerAngles;
				break;
			case Kind.RotateY:
				from = t.eulerAngles;
				break;
			case Kind.RotateAround:
				fromRotation = t.rotation;
				break;
			case Kind.Alpha:
				renderers = gameObject.GetComponentsInChildren<Renderer>(true);
				from.x = renderers.Length > 0 ? renderers[0].material.color.a : 1f;
				break;
		}
	}

	/// <summary>
	/// Sets the tweened value at eased fraction e (0 = start, 1 = end).
	/// </summary>
	internal void Apply(float e)
	{
		Transform t = gameObject.transform;
		switch (kind)
		{
			case Kind.Move:
				t.position = Lerp(from, to, e);
				break;
			case Kind.MoveLocal:
				t.localPosition = Lerp(from, to, e);
				break;
			case Kind.MoveLocalX:
			{
				Vector3 p = t.localPosition;
				p.x = from.x + (to.x - from.x) * e;
				t.localPosition = p;
				break;
			}
			case Kind.MoveLocalY:
			{
				Vector3 p = t.localPosition;
				p.y = from.y + (to.y - from.y) * e;
				t.localPosition = p;
				break;
			}
			case Kind.Scale:
				t.localScale = Lerp(from, to, e);
				break;
			case Kind.RotateLocal:
				t.localEulerAngles = Lerp(from, to, e);
				break;
			case Kind.RotateY:
				t.eulerAngles = new Vector3(from.x, from.y + (to.y - from.y) * e, from.z);
				break;
			case Kind.RotateAround:
				// to holds the axis (world space); the turn is about the object's own position.
				t.rotation = Quaternion.AngleAxis(angle * e, to) * fromRotation;
				break;
			case Kind.Alpha:
				foreach (Renderer r in renderers)
				{
					if (r != null)
					{
						Color c = r.material.color;
						c.a = from.x + (to.x - from.x) * e;
						r.material.color = c;
					}
				}
				break;
		}
	}

	private static Vector3 Lerp(Vector3 a, Vector3 b, float e)
	{
		return new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
	}
}
