/*
 * Drives a menu that pays a one-time money bonus for liking three Facebook pages and connects or
 * disconnects the Facebook session. When the menu is enabled, when the app resumes or when a login
 * succeeds, it asks Facebook.Instance for the like status of the three page IDs. LikesConfirmation
 * stores the answers in the three flags, pays each liked page once through GiveBonusMoneyOnce and
 * then calls updateUI. updateUI reads only those flags and the session state, so the screen is
 * only as fresh as the last like request.
 */
using UnityEngine;

using Valbezo.GMGMiniClientPlugin;

public class FacebookMenu : MonoBehaviour
{
	[SerializeField]
	private UIButton _connectButton;
	[SerializeField]
	private UISprite _HOGLike;
	[SerializeField]
	private UISprite _GARTAROLike;
	[SerializeField]
	private UISprite _ValbezoLike;
	[SerializeField]
	private UILabel _HOGLikeAmount;
	[SerializeField]
	private UILabel _GARTAROLikeAmount;
	[SerializeField]
	private UILabel _ValbezoLikeAmount;
	[SerializeField]
	private UISprite _HOGLikeAmountCoins;
	[SerializeField]
	private UISprite _GARTAROLikeAmountCoins;
	[SerializeField]
	private UISprite _ValbezoLikeAmountCoins;
	/// <summary>
	/// Set only by a successful LikesConfirmation; until then all three stay false and updateUI
	/// shows every page's bonus amount.
	/// </summary>
	private bool _isValbezoPageLiked = false;
	private bool _isGARTAROPageLiked = false;
	private bool _isHOGPageLiked = false;

	/// <summary>
	/// Each ID is used in RequestLikes and IsLiked and also as the UserSettings key prefix in
	/// GiveBonusMoneyOnce, so changing one lets an already rewarded page pay out again.
	/// </summary>
	private const string ValbezoID = "100000000000003";
	private const string AMAID = "100000000000002";
	private const string HOGID = "100000000000001";

	public AbstractValbezoPopup popupConfirm = null;

	public int GivenBonusDollar = 500;

	void Start () 
	{
		this.Init ();
	}

	public void InitializeFacebook()
	{
		// With no Facebook instance nothing is subscribed, so this menu does not react to later
		// logins or logouts.
		if (Facebook.Instance != null)
		{
			// an initialized Facebook object is required to check the session state
			Facebook facebook = Facebook.Instance;
			// A session that is already valid is handled at once; otherwise the like request waits
			// for the login event.
			if (facebook.IsSessionValid())
			{
				OnFacebookLogin();
			}
			else
			{
				FacebookManager.loginSucceededEvent += OnFacebookLogin;
			}
			FacebookManager.loggedOutEvent += OnFacebookLogout;
		}
	}

	void OnEnable()
	{
		// The answer arrives later in LikesConfirmation, which redraws the UI.
		Facebook.Instance.RequestLikes (LikesConfirmation, new string[]{HOGID, AMAID, ValbezoID});
		NavigationManager.Instance.AskForBannerChangeState (NavigationManager.EBanner.BottomBanner, false);
	}


	void OnApplicationPause(bool bPause) 
	{
		// Only on resume, so a like given while the app was paused is picked up on return.
		if(bPause == false)
		{
			Facebook.Instance.RequestLikes (LikesConfirmation, new string[]{HOGID, AMAID, ValbezoID});
		}
	}
					
	void Init()
	{ 	
		this.InitializeFacebook ();
		this.updateUI ();
	}

