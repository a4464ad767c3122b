/*
 * A partial MonoBehaviour singleton. The first instance to run Awake registers itself and then
 * calls Init. Start grants a debug amount of starting money at most once, controlled by a build
 * config variable and a stored flag. Quitting saves user settings. Static helpers apply the stored
 * music volume to the UI camera's AudioSource and report whether a game scene is active. Other
 * helpers downscale large screens and disable ads when the no-ads shop item is owned or later
 * bought.
 */
using UnityEngine;
using Valbezo;
using Valbezo.Game;

public partial class ValbezoGame : MonoBehaviour 
{
    public ValbezoGame()
    {

    }

	/// <summary>
	/// Set by the first Awake. Instance logs an error when the field is unset but still returns
	/// null.
	/// </summary>
	private static ValbezoGame _instance = null;
	public static ValbezoGame Instance
	{
		get
		{
			if(_instance == null)
			{
				Debug.LogError("[Game] ValbezoGame has not been created yet!");
			}
			return _instance;
		}
	}

    /// <summary>
    /// ValbezoGameInitializer checks this to avoid instantiating a second game prefab.
    /// </summary>
    public static bool IsInitialized
    {
        get { return _instance != null; }
    }

	public void Awake()
	{
		// A duplicate instance logs an error but still continues to Init.
		if(_instance == null)
		{
			_instance = this;
		}
		else
		{
            Debug.LogError("[HUD] ValbezoGame must be unique and activated!");
		}
  
        Debug.Log("[ValbezoGame] Awake ");

        Init();
	}

    void Start()
    {
        giveMoneyOnStart();
    }

    void OnApplicationQuit()
    {
        Debug.Log("[Save] Auto save on quit");
        UserSettings.Instance.Synchronize();
    }

    void giveMoneyOnStart()
    {
        // The variable holds the amount to give. For example "500" gives 500 coins once, while
        // "abc" logs a message and gives nothing.
        if (BuildConfigVariables.Instance != null && BuildConfigVariables.Instance.ContainsVariable("com.valbezo.game.debug.moneyOnStart"))
        {
            int nMoney = 100;
            bool result = int.TryParse(BuildConfigVariables.Instance["com.valbezo.game.debug.moneyOnStart"], out nMoney);
            if (!result)
            {
                Debug.Log("[Shop] Can't parse value of \"com.valbezo.game.debug.moneyOnStart\" build config variable, can't give money");
                return;
            }

            bool alreadyHadFreeFirstTimeCoins = false;
            // The flag counts as set only when the read succeeds and the stored value is true, so
            // a missing key means the coins are not yet given.
            alreadyHadFreeFirstTimeCoins = UserSettings.Instance.GetStoredValue(EEnvDict.ENV_DEFAULT, "alreadyHadFreeFirstTimeCoins", out alreadyHadFreeFirstTimeCoins) && alreadyHadFreeFirstTimeCoins;            
            if (Shop.Instance != null && !alreadyHadFreeFirstTimeCoins) 
            {                              
                Shop.Instance.GetShopItem(Shop.Instance.MoneyName).Give(nMoney, false);
                // The flag is stored right after giving, so later starts skip the grant.
                UserSettings.Instance.SetStoredValue(EEnvDict.ENV_DEFAULT,  "alreadyHadFreeFirstTimeCoins", true);
            } else if (Shop.Instance == null) {
                Debug.Log("[Shop] No shop Instance, can't give money.");
            } else {
                Debug.Log("[Shop] Has already got free coins.");
            }
        }
        else
        {
            Debug.LogWarning("[Shop]There is no \"com.valbezo.game.debug.moneyOnStart\" in the BuildConfigVariables. Not giving any money.");            
        }
    }

	/// <summary>
	/// A missing MusicVolume is stored as 0.5 and then applied. If there is no UICamera or
	/// AudioSource, the volume is saved but not applied.
	/// </summary>
	public static void CheckMusicVolume()
	{
		float v = 0f;
		bool success = UserSettings.Instance.GetStoredValue( EEnvDict.ENV_SETTINGS, "MusicVolume", out v );
		if( !success )
		{
			v = 0.5f;
			UserSettings.Instance.SetStoredValue( EEnvDict.ENV_SETTINGS, "MusicVolume", v );
		}
		UICamera uiCamera = NavigationManager.Instance.gameObject.GetComponentInChildren<UICamera>();
		if( uiCamera )
		{
			AudioSource source = uiCamera.GetComponent<AudioSource>();
			if( source )
			{
				source.volume = v;
			}
		}
	}

    void CheckResolution()
    {
        Debug.Log("[GraphConfig] CheckResolution " + Screen.width + " " + Screen.height);

        // Both sides must exceed the limits, so 1280x800 itself is left alone. For example
        // 2560x1600 gives an aspect of 1.6, and 1.6 × 720 gives 1152x720.
        if (Screen.width > 1280 && Screen.height > 800)
        {
            float aspectRatio = (float)Screen.width / (float)Screen.height;
            int realHeight = 720;
            int realWitdh = (int)(aspectRatio * realHeight);

            Debug.Log("[GraphConfig] old res " + Screen.width + " " + Screen.height + " " + aspectRatio);
            Screen.SetResolution(realWitdh, realHeight, true);
            Debug.Log("[GraphConfig] new res " + realWitdh + " " + realHeight );
        }
    }

    void CheckAds()
    {
        Debug.Log(" [Ads]  checkAds");
     
        // If the item is owned, ads are disabled immediately. Otherwise any change to its owned
        // count disables them, since the handler ignores n.
        ShopItem item = Shop.Instance.GetShopItem("NoAdvertisementItem");

        if (item != null)
        {
            if (item.IsOwned)
            {
                Valbezo.Ads.DisableAds();                
            } else {
                item.OwnedCountHasChanged += OnDisableAdsBought;
            }
        }
    }

    void OnDisableAdsBought(ShopItem item, int n)
    {
        Valbezo.Ads.DisableAds();        
    }

    public static bool IsInGame()
    {
        return InGameScene.IsInGame;
    }
}
