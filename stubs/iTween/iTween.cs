// Stand-in for the iTween tweening library: each tween is a component that the player loop advances.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One running tween on its GameObject. Arguments (case-insensitive keys): time (default 1),
/// delay, speed (instead of time), easetype (default easeOutExpo), looptype, name, ignoretimescale,
/// onstart / onupdate / oncomplete with their ...target (default: this object) and ...params.
/// ValueTo interpolates from/to (numbers, Vector3 or Color) and passes the value to onupdate;
/// ScaleTo, MoveTo and PunchScale change the transform. The tween removes itself when done.
/// </summary>
public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeOutSine,
		easeInOutSine,
		easeOutCubic,
		easeInOutQuint,
		easeOutExpo,
		easeInBack,
		easeOutBack
	}

	public enum LoopType
	{
		none,
		loop,
		pingPong
	}

	private enum Kind
	{
		Value,
		Scale,
		Move,
		Punch
	}

	private Kind kind;
	private Hashtable args;
	private string tweenName;
	private object from, to;
	private float delay, time, elapsed;
	private EaseType ease;
	private LoopType loop;
	private bool realTime, started, back, stopped;

	#region Starting and stopping

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Value, args);
	}

	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		ScaleTo(target, Hash("scale", scale, "time", time));
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Scale, args);
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Move, args);
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		PunchScale(target, Hash("amount", amount, "time", time));
	}

	public static void PunchScale(GameObject target, Hashtable args)
	{
		Launch(target, Kind.Punch, args);
	}

	/// <summary>
	/// Ends every tween on the target at once, leaving values where they are.
	/// </summary>
	public static void Stop(GameObject target)
	{
		StopByName(target, null);
	}

	/// <summary>
	/// Ends the tweens on the target that were given this name (all of them for a null name).
	/// </summary>
	public static void StopByName(GameObject target, string name)
	{
		if (target == null)
		{
			return;
		}
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (name == null || tween.tweenName == name)
			{
				tween.Kill();
			}
		}
	}

	private static void Launch(GameObject target, Kind kind, Hashtable hash)
	{
		Hashtable a = new Hashtable();
		foreach (DictionaryEntry entry in hash)
		{
			a[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = a;
		tween.tweenName = a["name"] as string;
		tween.delay = Number(a["delay"], 0f);
		tween.time = Number(a["time"], 1f);
		tween.ease = a["easetype"] is EaseType e ? e : EaseType.easeOutExpo;
		tween.loop = a["looptype"] is LoopType l ? l : LoopType.none;
		tween.realTime = a["ignoretimescale"] is bool r && r;
	}

	private void Kill()
	{
		if (stopped)
		{
			return;
		}
		stopped = true;
		Destroy(this);
	}

	#endregion

	#region Running

	private void Update()
	{
		if (stopped)
		{
			return;
		}
		float dt = realTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f)
		{
			delay -= dt;
			if (delay > 0f)
			{
				return;
			}
			dt = -delay;
			delay = 0f;
		}
		if (!started && !Begin())
		{
			return;
		}
		elapsed += dt;
		bool end = elapsed >= time;
		float p = end ? 1f : elapsed / time;
		Apply(back ? 1f - p : p);
		if (stopped || !end)
		{
			return;
		}
		if (loop == LoopType.none)
		{
			Call("oncomplete", args["oncompleteparams"]);
			Kill();
			return;
		}
		elapsed = time > 0f ? elapsed - time : 0f;
		back = loop == LoopType.pingPong && !back;
	}

	/// <summary>
	/// Takes the start values when the delay is over, as iTween does; false when it cannot run.
	/// </summary>
	private bool Begin()
	{
		started = true;
		from = kind == Kind.Value ? Normal(args["from"]) : kind == Kind.Move ? (object)transform.position : transform.localScale;
		to = kind == Kind.Value ? Normal(args["to"]) : args[kind == Kind.Scale ? "scale" : kind == Kind.Move ? "position" : "amount"];
		if (from == null || to == null || from.GetType() != to.GetType())
		{
			Debug.LogError("iTween: " + kind + " needs a start and an end value of the same type.");
			Kill();
			return false;
		}
		if (args["speed"] != null && kind != Kind.Punch)
		{
			float distance = from is float f ? Math.Abs((float)to - f) : from is Vector3 v ? Vector3.Distance(v, (Vector3)to) : 1f;
			time = distance / Number(args["speed"], 1f);
		}
		Call("onstart", args["onstartparams"]);
		return !stopped;
	}

	private void Apply(float p)
	{
		if (kind == Kind.Punch)
		{
			float punch = p <= 0f || p >= 1f ? 0f : MathF.Pow(2f, -10f * p) * MathF.Sin(p * 2f * MathF.PI / 0.3f);
			transform.localScale = (Vector3)from + (Vector3)to * punch;
			return;
		}
		object value = p >= 1f ? to : p <= 0f ? from : Lerp(from, to, Ease(ease, p));
		if (kind == Kind.Scale)
		{
			transform.localScale = (Vector3)value;
		}
		else if (kind == Kind.Move)
		{
			transform.position = (Vector3)value;
		}
		else
		{
			Call("onupdate", value);
		}
	}

	/// <summary>
	/// Calls the callback method by name on its target. A float goes to a method taking a whole
	/// number as that number cut to a whole one.
	/// </summary>
	private void Call(string key, object value)
	{
		string method = args[key] as string;
		GameObject target = args[key + "target"] as GameObject;
		if (target == null)
		{
			target = gameObject;
		}
		if (string.IsNullOrEmpty(method) || target == null)
		{
			return;
		}
		if (value is float f && ParameterType(target, method) == typeof(int))
		{
			value = (int)f;
		}
		target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}

	private static System.Type ParameterType(GameObject target, string method)
	{
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		MethodInfo info = target.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetMethods(flags))
			.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == 1);
		return info == null ? null : info.GetParameters()[0].ParameterType;
	}

	#endregion

	#region Values

	private static float Number(object value, float fallback)
	{
		return value == null ? fallback : Convert.ToSingle(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Any number becomes a float, so int or double arguments tween like floats.
	/// </summary>
	private static object Normal(object value)
	{
		return value is IConvertible && !(value is string) && !(value is bool) ? Number(value, 0f) : value;
	}

	private static object Lerp(object a, object b, float t)
	{
		if (a is float fa)
		{
			return fa + ((float)b - fa) * t;
		}
		if (a is Vector3 va)
		{
			return va + ((Vector3)b - va) * t;
		}
		if (a is Color ca)
		{
			Color cb = (Color)b;
			return new Color(ca.r + (cb.r - ca.r) * t, ca.g + (cb.g - ca.g) * t, ca.b + (cb.b - ca.b) * t, ca.a + (cb.a - ca.a) * t);
		}
		return t < 1f ? a : b;
	}

	private static float Ease(EaseType type, float t)
	{
		const float c1 = 1.70158f;
		const float c3 = c1 + 1f;
		switch (type)
		{
			case EaseType.easeOutSine:
				return MathF.Sin(t * MathF.PI / 2f);
			case EaseType.easeInOutSine:
				return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
			case EaseType.easeOutCubic:
				return 1f - MathF.Pow(1f - t, 3f);
			case EaseType.easeInOutQuint:
				return t < 0.5f ? 16f * MathF.Pow(t, 5f) : 1f - MathF.Pow(2f - 2f * t, 5f) / 2f;
			case EaseType.easeOutExpo:
				return 1f - MathF.Pow(2f, -10f * t);
			case EaseType.easeInBack:
				return c3 * t * t * t - c1 * t * t;
			case EaseType.easeOutBack:
				return 1f + c3 * MathF.Pow(t - 1f, 3f) + c1 * MathF.Pow(t - 1f, 2f);
			default:
				return t;
		}
	}

	#endregion
}
