// The first scene, as the player loads it: the ShopManager that receives the store's answers, and the
// ValbezoGameInitializer whose valbezoGamePrefab is a prefab carrying ValbezoGame (its serialized reference
// set before it wakes, as the scene sets it). Then one frame, so that the scripts start.
using UnityEngine;

namespace Host
{
    public static class Boot
    {
        public static void Start()
        {
            new GameObject("ShopManager", typeof(ShopManager));

            GameObject prefab = PlayerLoop.Create("ValbezoGame", true, typeof(ValbezoGame));
            GameObject scene = new GameObject("ValbezoGameInitializer");
            scene.SetActive(false);
            scene.AddComponent<ValbezoGameInitializer>().valbezoGamePrefab = prefab;
            scene.SetActive(true);

            PlayerLoop.Frame();
        }
    }
}
