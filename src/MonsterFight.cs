using UnityEngine;

/// <summary>
/// A boss scene's fight: keeps the monster's chunk free of biomes, starts the world around it and
/// starts the monster's introduction once the player comes within its IntroDistance. The monster's
/// death returns to the menu.
/// </summary>
public class MonsterFight : MonoBehaviour
{
    /// <summary>
    /// Build index of the menu, the scene LoadingScreen opens at startup.
    /// </summary>
    private const int MENU_SCENE = 1;

    [SerializeField] private SeaMonster monster;
    [SerializeField] private Transform player;
    [SerializeField] private BiomeManager biomeManager;
    [SerializeField] private IntegerSO loadScene;

    private void Start()
    {
        // Blocked before the spawn, so no biome is placed in the arena.
        biomeManager.AddSpawnBlock(monster.transform.position);
        biomeManager.StartSpawn();
        monster.Initialise(() => loadScene.Value = MENU_SCENE);
    }

    private void Update()
    {
        if (!monster.IsEnabled && Vector3.Distance(player.position, monster.transform.position) <= monster.IntroDistance)
        {
            monster.StartIntroduction();
        }
    }
}
