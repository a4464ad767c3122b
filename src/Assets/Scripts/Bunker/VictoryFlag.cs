/*
 * Shows and animates one of two flag objects when a mission ends in victory. Awake subscribes to
 * the mission-finished and scene-exit events, and the exit handler removes both subscriptions.
 */
using UnityEngine;

public class VictoryFlag : MonoBehaviour
{
    [SerializeField]
    private GameObject _russianFlag = null;

    [SerializeField]
    private GameObject _normalFlag = null;
	
    void Awake()
    {
        WaveManager.MissionHasFinishedEvent += MissionHasFinishedEvent;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
    }

    private void OnStartExitScene()
    {
        WaveManager.MissionHasFinishedEvent -= MissionHasFinishedEvent;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    void MissionHasFinishedEvent(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        if (bVictory)
        {
            // The alternate flag is used only when the build-config variable is "true", the
            // current language is Russian and the object is assigned; otherwise the normal flag
            // plays if assigned. A defeat shows neither.
            if(Valbezo.PlatformBridge.Instance.GetBuildConfigVariable("com.valbezo.russianmapavailable") == "true"
                && LocManager.GetCurrentLanguage() == LocManager.AvailableLanguages.Russian
                && _russianFlag != null)
            {
                _russianFlag.SetActive(true);
                _russianFlag.GetComponent<Animation>().Play();
            }
            else if(_normalFlag != null)
            {
                _normalFlag.SetActive(true);
                _normalFlag.GetComponent<Animation>().Play();
            }
        }
    }
}
