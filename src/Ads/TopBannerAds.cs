/*
 * Reserves the top of the screen for a banner ad. When the ad's height ratio is larger than the
 * share already allowed for it, the HUD camera viewport is shortened by the difference, and a
 * texture is drawn over the freed strip on every GUI pass. Disabling the component restores the
 * full viewport.
 */
using Valbezo;
using Valbezo.Game;
using UnityEngine;

public class TopBannerAds : MonoBehaviour
{
	private Camera			_hudCam;
	private Camera			_loadingCam;
	private float			_curRatioHeight;
	private float			_curRatioDiff;
	[SerializeField]
	private Texture			_bannerPict;
	private bool			_needsOnGUI;
	private Rect			_currentCamRec;
	private	float			_previousBannerAdsRatio = 80.0f;

	private void OnEnable()
	{
		float height = Ads.Instance.GetBannerAdsHeightInRatio();

		UIRoot hudRoot = null;
		foreach (UIRoot r in Object.FindObjectsOfType(typeof(UIRoot)))
		{
			Camera c = r.GetComponentInChildren<Camera>();
			if (c)
			{
				if (c.name == "CameraMainHUD" || c.name == "Camera_HUD")
				{
					_hudCam = c;
					hudRoot = r;
				}
			}
		}

		if (hudRoot == null || _hudCam == null)
		{
			Debug.LogError("[BannerAds] root or camera undefined, can't scale camera !");
			return;
		}

		_curRatioHeight = height;
		float prevRatio = _previousBannerAdsRatio / hudRoot.activeHeight;


		// Example: 80 over an activeHeight of 640 gives 0.125. An ad ratio of 0.2 then leaves a
		// 0.075 excess, so the viewport keeps 0.925 of the screen, measured from the bottom.
		_curRatioDiff = Mathf.Max(0, _curRatioHeight - prevRatio);

		_loadingCam = LoadingSceneManager.Instance.LoadingCam;
		if (_curRatioDiff > 0.0f)
		{
			_currentCamRec = new Rect(0.0f, 0.0f, 1.0f, 1.0f - _curRatioDiff);
			_hudCam.rect = _currentCamRec;
			_needsOnGUI = true;
		}
		else
		{
			_needsOnGUI = false;
		}
		DontDestroyOnLoad(gameObject);
	}

	private void OnDisable()
	{
		if (_hudCam)
		{
			_hudCam.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		}
	}

	void OnGUI()
	{
		if (_needsOnGUI)
		{
			// GUI space starts at the top-left, so this rectangle covers exactly the strip left
			// above the shortened viewport.
			GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height * _curRatioDiff), _bannerPict);
		}
	}
}
