// Stand-in for the Diffusion share plug-in's component: holds the object that receives its events (src starts no share through it).
using UnityEngine;

public class Diffusion : MonoBehaviour
{
	public GameObject eventReceiver;
}
