/*
 * Exposes the UIAnchor of this object, looked up again on every access.
 */
using UnityEngine;

public class AnchorCenter : MonoBehaviour {

	public UIAnchor Anchor
	{
		get
		{
			return GetComponent<UIAnchor>();
		}
	}
}
