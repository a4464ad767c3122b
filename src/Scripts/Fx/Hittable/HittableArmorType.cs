/// <summary>
/// The armour of a Hittable. Hittable casts it to the row of StaticGameData.damageRatioPerArmorDamageType
/// (Default, No armor, Cheap, Heavy), so each value keeps its place; prefabs store the number.
/// </summary>
public enum HittableArmorType
{
    E_DEFAULT,      // the Default row
    E_INFANTRY,     // the No armor row: a soldier takes every kind of ammunition in full
    E_CHEAP_ARMOR,  // the Cheap row
    E_HEAVY_ARMOR   // the Heavy row
}
