/*
 * Empty MonoBehaviour marked ExecuteInEditMode; it holds no fields or behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ReadOnlyCheck : MonoBehaviour {

}
