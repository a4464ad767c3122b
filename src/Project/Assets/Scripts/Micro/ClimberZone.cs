/*
 * When a character enters, this destination zone sets the character's Covered flag from isCover,
 * releases one reservation and blocks a free spot. With no free spot it logs an error and returns
 * the first spot. It registers itself with the WaveManager at start.
 */
using UnityEngine;

public class ClimberZone : DestinationZone 
{
	[SerializeField]
	private bool isCover;

	//Override
	public override Vector3 CharacterEntersTheDestinationZone( GameObject character)
	{
		if(_availableShootSpots.Count > 0)
		{
			Character characterComponent = character.GetComponent<Character>();
			characterComponent.Covered = isCover;
			
			_reservedPosition--;
			return BlockAnEmptyPosition(character);
		} 
		else 
		{
			Debug.LogError ("There is no available position in this shoot zone!");
			return m_shootSpots[0].position;
		}
	}

	protected override void ExtraStart()
	{
		WaveManager waveManager = WaveManager.Instance;
		if (waveManager != null)
			waveManager.registerADestinationZone(this);
	}

	void OnDrawGizmos(){
		Gizmos.DrawIcon (transform.position, "ClimberDest.jpg", false);
	}
}
