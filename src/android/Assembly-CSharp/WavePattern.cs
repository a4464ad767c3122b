/*
 * Serializable data for an ordered list of waves. Each entry pairs a WaveTemplate with loot
 * override settings and with the condition and timer for moving on to the next wave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WaveConstructor
{
    public WaveTemplate template;
    public Wave.ELootOverrideType OverrideLootMethod;
    public CratePattern OverridenLootPattern;
    public float OverridenLootChance;
    public Wave.ENextWaveCondition nextWaveCondition;
    public float waveTimer;
}

public class WavePattern : ScriptableObject
{
    public List<WaveConstructor> waveList = new List<WaveConstructor>();
}
