/*
 * Asset data for one wave: character class, time between units, total units and units per rank.
 */
using UnityEngine;

public class WaveTemplate : ScriptableObject
{
    public Character.ECharacterClass characterClass;
    public float timeBetween = 0.5f;
    public int totalNumberOfUnits = 10;
    public int numberOfCharInARank = 3;
}
