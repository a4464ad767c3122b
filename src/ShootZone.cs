/*
 * Standard shoot zone: entering turns the character's reservation into a concrete spot and marks
 * the character covered when the zone is a cover. In Start it registers with WaveManager if one
 * exists. CoverFeedback objects register here, and LaunchCoverFeedback triggers all of them
 * together with a pooled effect placed at the zone.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ShootZone : DestinationZone
{
    [SerializeField]
    bool isCover;

    public bool IsCover
    {
        get { return isCover; }
    }

    private HashSet<CoverFeedback> _coverFeedbacks = new HashSet<CoverFeedback>();

    public HashSet<CoverFeedback> CoverFeedbacks
    {
        // Returns a copy, so callers cannot add to or remove from the zone's own set.
        get { return new HashSet<CoverFeedback>(_coverFeedbacks); }
    }

    public void RegisterCoverFeedback(CoverFeedback feedback)
    {
        _coverFeedbacks.Add(feedback);
    }

    public override Vector3 CharacterEntersTheDestinationZone(GameObject character)
    {
        if (_availableShootSpots.Count > 0)
        {
            Character ch = character.GetComponent<Character>();
            ch.Covered = isCover;
            // Consumes the reservation made by ReserveASpot, since the character now holds a
            // concrete index.
            _reservedPosition--;
            return BlockAnEmptyPosition(character);
        }
        else
        {
            Debug.LogError("There is no available position in this shoot zone!");
            // Falls back to the first spot's position without claiming it or consuming the
            // reservation.
            return m_shootSpots[0].position;
        }
    }

    protected override void ExtraStart()
    {
        WaveManager waveManager = WaveManager.Instance;
        if (waveManager != null)
            waveManager.registerADestinationZone(this);
    }


    public void LaunchCoverFeedback()
    {
        // The pool may return null, in which case only the registered feedbacks run.
        GameObject coverFeedback = CoverFeedbackManager.Instance.GetCoverFeedbackInstance();
        if (coverFeedback != null)
        {
            coverFeedback.transform.position = transform.position;
            // The callback hands the effect instance back through its AutoDisposablePooledObject
            // component.
            coverFeedback.GetComponent<SimpleFx>().StartFx(new Action<GameObject>((GameObject sender) => { 
                sender.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            }));
        }

        foreach (CoverFeedback f in _coverFeedbacks)
        {
            f.LaunchFeedback();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "ShootZone.png", false);
    }
}
