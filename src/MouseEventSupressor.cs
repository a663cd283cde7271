/*
 * Reaches into UnityEngine.SendMouseEvents by reflection. Start binds its private static
 * SetMouseMoved method to a delegate, calls it once, and replaces the m_CurrentHit array with an
 * empty one. Update then calls SetMouseMoved every frame.
 */
using UnityEngine;
using System.Reflection;

#pragma warning disable 0618

public class MouseEventSupressor : MonoBehaviour
{
	private System.Action	SetMouseMoved;

	void Start()
	{
		// Get function SetMouseMoved.
		Assembly unityAssembly		= typeof(MonoBehaviour).Assembly;
		System.Type sendMouseEventsType	= unityAssembly.GetType("UnityEngine.SendMouseEvents");
		MethodInfo setMouseMoved	= sendMouseEventsType.GetMethod("SetMouseMoved", BindingFlags.NonPublic | BindingFlags.Static);
		SetMouseMoved				= (System.Action)System.Delegate.CreateDelegate(typeof(System.Action), setMouseMoved);

		// Reset mouse state static member.
		SetMouseMoved.Invoke();	
		FieldInfo mHitField			= sendMouseEventsType.GetField("m_CurrentHit", BindingFlags.NonPublic | BindingFlags.Static);
		// The empty array is created with the field's own element type, because that type is not
		// public.
		mHitField.SetValue(null, System.Array.CreateInstance(mHitField.FieldType.GetElementType(), 0));
	}

	void Update()
	{
		// Force SetMouseMoved before unity sends any events.
		SetMouseMoved.Invoke();
	}
}
