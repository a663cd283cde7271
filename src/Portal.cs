/*
 * On Awake, spawns a portal prefab under the given parent, puts it at the parent's local origin
 * and sets its z rotation.
 */
using UnityEngine;


public class Portal : MonoBehaviour
{
	[SerializeField]
	private GameObject newPortalPrefab;
	[SerializeField]
	private Transform portalParent;
	[SerializeField]
	private bool rotatePortalPrefabBy180Degree;

	void Awake ()
	{	
		GameObject portal = GameObject.Instantiate (newPortalPrefab);
		portal.transform.SetParent (portalParent);
		portal.transform.localPosition = Vector3.zero;
		
		// rotate portal
		Vector3 rotation = portal.transform.localEulerAngles;
		rotation.z = 90f;
		// Z ends at 90 degrees, or at 270 when the flag is set. The x and y angles the instance
		// has after parenting stay as they were.
		rotation.z += rotatePortalPrefabBy180Degree ? 180 : 0;
		portal.transform.localEulerAngles = rotation;
	}
}
