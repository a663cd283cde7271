/*
 * Fills its Text with the level controller's perfect-shot stats string each time it is enabled;
 * the text isn't updated while it stays enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerPerfectShots : MonoBehaviour
{
    Text perfectShotsText;

    void Awake()
    {
        perfectShotsText = GetComponent<Text>();
    }

    void OnEnable()
    {
        perfectShotsText.text = LevelController.Instance.GetPerfectStats();
    }
}
