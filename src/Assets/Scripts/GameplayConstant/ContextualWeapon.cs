/*
 * Component whose only member, Start, has an empty body.
 */
using UnityEngine;

public class ContextualWeapon : MonoBehaviour {

    void Start () {

	}
}
