/*
 * Tints the background material with a per-screen colour whenever GameState announces a screen
 * change, and lets other code move it vertically. Awake caches the Renderer and subscribes;
 * OnDestroy unsubscribes.
 */
using UnityEngine;

public class Background : MonoBehaviour
{
    public static Background Instance;

    [SerializeField]
    private Color32 mainMenuColor;
    [SerializeField]
    private Color32 levelMenuColor;
    [SerializeField]
    private Color32 notificationMenuColor;
    [SerializeField]
    private Color32 settingsMenuColor;
    [SerializeField]
    private Color32 playColor;

    /// <summary>
    /// 'new' hides the inherited Component.renderer member behind this cached field.
    /// </summary>
    private new Renderer renderer;

    private void Awake()
    {
        Instance = this;
        renderer = GetComponent<Renderer>();

        // Subscribed in Awake and removed in OnDestroy.
        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
    }

    private void OnDestroy()
    {
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
    }

    void HandleOnGameScreenChanged(GameState.GameScreen gameScreen)
    {
        // GetComponent returns null on an object without a Renderer; screen changes are then
        // ignored.
        if (renderer == null) return;

        // Screens without a case leave the colour as it was. Setting material.color changes this
        // renderer's own material instance.
        switch (gameScreen)
        {
            case GameState.GameScreen.MainMenu:
                renderer.material.color = mainMenuColor;
                break;
            case GameState.GameScreen.LevelMenu:
                renderer.material.color = levelMenuColor;
                break;
            case GameState.GameScreen.Notifications:
                renderer.material.color = notificationMenuColor;
                break;
            case GameState.GameScreen.Settings:
                renderer.material.color = settingsMenuColor;
                break;
        }
    }


    /// <summary>
    /// Only y is replaced; x and z keep their world values.
    /// </summary>
    public void SetPosition(float yPos)
    {
        Vector3 pos = transform.position;
        pos.y = yPos;
        transform.position = pos;
    }
}
