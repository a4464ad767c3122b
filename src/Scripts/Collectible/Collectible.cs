/*
 * Base for pickups; subclasses decide what Collect does.
 */
using UnityEngine;

public abstract class Collectible : MonoBehaviour {
    public abstract void Collect();
}
