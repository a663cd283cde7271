using UnityEngine;

// New particle system (shuriken)

[RequireComponent(typeof(ParticleSystem))]
public class AutoDestructShuriken : MonoBehaviour {

    public bool OnlyDeactivate;
    /// <summary>
    /// After one emission duration the system is checked, and again every half second while it
    /// still has live particles; then it is destroyed, unless OnlyDeactivate is set.
    /// </summary>
    void OnEnable()
    {
        Invoke("CheckIfAlive", GetComponent<ParticleSystem>().duration);
    }

    void OnDisable()
    {
        // Cancelled so a disabled, pooled instance is not destroyed on a stale timer.
        CancelInvoke("CheckIfAlive");
    }

    void CheckIfAlive()
    {
        if (GetComponent<ParticleSystem>().IsAlive(true))
        {
            Invoke("CheckIfAlive", 0.5f);
            return;
        }

        // When set, nothing happens here and the object is left as it is.
        if (OnlyDeactivate)
        {
        }
        else
        {
            if (gameObject != null && gameObject.activeInHierarchy)
                Destroy(gameObject);
        }
    }

}
