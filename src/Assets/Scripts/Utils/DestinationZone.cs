/*
 * Base behaviour for zones that hand out fixed spots to characters. In Awake it creates one spot
 * for each point of the sibling EditablePointArray and marks every index free. Capacity works in
 * two stages: ReserveASpot only raises _reservedPosition and subscribes to the character's event.
 * A subclass's CharacterEntersTheDestinationZone later turns that reservation into a concrete
 * index through BlockAnEmptyPosition. On a death event,
 * SomethingHappenedToACharacterInTheShootingZone releases whichever the character held, the
 * reservation or the spot, while Awake and Start raise and lower a static WaveManager counter.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(EditablePointArray))]
public abstract class DestinationZone : MonoBehaviour
{
    public enum EDestinationZoneType
    {
        E_SHOOT_ZONE_TYPE_NONE = 0,
        E_SHOOT_ZONE_TYPE_EASY,
        E_SHOOT_ZONE_TYPE_MEDIUM,
        E_SHOOT_ZONE_TYPE_HARD,
        E_SHOOT_ZONE_TYPE_ENDLESS_HARD
    }

    [SerializeField] EDestinationZoneType _shootZoneType;
    [SerializeField] Character.ECharacterClass _characterClass;

    public EDestinationZoneType ShootZoneType
    {
        get { return _shootZoneType; }
    }

    public Character.ECharacterClass CharacterClass
    {
        get { return _characterClass; }
    }

    protected struct ShootSpot
    {
        public Vector3 position;
        public GameObject character;
    }

    /// <summary>
    /// Indices into m_shootSpots that have no character; a HashSet has no order, so the spot handed
    /// out is whichever index its enumerator yields first.
    /// </summary>
    protected HashSet<int> _availableShootSpots = new HashSet<int>();
    protected ShootSpot[] m_shootSpots;
    /// <summary>
    /// Characters that reserved but have not entered yet; they hold no index, so they are counted
    /// separately from _availableShootSpots.
    /// </summary>
    protected int _reservedPosition = 0;

    public int AvailablePositionCount
    {
        // Example: 4 free indices and 1 reservation give 3, so one more character can reserve than
        // has actually entered.
        get { return _availableShootSpots.Count - _reservedPosition; }
    }

    public int m_DijsktraId = -1;

    void Awake()
    {
        // Paired with the decrement in Start, so the counter includes this zone only between its
        // Awake and its Start.
        ++WaveManager.NbDestinationZoneAndSpawnPointAwakenButNotStarted;

        // Creates an array of all editable points that are children of gameobject
        EditablePointArray array = GetComponent<EditablePointArray>();
        // this value is to false, we don't want do have childObject inside the return array
        array.GameObjectChildren = false;
        // Spot i matches the i-th point; that index is the id kept in _availableShootSpots and in
        // shootProperties.shootSpot.
        m_shootSpots = new ShootSpot[array.Count];

        // make sure the array is fill and add available spot
        int i = 0;
        foreach (Vector3 vertex in array)
        {
            m_shootSpots[i].position = vertex;
            m_shootSpots[i].character = null;
            _availableShootSpots.Add(i);
            ++i;
        }

        // Runs after the spots are built, so subclass hooks can rely on m_shootSpots and the free
        // set.
        ExtraAwake();
    }

    void Start()
    {
        --WaveManager.NbDestinationZoneAndSpawnPointAwakenButNotStarted;

        ExtraStart();
    }

    protected virtual void ExtraAwake()
    {
    }

    protected virtual void ExtraStart()
    {
    }

    public void ReserveASpot(GameObject character)
    {
        // No index is chosen here; the subscription lets a death before entering release the
        // reservation.
        if (AvailablePositionCount > 0)
        {
            _reservedPosition++;
            Character ch = character.GetComponent<Character>();
            ch.SomethingHappenToThisCharacter += this.SomethingHappenedToACharacterInTheShootingZone;
        }
        else
            Debug.LogError("There is no available position in this shoot zone!");
    }

    public void CancelSpotReservation(Character ch)
    {
        // Undoes ReserveASpot, so it should only be called for a character that reserved in this
        // zone.
        _reservedPosition--;
        ch.SomethingHappenToThisCharacter -= this.SomethingHappenedToACharacterInTheShootingZone;
    }

    public virtual Vector3 CharacterEntersTheDestinationZone(GameObject character)
    {
        Debug.Log("CharacterEntersTheDestinationZone");
        return Vector3.zero;
    }

    public void SomethingHappenedToACharacterInTheShootingZone(GameObject character, Character.ECharacterEventType eEventType)
    {
        if (eEventType == Character.ECharacterEventType.ECET_DIE)
        {
            Character ch = character.GetComponent<Character>();
            ch.SomethingHappenToThisCharacter -= this.SomethingHappenedToACharacterInTheShootingZone;
            ch.Covered = false;
            // A shootSpot of -1 means the character died before entering, so it held only a
            // reservation.
            if (ch.shootProperties.shootSpot == -1)
                _reservedPosition--;
            else
            {
                int shootSpot = ch.shootProperties.shootSpot;
                m_shootSpots[shootSpot].character = null;
                _availableShootSpots.Add(shootSpot);
                ch.shootProperties.shootSpot = -1;
            }
        }
    }

    protected Vector3 BlockAnEmptyPosition(GameObject character)
    {
        // Callers must check that the set is not empty, because the first enumerated index is
        // taken without checking the result of MoveNext.
        IEnumerator<int> first = _availableShootSpots.GetEnumerator();
        first.MoveNext();

        int index = first.Current;
        Character ch = character.GetComponent<Character>();
        ch.shootProperties.shootSpot = index;
        _availableShootSpots.Remove(index);
        // The struct is copied before the slot is written, but only its position is read from the
        // copy.
        ShootSpot shootSpot = m_shootSpots[index];
        m_shootSpots[index].character = character;
        return shootSpot.position;
    }
}
