using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// 
///  ASSET BUNDLES CONFIGURATION (valbezo.authoring.asset.bundle.* variables) :
///  --------------------------
/// 
///  Use the valbezo.authoring.asset.bundle.name.N and valbezo.authoring.asset.bundle.location.N variables to define asset bundles to load
///  Where N is the attached index in the loop. You can describe up to 10 asset bundles.
///  
///  valbezo.authoring.asset.bundle.name.N           => Name of the asset bundle (string). With or without extension
///  valbezo.authoring.asset.bundle.location.N       => Location of the asset bundle (string).
///                                                   Supported values:
///                                                   - 'apk' : the asset bundle will be packaged in the apk as 'raw_asset'.
///                                                   - 'gartaro' : the asset bundle will be downloaded directly from the authoring server.
///                                                   - 'googleplay' : the asset bundle is an OBB and will be downloaded by Google Play.
///  valbezo.authoring.asset.bundle.weight.N         => Weight (float) of the asset bundle (to calculate the progress). This will only matter if you describe multiple asset bundles.
/// 
///  valbezo.authoring.asset.bundle.version          => Version of the asset bundle. This will be used to identify if the asset bundle is already in cache.
/// 
///  ASSET BUNDLES CONFIGURATION (valbezo.downloader.* variables) :
///  --------------------------
///  
///  The downloader is common to all asset bundles described. In one project, only one downloader is assumed.
///  
///  valbezo.downloader.gartaro.base.url                  => Base url for the GARTARO platform (string).
///  valbezo.downloader.gartaro.dorlato.base.url              => Base url for the GARTARO platform when valbezo.downloader.gartaro.dorlato.enabled is set (string).
///  valbezo.downloader.gartaro.dorlato.enabled               => Selects which of the two GARTARO base urls is used (bool).
///  valbezo.downloader.gartaro.appkey                    => Application key for the GARTARO platform (string).
/// </summary>
public class Loader : MonoBehaviour
{
    /// <summary>
    /// Internal helper class
    /// </summary>
    private class AssetBundleData
    {
        public string _name;
        public float _weight;
        public int _version;
        public ILoaderDriver _driver;
        public WWW _download;
        public AssetBundle _assetBundle;
    }
    /// <summary>
    /// Config indices run from 1 to MAX_BUNDLES. Reading stops at the first index with no location,
    /// so any index after a gap is never read.
    /// </summary>
    private const int MAX_BUNDLES = 10;
    private List<AssetBundleData> _bundles = new List<AssetBundleData>();
    /// <summary>
    /// Share of the progress bar given to loading the MainMenu scene. The bundles fill the first
    /// 80% and the scene load fills the last 20%.
    /// </summary>
    private float _sceneProgressWeight = 0.2f;

    [SerializeField]
    private UIFilledSprite _loadingFilledSprite = null;
    [SerializeField]
    private UILabel _loadingLabelPercent = null;
    [SerializeField]
    private UILabel _cantRetryLabel = null;
    [SerializeField]
    private UIPanel _retryOrAbortPopup = null;
    [SerializeField]
    private UILabel _loadingLabelDesc = null;
    private AsyncOperation _loadingLevel = null;
    private AssetBundleData _lastAssetBundle = null;

