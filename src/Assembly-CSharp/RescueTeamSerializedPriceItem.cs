/*
 * Price entry for the in-game rescue team. While it is enabled, it listens for the wave manager's
 * rescue-team-finished event and hides itself when that event fires. _listeningEvent guards
 * against subscribing twice. Clicking the extra buy button ends the rescue team HUD, hides the
 * entry, uses the consumable and continues the wave. Exiting the scene removes both subscriptions.
 */
using UnityEngine;

using Valbezo;

public class RescueTeamSerializedPriceItem : SerializedPriceEntry
{
    public RescueTeamSerializedPriceItem()
    {
    }

    /// <summary>
    /// Subscribed once per object and removed in OnStartExitScene.
    /// </summary>
    private void    Awake() {
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
    }

    private void    OnEnable()
    {
        if (!_listeningEvent)
            WaveManager.RescueTeamHasFinishedEvent += HandleRescueTeamHasFinishedEvent;
        else
            Debug.LogError("[RescueTeamSerializedPriceItem] already listening event! This should not happen!");
        _listeningEvent = true;
    }

    private void    OnDisable()
    {
        if (_listeningEvent)
            WaveManager.RescueTeamHasFinishedEvent -= HandleRescueTeamHasFinishedEvent;
        _listeningEvent = false;
    }

    private void    OnStartExitScene() {
        if (_listeningEvent)
            WaveManager.RescueTeamHasFinishedEvent -= HandleRescueTeamHasFinishedEvent;
        _listeningEvent = false;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }
    
    protected override void ExtraBuyButtonClick()
    {
        CallRescueTeam();
    }

    private void    OnTryToBuyRescueTeam()
    {
        if (NotificationsManager.DisplayingPopup)
            return;
        // Forwards to any OnBuyButtonClick method on this GameObject's components, unless a
        // notification popup is showing.
        SendMessage("OnBuyButtonClick");
    }

    private void    HandleRescueTeamHasFinishedEvent(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        if (HUDInGameBFFControl.Instance != null)
            HUDInGameBFFControl.Instance.EndRescueTeam();
        gameObject.SetActive(false);
    }

    private void    CallRescueTeam() {
        // Unsubscribed before SetActive(false), which then runs OnDisable. Its second removal is a
        // no-op, because removing a delegate that is not attached does nothing.
        WaveManager.RescueTeamHasFinishedEvent -= HandleRescueTeamHasFinishedEvent;
        
        HUDInGameBFFControl.Instance.EndRescueTeam();
        gameObject.SetActive(false);
        
        ShopItem    item = EntryAsItem;
        // WaveManager.Instance.Continue runs whether or not the consumable was used; only the log
        // line differs.
        if (item != null && item.UseConsumable())
        {
            Debug.Log("[RescueTeam] Calling rescue team.");
            WaveManager.Instance.Continue();
        }
        else
        {
            Debug.LogError("[RescueTeam] Not able to use rescue team consumable! Calling rescue team anyway! Is shop item null? " + (item == null));
            WaveManager.Instance.Continue();
        }
    }

    private bool    _listeningEvent = false;

}
