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
        delay = Time.realtimeSinceStartup;
    }

    float delay;

    void Update()
    {
        if (InGameScene.Paused)
        {
            return;
        }

        if (Time.realtimeSinceStartup - delay > 3.0f)
        {
            character.Kill(DamageProperties.buildingDamages);
        }
    }
}
