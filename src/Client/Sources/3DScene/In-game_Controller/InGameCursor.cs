/*
 * Tracks what lies under a screen-space cursor position by casting one ray per call from the
 * in-game camera into the scene. The ray finds the nearest Hittable, the nearest ground point and
 * whether any contextual-power collider was crossed. ComputeInGameTarget clears the previous
 * results, raycasts and fills the current fields through FindHittable and FindGround.
 * ResetBeganPosition copies those fields into a second set that stays fixed for the rest of the
 * gesture. Init must run first, because it resolves the layer masks and stores the camera that the
 * raycast uses.
 */
using UnityEngine;
using Valbezo;

/// <summary>
/// Utility on the position of the cursor, orthogonally to the InGameInputController
/// </summary>
public class InGameCursor
{
	/// <summary>
	/// Returns the singleton instance
	/// </summary>
	/// <value>The singleton instance</value>
	public static InGameCursor Instance {
		get {
			// Created on first access. The constructor is private, so every caller shares this one
			// instance and its raycast results.
			if (_instance == null) {
				_instance = new InGameCursor ();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Is the closest hittable instance on the gesture just under us ?
	/// </summary>
	/// <value><c>true</c> if is on hittable; otherwise, <c>false</c>.</value>
	public bool IsOnHittable {
		get { return _raycastedHittable != null; }
	}

	/// <summary>
	/// Returns the a Hittable instance if there is one just under us
	/// </summary>
	/// <value>The hittable, or null</value>
	public Hittable ClosestHittable {
		get { return _raycastedHittable; }
	}

	/// <summary>
	/// Vector3.zero when the last ComputeInGameTarget hit nothing hittable, so check IsOnHittable
	/// before using it.
	/// </summary>
	public Vector3 PositionOnClosestHittable {
		get { return _positionOnHittable; }
	}

	/// <summary>
	/// True only when the closest Hittable was found through a Terrain-layer collider. It is
	/// cleared on every ComputeInGameTarget.
	/// </summary>
	public bool IsOnHittableGround {
		get { return _hittableTerrain; }
	}

	public bool IsOnGround {
		get { return _hasHitGround; }
	}

	public Vector3 PositionOnClosestGround {
		get { return _positionOnGround; }
	}

	public bool IsOnContextualPower {
		get { return _hasHitContextual; }
	}

	public Vector2 ScreenSpacePosition {
		get { return _screenSpacePosition; }
	}

	/// <summary>
	/// Recomputed on each read from the current Screen size, so it follows resolution changes.
	/// </summary>
	public Vector2 CameraSpacePosition {
		get { return ScreenSpaceToCameraSpace (_screenSpacePosition); }
	}

	public Vector2 CenteredScreenSpacePosition {
		get { return ScreenSpaceToCenteredScreenSpace (_screenSpacePosition); }
	}

	/// <summary>
	/// Difference between the positions passed to the last two ComputeInGameTarget calls. On the
	/// very first call it equals the position itself, because the stored position starts at zero.
	/// </summary>
	public Vector2 ScreenSpaceMove {
		get { return _screenSpaceMove; }
	}

	public Vector2 CameraSpaceMove {
		get { return ScreenSpaceToCameraSpace (_screenSpaceMove); }
	}

	public Vector2 CenteredScreenSpaceMove {
		get { return ScreenSpaceToCenteredScreenSpace (_screenSpaceMove); }
	}

	/// <summary>
	/// Properties from here down read the snapshot taken by ResetBeganPosition. They do not change
	/// until the next snapshot.
	/// </summary>
	public bool WasOnHittableOnBeganGesture {
		get { return _raycastedHittableOnBeganGesture != null; }
	}

	public Hittable ClosestHittableOnBeganGesture {
		get { return _raycastedHittableOnBeganGesture; }
	}

	public Vector3 PositionOnClosestHittableOnBeganGesture {
		get { return _positionOnHittableOnBeganGesture; }
	}

	public bool WasOnGroundOnBeganGesture {
		get { return _hasHitGroundOnBeganGesture; }
	}

	public Vector3 PositionOnClosestGroundOnBeganGesture {
		get { return _positionOnGroundOnBeganGesture; }
	}

	public bool WasOnContextualPowerOnBeganGesture {
		get { return _hasHitContextualOnBeganGesture; }
	}

	public Vector2 ScreenSpacePositionOnBeganGesture {
		get { return _screenSpacePositionOnBeganGesture; }
	}

	public Vector2 CameraSpacePositionOnBeganGesture {
		get { return ScreenSpaceToCameraSpace (_screenSpacePositionOnBeganGesture); }
	}

	public Vector2 CenteredScreenSpacePositionOnBeganGesture {
		get { return ScreenSpaceToCenteredScreenSpace (_screenSpacePositionOnBeganGesture); }
	}

	private void ResetRaycastResults (Vector2 screenPosition)
	{
		// Distances go back to infinity so that the first hit of the new raycast always wins the
		// closest-hit comparison in FindHittable and FindGround.
		_hittableTerrain = false;

		_raycastedHittable = null;
		_raycastedHittableDistance = Mathf.Infinity;
		_positionOnHittable = Vector3.zero;

		_hasHitGround = false;
		_raycastedGroundDistance = Mathf.Infinity;
		_positionOnGround = Vector3.zero;

		_hasHitContextual = false;

		// The move must be computed before the position is overwritten. For example, a previous
		// position of (100, 200) and a new one of (110, 190) give a move of (10, -10).
		_screenSpaceMove = screenPosition - _screenSpacePosition;
		_screenSpacePosition = screenPosition;
	}

	private void CopyCurrentRaycastResultsToBeganGestureResults ()
	{
		// Copies the latest raycast results as they stand, so ComputeInGameTarget must already
		// have run for the gesture's starting point.
		_raycastedHittableOnBeganGesture = _raycastedHittable;
		_raycastedHittableDistanceOnBeganGesture = _raycastedHittableDistance;
		_positionOnHittableOnBeganGesture = _positionOnHittable;

		_hasHitGroundOnBeganGesture = _hasHitGround;
		_raycastedGroundDistanceOnBeganGesture = _raycastedGroundDistance;
		_positionOnGroundOnBeganGesture = _positionOnGround;

		_hasHitContextualOnBeganGesture = _hasHitContextual;

		_screenSpacePositionOnBeganGesture = _screenSpacePosition;
	}

	private static Vector2 ScreenSpaceToCameraSpace (Vector2 screenPosition)
	{
		Vector2 p = screenPosition;

		// Scales each axis to 0..2 and then shifts it by one, so on-screen points map to -1..1. On
		// a 1920x1080 screen, (1440, 270) becomes (1.5, 0.5) and then (0.5, -0.5).
		p.x *= 2.0f / Screen.width;
		p.y *= 2.0f / Screen.height;

		return p - Vector2.one;
	}

	private static Vector2 ScreenSpaceToCenteredScreenSpace (Vector2 screenPosition)
	{
		Vector2 p = screenPosition;

		p.x *= 2.0f / Screen.width;
		p.y *= 2.0f / Screen.height;

		// Result stays in pixels, measured from the screen centre. On a 1920x1080 screen, (1440,
		// 270) becomes (480, -270).
		return screenPosition - new Vector2 (Screen.width * 0.5f, Screen.height * 0.5f);
	}

	public void Init (Camera camera)
	{
		// Layers are looked up by name and turned into single-bit masks. The combined mask limits
		// the raycast to these four layers.
		_hittableLayer = LayerMask.NameToLayer ("Hittable");
		_contextualPowerLayer = LayerMask.NameToLayer ("ContextualPower");
		_staticGameplayObjectLayer = LayerMask.NameToLayer ("StaticGameplayObject");
		_terrainLayer = LayerMask.NameToLayer ("Terrain");

		_hittableMask = 1 << _hittableLayer;
		_contextualPowerMask = 1 << _contextualPowerLayer;
		_staticGameplayObjectMask = 1 << _staticGameplayObjectLayer;
		_terrainMask = 1 << _terrainLayer;

		_allMask = _hittableMask |
		           _contextualPowerMask |
		           _staticGameplayObjectMask |
		           _terrainMask;

		_groundMask = _staticGameplayObjectMask | _terrainMask;

		// _init only lets ComputeInGameTarget log an error when Init has not run. That method
		// still goes on and uses _camera.
		_camera = camera;
		_init = true;
	}

	public void ComputeInGameTarget (Vector2 cursor2d)
	{
		if (!_init) {
			Debug.LogError ("[InGameCursor] Asked to find a target but has not yet been initialized.");
		}

		// Results are cleared before the raycast, so a ray that hits nothing leaves every flag
		// false.
		ResetRaycastResults (cursor2d);

		Vector3 nearScreen;

		if (_camera.targetTexture != null) {
			// ScreenSpace to RenderTexture conversion
			nearScreen = new Vector3 (_camera.targetTexture.width * cursor2d.x / Screen.width,
			                          _camera.targetTexture.height * cursor2d.y / Screen.height,
			                          0.0f);
		} else {
			nearScreen = new Vector3 (cursor2d.x, cursor2d.y, 0.0f);
		}

		Ray ray = _camera.ScreenPointToRay (nearScreen);

		// RaycastAll returns hits in no particular order and only up to 400 units away. That is
		// why the loop keeps the closest hit by comparing distances.
		RaycastHit[] hits = Physics.RaycastAll (ray, 400.0f, _allMask);

		foreach (RaycastHit hit in hits) {
			int layer = hit.collider.gameObject.layer;

			if (layer == _hittableLayer) {
				FindHittable (hit, false);
			} else if (layer == _staticGameplayObjectLayer) {
				FindGround (hit);
			} else if (layer == _terrainLayer) {
				// A terrain hit counts as ground, and it also counts as a hittable candidate if a
				// Hittable sits on it or on a parent.
				FindHittable (hit, true);
				FindGround (hit);
			} else if (layer == _contextualPowerLayer) {
				// Set for any contextual-power hit along the ray, whatever its distance compared
				// with the other hits.
				_hasHitContextual = true;
			} else {
				Debug.LogError ("[InGameCursor] Unknown layer!");
			}
		}
	}

	public void ResetBeganPosition ()
	{
		CopyCurrentRaycastResultsToBeganGestureResults ();
	}

	/// <summary>
	/// Internal use
	/// </summary>
	/// <param name="hit">Hit.</param>
	private void FindHittable (RaycastHit hit, bool terrain)
	{
		// Replaces the current candidate only when the new hit is nearer. A nearer collider with
		// no Hittable in its parents is skipped, so a farther valid candidate is kept. For
		// example, hits at 12 and 5 in either order leave the one at 5 if it carries a Hittable.
		if (_raycastedHittable == null || _raycastedHittableDistance > hit.distance) {
			Hittable hittable = hit.collider.GetComponentInParent<Hittable> ();

			if (hittable != null) {
				_raycastedHittableDistance = hit.distance;
				_raycastedHittable = hittable;
				_positionOnHittable = hit.point;
				_hittableTerrain = terrain;
			}
		}
	}
	
	/// <summary>
	/// Internal use
	/// </summary>
	/// <param name="hit">Hit.</param>
	private void FindGround (RaycastHit hit)
	{
		// Keeps the nearest hit from the StaticGameplayObject or Terrain layer as the ground
		// point.
		if (!_hasHitGround || hit.distance < _raycastedGroundDistance) {

			_raycastedGroundDistance = hit.distance;

			_hasHitGround = true;
			_positionOnGround = hit.point;

		}
	}

	/// <summary>
	/// Results of the latest ComputeInGameTarget call. They are rewritten on every call.
	/// </summary>
	private Hittable _raycastedHittable;
	private float _raycastedHittableDistance = Mathf.Infinity;
	private Vector3 _positionOnHittable = Vector3.zero;

	private bool _hittableTerrain;

	private bool _hasHitGround;
	private float _raycastedGroundDistance = Mathf.Infinity;
	private Vector3 _positionOnGround = Vector3.zero;

	private bool _hasHitContextual;

	private Vector2 _screenSpacePosition = Vector2.zero;
	private Vector2 _screenSpaceMove = Vector2.zero;

	/// <summary>
	/// Snapshot of the fields above, written only by ResetBeganPosition.
	/// </summary>
	private Hittable _raycastedHittableOnBeganGesture;
	private float _raycastedHittableDistanceOnBeganGesture = Mathf.Infinity;
	private Vector3 _positionOnHittableOnBeganGesture = Vector3.zero;

	private bool _hasHitGroundOnBeganGesture;
	private float _raycastedGroundDistanceOnBeganGesture = Mathf.Infinity;
	private Vector3 _positionOnGroundOnBeganGesture = Vector3.zero;

	private bool _hasHitContextualOnBeganGesture;

	private Vector2 _screenSpacePositionOnBeganGesture = Vector2.zero;

	/// <summary>
	/// Static, so Init's layer lookups are shared by every use of the class.
	/// </summary>
	private static int _hittableLayer = 0;
	private static int _contextualPowerLayer = 0;
	private static int _staticGameplayObjectLayer = 0;
	private static int _terrainLayer = 0;

	private static int _hittableMask;
	private static int _contextualPowerMask;
	private static int _staticGameplayObjectMask;
	private static int _terrainMask;
	private static int _groundMask;

	private static int _allMask;

	private static InGameCursor _instance = null;

	private Camera _camera;

	private bool _init;

	/// <summary>
	/// Use singleton
	/// </summary>
	InGameCursor ()
	{
	}
}
