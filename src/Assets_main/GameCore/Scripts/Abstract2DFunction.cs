using UnityEngine;

/// <summary>
/// A curve y = f(x) drawn in the vertical plane of this transform: the abscissa x runs along the transform's forward
/// axis and the ordinate y along its up axis, both stretched by the transform's scale. A subclass (Parabol2D) gives
/// f and fits the transform between a shooter and its target; projectiles (PowerProjectileParabolic) and the aiming
/// arrow of the lobbing weapons follow it.
/// </summary>
public abstract class Abstract2DFunction : MonoBehaviour
{
	// The last part of the aiming arrow, as a share of its segments, is its head.
	private const float ArrowHeadShare = 0.1f;

	/// <summary>
	/// The point of the curve at abscissa x, in the plane of the function: (x, f(x)).
	/// </summary>
	public abstract Vector2 Get2DPosition(float x);

	/// <summary>
	/// Places and stretches the curve so that a projectile leaves vFrom and falls on vAim; argsControl are the
	/// function's own shape values. Returns the abscissas a projectile walks: (start, hit, end).
	/// </summary>
	public abstract Vector3 InitForProjectile(Vector3 vFrom, Vector3 vAim, params float[] argsControl);

	/// <summary>
	/// The world position of the curve at abscissa x.
	/// </summary>
	public Vector3 GetPosition(float x)
	{
		Vector2 point = Get2DPosition(x);
		return transform.TransformPoint(new Vector3(0f, point.y, point.x));
	}

	/// <summary>
	/// Gives this GameObject the mesh of the aiming arrow: a flat ribbon lying along the curve from abscissa 0 to
	/// endAbscissa, cut in segmentCount segments, width wide, whose last tenth is the head, headWidth wide at its
	/// base and pointed at endAbscissa. The mesh is built in the plane of the function, so it follows the curve
	/// each time InitForProjectile fits it again.
	/// </summary>
	public void CreateArrow01(int segmentCount, float endAbscissa, float width, float headWidth, Material material)
	{
		if (segmentCount < 2)
		{
			Debug.LogWarning("[Abstract2DFunction] An arrow needs 2 segments at least, not " + segmentCount + ".");
			segmentCount = 2;
		}

		int headSegments = Mathf.Max(1, Mathf.RoundToInt(segmentCount * ArrowHeadShare));
		int bodySegments = segmentCount - headSegments;
		float headStart = endAbscissa * bodySegments / segmentCount;

		// Rows of two vertices (left, right) across the ribbon: the body rows, then the head rows from its base.
		int bodyRows = bodySegments + 1;
		int headRows = headSegments + 1;
		Vector3[] vertices = new Vector3[(bodyRows + headRows) * 2];
		Vector3[] normals = new Vector3[vertices.Length];
		Vector2[] uv = new Vector2[vertices.Length];
		for (int row = 0; row < bodyRows + headRows; ++row)
		{
			float abscissa;
			float halfWidth;
			if (row < bodyRows)
			{
				abscissa = endAbscissa * row / segmentCount;
				halfWidth = width * 0.5f;
			}
			else
			{
				float headRatio = (float)(row - bodyRows) / headSegments;
				abscissa = Mathf.Lerp(headStart, endAbscissa, headRatio);
				halfWidth = headWidth * 0.5f * (1f - headRatio);
			}

			Vector2 point = Get2DPosition(abscissa);
			float v = endAbscissa != 0f ? abscissa / endAbscissa : 0f;
			vertices[row * 2] = new Vector3(-halfWidth, point.y, point.x);
			vertices[row * 2 + 1] = new Vector3(halfWidth, point.y, point.x);
			normals[row * 2] = Vector3.up;
			normals[row * 2 + 1] = Vector3.up;
			uv[row * 2] = new Vector2(0f, v);
			uv[row * 2 + 1] = new Vector2(1f, v);
		}

		// Two triangles between each row and the next one, facing up, except between the last body row and the
		// head's base, which lie at the same abscissa.
		int[] triangles = new int[(bodySegments + headSegments) * 6];
		int index = 0;
		for (int row = 0; row < bodyRows + headRows - 1; ++row)
		{
			if (row == bodyRows - 1)
			{
				continue;
			}

			int left = row * 2;
			int right = left + 1;
			int nextLeft = left + 2;
			int nextRight = left + 3;
			triangles[index++] = left;
			triangles[index++] = nextLeft;
			triangles[index++] = nextRight;
			triangles[index++] = left;
			triangles[index++] = nextRight;
			triangles[index++] = right;
		}

		Mesh mesh = new Mesh();
		mesh.name = "Arrow01";
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uv;
		mesh.triangles = triangles;

		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		meshFilter.mesh = mesh;

		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		meshRenderer.material = material;
	}
}
