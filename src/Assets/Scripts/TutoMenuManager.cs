using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial hints of the menus (an arrow and a text each, set in the scene): tap the mission on the map,
/// tap Play on the briefing, go to the weapons to upgrade the rifle, then the map is yours.
/// While a hint is shown, Android's back key and the daily gift popup wait (NavigationManager, MapMenuScreen).
/// </summary>
public class TutoMenuManager : MonoBehaviour
{
	public enum ETuto
	{
		E_MAP,				// map: tap the current mission
		E_BRIEF,			// briefing: tap Play
		E_MAP_TO_WEAPON,	// map: open the weapons tab to upgrade the rifle
		E_BACK_TO_MAP,		// map: the tutorials are over, play as you like
	}

	[SerializeField]
	private GameObject _mapTuto = null;
	[SerializeField]
	private GameObject _briefTuto = null;
	[SerializeField]
	private GameObject _mapToWeaponTuto = null;
	[SerializeField]
	private GameObject _backToMapTuto = null;

	private readonly HashSet<ETuto> _displayedTutos = new HashSet<ETuto>();

	private static TutoMenuManager _instance = null;
	public static TutoMenuManager Instance
	{
		get { return _instance; }
	}

	public bool IsDisplayingTuto
	{
		get { return _displayedTutos.Count > 0; }
	}

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogError("[TutoMenuManager] Should be unique!");
		}
		_instance = this;

		// hints only show when asked for
		foreach (ETuto tuto in System.Enum.GetValues(typeof(ETuto)))
		{
			GameObject hint = GetHint(tuto);
			if (hint != null)
			{
				hint.SetActive(false);
			}
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	// The menu tutorials start: the hints' layer comes on.
	public void Activate()
	{
		_instance = this;
		gameObject.SetActive(true);
	}

	public void DisplayTuto(ETuto tuto)
	{
		GameObject hint = GetHint(tuto);
		if (hint == null)
		{
			Debug.LogError("[TutoMenuManager] No hint set for " + tuto);
			return;
		}

		if (!gameObject.activeSelf)
		{
			Activate();
		}

		Debug.Log("[TutoMenuManager] Display " + tuto);
		_displayedTutos.Add(tuto);
		NavigationManager.SetActiveState(hint.transform, true);
	}

	public void HideTuto(ETuto tuto)
	{
		if (_displayedTutos.Remove(tuto))
		{
			Debug.Log("[TutoMenuManager] Hide " + tuto);
		}

		GameObject hint = GetHint(tuto);
		if (hint != null)
		{
			hint.SetActive(false);
		}
	}

	private GameObject GetHint(ETuto tuto)
	{
		switch (tuto)
		{
			case ETuto.E_MAP:
				return _mapTuto;
			case ETuto.E_BRIEF:
				return _briefTuto;
			case ETuto.E_MAP_TO_WEAPON:
				return _mapToWeaponTuto;
			case ETuto.E_BACK_TO_MAP:
				return _backToMapTuto;
			default:
				return null;
		}
	}
}
