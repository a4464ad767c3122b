/*
 * Shows shop and coin feedback to the player through static entry points. Each public method
 * reaches the scene instance stored by Awake and reads its serialized popup, floating-text prefab
 * or localisation key. It then finds the AnchorCenter under the main UI camera and hands the
 * display to NotificationsManager. Floating texts are resolved through LocManager, so the
 * serialized strings are keys rather than displayed text. The static methods depend on Awake
 * having already run on an instance in the loaded scene.
 */
using Valbezo;
using Valbezo.Game;
using UnityEngine;

public class CoinsPopupManager : MonoBehaviour
{
    /// <summary>
    /// Popup shown by DisplayCoinsPopup; if it is left unset, an error is logged instead.
    /// </summary>
    [SerializeField]
    private AbstractValbezoPopup _coinsPopup = null;

    /// <summary>
    /// Prefab used for every floating text; when it is null, each floating-text method logs an
    /// error and shows nothing.
    /// </summary>
    [SerializeField]
    private SkippableFloatingText _floatingTextPrefab = null;

    /// <summary>
    /// Localisation keys resolved through LocManager when shown; changing them in the Inspector
    /// changes which text appears without touching code.
    /// </summary>
    [SerializeField]
    private string _shopSuccessKeyLoc = "Menu_InAppPopup_Success";

    [SerializeField]
    private string _shopCancelKeyLoc = "Menu_InAppPopup_Cancel";

    [SerializeField]
    private string _shopBusyKeyLoc = "Menu_InAppPopup_ErrorBusy";

    [SerializeField]
    private string _shopNoShopKeyLoc = "Menu_InAppPopup_ErrorNoShop";

    [SerializeField]
    private string _shopErrorKeyLoc = "Menu_InAppPopup_ErrorUnknown";
    
	[SerializeField] private string _HasWatchVideoKeyLoc = "Menu_FreeCoinsPopup_Success"; 
	
    /// <summary>
    /// Set by the most recent Awake, so if two managers are alive the later one serves every static
    /// call.
    /// </summary>
    private static CoinsPopupManager _instance = null;

    void Awake()
    {
        _instance = this;
    }

    private static void DisplayFloatingText(string keyLoc)
    {
        if (_instance != null)
        {
            if (_instance._floatingTextPrefab != null)
            {
                // The text is parented under the AnchorCenter found below the main UI camera,
                // which centres it on screen.
                var center = UICamera.mainCamera.GetComponentInChildren<AnchorCenter>();
                NotificationsManager.AskForFloatingText(_instance._floatingTextPrefab, center.transform, LocManager.GetLocalisation(keyLoc));
            }
            else
            {
                Debug.LogError("[CoinsPopupManager] Cannot display null floating text.");
            }
        }
        else
        {
            Debug.LogError("[CoinsPopupManager] Cannot display floating text since the manager is not yet instantiated.");
        }
    }

    private static void DisplayPopup(AbstractValbezoPopup popup)
    {
        if (popup != null)
        {
            var center = UICamera.mainCamera.GetComponentInChildren<AnchorCenter>();
            // Goes through NotificationsManager rather than activating the popup directly, and
            // passes no arguments.
            NotificationsManager.AskForPopup(popup, center.transform, null, true);
        }
        else
        {
            Debug.LogError("[CoinsPopupManager] Cannot display null popup.");
        }
    }

    public static void DisplayCoinsPopup()
    {
        if (_instance != null)
        {
            DisplayPopup(_instance._coinsPopup);
        }
        else
        {
            Debug.LogError("[CoinsPopupManager] Cannot display popup since the manager is not yet instantiated.");
        }
    }

    public static void DisplayShopBusyPopup()
    {
        DisplayFloatingText(_instance._shopBusyKeyLoc);
    }

    public static void DisplayShopNoShopPopup()
    {
        DisplayFloatingText(_instance._shopNoShopKeyLoc);
    }
    
	public static void DisplayHasWatchVideo(int amount)
	{
		if (_instance != null)
		{
			if (_instance._floatingTextPrefab != null)
			{
				if(_instance._HasWatchVideoKeyLoc == string.Empty)
				{
					Debug.LogError("[CoinsPopupManager] _HasWatchVideoKeyLoc undefined ! " );
					return;
				}
	
				string locOut =  LocManager.GetLocalisation(_instance._HasWatchVideoKeyLoc);
				// For example, with amount 50 every "@Number@" in the localised text becomes "50".
				locOut = locOut.Replace("@Number@", amount.ToString());
				var center = UICamera.mainCamera.GetComponentInChildren<AnchorCenter>();
				NotificationsManager.AskForFloatingText(_instance._floatingTextPrefab, center.transform, locOut);
			}
			else
			{
				Debug.LogError("[CoinsPopupManager] Cannot display null floating text.");
			}
		}
		else
		{
			Debug.LogError("[CoinsPopupManager] Cannot display floating text since the manager is not yet instantiated.");
		}
	}
	
    /// <summary>
    /// ALREADY_BOUGHT shares the success text, and INVALID_ITEM and FAILED share the generic error
    /// text; any other result shows nothing.
    /// </summary>
    public static void DisplayShopResultPopup(Valbezo.PrivateShopInternalFacade.EPurchaseResult ePurchaseResult)
    {
        switch (ePurchaseResult)
        {
            case PrivateShopInternalFacade.EPurchaseResult.ALREADY_BOUGHT:
            case PrivateShopInternalFacade.EPurchaseResult.SUCCESS:
                DisplayFloatingText(_instance._shopSuccessKeyLoc);
                break;
            case PrivateShopInternalFacade.EPurchaseResult.CANCEL:
                DisplayFloatingText(_instance._shopCancelKeyLoc);
                break;
            case PrivateShopInternalFacade.EPurchaseResult.INVALID_ITEM:
            case PrivateShopInternalFacade.EPurchaseResult.FAILED:
                DisplayFloatingText(_instance._shopErrorKeyLoc);
                break;
        }
    }
}
