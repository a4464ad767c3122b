// The first scene, as the player loads it: the ShopManager that receives the store's answers, and the
// ValbezoGameInitializer whose valbezoGamePrefab is a prefab carrying ValbezoGame (its serialized reference
// set before it wakes, as the scene sets it). The prefab also carries MissionVariables, the mission choice
// that menus set and missions read across level loads: the game object is the one kept across them. Then
// one frame, so that the scripts start.
using UnityEngine;

namespace Host
{
    public static class Boot
    {
        public static void Start()
        {
            new GameObject("ShopManager", typeof(ShopManager));

            GameObject prefab = PlayerLoop.Create("ValbezoGame", true, typeof(ValbezoGame), typeof(MissionVariables));
            GameObject scene = new GameObject("ValbezoGameInitializer");
            scene.SetActive(false);
            scene.AddComponent<ValbezoGameInitializer>().valbezoGamePrefab = prefab;
            scene.SetActive(true);

            PlayerLoop.Frame();
        }
    }
}
