/*
 * Each frame, turns the object to face the camera controller, if one exists.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
	void Update()
	{
		if (CameraController.Instance != null)
		{
			transform.LookAt(CameraController.Instance.transform.position);
		}
	}
}
