/*
 * Drives asynchronous scene changes behind a persistent loading screen and, on entering a game
 * level, strips or downgrades scene content to match the graphics options. StartLoadingLevel
 * starts the load, shows the loading UI, starts HandleLoading and subscribes OnSceneIsReady to the
 * ready event of the target scene. Update fills the slider from the shared static operation. The
 * UI is hidden by OnSceneIsReady or, while exiting a game scene, by Update. The static
 * _bloadingLevel flag blocks another load until HandleLoading clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;


public class LoadingSceneManager : MonoBehaviour
{
	//For a lot of objects we can use a cache system but here we don't call it so often 
	//so we don't need to optimise it with a cache
	private static AsyncOperation _loadingLevel;
	
	public UILabel		_loadingText;
	public UIRoot		_root;
	public UISlider		_slider;

	private static string[] ATLASTODISABLEINGAME = { "Atlas_Map" , "Atlas_ProfileMenuBFF" };

	//Private :
	private static LoadingSceneManager _instance = null;
	/// <summary>
	/// Set when a load starts and cleared by HandleLoading after it; while set, new load requests
	/// are refused.
	/// </summary>
	private static bool _bloadingLevel = false;
	private static string _sCurLevelName = "MainMenu";
	private static bool _hasLoadedAScene = false;
	public static LoadingSceneManager Instance { get { return _instance; } }
	public static string CurrentLevelName { get { return _sCurLevelName; } private set { _sCurLevelName = value; } }

	[SerializeField]
	private Camera _loadingCam;
	public Camera LoadingCam
	{
		get { return _loadingCam; }
	}
	public GameObject _TreeModelPrefab;
	
	
	/// <summary>
	/// Scans every loaded texture, including ones no scene object uses, and unloads those whose
	/// name equals a listed entry.
	/// </summary>
	private static void UnloadAtlasesInGame()
	{
		Texture[] textures = (Texture[])Resources.FindObjectsOfTypeAll(typeof(Texture));
		for (int i = 0; i < textures.Length; ++i)
		{
			if (textures[i].name == string.Empty)
			{
				continue;
			}
			foreach (string path in ATLASTODISABLEINGAME)
			{
				if (path == textures[i].name)
				{
					UnityEngine.Debug.Log("[Loading] Atlas removed : " + textures[i].name);
					Resources.UnloadAsset(textures[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// The loaded texture is not stored; a null result is only logged.
	/// </summary>
	private static void ReloadAtlases()
	{
		foreach (string path in ATLASTODISABLEINGAME)
		{
			UnityEngine.Debug.Log("[Loading] Atlas reloaded : " + path);
			var returnTexture = Resources.Load(path, typeof(Texture2D));
			
			if (returnTexture == null)
				Debug.LogError("[Loading] error when loading");
			
		}
	}
	
	/// <summary>
	/// Awake must have run on the persistent instance, since the coroutine is started through
	/// Instance.
	/// </summary>
	public static void StartLoadingLevel(string level)
	{
		if (_bloadingLevel)
		{
			UnityEngine.Debug.LogError("[Loading] attempting to load a level during a loading.");
			return;
		}

		// Checked before the name is replaced, so it is the scene being left that gets notified.
		if (CurrentLevelName != "MainMenu")
		{
			//notif a la scene qui va etre unload.
			//(pas en scene menu puisque la scene de jeu est bel et bien une scene "in game scene accessors"
			InGameScene.WillExitInGameScene();
		}

		CurrentLevelName = level;
		_hasLoadedAScene = true;

		_loadingLevel = Application.LoadLevelAsync(level);
		_bloadingLevel = true;

		LoadingSceneManager loadingManager = (LoadingSceneManager)FindObjectOfType(typeof(LoadingSceneManager));
		if (loadingManager)
		{
			NavigationManager.SetActiveState(loadingManager._root.transform, true);
		}
		else
		{
			UnityEngine.Debug.LogError("[Loading] loading screen not present ! ");
		}
		Instance.StartCoroutine(HandleLoading());
		// Game levels report readiness through WaveManager and the menu through MapMenuScreen;
		// OnSceneIsReady removes the same subscription.
		if (CurrentLevelName != "MainMenu") { WaveManager.SceneIsReadyEvent += OnSceneIsReady; } 
		else { MapMenuScreen.SceneIsReady += OnSceneIsReady; }
	}

	/// <summary>
	/// Hides the loading UI either way; the else branch only adds an error when the event arrives
	/// before the load reports done.
	/// </summary>
	private static void OnSceneIsReady()
	{
		if (_loadingLevel.isDone  &&  _loadingLevel.progress >= 1.0f)
		{
			NavigationManager.SetActiveState(_instance._root.transform, false);
			UnityEngine.Debug.Log("[Loading] disable loading prefab in game");
		}
		else
		{
			//d'apres mes tests, je n'ai jamais vu cette erreur s'afficher.
			NavigationManager.SetActiveState(_instance._root.transform, false);

			UnityEngine.Debug.LogError("[Loading] OnSceneIsReady is called too early !!");		
		}

		// Unsubscribing keeps a later load from running this handler twice; in game levels the
		// downgrade runs before play is unpaused.
		if (CurrentLevelName != "MainMenu") { WaveManager.SceneIsReadyEvent -= OnSceneIsReady; TreatLowConfig();	InGameScene.Paused = false;}
		else { MapMenuScreen.SceneIsReady -= OnSceneIsReady; ValbezoGame.CheckMusicVolume(); }
	}

	/// <summary>
	/// Removes scene objects by name substring and lowers quality settings for each disabled
	/// option. Destroy is deferred to the end of the frame, so the later searches in this method
	/// still find those objects. Expects an active Terrain.
	/// </summary>
	private static void TreatLowConfig()
	{
		//OPTIM Time
		Stopwatch stopWatch = Stopwatch.StartNew();


		if (!GraphConfigManagementBFF.WaterActivated)
		{
			//BCK_River && BCK_Lake && PRO_Boat && _Foam

			foreach (MeshRenderer r in FindObjectsOfType(typeof(MeshRenderer)))
			{
				if (r.name.Contains("BCK_River") || r.name.Contains("BCK_Lake") || r.name.Contains("PRO_Boat") || r.name.Contains("_Foam"))
				{
					Debug.Log("[Optim] Removed"+r.name);
					Destroy(r.gameObject);
				}
			}
		}

		if (!GraphConfigManagementBFF.GrassActivated)
		{
			foreach (MeshRenderer r in FindObjectsOfType(typeof(MeshRenderer)))
			{
				if (r.name.Contains("GrassLong"))
				{
					Destroy(r.gameObject);
				}
			}
		}
		if (!GraphConfigManagementBFF.SpriteShadowActivated)
		{
			foreach (MeshRenderer r in FindObjectsOfType(typeof(MeshRenderer)))
			{
				if (r.name.Contains("ShadowPoint"))
				{
					Destroy(r.gameObject);
				}
			}
		}
		foreach (Light light in FindObjectsOfType(typeof(Light)))
		{
			// Without high-definition lighting, only lights with a MainLight component keep their
			// object, with shadows turned off, and every light is limited to the listed layers.
			if(!GraphConfigManagementBFF.LightHighDef){
				//optimisation : enlevé les lumières secondaires : (autres que les principales, sinon le pataud est tout noir !
				if(light.GetComponent<MainLight>()==null){
					
					Destroy(light.gameObject);
				}else{
					//optimisation : désactiver les ombres projetées, projecteur plus flou
					light.shadows = LightShadows.None;
				}
				light.cullingMask = 1 << LayerMask.NameToLayer("Default")
							| 1 << LayerMask.NameToLayer("Hittable")
							| 1 << LayerMask.NameToLayer("Collectible")
							| 1 << LayerMask.NameToLayer("StaticGameplayObject")
							| 1 << LayerMask.NameToLayer("Terrain")
							| 1 << LayerMask.NameToLayer("Building")
							| 1 << LayerMask.NameToLayer("Cover");
			}
		}
		
		Object[] ObjMainLight = FindObjectsOfType(typeof(MainLight));
		if (ObjMainLight.Length != 1)
		{
			Debug.LogError("[Scene] MainLight are not properly set !!");
		}
		
		//Optim Terrain Vue loin
		if (!GraphConfigManagementBFF.TerrainHighDef)
		{
			// Raises the pixel error to at least 50 and caps the base map distance at 100: 5 and
			// 1000 become 50 and 100.
			Terrain.activeTerrain.heightmapPixelError =    Mathf.Max(50, Terrain.activeTerrain.heightmapPixelError);
			Terrain.activeTerrain.basemapDistance = Mathf.Min(100, Terrain.activeTerrain.basemapDistance);
			QualitySettings.softVegetation = false;

			//Supprime les particules rouges en limite de terrain.
			foreach (ParticleSystem particle in FindObjectsOfType(typeof(ParticleSystem)))
			{
				if (particle.name.Contains("BCK_Smoke"))
				{
					Destroy(particle.gameObject);
				}
			}
			
		}
		else
		{
			QualitySettings.softVegetation = true;
		}
		
		if(!GraphConfigManagementBFF.FogActivated){
			RenderSettings.fog = false;
		}
		
		if(!GraphConfigManagementBFF.NativeCamera){
			Debug.Log("[GraphConfig] Set Native Camera");
				ConfigureCameraRenderTexture();
		}
		QualitySettings.blendWeights = BlendWeights.OneBone;
		//2 = Quarter Resolution | 1 = half res | 0 = native
		if(!GraphConfigManagementBFF.NativeTextureRes){
			QualitySettings.masterTextureLimit = 2;
			Debug.Log("[Optim] Texture Reduced : " + QualitySettings.masterTextureLimit);
		} else {
			QualitySettings.masterTextureLimit = 1;
		}
		
		Debug.Log("[GraphConfig] masterTextureLimit " + QualitySettings.masterTextureLimit);

		Debug.Log("[Tree] Trees Count : " + Terrain.activeTerrain.terrainData.treeInstances.Length);
		stopWatch.Stop();
		Debug.Log("[GraphConfig] TreatLowConfig total time : " + stopWatch.ElapsedMilliseconds);
	}

	/// <summary>
	/// Renders the gameplay camera into the serialized texture and spawns the display prefab,
	/// widening its mesh by the HUD camera aspect, about (1.78, 1, 1) for 16:9. Expects a UIRoot
	/// with a child camera whenever a CameraController exists.
	/// </summary>
	private static void ConfigureCameraRenderTexture()
	{
		CameraController cameraController = (CameraController)FindObjectOfType(typeof(CameraController));
		if (cameraController)
		{
			UIRoot uiRoot = (UIRoot)FindObjectOfType(typeof(UIRoot));
			Camera hudcam = uiRoot.GetComponentInChildren<Camera>();
			float ratioCam = hudcam.aspect;
			Camera cam = cameraController.GetComponent<Camera>();
			
			cam.targetTexture = Instance._RenderTextForCam;
			
			GameObject prefabGO = (GameObject)GameObject.Instantiate(Instance._PrefabPlaneAndCam);
			
			MeshRenderer trueFaceMeshRenderer = prefabGO.GetComponentInChildren<MeshRenderer>();
			trueFaceMeshRenderer.transform.localScale = new Vector3(ratioCam, 1.0f, 1.0f);
	
		}
	}

	/// <summary>
	/// Resumes once the load completes; only then is _bloadingLevel cleared. For the menu it first
	/// reports the game scene exit and notifies the interstitial manager.
	/// </summary>
	private static IEnumerator HandleLoading()
	{
		yield return _loadingLevel;

		if (CurrentLevelName == "MainMenu")
		{
			//, il est notifie apres avoir fait le showLoading() dans MapScreenMenuUI.Instance
			InGameScene.HasExitedInGameScene();

			InterstitialManager.Instance.BackFromInGame();
		}
		_bloadingLevel = false;
	}
	
	
	/// <summary>
	/// A second instance only logs an error and then replaces the static reference; the object
	/// survives scene loads and starts with its UI hidden.
	/// </summary>
	void Awake()
	{
		if(_instance != null)
			Debug.LogError("[LoadingSceneManager] LoadingSceneManager obj Should be unique."); 
		_instance = this;
		DontDestroyOnLoad(gameObject);
		_root.gameObject.SetActive(false);
	}
	
	[SerializeField]
	private GameObject _PrefabPlaneAndCam;
	[SerializeField]
	private RenderTexture _RenderTextForCam;
	
	// Update is called once per frame
	void Update()
	{
		if (_bloadingLevel)
		{
			if (_slider)
			{
				_slider.sliderValue = Mathf.Clamp01(_loadingLevel.progress);
			}
			// While exiting a game scene the UI is hidden here, and the WaveManager handler is
			// removed in case it is still attached; otherwise OnSceneIsReady hides it.
			if(_loadingLevel.isDone && _loadingLevel.progress>=1.0f){
				if(InGameScene.IsExitingInGame)
				{
					UnityEngine.Debug.Log("[Loading] disable loading prefab in menu");
					NavigationManager.SetActiveState(_root.transform, false);

					WaveManager.SceneIsReadyEvent -= OnSceneIsReady;		//pour le cas ou WaveManager n'a pas eu le temps de de-register
				}
				else
				{

					UnityEngine.Debug.Log("[Loading] loading finished, waiting for event");
					//c'est l'evenement OnSceneIsReady qui desactivera _root.
				}
			}
		}
	}
}
