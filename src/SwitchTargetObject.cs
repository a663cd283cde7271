/*
 * Gives StartAnimation and Reset empty bodies, so calling either does nothing.
 */
using UnityEngine;

public class SwitchTargetObject : MonoBehaviour
{
    public void StartAnimation()
    {
    }

    public void Reset()
    {
    }
}
