/*
 * Shows an aiming trail with two projectors: one stretched and tiled to draw a row of dots, and
 * one for the arrow. Move fits the dot projector to a whole number of dots, then returns the arrow
 * position together with the trail length.
 */
using UnityEngine;

public class TrailProjector : TrailFeedback {
	
	[SerializeField]
	private GameObject _dotProjectorObject;
	private Projector _dotProjector;
	
	[SerializeField]
	private GameObject _arrowProjectorObject;
	private Projector _arrowProjector;

	/// <summary>
	/// Each projector gets its own copy of its material, so SetColor tints these copies rather than
	/// the shared originals.
	/// </summary>
	void Awake(){
		_dotProjector = _dotProjectorObject.GetComponentInChildren<Projector>();
		Material dotMaterial = Instantiate(_dotProjector.material) as Material;
		_dotProjector.material = dotMaterial;
		
		_arrowProjector = _arrowProjectorObject.GetComponentInChildren<Projector>();
		Material arrowMaterial = Instantiate(_arrowProjector.material) as Material;
		_arrowProjector.material = arrowMaterial;
	}

	public override void SetColor(Color color){
		_dotProjector.material.color = color;
		// Only the arrow has its alpha inverted; the dots take the colour unchanged.
		_arrowProjector.material.color = new Color(color.r, color.g, color.b, 1 - color.a);
	}

	public override Vector4 Move(Vector3 startPosition, Vector3 endPosition, float maxLength){
		Vector3 startToEnd;
		if(endPosition == startPosition){
			startToEnd = 0.01f * Vector3.forward;
		}else{
			startToEnd = endPosition - startPosition;
		}
		
		float distAB = startToEnd.magnitude;
		// One dot is the projector's full width, which is twice its orthographic size.
		float dotSize = _dotProjector.orthographicSize * 2;
		float division = (Mathf.Clamp(distAB, 0, maxLength) + dotSize * 0.5f) / dotSize;
		
		int dotNb = Mathf.FloorToInt(division);
		Vector3 direction = startToEnd / distAB;
		direction.y = 0;
		
		Vector3 position;
		if (distAB >= maxLength){
			distAB = maxLength;
			position = startPosition + direction * dotNb * dotSize;
			position.y = Terrain.activeTerrain.SampleHeight(position) + Terrain.activeTerrain.transform.position.y;
		}else{
			position = endPosition;
		}
		
		_arrowProjectorObject.transform.position = position;
		dotNb = Mathf.Max(1, dotNb);
		
		// The projector's width becomes dotNb dots, and the shader's _XTiling is given the same
		// count.
		_dotProjector.aspectRatio = dotNb;
		_dotProjector.material.SetFloat("_XTiling", dotNb);
		
		Vector3 positionToLook = endPosition;
		// Looking at a point at the start height keeps the projector level.
		positionToLook.y = startPosition.y;
		
		// The projector is centred between the first and last dot centres: 3 dots of size 2 span 0
		// to 4 along the direction, so the centre is 2 units out.
		_dotProjectorObject.transform.position = Middle(startPosition, startPosition + direction * (dotNb - 1) * dotSize);
		_dotProjectorObject.transform.LookAt(positionToLook);
		_arrowProjectorObject.transform.LookAt(startPosition);
		
		return new Vector4(position.x ,position.y, position.z, distAB);
	}
	
	private Vector3 Middle(Vector3 start, Vector3 end){
		return start + 0.5f * (end - start);
	}
}
