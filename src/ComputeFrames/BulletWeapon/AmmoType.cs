/// <summary>
/// The kind of ammunition a DamageProperties carries. Hittable casts it to the column of
/// StaticGameData.damageRatioPerArmorDamageType (Projectile, Explosive, Incendiary, Melee, Magic) read against the
/// target's armour, so each value keeps its place: there are exactly as many values as columns.
/// </summary>
public enum AmmoType
{
    E_NORMAL,           // ordinary bullets, and the default of a DamageProperties: the Projectile column
    E_PIERCING,         // armour-piercing bullets (rifle, shotgun and machine-gun upgrade): the Explosive column, never weaker than a normal bullet
    E_INCENDIARY,       // napalm and flames, with their own hit and death animations: the Incendiary column
    E_MACHINE_GUN,      // machine-gun bullets, the ones a cover stops (Hittable.CoverRatio): the Melee column
    E_BROKEN_BUILDING   // a collapsing building or path (DamageProperties.buildingDamages): the Magic column, in full whatever the armour
}
