/*
 * Keeps this UI object alive across scene loads through DontDestroyOnLoad.
 */
using UnityEngine;

public class MainUI : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(base.gameObject);
	}
}
