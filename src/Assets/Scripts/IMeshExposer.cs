using UnityEngine;

/// <summary>
/// A component that keeps the mesh an object was built from, so that SceneDownlight can draw that object highlighted.
/// </summary>
public interface IMeshExposer
{
	Mesh OriginalMesh { get; }
}
