/*
 * Writes the player's name into a text label on enable and on every game state change, replacing
 * it with the localized "You" when the player is a guest.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerName : MonoBehaviour
{
    [SerializeField]
    Text profileName;

    void OnEnable()
    {
        HandleOnGameStateChanged();
        GameState.OnGameStateChanged += HandleOnGameStateChanged;
    }

    void OnDisable()
    {
        GameState.OnGameStateChanged -= HandleOnGameStateChanged;
    }

    void HandleOnGameStateChanged()
    {
        // Until the game state and player exist, the label keeps its previous text.
        if ((GameState.Instance != null) && (GameState.Instance.Player != null))
        {
            string playerName = GameState.Instance.Player.PlayerName;
            // A name starting with "Guest " counts as a guest straight away.
            if (playerName.StartsWith("Guest "))
            {
                playerName = I2.Loc.ScriptLocalization.Get("You");
            }
            else
            {
                // Casting the index names enum values 0 to count minus 1; a player name equal to
                // any of them is treated as a guest.
                for (int i = 0; i < System.Enum.GetValues(typeof(GuestData.GuestPlayers)).Length; i++)
                {
                    if (((GuestData.GuestPlayers) i).ToString() == playerName)
                    {
                        playerName = I2.Loc.ScriptLocalization.Get("You");
                        break;
                    }
                }
            }

            profileName.text = playerName;
        }
    }
}
