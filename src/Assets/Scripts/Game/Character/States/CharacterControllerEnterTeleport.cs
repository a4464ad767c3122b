/*
 * Plays a teleport-entry clip and, once it stops playing, moves the walking controller straight to
 * the end of its spline and switches to the leave-teleport controller. Update checks the clip
 * every unpaused frame. Pause and resume change the clip's speed only while it is playing.
 */
using UnityEngine;

/// <summary>
/// Doc manip : http://wiki.unity3d.com/index.php/Animation_Functions
/// </summary>
public class CharacterControllerEnterTeleport : AbstractCharacterController
{
    public System.Type previousState;
    public string animationName = "Resist_Bullet01";

    void OnEnable()
    {
        character.Child.animation.CrossFade(animationName, 0.2f);
    }

    void Update()
    {
        if (InGameScene.Paused)
        {
            return;
        }

        if (!character.Child.animation.IsPlaying(animationName))
        {
            // The walking position must be moved before the switch, so the exit animation happens
            // at the spline end.
            character.GetComponent<CharacterControllerWalking>().GoDirectlyToEndSpline();
            character.controller.SetNextController<CharacterControllerLeaveTeleport>();
        }
    }

    public override void SpecificOnPause()
    {
        if (character.Child.animation.IsPlaying(animationName) && animationName != null)
        {
            character.Child.animation[animationName].speed = 0;
        }
    }

    public override void SpecificOnResume()
    {
        if (character.Child.animation.IsPlaying(animationName) && animationName != null)
        {
            character.Child.animation[animationName].speed = 1;
        }
    }
}
