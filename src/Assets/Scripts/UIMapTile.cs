using UnityEngine;

/// <summary>
/// One mission on the campaign map. MapMenuScreen sets its state from the saved progress and from the taps;
/// the tile shows it (lock, won flag, selection) and takes taps only when its mission can be played.
/// A tap (or FakePress) selects the mission; a second one opens its briefing (MapMenuScreen.SelectMission).
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class UIMapTile : MonoBehaviour
{
	public enum EMapTileState
	{
		Closed,						// not reached yet: locked
		Current,					// the next mission to win
		CurrentSelected,			// the next mission, selected: its recap panel is shown
		Selected,					// a won mission, selected again
		Finished,					// won
		FinishedButForcedClosed,	// won, but locked while a tutorial leads elsewhere
	}

	[SerializeField]
	private string _levelName = string.Empty;

	[SerializeField]
	private GameObject _lockedMark = null;
	[SerializeField]
	private GameObject _wonMark = null;
	[SerializeField]
	private GameObject _selectedMark = null;

	private EMapTileState _currentState = EMapTileState.Closed;

	// The scene (level) name of the mission, as in StaticGameData.mapInfos.
	public string LevelName
	{
		get { return _levelName; }
	}

	public EMapTileState CurrentState
	{
		get { return _currentState; }
		set
		{
			_currentState = value;
			Refresh();
		}
	}

	void Awake()
	{
		Refresh();
	}

	// Does what a tap does (the map selects its current mission this way).
	public void FakePress()
	{
		OnClick();
	}

	void OnClick()
	{
		if (MapMenuScreen.Instance == null)
		{
			Debug.LogError("[UIMapTile] " + _levelName + ": no map screen");
			return;
		}

		MapMenuScreen.Instance.SelectMission(this);
	}

	private void Refresh()
	{
		bool playable = _currentState != EMapTileState.Closed && _currentState != EMapTileState.FinishedButForcedClosed;
		bool won = _currentState == EMapTileState.Finished || _currentState == EMapTileState.Selected || _currentState == EMapTileState.FinishedButForcedClosed;
		bool selected = _currentState == EMapTileState.CurrentSelected || _currentState == EMapTileState.Selected;

		if (_lockedMark != null)
		{
			_lockedMark.SetActive(_currentState == EMapTileState.Closed);
		}
		if (_wonMark != null)
		{
			_wonMark.SetActive(won);
		}
		if (_selectedMark != null)
		{
			_selectedMark.SetActive(selected);
		}

		collider.enabled = playable;
	}
}