    void Awake()
    {
        _retryOrAbortPopup.gameObject.SetActive(false);

        // Read config
        for (int i = 1; i <= MAX_BUNDLES; ++i)
        {
            AssetBundleData bundle = new AssetBundleData();
            bundle._name = BuildConfigVariables.Instance.GetVariable("valbezo.authoring.asset.bundle.name." + i);
            string location = BuildConfigVariables.Instance.GetVariable("valbezo.authoring.asset.bundle.location." + i);
            // A missing location ends the list. The name read just above for that index is dropped
            // with the unused entry.
            if (string.IsNullOrEmpty(location))
            {
                break;
            }
            // Weight defaults to 1, so bundles count equally unless a weight is set.
            bundle._weight = BuildConfigVariables.Instance.GetVariableAsFloat("valbezo.authoring.asset.bundle.weight." + i, 1);
            // The version key has no index, so every bundle gets the same version, defaulting to
            // 1.
            bundle._version = BuildConfigVariables.Instance.GetVariableAsInteger("valbezo.authoring.asset.bundle.version", 1);

            Debug.Log("[Downloader] Asset bundle: " + bundle._name + ", location: " + location + ", weight=" + bundle._weight);

            if (location == "apk")
            {
                bundle._driver = new Valbezo.LoaderApkReader();
            }
            else if (location == "gartaro")
            {
                bundle._driver = new Valbezo.LoaderGartaro();
            }
			else if (location == "googleplay")
            {
                bundle._driver = new Valbezo.LoaderGooglePlay();
            }
            else
            {
                // Any location other than the three known values, a misspelt one included, uses
                // LoaderDefault.
                bundle._driver = new Valbezo.LoaderDefault();
            }

            _bundles.Add(bundle);
        }

        // Load asset bundles
        StartCoroutine(LoadBundle());
    }

    /// <summary>
    /// Called by a driver's Retry. Loading starts again from the first bundle, not from the one
    /// that failed.
    /// </summary>
    private void OnRetryCompleted()
    {
        Debug.Log("Loader.OnRetryCompleted.");

        // Restart from scratch
        StartCoroutine(LoadBundle());
    }

    /// <summary>
    /// Loads bundles one at a time in config order. The first failure shows the retry popup and
    /// stops. MainMenu loads only once every bundle has loaded.
    /// </summary>
    private IEnumerator LoadBundle()
    {
        foreach (AssetBundleData data in _bundles)
        {
            // Save bundle
            _lastAssetBundle = data;

            // Load data, once what an earlier try loaded is released
            if (data._assetBundle != null)
            {
                // On a restart, bundles loaded earlier are released first, because Unity will not
                // load a bundle that is still loaded. Passing false keeps objects already taken
                // from it.
                data._assetBundle.Unload(false);
                data._assetBundle = null;
            }
            if (data._download != null)
            {
                data._download.Dispose();
            }
            data._download = data._driver.LoadAssetBundle(data._name, data._version);
            // A driver returns null when its config is missing. The bundle then stays null and
            // takes the failure path below.
            if (data._download != null)
            {
                yield return data._download;
                data._assetBundle = data._download.assetBundle;
            }
            if (data._assetBundle == null)
            {
                Debug.Log("Could not load the asset bundle!");
                _retryOrAbortPopup.gameObject.SetActive(true);
                // Hides the label a refused retry showed, so each new failure offers the retry
                // again.
                _cantRetryLabel.gameObject.SetActive(false);
                yield break;
            }
        }
        _loadingLabelDesc.KeyLoc = "Loader_Description";
        // Update reads this operation's progress for the scene share of the bar.
        _loadingLevel = Application.LoadLevelAsync("MainMenu");
        yield return _loadingLevel;
    }

    private void OnAbortClick()
    {
        Application.Quit();
    }

    private void OnRetryClick()
    {
        // Runs before every driver's Retry, including a retry the driver then refuses.
        Caching.CleanCache();

        // The popup is only shown after LoadBundle has set _lastAssetBundle, so it is not null
        // here.
        if (_lastAssetBundle._driver.Retry(OnRetryCompleted))
        {
            _retryOrAbortPopup.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("Can't retry. Very bad.");
            _cantRetryLabel.gameObject.SetActive(true);
        }
    }

    // Google Play's retry goes on outside the game: its driver resumes the loading once the game is back.
    void OnApplicationPause(bool bPause)
    {
        // _lastAssetBundle stays null when no bundles are configured.
        Valbezo.LoaderGooglePlay googlePlay = _lastAssetBundle == null ? null : _lastAssetBundle._driver as Valbezo.LoaderGooglePlay;
        if (googlePlay != null)
        {
            googlePlay.OnApplicationPause(bPause);
        }
    }

