using UnityEngine;

/// <summary>
/// The single manager for the tab buttons among its children. It sets their colours, colliders and
/// states, and tracks one current button.
/// </summary>
public class TabManager : MonoBehaviour 
{

	public Color _selectedTabColor; // color for the current tab selected
	public Color _defaultTabColor; // color when the tab is not selected
	public Color _disableTabColor; // color for the disable button... 
	
	private TabButton _currentButton; // the tab button that was activated before

	// Singleton for instantiation from different scripts
	private static TabManager _instance = null;
	public static TabManager Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance != null)
		{
			Debug.LogError("[TabManager] Should be unique!");
			// A newer TabManager destroys the older one's GameObject and takes its place. The
			// older one's OnDestroy then leaves _instance alone, because _instance no longer
			// points to it.
			Destroy(_instance.gameObject);
		}
		_instance = this;
	}

	void Start()
	{

		foreach (TabButton tabButton in GetComponentsInChildren<TabButton>())
		{
			// The back button is found by its GameObject name, so renaming it in the scene breaks
			// this match.
			if (tabButton.name.Equals("Button_Back"))
			{
				// set the back button to be disabled
				UpdateMapButtonState(tabButton);
			}
		}

		// initial refresh of the items new or promo display
		foreach (TabButtonNewItemsOrPromo tabButtonNewItemsOrPromo in GetComponentsInChildren<TabButtonNewItemsOrPromo>())
		{
			tabButtonNewItemsOrPromo.Refresh();
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void OnStateChanged()
	{
		foreach (TabButtonNewItemsOrPromo tabButtonNewItemsOrPromo in GetComponentsInChildren<TabButtonNewItemsOrPromo>())
		{
			tabButtonNewItemsOrPromo.Refresh();
		}
	}

	//Change the look of the Back button when reaching the Map screen.
	private void UpdateMapButtonState(TabButton item)
	{
		foreach (UISprite sprite in item.GetComponentsInChildren<UISprite>())
		{
			sprite.color = _disableTabColor;
		}
		// The current tab's collider is turned off so it cannot be clicked again.
		item.collider.enabled = false;
		_currentButton = item;
		item.State = TabButton.EButtonState.E_CURRENT;
	}

	//Set the currently selected tab.
	public void SetCurrentTabButton(TabButton tabbutton)
	{
		// Only a clickable tab can become current, so the current, disabled or E_NONE tabs are
		// ignored here.
		if (tabbutton == null || tabbutton.State != TabButton.EButtonState.E_CLICKABLE)
		{
			return;
		}

		// The previous current tab goes back to clickable before the new one is marked.
		if (_currentButton != null)
		{
			foreach (UISprite sprite in _currentButton.GetComponentsInChildren<UISprite>())
			{
				sprite.color = _defaultTabColor;
			}
			_currentButton.collider.enabled = true;
			_currentButton.State = TabButton.EButtonState.E_CLICKABLE;
		}

		if (tabbutton.name.Equals("Button_Back"))
		{
			// select the back tab
			foreach (UISprite sprite in tabbutton.GetComponentsInChildren<UISprite>())
			{
				sprite.color = _disableTabColor;
			}
			tabbutton.collider.enabled = false;
		}
		else
		{
			foreach (UISprite sprite in tabbutton.GetComponentsInChildren<UISprite>())
			{
				sprite.color = _selectedTabColor;
			}
			tabbutton.collider.enabled = false;
		}

		_currentButton = tabbutton;
		_currentButton.State = TabButton.EButtonState.E_CURRENT;

		// when we arrive on a menu, we visit it
		TabButtonNewItemsOrPromo tabButtonNewItemsOrPromo = tabbutton.GetComponent<TabButtonNewItemsOrPromo>();
		// The menu is marked as visited before the refresh below, so the new tab's Refresh reads
		// the flag and hides its new icon.
		if (tabButtonNewItemsOrPromo != null)
		{
			tabButtonNewItemsOrPromo.VisitMenu();
		}

		foreach (TabButtonNewItemsOrPromo tabButtonNewItemsOrPromo2 in GetComponentsInChildren<TabButtonNewItemsOrPromo>())
		{
			tabButtonNewItemsOrPromo2.Refresh();
		}
	}

	//Disable a tab.
	private void DisableTabButton(TabButton tabbutton)
	{
		// Buttons in state E_NONE are left exactly as they are.
		if (tabbutton != null && tabbutton.State != TabButton.EButtonState.E_NONE)
		{
			foreach (UISprite sprite in tabbutton.GetComponentsInChildren<UISprite>())
			{
				sprite.color = _disableTabColor;
			}
			tabbutton.collider.enabled = false;
			tabbutton.State = TabButton.EButtonState.E_DISABLED;
		}
	}

	//Disable a tab by name.
	public void DisableTabButtonByName(string buttonName)
	{
		foreach (TabButton tabbutton in GetComponentsInChildren<TabButton>())
		{
			if (tabbutton.name.Equals(buttonName))
			{
				DisableTabButton(tabbutton);
			}
		}
	}

	/// <summary>
	/// set all the button on the map to the constant state in case some disappared before
	/// </summary>
	public void EnableAllButtonsOnMap()
	{
		// Resets every tab: the back button becomes current and disabled, and all the others
		// become clickable with the default colour.
		foreach (TabButton tabButton in GetComponentsInChildren<TabButton>())
		{
			if (tabButton.name.Equals("Button_Back"))
			{
				// disable the back button of the map
				foreach (UISprite sprite in tabButton.GetComponentsInChildren<UISprite>())
				{
					sprite.color = _disableTabColor;
				}

				tabButton.collider.enabled = false;
				_currentButton = tabButton;
				tabButton.State = TabButton.EButtonState.E_CURRENT;
			}
			else
			{
				// default state
				foreach (UISprite sprite in tabButton.GetComponentsInChildren<UISprite>())
				{
					sprite.color = _defaultTabColor;
				}

				tabButton.collider.enabled = true;
				tabButton.State = TabButton.EButtonState.E_CLICKABLE;
			}
		}

		foreach (TabButtonNewItemsOrPromo tabButtonNewItemsOrPromo in GetComponentsInChildren<TabButtonNewItemsOrPromo>())
		{
			tabButtonNewItemsOrPromo.Refresh();
		}
	}

}
