using UnityEngine;

/// <summary>
/// _cameraController is not assigned in this class.
/// </summary>
public abstract class CameraInputController : MonoBehaviour {

	//Ptr on the Camera Manager
	protected CameraController _cameraController;
	
	void Awake()
	{
	}
}
