/*
 * On Awake, instantiates each listed prefab as a child of this object, skipping empty list
 * entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabInstantiator : MonoBehaviour
{
	[SerializeField]
	List<GameObject>	prefabs		= new List<GameObject>();
	
	void Awake()
	{
		foreach (var prefab in prefabs)
		{
			if (prefab == null) continue;

			var go = Instantiate(prefab) as GameObject;
			go.transform.parent	= transform;
		}
	}
}