    /// <summary>
    /// Example: weights 1 and 3 at progress 1.0 and 0.5 give (1 + 1.5) / 4 = 0.625. Times 0.8 this
    /// is 0.5, shown as 50% until the scene load adds its 20%.
    /// </summary>
    void Update()
    {
        bool bHasErrors = false;
        float globalProgress = 0;
        float totalWeight = 0;
        foreach (AssetBundleData data in _bundles)
        {
            totalWeight += data._weight;
            if (data._download != null)
            {
                // A download with an error adds no progress and is logged again every frame. The
                // bar holds while the label reads "Error".
                if (data._download.error == null)
                {
                    globalProgress += data._download.progress * data._weight;
                }
                else
                {
                    Debug.LogError("Downloader error: " + data._download.error);
                    bHasErrors = true;
                }
            }
        }

        // Guards against dividing by zero with no bundles. Only the scene share can then move the
        // bar.
        if (totalWeight > 0)
        {
            globalProgress /= totalWeight;
        }
        globalProgress = globalProgress * (1.0f - _sceneProgressWeight);
        if (_loadingLevel != null)
        {
            globalProgress += _loadingLevel.progress * _sceneProgressWeight;
        }

        int progressInPercent = Mathf.RoundToInt(globalProgress * 100);

        _loadingFilledSprite.fillAmount = globalProgress;
        if (!bHasErrors)
        {
            _loadingLabelPercent.text = progressInPercent + "%";
        }
        else
        {
            _loadingLabelPercent.text = "Error";
        }
    }
}

namespace Valbezo
{
    /// <summary>
    /// GARTARO Downloader
    /// </summary>
    public class LoaderGartaro : ILoaderDriver
    {
        private WWW _download;

        /// <summary>
        /// Builds baseUrl/index.php?key=appkey&amp;file=v{version}{name}, e.g. version 3 and name
        /// "units" give file=v3units. Returns null if either config value is empty.
        /// </summary>
        public WWW LoadAssetBundle(string sAssetBundleName, int iAssetBundleVersion)
        {
            string url;
            string sURLKey;

            // Pick the base url variable
            if (BuildConfigVariables.Instance.GetVariableAsBool("valbezo.downloader.gartaro.dorlato.enabled") == false)
            {
                sURLKey = "valbezo.downloader.gartaro.base.url";
            }
            else
            {
                sURLKey = "valbezo.downloader.gartaro.dorlato.base.url";
            }
            
            string baseUrl = BuildConfigVariables.Instance.GetVariable(sURLKey);
			if (String.IsNullOrEmpty(baseUrl))
			{
                Debug.LogError("[Downloader] Could not use GARTARO downloader because '" + sURLKey + "' is not defined!");
				return null;
			}

            string appkey = BuildConfigVariables.Instance.GetVariable("valbezo.downloader.gartaro.appkey");
			if (String.IsNullOrEmpty(appkey))
			{
                Debug.LogError("[Downloader] Could not use GARTARO downloader because 'valbezo.downloader.gartaro.appkey' is not defined!");
				return null;
			}

            string fileWithVersion = "v" + iAssetBundleVersion + sAssetBundleName;
            url = baseUrl + "/index.php?key=" + appkey + "&file=" + fileWithVersion;

            Debug.Log("[Downloader] Reading asset bundle '" + fileWithVersion + "' from '" + baseUrl + "', version=" + iAssetBundleVersion);

            // The bundle version is also the cache version, so raising it downloads again while
            // the same version is read from the cache.
            _download = WWW.LoadFromCacheOrDownload(url, iAssetBundleVersion);
            return _download;
        }

        /// <summary>
        /// Calls back at once, so Loader restarts loading within this call.
        /// </summary>
        public bool Retry(System.Action completionCallback)
        {
            Caching.CleanCache();
            completionCallback();
            return true;
        }
    }

    /// <summary>
    /// APK Reader
    /// </summary>
    public class LoaderApkReader : ILoaderDriver
    {
        private WWW _download;

        public WWW LoadAssetBundle(string sAssetBundleName, int iAssetBundleVersion)
        {
            // A jar:file URL reads a file inside the APK. The bundle must be packaged under
            // assets/.
            string url = "jar:file://" + Application.dataPath + "!/assets/" + sAssetBundleName;
            _download = WWW.LoadFromCacheOrDownload(url, iAssetBundleVersion);
            return _download;
        }

