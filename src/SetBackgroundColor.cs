/*
 * Swaps this object's renderer material to match the active level category. It listens for
 * category changes from the level menu and the level controller, and for a multiplayer match being
 * found, in which case the category comes from the match. The serialized list is indexed by the
 * category enum's integer value, so its order must follow the enum.
 */
using UnityEngine;
using System.Collections.Generic;


public class SetBackgroundColor : MonoBehaviour {
    [SerializeField]
    List<Material> categoryMaterials;
    [SerializeField]
    Material backgroundMaterial;

    private Renderer renderer;

    private void OnEnable()
    {
        // The renderer is fetched before the subscriptions, so every handler has it.
        renderer = GetComponent<Renderer>();
        LevelMenuScreen.OnChangeLevelCategory += HandleOnChangeLevelCategory;
        LevelController.OnChangeLevelCategory += HandleOnChangeLevelCategory;
        ServerCommunicationController.OnOpenMatchFound += HandleOnOpenMatchFound;
    }

    private void OnDisable()
    {
        LevelMenuScreen.OnChangeLevelCategory -= HandleOnChangeLevelCategory;
        LevelController.OnChangeLevelCategory -= HandleOnChangeLevelCategory;
        ServerCommunicationController.OnOpenMatchFound -= HandleOnOpenMatchFound;
    }

    private void HandleOnChangeLevelCategory(LevelController.LevelCategory levelCategory)
    {
        // For example, category value 2 picks the third material in the list; a list shorter than
        // the enum throws here.
        renderer.material = categoryMaterials[(int)levelCategory];
    }

    private void HandleOnOpenMatchFound(MultiplayerMatch match)
    {
        LevelController.LevelCategory levelCategory = LevelController.Instance.GetLevelCategory(match);
        renderer.material = categoryMaterials[(int) levelCategory];
      
    }
}
