/*
 * Shows the default bot avatar from Resources on enable, then loads the player's avatar from its
 * URL through Helpers.LoadImage, repeating the load on every game state change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetProfileImage : MonoBehaviour
{
    [SerializeField]
    Image profileImage;

    void OnEnable()
    {
        profileImage.sprite = Resources.Load<Sprite>("Bots/iconAvatarDefault");
        HandleOnGameStateChanged();
        GameState.OnGameStateChanged += HandleOnGameStateChanged;
    }

    void OnDisable()
    {
        GameState.OnGameStateChanged -= HandleOnGameStateChanged;
    }

    void HandleOnGameStateChanged()
    {
        // Until the game state and player exist, the default sprite stays in place.
        if ((GameState.Instance != null) && (GameState.Instance.Player != null)) {
            StartCoroutine(Helpers.LoadImage(profileImage, GameState.Instance.Player.PlayerAvatarUrl));
        }
    }
}