        /// <summary>
        /// Returning false makes Loader show the cannot-retry label.
        /// </summary>
        public bool Retry(System.Action completionCallback)
        {
            // Do not try again. Can't work.
            return false;
        }
    }

    /// <summary>
    /// Finds the asset bundle in the Make/Android/Project/Authoring/DownloadableAssets folder
    /// Or from a given URL.
    /// </summary>
    public class LoaderDefault : ILoaderDriver
    {
        private WWW _download;

        public WWW LoadAssetBundle(string sAssetBundleName, int iAssetBundleVersion)
        {
            string url;

            // Get base url
            string baseUrl = BuildConfigVariables.Instance.GetVariable("valbezo.downloader.simple.base.url");

            // Only the editor gets a fallback base url when the config value is empty.
            if (String.IsNullOrEmpty(baseUrl))
            {
                // In the editor, read from the local DownloadableAssets folder
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    baseUrl = "file://" + Application.dataPath + "/../../Make/Android/Project/Authoring/DownloadableAssets/";
                }
            }

            url = baseUrl + "/" + sAssetBundleName;

            Debug.Log("[Downloader] Reading asset bundle from '" + url + "', version=" + iAssetBundleVersion);

            _download = WWW.LoadFromCacheOrDownload(url, iAssetBundleVersion);
            return _download;
        }

        public bool Retry(System.Action completionCallback)
        {
            Caching.CleanCache();
            completionCallback();
            return true;
        }
    }
	
	/// <summary>
	/// Download from Google Play
	/// </summary>
	public class LoaderGooglePlay : ILoaderDriver
	{
        private WWW _download;
		private Action _resumeCallback = null;
		
        /// <summary>
        /// Asks the Java plugin singleton for the local path of the expansion file, then loads that
        /// path as a bundle.
        /// </summary>
        public WWW LoadAssetBundle(string sAssetBundleName, int iAssetBundleVersion)
        {
			/*
			 * Get an instance of the plugin
			 */
			
			AndroidJavaObject activity;
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.valbezo.google.downloader.GoogleDownloaderPlugin"))
			{ 
				activity = plugin.CallStatic<AndroidJavaObject>("instance");
			}
			
			/*
			 * Get the local path to the expansion file
			 */
			
			string bundleFile = activity.Call<string>("getLocalPathToExpansionFile", sAssetBundleName);
			// Releases the Java reference once the path has been read.
			activity.Dispose();

			/*
			 * Load it as a normal asset bundle
      		 */

			uint crcUInt = 0;
		
			Debug.Log("Reading asset bundle from " + bundleFile);

            // A non-zero CRC makes Unity check the loaded bundle against it.
            if (crcUInt != 0)
            {
                _download = WWW.LoadFromCacheOrDownload(bundleFile, iAssetBundleVersion, crcUInt);
            }
            else
            {
                Debug.LogWarning("Downloader: no CRC defined. Cannot check the asset bundle.");

                _download = WWW.LoadFromCacheOrDownload(bundleFile, iAssetBundleVersion);
            }
            return _download;
        }

        /// <summary>
        /// The download is redone by the plugin outside the game. The callback is kept and runs
        /// when the game resumes. Returns true so the popup hides.
        /// </summary>
        public bool Retry(System.Action completionCallback)
        {
			_resumeCallback = completionCallback;
			
            Caching.CleanCache();

			AndroidJavaObject activity;
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.valbezo.google.downloader.GoogleDownloaderPlugin"))
			{ 
				activity = plugin.CallStatic<AndroidJavaObject>("instance");
			}
			activity.Call("retryDownload");
			activity.Dispose();
				
            return true;
        }
		
		public void OnApplicationPause(bool bPause)
		{
            if (!bPause && _resumeCallback != null)
            {
                _resumeCallback();
                // Cleared after the call so each retry resumes loading only once.
                _resumeCallback = null;
            }
		}
	}	
}
