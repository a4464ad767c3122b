using UnityEngine;

/// <summary>
/// A hen of the scenery: a Hittable the player may shoot for fun (InGameAnalyticsSpy counts the chickens killed).
/// Shot dead, it plays its death FX, if it has one, and leaves the scene. The graphics tiers that go without hens
/// (GraphConfigManagementBFF.CocotteActivated) take it out of the scene from the start.
/// </summary>
public class CocotteController : Hittable
{
    [SerializeField]
    private AbstractFx _deathFx;

    void Start()
    {
        if (!GraphConfigManagementBFF.CocotteActivated)
        {
            gameObject.SetActive(false);
        }
    }

    public override void SpecificDeath(DamageProperties info)
    {
        if (collider != null)
        {
            collider.enabled = false;
        }

        if (_deathFx != null)
        {
            _deathFx.StartFx(fx => gameObject.SetActive(false));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
