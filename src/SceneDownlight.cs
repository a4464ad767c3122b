/*
 * Camera post-effect that darkens the whole rendered frame, then redraws chosen objects and round
 * "pastille" quads so they show at their original brightness. _ratio slides between 1 and 0.5
 * while enabled, and switching off fades it back to 1 before rendering stops. Pastilles are either
 * steady or held in a dictionary while they fade, and Update advances those fades. OnPostRender
 * draws the darkening quad first, then the pastilles, then the meshes of highlighted objects.
 * Awake builds every mesh, texture and material, and OnDestroy frees them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SceneDownlight : MonoBehaviour
{
	/// <summary>
	/// True while darkening toward the floor of 0.5; false while brightening back to 1.
	/// </summary>
	bool _ratioDown = true;
	/// <summary>
	/// Fraction of brightness kept by the downlight pass: 1 is no change and 0.5 is half.
	/// </summary>
	float _ratio = 1.0f;
	/// <summary>
	/// Change per second, so a full fade from 1 to 0.5 takes one second.
	/// </summary>
	float _ratioSpeed = 0.5f;
	
	private Material _materialDownLight;
	private Material _materialHighLight;
	private Material _materialHighLightWithTexture;
	
	/// <summary>
	/// Objects redrawn brightened; _ignoredObjects takes priority, even for children of a
	/// highlighted object.
	/// </summary>
	private HashSet<GameObject> _highlightedObjects = new HashSet<GameObject>();
	private HashSet<GameObject> _ignoredObjects = new HashSet<GameObject>();
	
	#region Fields for highlitghted pastilles
	class HighlightedUpdateInfo
	{
		public bool fadingIn;
		/// <summary>
		/// Alpha change per second; a fade from 1 down to 0 ends after about 0.67 seconds.
		/// </summary>
		public float speed = 1.5f;
		public float ratio = 1.0f;
		
		/// <summary>
		/// Returns true once ratio leaves the open range (0, 1), telling the caller to stop
		/// tracking this entry.
		/// </summary>
		public bool Update(float dt)
		{
			if(fadingIn)
			{
				ratio += dt * speed;
			}
			else
			{
				ratio -= dt * speed;
			}
			
			if(ratio >= 1.0f || ratio <= 0.0f)
			{
				return true; // end of updates needed
			}
			
			return false;
		}
	}
	
	// all highlighted pastilles will have same texture, we can use the gpu batching
	// Use those pastilles to highlight a specific area in game
	public class Pastille
	{
		/// <summary>
		/// A new Matrix4x4 is all zeros, so a pastille draws collapsed until the caller assigns a
		/// transform.
		/// </summary>
		public Matrix4x4 transform = new Matrix4x4();
	}
	
	private HashSet<Pastille> _highlightedPastilles = new HashSet<Pastille>();
	private Dictionary<Pastille, HighlightedUpdateInfo> _updatingHighlightedPastilles = new Dictionary<Pastille, HighlightedUpdateInfo>();
	
	// we need to draw another mesh
	private Mesh _meshForLitPastille;
	
	// we need a texture for the center of the lit pastille
	private Texture2D _textureForPastille;
	#endregion

	// intern use only
	private Mesh _meshForSkinnedMesh;

	private Color ColorDownLight
	{
		get
		{
			// Alpha carries the ratio; with Blend Zero SrcAlpha the pixel becomes dst * _ratio.
			return new Color(0.0f, 0.0f, 0.0f, _ratio);
		}
	}

	private Color ColorHighLight
	{
		get
		{
			// Alpha is 1/_ratio - 1; with Blend DstColor SrcAlpha and white source the pixel
			// becomes dst * (1 + a) = dst / _ratio. Example: _ratio 0.5 gives a = 1, doubling the
			// darkened pixel back to full brightness; at _ratio 1, a = 0 and nothing changes.
			return new Color(1.0f, 1.0f, 1.0f, 1.0f / _ratio - 1.0f);
		}
	}
	
	private bool _enable;
	public bool Enable
	{
		get
		{
			return _enable;
		}

		set
		{
			// Turning on sets _enable at once, but turning off only reverses the fade; Update
			// clears _enable when _ratio is back at 1.
			_enable = value ? true : _enable;
			_ratioDown = value;
		}
	}
	
	void Awake()
	{
		_meshForSkinnedMesh = new Mesh();

		#region Init Mesh and shader for downlighted part
		_meshForLitPastille = new Mesh();
		// Unit quad in the XZ plane centred on the origin, facing +Y, so a pastille's transform
		// places and scales it.
		_meshForLitPastille.vertices = new Vector3[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f) };
		_meshForLitPastille.normals = new Vector3[] { new Vector3(0, 1, 0), new Vector3(0, 1, 0), new Vector3(0, 1, 0), new Vector3(0, 1, 0) };
		_meshForLitPastille.uv = new Vector2[] { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1) };
		_meshForLitPastille.triangles = new int[] { 3, 1, 0, 2, 1, 3 };

		int pastilleResolution = 32;
		// Applied to the squared distance, so alpha falls with (d / distanceMax)^4.
		float smoothness = 2.0f; // should be superior to 1. Exponential weight of distance on alpha
		_textureForPastille = new Texture2D(pastilleResolution, pastilleResolution, TextureFormat.ARGB32, true);
		Vector2 center = new Vector2(pastilleResolution * 0.5f, pastilleResolution * 0.5f);
		// The radius is 95% of half the texture, 15.2 pixels for 32, so the edge fades to zero
		// slightly inside the border.
		float distanceMax = pastilleResolution * 0.5f * 0.95f;
		float distanceMaxInv = 1.0f / (distanceMax * distanceMax);
		Vector2 currPos = new Vector2();

		for(int i = 0; i < pastilleResolution; ++i)
			for(int j = 0; j < pastilleResolution; ++j)
			{
				currPos.x = i + 0.5f;
				currPos.y = j + 0.5f;
				float dist = (center - currPos).sqrMagnitude;
				// Example: a pixel about 10.75 px from the centre has d²/dmax² = 0.5; squared,
				// that is 0.25, so alpha is 0.75. Corners give negative values and are clamped to
				// 0.
				float alpha = 1.0f - Mathf.Pow(dist * distanceMaxInv, smoothness);// [dist/distanceMax, [0, 1]
				alpha = Mathf.Clamp01(alpha);
				_textureForPastille.SetPixel(i, j, new Color(1, 1, 1, alpha));
			}
		
		// Rebuilds the mipmaps and drops the CPU copy, so SetPixel cannot be used on this texture
		// afterwards.
		_textureForPastille.Apply(true, true);

		// Multiplies every pixel by the source alpha (Blend Zero SrcAlpha) while ignoring depth,
		// so one full-screen quad darkens the whole frame.
		_materialDownLight = new Material(
		                                  @"Shader ""Hidden/SetAlpha1""" + 
		                                  @"{" +
		                                  @"	Properties" +
		                                  @"	{" +
		                                  @"		_Color (""Main Color"", Color) = (0,0,0,0.5)" +
		                                  @"	}" +
		                                  
		                                  @"	SubShader" +
		                                  @"	{" +
		                                  @"		Pass" +
		                                  @"		{" +
		                                  @"			ZTest Always" +
		                                  @"			Cull Off" +
		                                  @"			ZWrite Off" +
		                                  @"			Blend Zero SrcAlpha" +
		                                  @"			Color [_Color]" +
		                                  @"			ColorMask RGB" +
		                                  @"			AlphaTest Off" +
		                                  @"			Lighting Off" +
		                                  @"			Fog { Mode Off }" +
		                                  @"		}" +
		                                  @"	}" +
		                                  @"}");

		// Computes dst * src + dst * srcAlpha to undo the darkening; ZTest LEqual with Offset 0,-1
		// lets it pass on the object's own depth surface.
		_materialHighLight = new Material(
		                                  @"Shader ""Hidden/SetAlpha2""" + 
		                                  @"{" +
		                                  @"	Properties" +
		                                  @"	{" +
		                                  @"		_Color (""Main Color"", Color) = (1,1,1,1)" +
		                                  @"	}" +
		                                  
		                                  @"	SubShader" +
		                                  @"	{" +
		                                  @"		Pass" +
		                                  @"		{" +
		                                  @"			ZTest LEqual" +
		                                  @"			Offset 0,-1" +
		                                  @"			Cull Back" +
		                                  @"			ZWrite On" +
		                                  @"			Color [_Color]" +
		                                  @"			Blend DstColor SrcAlpha" +
		                                  @"			ColorMask RGB" +
		                                  @"			AlphaTest Off" +
		                                  @"			Lighting Off" +
		                                  @"			Fog { Mode Off }    " +
		                                  @"	}" +
		                                  @"	}" +
		                                  @"}");

		// Same blend as above, with the colour multiplied by the pastille texture, so brightening
		// fades out toward the pastille's rim.
		_materialHighLightWithTexture = new Material(
		                                  @"Shader ""Hidden/SetAlpha3""" + 
		                                  @"{" +
		                                  @"	Properties" +
		                                  @"	{" +
		                                  @"		_Color (""Main Color"", Color) = (1,1,1,1)" +
		                                  @"		_MainTex (""Base (RGB)"", 2D) = ""white"" {}" +
		                                  @"	}" +

		                                  @"	SubShader" +
		                                  @"	{" +
		                                  @"		Pass" +
		                                  @"		{" +
		                                  @"			ZTest LEqual" +
		                                  @"			Offset 0,-1" +
		                                  @"			Cull Back" +
		                                  @"			ZWrite On" +
		                                  @"			Color [_Color]" +
		                                  @"			Blend DstColor SrcAlpha" +
		                                  @"			ColorMask RGB" +
		                                  @"			AlphaTest Off" +
		                                  @"			Lighting Off" +
		                                  @"			Fog { Mode Off }" +
		                                  @"			SetTexture [_MainTex]" +
		                                  @"			{" +
		                                  @"				combine primary * texture" +
		                                  @"			}    " +
		                                  @"	}" +
		                                  @"	}" +
		                                  @"}");
		#endregion
	}

	void OnDestroy()
	{
		Destroy(_meshForSkinnedMesh);
		Destroy(_meshForLitPastille);
		Destroy(_textureForPastille);
		Destroy(_materialDownLight);
		Destroy(_materialHighLight);
		Destroy(_materialHighLightWithTexture);
	}
	
	void Update()
	{
		if(_enable)
		{
			if(_ratioDown)
				_ratio = Mathf.Clamp(_ratio - _ratioSpeed * Time.deltaTime, 0.5f, 1.0f);
			else
			{
				// Not clamped as it rises, so the step that crosses 1 snaps it back and ends the
				// effect.
				_ratio += _ratioSpeed * Time.deltaTime;
				if(_ratio >= 1.0f)
				{
					_ratio = 1.0f;
					_enable = false;
				}
			}
		}
		
		float dt = Time.deltaTime;
		// ToList runs the query once, so each fading entry's Update advances exactly once per
		// frame and the dictionary can then be changed safely.
		foreach(var kvp in (from p in _updatingHighlightedPastilles where p.Value.Update(dt) select p).ToList())
		{
			_updatingHighlightedPastilles.Remove(kvp.Key);
			// Finished fade-ins become steady pastilles; finished fade-outs are just dropped.
			if(kvp.Value.fadingIn)
				_highlightedPastilles.Add(kvp.Key);
		}
	}

	void OnPostRender()
	{
		// Nothing is drawn once the fade back to full brightness has finished.
		if (!_enable)
			return;

		#region Downlight
		GL.PushMatrix ();
		// The orthographic projection maps 0..1 to the viewport, so the quad below covers the full
		// screen.
		GL.LoadOrtho ();

		_materialDownLight.SetColor ("_Color", ColorDownLight);
		
		for(int i = 0; i < _materialDownLight.passCount; ++i)
		{
			_materialDownLight.SetPass(i);
			GL.Begin(GL.QUADS);
			GL.Vertex3(0, 0, 0.1f);
			GL.Vertex3(1, 0, 0.1f);
			GL.Vertex3(1, 1, 0.1f);
			GL.Vertex3(0, 1, 0.1f);
			GL.End();
		}
		
		GL.PopMatrix(); 
		#endregion

		#region Highlight
		// pastilles
		_materialHighLightWithTexture.SetColor ("_Color", ColorHighLight);
		// The steady pastilles are drawn first because the fading loop below overwrites _Color
		// without restoring it.
		_materialHighLightWithTexture.SetTexture("_MainTex", _textureForPastille);
		
		foreach(Pastille p in _highlightedPastilles)
			DisplayMesh(p);

		foreach(var kvp in _updatingHighlightedPastilles)
		{
			Color c = ColorHighLight;
			// Scales the brightening by the fade. Example: _ratio 0.5 and fade 0.5 give a = 0.5,
			// so the pixel is multiplied by 1.5 instead of 2.
			c.a *= kvp.Value.ratio;
			_materialHighLightWithTexture.SetColor ("_Color", c);
			DisplayMesh(kvp.Key);
		}

		// Mesh
		_materialHighLight.SetColor("_Color", ColorHighLight);
		foreach(GameObject go in _highlightedObjects)
		{
			foreach(MeshFilter m in go.GetComponentsInChildren<MeshFilter>())
				DisplayMeshFilter(m);

			foreach (SkinnedMeshRenderer sm in go.GetComponentsInChildren<SkinnedMeshRenderer>())
				DisplaySkinnedMesh(sm);
		}
		#endregion
	}

	void DisplaySkinnedMesh(SkinnedMeshRenderer skinnedMeshRenderer)
	{
		// Hidden, disabled or ignored renderers are skipped, so they stay darkened.
		if (skinnedMeshRenderer.gameObject.activeInHierarchy && skinnedMeshRenderer.enabled && !_ignoredObjects.Contains(skinnedMeshRenderer.gameObject))
		{
			// Bakes the current skinned pose into one scratch mesh that is reused for every
			// renderer.
			skinnedMeshRenderer.BakeMesh(_meshForSkinnedMesh);

			for (int i = 0; i < _materialHighLight.passCount; ++i)
			{
				_materialHighLight.SetPass(i);
				Graphics.DrawMeshNow(_meshForSkinnedMesh, skinnedMeshRenderer.transform.position, skinnedMeshRenderer.transform.rotation);
			}
		}
	}

	void DisplayMeshFilter(MeshFilter meshFilter)
	{
		if(meshFilter.gameObject.activeInHierarchy && meshFilter.GetComponent<MeshRenderer>() != null 
		   && meshFilter.renderer.enabled && !_ignoredObjects.Contains(meshFilter.gameObject))
		{
			// A statically batched renderer's sharedMesh is the combined batch, so the mesh from
			// before batching has to be found another way.
			if(!meshFilter.renderer.isPartOfStaticBatch)
			{	
				DisplayMesh(meshFilter.sharedMesh, meshFilter.transform.localToWorldMatrix);
			}
			else // we need to add a special condition for StaticBatchMrl and StaticBatchMm
			{
				foreach(var c in meshFilter.GetComponents<Component>())
				{
					if(c != null
					   && c is IMeshExposer
					   && (c as IMeshExposer).OriginalMesh != null)
					{
						// The first component exposing a non-null mesh wins; the error below is
						// logged only if none does.
						DisplayMesh((c as IMeshExposer).OriginalMesh, meshFilter.transform.localToWorldMatrix);
						return;
					}
				}

				Debug.LogError("[SceneDownlight] You are trying to highlight a static mesh! Please add a StaticMeshExposer script on it!");
			}
			
		}
	}
	
	void DisplayMesh(Mesh mesh, Matrix4x4 transformation)
	{
		for(int i = 0; i < _materialHighLight.passCount; ++i)
		{
			_materialHighLight.SetPass(i);
			Graphics.DrawMeshNow(mesh, transformation);
		}
	}

	void DisplayMesh(Pastille p)
	{
		for(int i = 0; i < _materialHighLightWithTexture.passCount; ++i)
		{
			_materialHighLightWithTexture.SetPass(i);
			Graphics.DrawMeshNow(_meshForLitPastille, p.transform);
		}
	}
	
	public void AddHighlighted(GameObject go)
	{
		_highlightedObjects.Add(go);
	}

	public void RemoveHighlighted(GameObject go)
	{
		_highlightedObjects.Remove(go);
	}

	public void AddIgnored(GameObject go)
	{
		_ignoredObjects.Add(go);
	}

	// highlight pastilles
	public Pastille AddPastille()
	{
		Pastille p = new Pastille();
		_highlightedPastilles.Add(p);
		return p;
	}

	public void RemovePastille(Pastille p)
	{
		_highlightedPastilles.Remove(p);
	}

	/// <summary>
	/// Calling this twice for the same pastille before its fade ends throws, because Dictionary.Add
	/// rejects duplicate keys.
	/// </summary>
	public void RemovePastilleWithFade(Pastille p)
	{
		_highlightedPastilles.Remove(p);
		HighlightedUpdateInfo info = new HighlightedUpdateInfo();
		info.fadingIn = false;
		info.ratio = 1.0f;
		info.speed = 1.5f;
		_updatingHighlightedPastilles.Add(p, info);
	}
}
