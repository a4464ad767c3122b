/*
 * Opens the PocketChange shop from the navigation bar's button handler.
 */
using UnityEngine;

public class NavigationBar : MonoBehaviour 
{
	public UIAnchor centerAnchor = null;
	private TabButton _backButton = null;

	void PocketChangeClick()
	{
        Valbezo.PocketChange.instance.OpenShop();
	}
}
