/*
 * Switches the box material between a gold look and the colour of the current ball. Gold is
 * applied on enable, on level reset and when the game enters Init. Each spawned ball replaces it
 * with that ball's colour.
 */
using UnityEngine;


public class SetBoxColor : MonoBehaviour
{
	[SerializeField]
	private Material boxShader;
	
	void OnEnable ()
	{
		GameController.OnGameStateChanged += HandleOnGameStateChanged;
		BallController.OnSpawnNewBall += HandleOnSpawnNewBall;
		LevelController.OnResetLoadedLevel += HandleOnResetLoadedLevel;
		
		SetGoldColor ();
	}

	void OnDisable ()
	{
		GameController.OnGameStateChanged -= HandleOnGameStateChanged;
		BallController.OnSpawnNewBall -= HandleOnSpawnNewBall;
		LevelController.OnResetLoadedLevel -= HandleOnResetLoadedLevel;
	}

	void HandleOnResetLoadedLevel ()
	{
		SetGoldColor ();
	}

	void HandleOnSpawnNewBall (Vector3 forceDirection, Vector3 startPosition, Vector3 endPosition, Color32 ballColor, Vector3 force, Vector3 worldPosition)
	{
		SetNormalColor (ballColor);
	}
	
	void HandleOnGameStateChanged (GameController.PlayState gameState)
	{
		if (gameState == GameController.PlayState.Init) {
			SetGoldColor ();
		}
	}
	
	/// <summary>
	/// Keeps FresnelValue and GlossValue the same as the gold look. A lower specular value, a muted
	/// Fresnel tint and a positive reflection give the normal look.
	/// </summary>
	void SetNormalColor (Color32 color)
	{
		// boxShader is a Material reference, so every renderer using this material changes with
		// it.
		boxShader.color = color;
		boxShader.SetFloat ("FresnelValue", 1.5f);
		boxShader.SetFloat ("SpecularValue", 0.4f);
		boxShader.SetFloat ("GlossValue", 0.0f);
		boxShader.SetColor ("FresnelColor", new Color32 (102, 97, 134, 255));
		boxShader.SetFloat ("Reflection_Intensity", 0.1f);
	}
	
	void SetGoldColor ()
	{
		boxShader.color = new Color32 (255, 172, 0, 255);
		
		boxShader.SetFloat ("FresnelValue", 1.5f);
		boxShader.SetFloat ("SpecularValue", 0.8f);
		boxShader.SetFloat ("GlossValue", 0.0f);
		boxShader.SetColor ("FresnelColor", new Color32 (241, 166, 0, 255));
		boxShader.SetFloat ("Reflection_Intensity", -0.5f);
	}
}
