/*
 * Component that only holds a reference to a bones GameObject.
 */
using UnityEngine;

public class SoldierHitFeedback : MonoBehaviour
{
    public GameObject bones;

}
