using UnityEngine;

public class MainLight : MonoBehaviour
{
	static InGameScene.InGameSceneAccessor _accessor = null;

	/// <summary>
	/// Clearing the static accessor makes Instance return null once this light is gone.
	/// </summary>
	void OnDestroy()
	{
		_accessor.DismissAccessor();
		_accessor = null;
	}

	/// <summary>
	/// Null before any MainLight has run Awake and after it is destroyed.
	/// </summary>
	public static MainLight Instance { get { return _accessor == null ? null : _accessor.InGameSceneInstance.MainLightInstance; } }

	void Awake()
	{
		//renvoi null si reload de la scene. 'cad pas reload de la manche
		_accessor = InGameScene.GetInGameSceneAccessor();

		_accessor.InGameSceneInstance.MainLightInstance = this;
	}
}
