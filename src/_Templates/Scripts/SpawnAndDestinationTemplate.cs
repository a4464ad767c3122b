/*
 * ScriptableObject asset storing two ordered lists: preferred destination zone types and preferred
 * spawn point types.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnAndDestinationTemplate : ScriptableObject
{
    public List<DestinationZone.EDestinationZoneType> preferedDestinationZoneOrder = new List<DestinationZone.EDestinationZoneType>();
    public List<SpawnPoint.ESpawnPointType> preferedSpawnPointOrder = new List<SpawnPoint.ESpawnPointType>();
}
