/*
 * Keeps this object alive across scene loads through DontDestroyOnLoad.
 */
using UnityEngine;

public class MainScene : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(base.gameObject);
	}
}
