/*
 * Zone where a character grabs a spot on entry without any prior reservation and gives it back on
 * leaving or dying. The spot index and zone are stored in noStopShootSpot and noStopShootZone, not
 * in shootSpot, so the base death handler never touches them. Entering subscribes the class's own
 * death handler, which calls CharacterLeaveTheShootZone. When the zone is selected in the editor,
 * the gizmo links it to the start of the next path.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(EditablePointArray))]
public class NoStopShootZone : DestinationZone
{
    [SerializeField]
    ValbezoPath _nextPath;

    public ValbezoPath nextPath
    {
        get { return _nextPath; }
    }

    /// <summary>
    /// Checks the raw free count rather than AvailablePositionCount, so reservations made by other
    /// zones' callers do not block entry here.
    /// </summary>
    public Vector3 CharacterEntersTheShootZone(GameObject character)
    {
        if (_availableShootSpots.Count > 0)
        {
            Character ch = character.GetComponent<Character>();
            ch.SomethingHappenToThisCharacter += this.SomethingHappenedToACharacterInTheNoStopShootZone;
            return BlockAnEmptyPosition(character);
        }
        else
            Debug.LogError("There is no available position in this shoot zone!");
        // On failure the caller gets the world origin, not a spot position.
        return Vector3.zero;
    }

    public void CharacterLeaveTheShootZone(GameObject character)
    {
        Character ch = character.GetComponent<Character>();
        ch.SomethingHappenToThisCharacter -= this.SomethingHappenedToACharacterInTheNoStopShootZone;
        ch.Covered = false;
        // Precondition: the character entered this zone; a stored index of -1 would fail when
        // indexing m_shootSpots.
        int shootSpot = ch.shootProperties.noStopShootSpot;
        m_shootSpots[shootSpot].character = null;
        ch.shootProperties.noStopShootSpot = -1;
        ch.shootProperties.noStopShootZone = null;
        _availableShootSpots.Add(shootSpot);
    }

    // The spot taken here is the noStopShootSpot, not the shootSpot the base handler frees.
    private void SomethingHappenedToACharacterInTheNoStopShootZone(GameObject character, Character.ECharacterEventType eEventType)
    {
        if (eEventType == Character.ECharacterEventType.E_CHARACTER_EVENT_DIED)
            CharacterLeaveTheShootZone(character);
    }

    /// <summary>
    /// Hides the base BlockAnEmptyPosition inside this class and records the spot in the no-stop
    /// fields instead of shootSpot.
    /// </summary>
    private Vector3 BlockAnEmptyPosition(GameObject character)
    {
        IEnumerator<int> first = _availableShootSpots.GetEnumerator();
        first.MoveNext();
        int index = first.Current;
        Character ch = character.GetComponent<Character>();
        ch.shootProperties.noStopShootSpot = index;
        ch.shootProperties.noStopShootZone = this;
        _availableShootSpots.Remove(index);
        ShootSpot shootSpot = m_shootSpots[index];
        m_shootSpots[index].character = character;
        return shootSpot.position;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "NoStopShootZone.png", false);
    }

    void OnDrawGizmosSelected()
    {
        if (_nextPath != null)
        {
            // The spline position is local to the path, so the path's transform position is added
            // to get its world start point.
            BaseSpline.SplineIterator spline1 = _nextPath.Spline.GetIterator();
            spline1.Reset();
            Vector3 pos = spline1.GetPosition() + _nextPath.transform.position;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(transform.position, pos);
            Gizmos.color = Color.red;
            Gizmos.DrawCube(pos, Vector3.one);
        }
    }
}
