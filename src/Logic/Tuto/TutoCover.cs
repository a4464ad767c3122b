/*
 * Runs the cover tutorial as a chain of timed and callback steps. When the scene is ready, it
 * takes a trooper from the pool, puts it in shooting mode at the shoot zone nearest a configured
 * position, and makes it take no damage. Next it dims the scene around that trooper and its cover,
 * moves the camera there, and shows a popup and then narrative text. Last it removes the dimming,
 * stores a completion flag and hands over to the next wave or tutorial.
 */
using System.Collections.Generic;
using Valbezo.Game;
using UnityEngine;


public class TutoCover : TutoManager {
    private Character _theCharacter;

    [SerializeField] private PopupTuto _popupTutoCover;
    /// <summary>
    /// The trooper is placed here, and the nearest shoot zone to this point becomes its shooting
    /// zone.
    /// </summary>
    [SerializeField] private Vector3 _characterPosition = new Vector3(76f, 0.3f, -14.5f);
    [SerializeField] private Vector3 _moveToRelativeToCharacter = new Vector3(0f, 0f, 0f);
    [SerializeField] private float _timeBeforeCoverPopup = 5f;
    [SerializeField] private NarrativeTextInfo _narrativeTextCover = new NarrativeTextInfo();
    [SerializeField] private float _highlightedZoneSize = 20f;
    [SerializeField] private float _timeBeforeRemovingHighlight = 3f;
    [SerializeField] private float _timeBeforeLaunchingFirstWave = 3f;

    public override bool MissionIsNotLoosable { get { return false; } }
    public override bool MissionIsATuto { get { return false; } }

    protected override void ExtraStart() {
       WaveManager.SceneIsReadyEvent += SceneIsReady;
       // The downlight component added here is what MoveToCharacter and RemoveHighlight fetch from
       // the camera later.
       CameraController.Instance.gameObject.AddComponent<SceneDownlight>();
    }

    private void SceneIsReady() {
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        _theCharacter = WaveManager.Instance.GetACharacter(Character.ECharacterType.E_CHAR_TYPE_TROOPER).GetComponent<Character>();
        _theCharacter.transform.position = _characterPosition;
        _theCharacter.controller.GetController<CharacterControllerShooting>().InitForTuto(CoverFeedback.FindClosestShootZone(_characterPosition));
        _theCharacter.controller.SetNextController<CharacterControllerShooting>();

        // The trooper takes no damage until DisplayCoverPopup runs, which is after the camera has
        // reached it.
        _theCharacter.takesDamage = false;
       Wait(_timeBeforeCoverPopup, MoveToCharacter);
    }

    private void MoveToCharacter() {
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = true;
        SceneDownlight sceneDownlight = CameraController.Instance.GetComponent<SceneDownlight>();
        sceneDownlight.AddHighlighted(_theCharacter.gameObject);
        SceneDownlight.Pastille pastille = sceneDownlight.AddPastille();
        // The pastille follows the trooper's world transform, scaled evenly by
        // _highlightedZoneSize.
        pastille.transform = _theCharacter.transform.localToWorldMatrix * Matrix4x4.Scale(_highlightedZoneSize * Vector3.one);
        // Highlights the cover feedbacks of the trooper's destination shoot zone, and makes their
        // outline objects ignored.
        foreach (CoverFeedback coverFeedback in (_theCharacter.shootProperties.shootZoneDestination as ShootZone).CoverFeedbacks) {
            sceneDownlight.AddHighlighted(coverFeedback.gameObject);
            sceneDownlight.AddIgnored(coverFeedback.LocalOutlineObject);
        }

        // The popup appears only when the 0.5 camera move finishes, through the callback.
        CameraController.Instance.MoveTo(_characterPosition + _moveToRelativeToCharacter, 0.5f, DisplayCoverPopup);
    }

    private void DisplayCoverPopup()
    {
        DisplayPopup(_popupTutoCover, DisplayNarrativeCover);
        _theCharacter.takesDamage = true;
    }

    private void DisplayNarrativeCover()
    {
        DisplayNarrativeText(_narrativeTextCover, "_narrativeTextCover");
        Wait(_timeBeforeRemovingHighlight, RemoveHighlight);
    }

    private void RemoveHighlight() {
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = false;
        Wait(_timeBeforeLaunchingFirstWave, FinishTuto);
    }

    private void FinishTuto() {
        // The completion flag is stored and synchronized before the next wave or tutorial starts.
        UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoCover", true);
        Valbezo.Analytics.instance.LogEvent("tutorialCoverComplete", new Dictionary<string, string>());
        UserSettings.Instance.Synchronize();
        TutoInstantiator.Instance.LaunchWaveOrNextTuto(true);
    }
}