	void GiveBonusMoneyOnce(string page)
	{
		Debug.Log (page + " was liked !");

		int pageGiven;
		// Returns early only when the stored value exists and equals 1. Example: the first
		// confirmed like of HOGID finds no key, gives 500 and stores 1 under HOGID + "Given", and
		// every later confirmation returns here.
		bool granted = Valbezo.Game.UserSettings.Instance.GetStoredValue (Valbezo.Game.EEnvDict.ENV_GLOBAL, page+"Given", out pageGiven);
		if (granted && pageGiven == 1)
			return;

		// Without a Shop nothing is given or stored, so the next successful confirmation tries
		// again.
		if (Valbezo.Shop.Instance != null) 
		{
			Debug.Log ("Player gains money !");
			Valbezo.Shop.Instance.GetShopItem(Valbezo.Shop.Instance.MoneyName).Give(GivenBonusDollar, false);
			pageGiven = 1;
			Valbezo.Game.UserSettings.Instance.SetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, page+"Given", pageGiven);
		}
	}

	void OnConnectClick()
	{
		if (Facebook.Instance != null) {
			Facebook facebook = Facebook.Instance;
			if (facebook.IsSessionValid()) {
				string[] param = new string[]{"FacebookMenu_DisconnectConfirmTitle","FacebookMenu_DisconnectConfirmDesc", name, "YesConfirm"};
				NotificationsManager.AskForPopup(popupConfirm, transform.parent.transform, param);
			}
			else {
				// Not connected, so the click starts a login instead of asking to disconnect.
				facebook.Login();
			}
		}
	}

	void YesConfirm() {
		if (Facebook.Instance != null) {
			Facebook.Instance.Logout();
		}
	}

	void OnHOGLikeClick()
	{
		// Nothing is recorded here; the reward comes only from a later RequestLikes answer.
		Application.OpenURL ("https://www.facebook.com/100000000000001");
	}

	void OnGARTAROLikeClick()
	{
		Application.OpenURL ("https://www.facebook.com/100000000000002");
	}

	void OnValbezoLikeClick()
	{
		Application.OpenURL ("https://www.facebook.com/100000000000003");
	}

	void updateUI()
	{
		_HOGLikeAmount.text = GivenBonusDollar.ToString();
		_GARTAROLikeAmount.text = GivenBonusDollar.ToString();
		_ValbezoLikeAmount.text = GivenBonusDollar.ToString();

		// A liked page shows its like sprite and hides its amount and coin icon; an unliked page
		// shows the reverse.
		_HOGLike.enabled = _isHOGPageLiked;
        _GARTAROLike.enabled = _isGARTAROPageLiked;
        _ValbezoLike.enabled = _isValbezoPageLiked;
        _HOGLikeAmount.enabled = !_isHOGPageLiked;
        _HOGLikeAmountCoins.enabled = !_isHOGPageLiked;
        _GARTAROLikeAmount.enabled = !_isGARTAROPageLiked;
        _GARTAROLikeAmountCoins.enabled = !_isGARTAROPageLiked;
        _ValbezoLikeAmount.enabled = !_isValbezoPageLiked;
        _ValbezoLikeAmountCoins.enabled = !_isValbezoPageLiked;

        if (Facebook.Instance.IsSessionValid())
            _connectButton.GetComponentInChildren<UILabel>().KeyLoc = "FacebookMenu_Connected";
        else
            _connectButton.GetComponentInChildren<UILabel>().KeyLoc = "FacebookMenu_Connect";
	}

	void LikesConfirmation(bool success)
	{
		Facebook	facebook;
		
		facebook = Facebook.Instance;
		
		Debug.Log("Likes Confirmation : " + success);
		// On failure the flags keep their last values and the UI is redrawn with them.
		if(success)
		{
			_isHOGPageLiked = facebook.IsLiked(HOGID);
			// The GARTARO flag is read from AMAID.
			_isGARTAROPageLiked = facebook.IsLiked(AMAID);
			_isValbezoPageLiked = facebook.IsLiked(ValbezoID);
			
			if(_isHOGPageLiked)
				this.GiveBonusMoneyOnce(HOGID);
			if(_isGARTAROPageLiked)
				this.GiveBonusMoneyOnce(AMAID);
			if(_isValbezoPageLiked)
				this.GiveBonusMoneyOnce(ValbezoID);
		}
		this.updateUI();
	}
	
	/// <summary>
	/// Handler for loginSucceededEvent, also called directly when the session is already valid
	/// during Init.
	/// </summary>
	void OnFacebookLogin()
	{
		Facebook.Instance.RequestLikes (LikesConfirmation, new string[]{HOGID, AMAID, ValbezoID});
		this.updateUI();
	}
	
	void OnFacebookLogout()
	{
		// The like flags are not cleared, so the like sprites stay as last confirmed and only the
		// connect label changes.
		this.updateUI();
		TopBannerScreenEvents.ResetFacebookName ();
	}
}
