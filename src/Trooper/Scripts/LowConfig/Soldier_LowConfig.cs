/*
 * On low graphics settings, strips extra visuals from a soldier at Start: the second mesh, the
 * destruction state, when SoldierSecondMeshActivated is off, and child shadow renderers, when
 * SpriteShadowActivated is off.
 */
using UnityEngine;

public class Soldier_LowConfig : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		//Only one mesh for low config
		if(!GraphConfigManagementBFF.SoldierSecondMeshActivated)
		{
			Character character = GetComponent<Character>();
			if(character)
			{
				GameObject destructionState = character.hitProperties._destructionState;
                // If the destruction state is showing, the healthy state is turned back on first,
                // so the soldier still has a visible mesh.
                if (destructionState.activeInHierarchy)
                {
                    character.hitProperties._healthyState.SetActive(true);
                }
                
				// Destroy is deferred to the end of the frame, so the object is also deactivated
				// to hide it at once.
				destructionState.SetActive(false);
				Destroy(destructionState);
				character.hitProperties._destructionState = null;
			}
		}

		//No shadow for low config
		if(!GraphConfigManagementBFF.SpriteShadowActivated)
		{
			MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer mr in meshRenderers)
			{
				if (mr.name.Contains("ShadowPoint"))
				{
					Destroy(mr.gameObject);
				}
			}
		}
	}	
}
