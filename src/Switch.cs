/*
 * Holds the on and off visuals that SwitchTrigger toggles after instantiating this prefab.
 */
using UnityEngine;

public class Switch : MonoBehaviour
{
    public GameObject SwitchOn;
    public GameObject SwitchOff;
}
