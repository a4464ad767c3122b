/*
 * Builds a row of page dots for a draggable clipped panel and enlarges each dot by how close the
 * panel's scroll is to that dot's page. Init creates one dot sprite under _refPanelForDots for
 * each UIDragPanelContents child and centres the row. The first time it runs, it also records the
 * panel's resting position. Update compares the panel's current local x with that resting position
 * every frame. Refresh destroys the dots and reruns Init, which also puts the panel back at its
 * resting position and clip centre.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlidingPanelPagedButtons : MonoBehaviour {
	
	[SerializeField]
	private UIPanel _refPanelForDots;
	[SerializeField]
	private Vector3 _initialSize = Vector3.zero;
	[SerializeField]
	private float _scaleRatio = 1.5f;
	
	[SerializeField]
	private UIAtlas _atlas;
	[SerializeField]
	private string _spriteName;
	[SerializeField]
	
	private float _horizontalSpacing = 10;
	
	private Vector3 _StartPos;
	private float _PanelCenterX;
	private bool _StartPosSet = false;
	
	private List<UISprite> _buttonList = new List<UISprite>();
	private UIGrid _uiGrid;
	
	// Use this for initialization
	void Start () {
		Refresh();
	}
	
	void Update()
	{
		// Number of grid cells scrolled away from the resting position; dragging the contents left
		// makes it positive.
		float draggedValue = (-this.transform.localPosition.x + _StartPos.x)/_uiGrid.cellWidth;	
		int index = Mathf.FloorToInt(draggedValue+1.5f); // 1 index based
		index = Mathf.Clamp(index, 1, _buttonList.Count);
		for(int i = 0; i < _buttonList.Count; i++) {
			// Dot i is fully enlarged when draggedValue equals i and shrinks linearly back to
			// normal size one cell away on either side. With draggedValue 0.25, _initialSize 16
			// and _scaleRatio 1.5, dot 0 gets 0.75*1.5+0.25 = 1.375 (width 22) and dot 1 gets
			// 1.125 (width 18).
			float distance = (draggedValue - i + 1.0f);
			float scaleRatio = Mathf.Clamp01(distance > 1 ? 2- distance : distance);
			_buttonList[i].spriteName = _spriteName;
			_buttonList[i].transform.localScale = _initialSize*(scaleRatio*_scaleRatio + (1 - scaleRatio)*1.0f);
			// Depth follows the rounded width, so the larger dot draws over its neighbours.
			_buttonList[i].depth = 1*Mathf.RoundToInt(_buttonList[i].transform.localScale.x);
		}
		
	}
	
	private void Init ()
	{
		UIDragPanelContents[] panels = GetComponentsInChildren<UIDragPanelContents>();
		// Only the first run records the resting position and clip centre. Later runs restore
		// them, so draggedValue starts again from zero.
		if(!_StartPosSet){
			_StartPosSet = true;
			_StartPos = this.transform.localPosition;
			_PanelCenterX = this.GetComponent<UIPanel>().clipRange.x;
		}
		else{
			this.transform.localPosition = _StartPos;
			Vector4 clipRange = this.GetComponent<UIPanel>().clipRange;
			clipRange.x = _PanelCenterX;
			this.GetComponent<UIPanel>().clipRange = clipRange;
		}
		
		_uiGrid = this.GetComponentInChildren<UIGrid>();
		
		for(int i = 0; i < panels.Length; i++) {
			UISprite sprite = NGUITools.AddWidget<UISprite>(_refPanelForDots.gameObject);
			sprite.atlas = _atlas;
			sprite.spriteName = _spriteName;
			sprite.transform.localScale = _initialSize;
			// Dots are laid out left to right, one width plus the spacing apart, slightly in front
			// at z -1.
			sprite.transform.localPosition = new Vector3(i*(sprite.transform.localScale.x + _horizontalSpacing),0,-1);
			_buttonList.Add(sprite);
		}
		
		if (_buttonList.Count == 0) {
			return;
		}
		
		// This is the sum of the first and last dot's world x. Subtracting half of it puts their
		// midpoint at world x 0, so world x 0, 26, 52 becomes -26, 0, 26.
		float dX = _buttonList[0].transform.position.x + _buttonList[_buttonList.Count - 1 ].transform.position.x;
		
		// allign to pivot
		for(int i = 0; i < panels.Length; i++) {
			_buttonList[i].transform.position -= new Vector3(dX/2, 0, 0);
		}
	}
	
	public void Refresh() {
		foreach(UISprite sprite in _buttonList) {
			Destroy (sprite.gameObject);
		}
		_buttonList.Clear();
		Init ();
	}
}
