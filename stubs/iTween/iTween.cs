// Stand-in for iTween (Pixelplacement / Bob Berkebile): the tweens the game starts (move, scale, rotate, punch),
// run as an iTween component on the tweened object, driven by Update and Time.deltaTime; plus points on a path.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs simple tweens as components added to the tweened object. Launch first halts every tween of
/// the same kind already on that object. It then reads the current transform value and sets the
/// from and to values. Each Update waits out the delay and advances t by Time.deltaTime divided by
/// the time. It then writes the eased value. When t reaches 1, the tween restarts, or it destroys
/// itself and sends oncomplete.
/// </summary>
public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only these seven ease types exist here, whereas iTween's own list has many more, such as
	/// spring and bounce.
	/// </summary>
	public enum EaseType { linear, easeInOutQuad, easeInOutCubic, easeInOutSine, easeOutCirc, easeInOutCirc, easeOutExpo }
	public enum LoopType { none, loop, pingPong }

	enum Kind { Move, Scale, Rotate, Punch }
	enum Mode { To, From, By }

	Kind kind;
	bool local, forward = true, stopped;
	Vector3 from, to;
	Quaternion punchBase;
	float time = 1f, delay, t;
	EaseType ease = EaseType.easeOutExpo;
	LoopType loop = LoopType.none;
	string oncomplete;
	GameObject oncompleteTarget;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		// An odd count of arguments drops the last key without a word here, whereas iTween logs an
		// error and returns null.
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void ScaleFrom(GameObject target, Vector3 scale, float time) { ScaleFrom(target, Hash("scale", scale, "time", time)); }

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, Mode.To); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, Mode.From); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Mode.To); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Mode.From); }
	public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, Mode.By); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate, Mode.To); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate, Mode.By); }
	public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, args, Kind.Punch, Mode.By); }

	/// <summary>Ends every tween of the object where it stands.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			tween.Halt();
	}

	/// <summary>The point at percent (clamped to 0..1) along a Catmull-Rom curve through the points.</summary>
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		if (path.Length == 1) return path[0];
		percent = Mathf.Clamp01(percent);
		int last = path.Length - 1;
		float u = percent * last;
		int i = Mathf.Min((int)u, last - 1);
		float s = u - i;
		Vector3 p0 = path[Mathf.Max(i - 1, 0)], p1 = path[i], p2 = path[i + 1], p3 = path[Mathf.Min(i + 2, last)];
		return 0.5f * (2f * p1 + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s) + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
	}

	public static void PutOnPath(GameObject target, Vector3[] path, float percent)
	{
		target.transform.position = PointOnPath(path, percent);
	}

	static void Launch(GameObject target, Hashtable args, Kind kind, Mode mode)
	{
		foreach (iTween old in target.GetComponents<iTween>())
			if (old.kind == kind) old.Halt();
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.local = (args.Contains("islocal") && (bool)args["islocal"]) || (kind == Kind.Rotate && mode == Mode.By);
		if (args.Contains("time")) tween.time = Convert.ToSingle(args["time"]);
		if (args.Contains("delay")) tween.delay = Convert.ToSingle(args["delay"]);
		if (args.Contains("easetype")) tween.ease = (EaseType)args["easetype"];
		if (args.Contains("looptype")) tween.loop = (LoopType)args["looptype"];
		tween.oncomplete = args["oncomplete"] as string;
		tween.oncompleteTarget = args["oncompletetarget"] as GameObject;

		Vector3 current = tween.Read();
		switch (kind)
		{
		case Kind.Move: tween.Aim(current, (Vector3)args["position"], mode); break;
		case Kind.Scale:
			if (mode == Mode.By) tween.Aim(current, Vector3.Scale(current, (Vector3)args["amount"]), Mode.To);
			else tween.Aim(current, (Vector3)args["scale"], mode);
			break;
		case Kind.Rotate:
			if (mode == Mode.By) tween.Aim(current, current + (Vector3)args["amount"] * 360f, Mode.To);
			else
			{
				Vector3 goal = (Vector3)args["rotation"];
				tween.Aim(current, current + new Vector3(Mathf.DeltaAngle(current.x, goal.x), Mathf.DeltaAngle(current.y, goal.y), Mathf.DeltaAngle(current.z, goal.z)), Mode.To);
			}
			break;
		case Kind.Punch:
			tween.punchBase = target.transform.localRotation;
			tween.from = Vector3.zero;
			tween.to = (Vector3)args["amount"];
			break;
		}
		if (args.Contains("speed"))
			tween.time = Vector3.Distance(tween.from, tween.to) / Convert.ToSingle(args["speed"]);
	}

	void Aim(Vector3 current, Vector3 value, Mode mode)
	{
		if (mode == Mode.From)
		{
			from = value;
			to = current;
			Write(from);
		}
		else
		{
			from = current;
			to = value;
		}
	}

	Vector3 Read()
	{
		Transform tr = transform;
		switch (kind)
		{
		case Kind.Move: return local ? tr.localPosition : tr.position;
		case Kind.Scale: return tr.localScale;
		case Kind.Rotate: return local ? tr.localEulerAngles : tr.eulerAngles;
		default: return Vector3.zero;
		}
	}

	void Write(Vector3 v)
	{
		Transform tr = transform;
		switch (kind)
		{
		case Kind.Move: if (local) tr.localPosition = v; else tr.position = v; break;
		case Kind.Scale: tr.localScale = v; break;
		case Kind.Rotate: if (local) tr.localEulerAngles = v; else tr.eulerAngles = v; break;
		case Kind.Punch: tr.localRotation = v == Vector3.zero ? punchBase : punchBase * Quaternion.Euler(v); break;
		}
	}

	void Halt()
	{
		stopped = true;
		Destroy(this);
	}

	void Update()
	{
		if (stopped) return;
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			return;
		}
		t = time > 0f ? Mathf.Min(1f, t + Time.deltaTime / time) : 1f;
		// The punch here is three sine cycles that fade linearly to nothing, which is not iTween's
		// own punch curve.
		if (kind == Kind.Punch)
			Write(t >= 1f ? Vector3.zero : to * (Mathf.Sin(t * Mathf.PI * 6f) * (1f - t)));
		else if (t >= 1f)
			Write(forward ? to : from);
		else
		{
			float e = Ease(ease, forward ? t : 1f - t);
			Write(from + (to - from) * e);
		}
		if (t < 1f) return;
		if (loop == LoopType.none)
		{
			Halt();
			if (oncomplete != null)
				(oncompleteTarget != null ? oncompleteTarget : gameObject).SendMessage(oncomplete, SendMessageOptions.DontRequireReceiver);
			return;
		}
		t = 0f;
		if (loop == LoopType.pingPong) forward = !forward;
	}

	static float Ease(EaseType type, float t)
	{
		float r = 1f - t;
		switch (type)
		{
		case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * r * r;
		case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * r * r * r;
		case EaseType.easeInOutSine: return 0.5f * (1f - Mathf.Cos(Mathf.PI * t));
		case EaseType.easeOutCirc: return Mathf.Sqrt(1f - r * r);
		case EaseType.easeInOutCirc: return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (1f + Mathf.Sqrt(1f - 4f * r * r));
		case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
		default: return t;
		}
	}
}
