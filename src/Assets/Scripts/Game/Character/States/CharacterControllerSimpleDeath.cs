using UnityEngine;

/// <summary>
/// The character has been killed (Character.SpecificDeath chose animationName): it can no longer be hit, its death
/// is told at once (E_CHARACTER_EVENT_DIED: its spot is freed, a crate may drop, the kill is counted), the death
/// animation plays, and when it is over the character is told really dead (E_CHARACTER_EVENT_REALLY_DIED), upon
/// which its wave forgets it and the WaveManager gives it back to its pool.
/// </summary>
public class CharacterControllerSimpleDeath : AbstractCharacterController
{
    public string animationName = "Death_Bullet";

    private bool _reallyDead;

    void OnEnable()
    {
        _reallyDead = false;
        character.CharacterState = Character.ECharacterState.E_CHARACTER_STATE_DYING;

        // A dead body stops bullets no more; the spawn point enables the collider again when the character comes back.
        if (character.collider != null)
        {
            character.collider.enabled = false;
        }

        if (character.Child != null && character.Child.animation != null)
        {
            character.Child.animation.CrossFade(animationName, 0.1f);
        }

        character.FireCharacterEvent(Character.ECharacterEventType.E_CHARACTER_EVENT_DIED);
    }

    void Update()
    {
        if (InGameScene.Paused || _reallyDead || DeathAnimationIsPlaying)
        {
            return;
        }

        _reallyDead = true;
        character.FireCharacterEvent(Character.ECharacterEventType.E_CHARACTER_EVENT_REALLY_DIED);

        if (gameObject.activeSelf)
        {
            GiveBackToPool();
        }
    }

    private bool DeathAnimationIsPlaying
    {
        get
        {
            return character.Child != null && character.Child.animation != null && character.Child.animation.IsPlaying(animationName);
        }
    }

    // Nobody took the character back when it was told really dead (it was not given out by the WaveManager):
    // it goes back to the pool that made it, if that pool is auto-disposable, and is put away otherwise.
    private void GiveBackToPool()
    {
        character.controller.SetNextController(null);

        AutoDisposablePooledObject pooledObject = GetComponent<AutoDisposablePooledObject>();
        if (pooledObject != null)
        {
            pooledObject.AutoDispose();
        }
        else
        {
            Debug.Log("[CharacterControllerSimpleDeath] " + name + " belongs to no pool: deactivating it.");
            gameObject.SetActive(false);
        }
    }

    public override void SpecificOnPause()
    {
        if (enabled && character != null && character.Child != null && character.Child.animation.IsPlaying(animationName))
        {
            character.Child.animation[animationName].speed = 0;
        }
    }

    public override void SpecificOnResume()
    {
        if (enabled && character != null && character.Child != null && character.Child.animation.IsPlaying(animationName))
        {
            character.Child.animation[animationName].speed = 1;
        }
    }
}
