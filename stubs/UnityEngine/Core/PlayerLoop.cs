// Stand-in for Unity's player loop: the start and tests call PlayerLoop.Frame(); each frame advances Time by a fixed step
// and runs Start, FixedUpdate, Invoke, Update, coroutines, LateUpdate, end-of-frame coroutines and pending destroys, so runs repeat exactly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>
		/// Every frame advances time by exactly this step, whereas in Unity the frame time varies
		/// from frame to frame with load and frame rate.
		/// </summary>
		public const float FrameStep = 0.02f;
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeCall> invokes = new List<InvokeCall>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Action> pendingActions = new List<Action>();
		public static bool QuitRequested { get; private set; }

		class InvokeCall
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
		}

		// Calls a method as the engine calls a message: an exception is logged and the loop goes on.
		internal static object Call(object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		// Runs an action at the start of the next frame (scene loads).
		internal static void Defer(Action action) { pendingActions.Add(action); }

		public static void Frame()
		{
			foreach (Action action in pendingActions.ToArray())
			{
				pendingActions.Remove(action);
				action();
			}
			Time.Advance(FrameStep);
			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour mb in live)
				if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
				{
					mb.started = true;
					mb.Message("Start");
				}
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 0.00001f)
			{
				Time.StepFixed();
				foreach (MonoBehaviour mb in live)
					if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Message("FixedUpdate");
				Resume(c => c.waitFixed);
			}
			foreach (InvokeCall call in invokes.ToArray())
			{
				if (call.due > Time.time + 0.00001f || !invokes.Contains(call)) continue;
				if (call.repeat < 0f) invokes.Remove(call);
				else call.due += Math.Max(call.repeat, 0.00001f);
				if (call.owner.destroyed) { invokes.Remove(call); continue; }
				MethodInfo method = MonoBehaviour.FindMethod(call.owner.GetType(), call.method);
				if (method == null) Debug.LogError("Trying to Invoke method: " + call.owner.GetType().Name + "." + call.method + " couldn't be called.");
				else Call(call.owner, method, null);
			}
			foreach (MonoBehaviour mb in live)
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Message("Update");
			Resume(c => !c.waitFixed && !c.waitEndOfFrame);
			foreach (MonoBehaviour mb in live)
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Message("LateUpdate");
			Resume(c => c.waitEndOfFrame);
			Input.EndFrame();
			foreach (KeyValuePair<Object, float> pending in pendingDestroys.ToArray())
				if (pending.Value <= Time.time + 0.00001f)
				{
					pendingDestroys.Remove(pending);
					DestroyNow(pending.Key);
				}
		}

		// Runs frames for that much game time (unscaled).
		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameStep);
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.Live.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour mb) list.Add(mb);
			return list;
		}

		public static void SendToAll(string message, object value)
		{
			foreach (MonoBehaviour mb in LiveBehaviours()) mb.CallMessage(message, value);
		}

		public static void Pause(bool paused) { SendToAll("OnApplicationPause", paused); }

		public static void Quit()
		{
			if (QuitRequested) return;
			SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
			// Only the flag is set, so Run stops but a direct call to Frame still runs a frame,
			// whereas Application.Quit in a built Unity player shuts the player down.
			QuitRequested = true;
		}

		// Ends every object, as the end of the program does, so that a new start can run in the same process (tests).
		public static void Reset()
		{
			foreach (GameObject go in GameObject.Live.ToArray())
				if (go.transform.parent == null) DestroyNow(go);
			coroutines.Clear();
			invokes.Clear();
			pendingDestroys.Clear();
			pendingActions.Clear();
			SceneManagement.SceneManager.loaded.Clear();
			PlayerPrefs.Reload();
			Application.ResetDataPath();
			Time.Reset();
			QuitRequested = false;
		}

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine(owner, routine, methodName);
			coroutines.Add(c);
			c.Step();
			return c;
		}

		static void Resume(Func<Coroutine, bool> phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.owner.destroyed) { c.done = true; coroutines.Remove(c); continue; }
				// A WaitForFixedUpdate resumes after the next physics step, which may come in the same frame (as Unity runs it).
				if (c.yieldFrame >= Time.frameCount && !c.waitEndOfFrame && !c.waitFixed) continue;
				if (phase(c) && c.Ready()) c.Step();
				if (c.done) coroutines.Remove(c);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner == owner && (match == null || match(c))) c.Stop();
		}
		#endregion

		#region Invoke
		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			invokes.Add(new InvokeCall { owner = owner, method = method, due = Time.time + delay, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour owner, string method) { return invokes.Any(i => i.owner == owner && (method == null || i.method == method)); }
		#endregion

		#region Destroy
		internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) GameObject.SendActivation(go, false);
				DestroyTree(go);
				go.transform.SetParentSilently(null);
			}
			else if (obj is Component c)
			{
				if (c is Behaviour b && c.gameObject.activeInHierarchy) b.Deactivate(true);
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			go.destroyed = true;
			GameObject.Live.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb && mb.awoken) mb.Message("OnDestroy");
			if (c is MonoBehaviour owner)
			{
				StopCoroutines(owner, null);
				CancelInvoke(owner, null);
			}
			c.destroyed = true;
		}
		#endregion
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal bool done;
		internal int yieldFrame;
		internal bool waitFixed;
		internal bool waitEndOfFrame;
		float resumeTime = float.MinValue;
		Coroutine waitingOn;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		internal bool Ready() { return Time.time + 0.00001f >= resumeTime && (waitingOn == null || waitingOn.done); }

		internal void Stop() { done = true; }

		internal void Step()
		{
			if (done) return;
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || done) { done = true; return; }
			object current = routine.Current;
			yieldFrame = Time.frameCount;
			waitFixed = current is WaitForFixedUpdate;
			waitEndOfFrame = current is WaitForEndOfFrame;
			resumeTime = current is WaitForSeconds wait ? Time.time + wait.seconds : float.MinValue;
			waitingOn = current as Coroutine;
			if (current is IEnumerator nested) waitingOn = PlayerLoop.StartCoroutine(owner, nested, null);
		}
	}
}
