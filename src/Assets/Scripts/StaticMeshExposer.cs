using UnityEngine;


/// <summary>
/// Meta class.
/// </summary>
public class StaticMeshExposer : MonoBehaviour, IMeshExposer
{
	/// <summary>
	/// The original mesh.
	/// </summary>
	public Mesh originalMesh;

	/// <summary>
	/// Exposes the serialized mesh through IMeshExposer.
	/// </summary>
	public Mesh OriginalMesh
	{
		get { return originalMesh; }
	}
}
