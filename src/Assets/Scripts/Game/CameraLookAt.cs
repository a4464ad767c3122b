/*
 * Stores the main camera in a public field at start; Update does nothing.
 */
using UnityEngine;

public class CameraLookAt : MonoBehaviour
{
	public Camera _camera;
	
	void Start()
	{
		_camera = Camera.main;
	}
	
	void Update()
	{
	}
}
