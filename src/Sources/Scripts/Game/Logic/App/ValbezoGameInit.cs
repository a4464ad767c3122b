using UnityEngine;
using Valbezo;
using Valbezo.Game;

public partial class ValbezoGame
{
    /// <summary>
    /// Called once by Awake: the game root is kept across levels, the save is read back, the shop is built on
    /// it, then the screen resolution is checked and the remove-ads item honoured.
    /// </summary>
    void Init()
    {
        if (_instance != this)
        {
            Debug.LogError("[ValbezoGame] Init skipped: another ValbezoGame already holds the game.");
            return;
        }

        DontDestroyOnLoad(gameObject);

        UserSettings.Instance.Restore();

        if (!Shop.Instance.Init())
        {
            Debug.LogError("[ValbezoGame] The shop could not be initialized.");
        }

        CheckResolution();
        CheckAds();
    }
}
