// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour: messages found by name by reflection, coroutines and Invoke run by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject owner;

		internal virtual void Attach(GameObject go) { owner = go; }

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;
		internal bool awoken;
		internal bool started;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (value == enabledValue) return;
				enabledValue = value;
				if (gameObject == null || !gameObject.activeInHierarchy || !awoken) return;
				Message(value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return enabledValue && gameObject.activeInHierarchy; } }

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				Message("Awake");
			}
			if (enabledValue && !destroyed && gameObject.activeInHierarchy) Message("OnEnable");
		}

		internal void Deactivate(bool objectDeactivated)
		{
			if (enabledValue) Message("OnDisable");
			if (objectDeactivated && this is MonoBehaviour mb) PlayerLoop.StopCoroutines(mb, null);
		}

		internal virtual void Message(string name) { }
	}

	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			methods[(type, name)] = found;
			return found;
		}

		internal override void Message(string name) { CallMessage(name, null); }

		// Calls the method by name, as Unity's messages do; a method that returns IEnumerator runs as a coroutine.
		internal bool CallMessage(string name, object value)
		{
			MethodInfo method = FindMethod(GetType(), name);
			if (method == null) return false;
			object result = PlayerLoop.Call(this, method, method.GetParameters().Length == 0 ? null : new[] { value });
			if (result is IEnumerator routine) StartCoroutine(routine);
			return true;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return PlayerLoop.StartCoroutine(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = FindMethod(GetType(), methodName);
			// A missing method or an inactive object gives null with nothing printed, whereas
			// Unity logs an error in both cases, as the IEnumerator overload above does for an
			// inactive object.
			if (method == null || !gameObject.activeInHierarchy) return null;
			IEnumerator routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
			return PlayerLoop.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine) { PlayerLoop.StopCoroutines(this, c => c.routine == routine); }
		public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(this, c => c.methodName == methodName); }
		public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { PlayerLoop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { PlayerLoop.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return PlayerLoop.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return PlayerLoop.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
