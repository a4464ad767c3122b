/*
 * Shows an aiming trail on the terrain as a row of pooled dot decals ending in an arrow decal.
 * Awake prepares the shared materials and the dot spacing, and SetColor tints dots and arrow
 * through those materials. Move lays out the dots and arrow, then returns the arrow position
 * together with the trail length.
 */
using UnityEngine;

public class TrailDecal : TrailFeedback {

	[SerializeField]
	private OrderedPoolWrapper _dotDecalPool = new OrderedPoolWrapper();
	
	[SerializeField]
	private GameObject 	_arrowDecal;
	
	private Material _sharedDotMaterial;
	private Material _arrowMaterial;
	
	private float _dotSize = 1;

	/// <summary>
	/// Pool creation callback that gives every dot the one shared material, so a single SetColor
	/// call recolours all of them.
	/// </summary>
	private void InitDot(GameObject go){
		go.GetComponentInChildren<MeshRenderer>().material = _sharedDotMaterial;
		Pool.DeactivateBasicFunction(go);
	}

	void Awake(){
		GameObject dot = Instantiate(_dotDecalPool.Prefab) as GameObject;
		
		_sharedDotMaterial = Instantiate(dot.GetComponentInChildren<MeshRenderer>().material) as Material;
		// The dot spacing is the dot mesh's local x scale; the temporary dot is only read, then
		// destroyed once the pool has started.
		_dotSize = dot.GetComponentInChildren<MeshRenderer>().transform.localScale.x;
		
		_dotDecalPool.Start(gameObject, InitDot, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		Destroy(dot);
		
		_arrowMaterial = Instantiate(_arrowDecal.GetComponentInChildren<MeshRenderer>().material) as Material;
		_arrowDecal.GetComponentInChildren<MeshRenderer>().material = _arrowMaterial;
	}

	public override void SetColor(Color color){
		// Alpha is inverted, so an alpha of 0.2 reaches the shader as 0.8.
		_sharedDotMaterial.SetColor("_MainColor", new Color(color.r, color.g, color.b, 1 - color.a));
		_arrowMaterial.SetColor("_MainColor", new Color(color.r, color.g, color.b, 1 - color.a));
	}

	public override Vector4 Move(Vector3 startPosition, Vector3 endPosition, float maxLength){
		Vector3 startToEnd;
		// Equal points would give a zero vector and a division by zero when normalising below, so
		// a tiny forward step is used instead.
		if(endPosition == startPosition){
			startToEnd = 0.01f * Vector3.forward;
		}else{
			startToEnd = endPosition - startPosition;
		}
		
		float distAB = startToEnd.magnitude;
		float dotSize = _dotSize;
		// Half a dot is added so that flooring rounds to the nearest count: 10 units with 2-unit
		// dots gives (10 + 1) / 2 = 5.5, so 5 dots.
		float division = (Mathf.Clamp(distAB, 0, maxLength) + dotSize * 0.5f) / dotSize;
		
		int dotNb = Mathf.FloorToInt(division);
		Vector3 direction = startToEnd / distAB;
		direction.y = 0;
		
		Vector3 position;
		// Past the limit, the arrow sits where the last whole dot ends, snapped to the terrain
		// height; otherwise it sits on the end point.
		if (distAB >= maxLength){
			distAB = maxLength;
			position = startPosition + direction * dotNb * dotSize;
			position.y = Terrain.activeTerrain.SampleHeight(position) + Terrain.activeTerrain.transform.position.y;
		}else{
			position = endPosition;
		}
		
		_arrowDecal.transform.position = position;
		dotNb = Mathf.Max(1, dotNb);
		for(int iDot = 0; iDot < dotNb; ++iDot){
			Vector3 center = startPosition + iDot * dotSize * direction;
			center.y = Terrain.activeTerrain.SampleHeight(center) + Terrain.activeTerrain.transform.position.y;
			Vector3 first = center - dotSize * 0.5f * direction;
			first.y = Terrain.activeTerrain.SampleHeight(first) + Terrain.activeTerrain.transform.position.y;
			Vector3 last = center + dotSize * 0.5f * direction;
			last.y = Terrain.activeTerrain.SampleHeight(last) + Terrain.activeTerrain.transform.position.y;
			
			_dotDecalPool[iDot].transform.position = center;
			// Sampling the ground at both edges of the dot tilts it to follow the slope.
			_dotDecalPool[iDot].transform.forward = last - first;
		}
		
		_dotDecalPool.NbInUseInstance = dotNb;
		
		_arrowDecal.transform.LookAt(startPosition);
		
		// w carries the trail length, capped at maxLength.
		return new Vector4(position.x ,position.y, position.z, distAB);
	}
}
