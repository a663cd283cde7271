/*
 * Loads the ball and energy effect prefabs from Resources once in Awake. It exposes them, together
 * with itself, through the static Instance so other scripts can spawn them. A path that is not
 * found leaves its field null.
 */
using UnityEngine;

public class FxController : MonoBehaviour {

	public static FxController Instance;

	public GameObject BallDestroyFXResource;
	public GameObject BallDestroySmallFXResource;
	public GameObject BallHitPortalFxResource;

	public GameObject BallHitWallFxResource;

	public GameObject AddEnergyFxResource;
	public GameObject RemoveEnergyFxResource;
	public GameObject EmptyEnergyFxResource;

	void Awake(){
		Instance = this;

		GetFxFromResources ();
	}

	/// <summary>
	/// Overwrites any values assigned to these public fields in the inspector.
	/// </summary>
	void GetFxFromResources ()
	{
		BallDestroyFXResource = Resources.Load<GameObject>("Fx/Ball_Destroy");
		BallDestroySmallFXResource = Resources.Load<GameObject>("Fx/Ball_Destroy_small");
		BallHitPortalFxResource = Resources.Load<GameObject>("Fx/Ball_Hit_Portal");
		BallHitWallFxResource = Resources.Load<GameObject>("Fx/Ball_Hit_Wall");
		AddEnergyFxResource = Resources.Load<GameObject>("Fx/AddEnergy_Fx");
		RemoveEnergyFxResource = Resources.Load<GameObject>("Fx/RemoveEnergy_Fx");
		EmptyEnergyFxResource = Resources.Load<GameObject>("Fx/EmptyEnergy_Fx");
	}
}
