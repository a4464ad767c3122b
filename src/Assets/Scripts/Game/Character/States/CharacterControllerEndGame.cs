/*
 * Runs each character's end-of-mission animation and, after the player uses a continue, plays a
 * rescue animation and later restores the controller that was active before. The manager sets
 * `victory` and `TypeOfPreviousController` before switching here, and `OnEnable` reads them to
 * choose the first clip. The continue events are subscribed only while this controller is enabled.
 * Their order matters: the first swaps the clip, and the second starts a random delay whose end
 * hands control back.
 */
using UnityEngine;
using System;

/// <summary>
/// State managing what happen when the player lose. The soldier try to rescue the other soldier
/// </summary>
public class CharacterControllerEndGame : AbstractCharacterController
{
    private System.Type _typeOfPreviousController;
    public System.Type TypeOfPreviousController
    {
        get { return _typeOfPreviousController; }
        set { _typeOfPreviousController = value; }
    }

    string _currentAnimationName = string.Empty;

    //manage random delay
    private bool _inRandomDelay;
    private float _randomDelayTimeAccu;
    private float _randomDelayTime = 5;

    public bool victory;

    void OnEnable()
    {
        WaveManager.ContinueHasBeenUsedEvent += new WaveManager.ContinueHasBeenUsed(ContinueHasBeenUsed);
        WaveManager.ContinueHasBeenUsedAndFreezeDelayHavePassedEvent += new WaveManager.ContinueHasBeenUsed(ContinueHasBeenUsedAndFreezeDelayHavePassedEvent);
        _inRandomDelay = false;
        _randomDelayTimeAccu = 0;

        if (victory)
        {
            _currentAnimationName = character.endGameProperties.DefeatAnimationName;
        }
        else
        {
            _currentAnimationName = character.endGameProperties.VictoryAnimationName;
        }
        // A 0.1-second cross-fade smooths the move from whatever clip the previous controller was
        // playing.
        character.Child.animation.CrossFade(_currentAnimationName, 0.1f);
    }

    void OnDisable()
    {
        WaveManager.ContinueHasBeenUsedEvent -= new WaveManager.ContinueHasBeenUsed(ContinueHasBeenUsed);
        WaveManager.ContinueHasBeenUsedAndFreezeDelayHavePassedEvent -= new WaveManager.ContinueHasBeenUsed(ContinueHasBeenUsedAndFreezeDelayHavePassedEvent);
    }

    void Update()
    {
        if (InGameScene.Paused)
        {
            return;
        }

        // Once the delay reaches its random length, control returns to the stored type. If that
        // type is null, the manager is left with no active controller.
        if (_inRandomDelay)
        {
            _randomDelayTimeAccu += Time.deltaTime;
            if (_randomDelayTimeAccu >= _randomDelayTime)
            {
                _inRandomDelay = false;
                _randomDelayTimeAccu = 0;
                character.controller.SetNextController(TypeOfPreviousController);
            }
        }

        // Restarts the current clip whenever nothing is playing, so a non-looping clip keeps
        // repeating.
        if (character.Child.animation.isPlaying == false)
        {
            character.Child.animation.Play(_currentAnimationName);
        }

    }

    void ContinueHasBeenUsed()
    {
        _currentAnimationName = character.endGameProperties.RescueTeamAnimationName;
        character.Child.animation.CrossFade(_currentAnimationName,0.1f);
    }

    /// <summary>
    /// Draws a delay between 0 and the shoot cooldown (inclusive float range), so characters resume
    /// at different times instead of all on the same frame.
    /// </summary>
    void ContinueHasBeenUsedAndFreezeDelayHavePassedEvent()
    {
        _inRandomDelay = true;
        _randomDelayTime = UnityEngine.Random.Range(0f, character.shootProperties.ShootCooldown);
    }

    /// <summary>
    /// Acts only while this controller is enabled, so a disabled end-game component does not touch
    /// clip speeds.
    /// </summary>
    public override void SpecificOnPause()
    {
        if (enabled == true && character != null && character.Child != null)
        {
            character.Child.animation[_currentAnimationName].speed = 0;
        }
    }

    public override void SpecificOnResume()
    {
        if (enabled == true && character != null && character.Child != null)
        {
            character.Child.animation[_currentAnimationName].speed = 1;
        }
    }
}
