/*
 * Counts unpaused time from the moment it is enabled and, once more than three seconds have
 * passed, kills the character with building damage. Pause and resume freeze or restart the current
 * shoot animation.
 */
using UnityEngine;

public class CharacterControllerEndClimbing : AbstractCharacterController
{
    public override void SpecificOnPause()
    {
        if (character!=null && character.Child != null)
        {

            character.Child.animation[character.shootProperties.CurrentAnimationName].speed = 0;
        }
    }

    public override void SpecificOnResume()
    {
        if (character != null && character.Child != null)
        {

            character.Child.animation[character.shootProperties.CurrentAnimationName].speed = 1;
        }
    }

    void OnEnable()
    {
        delay = 0;
    }

    float delay;

    void Update()
    {
        if (InGameScene.Paused)
        {
            return;
        }

        delay += Time.deltaTime;
        if (delay > 3.0f)
        {
            character.Kill(DamageProperties.buildingDamages);
        }
    }
}
