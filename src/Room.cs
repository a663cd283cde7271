/*
 * Sets up a level scene's room on Awake. With no object tagged Controller, the room keeps itself
 * across scene loads and hands itself and the scene name to a StandAloneController loaded from
 * Resources. Otherwise it positions the shared Background and the Bottom object. On every
 * LevelController start event it resets the game state and the try list, then switches to Play.
 */
using UnityEngine;
using System.Collections.Generic;


public class Room : MonoBehaviour
{
	[SerializeField]
	private float yBackgroundPosition;
	private bool playStandAlone;

	void Awake ()
	{
		GameObject controller = GameObject.FindGameObjectWithTag ("Controller");
		if (controller == null) {

			DontDestroyOnLoad (gameObject);

			// enable room to deactivate/activate
			playStandAlone = true;
			
			// instantiate stand alone controller
			GameObject prefab = Resources.Load ("StandAloneController") as GameObject;
			GameObject standAloneController = GameObject.Instantiate (prefab);
			
			StandAloneController standAloneControllerComponent = standAloneController.GetComponent<StandAloneController> ();
			standAloneControllerComponent.StartLevelStandAlone (gameObject, Application.loadedLevelName);
		} else {
			Background background = Background.Instance;

			if (background) {
				// A position within 0.001 of zero is treated as unset and replaced by 4.5.
				if (yBackgroundPosition > -0.001f && yBackgroundPosition < 0.001f)
					background.SetPosition (4.5f);
				else
					background.SetPosition (yBackgroundPosition);

				GameObject bottom = GameObject.Find ("Bottom");
				if (bottom != null) {
					Vector3 position = bottom.transform.position;
					// Bottom sits 0.5 units below the background's world y; a background at 4.5
					// puts Bottom at 4.0.
					position.y = background.gameObject.transform.position.y - 0.5f;
					bottom.transform.position = position;
				}
			}
		}
	}

	void OnEnable ()
	{
		LevelController.OnStartLevel += HandleOnStartLevel;
	}
	
	void OnDisable ()
	{
		LevelController.OnStartLevel -= HandleOnStartLevel;
	}

	void HandleOnStartLevel ()
	{
		// Sets Init and clears the recorded tries before StartRound moves the state on to Play.
		GameController.Instance.CurrentGameState = GameController.PlayState.Init;
		GameController.Instance.CurrentTries = new List<TryPackage> ();
		StartRound ();
	}

	void StartRound ()
	{
		GameController.Instance.CurrentGameState = GameController.PlayState.Play;
	}
}
